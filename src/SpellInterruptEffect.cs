/*
 * Interrupts the target's current skill. That skill's cooldown is set to the full configured
 * cooldown, and the unit's current skill is cleared.
 */
using QFramework;
using UnityEngine;

public class SpellInterruptEffect : SkillEffect
{
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleUnit targetUnit = targetDisplay.GetUnitInstance();

        if (targetUnit == null)
            return;

        if (targetUnit.CurSkillAtk != null)
        {
            // The skill id is read through CurSkillAtk, so the cooldown has to be set before the
            // reference is cleared on the next line.
            targetUnit.CurSkillAtk.CurrentCooldown = this.GetSystem<SkillSystem>().GetSkillConfig(targetUnit.CurSkillAtk.SkillID).Cooldown;
            targetUnit.CurSkillAtk = null;
        }
    }
}
