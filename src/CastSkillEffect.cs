/*
 * Casts skill AutoCastSkillID from the buff's caster at the target's battle position. Its power
 * can scale with the buff's own value and with its layer count. The new skill takes the buff's
 * level and, when a skill added the buff, that skill's support gems and auto-release flag.
 */
using UnityEngine;
using QFramework;

public class CastSkillEffect : BuffEffect
{
    public int AutoCastSkillID;
    public bool NeedBuffValue;

    public override void ApplyEffect(BattleUnit target, BuffInstance buffInstance)
    {
        // Stays 0 when NeedBuffValue is false, and multiplying by the layers keeps it 0.
        SuperNumber modifyValue = 0;
        if (NeedBuffValue)
        {
            if (buffInstance.BuffType == BuffType.PeriodicEffectBuff)
            {
                modifyValue = (buffInstance as PeriodicBuffInstance).GetModifyValue();

                // A periodic buff with no positive value casts nothing.
                if (modifyValue <= 0)
                {
                    return;
                }
            }

            if (buffInstance.BuffType == BuffType.DmgChargeBuff)
            {
                //增伤Buff根据增加伤害量释放技能
                modifyValue = (buffInstance as DmgChargeBuffInstance).GetModifyValue();
            }

            // A zero value becomes 1, so the cast then scales with layers alone.
            if (modifyValue == 0)
            {
                modifyValue = 1;
            }
        }

        // For example, a periodic value of 20 on 3 layers passes 60 to the cast.
        modifyValue *= buffInstance.Layer;

        SkillInstance skillInstance = new SkillInstance(AutoCastSkillID, buffInstance.BuffLevel, SkillType.BuffEffect);

        if (buffInstance.AddBuffSkill != null)
        {
            skillInstance.CopySupportGems(buffInstance.AddBuffSkill);
            skillInstance.IsAutoRelease = buffInstance.AddBuffSkill.IsAutoRelease;

        }

        // The skill instance is built first, but nothing is cast without a target.
        if(target == null)
        {
            return;
        }

        this.GetSystem<BattleManageSystem>().CastSkill(
            buffInstance.Caster, target.BattlePosition,skillInstance, modifyValue);
    }
}
