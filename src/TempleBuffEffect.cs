/*
 * Runs temple buff effects when a buff applies. Each effect reads the buff's caster and source
 * skill and hands the work to TempleSkillEffect helpers: an infusion shock scaled by power layers,
 * passing a stun link to a splash neighbour, or an explosion sized by the hits counted during
 * Shield Descent. The effect is skipped without a target or a buff caster.
 */
using System.Linq;
using QFramework;

[System.Serializable]
public class TempleBuffEffect : BuffEffect
{
    public TempleBuffEffectType EffectType;

    public override void ApplyEffect(BattleUnit target, BuffInstance buffInstance)
    {
        if (target == null || buffInstance?.Caster == null)
            return;

        BattleManageSystem battle = this.GetSystem<BattleManageSystem>();
        BuffSystem buffs = this.GetSystem<BuffSystem>();

        switch (EffectType)
        {
            case TempleBuffEffectType.InfusionShock:
                // Power layers are capped at 10 here, which matches the cap inside
                // GetInfusionDamage.
                int power = UnityEngine.Mathf.Min(buffInstance.Caster.UnitBuffs.GetBuffLayer(BuffDB.TempleHolyInfusionPower), 10);
                TempleSkillEffect.CastHelper(buffInstance.Caster, target, buffInstance.AddBuffSkill, SkillDB.TempleHolyInfusionShock,
                    TempleSkillEffect.GetInfusionDamage(buffInstance.Caster.UnitStats, buffInstance.AddBuffSkill.RealLevel, power));
                break;
            case TempleBuffEffectType.TransferStunLink:
                // The link moves only while the target is stunned. It goes to the first alive
                // splash neighbour that does not already carry it, for the buff's remaining
                // duration but at least 1 second.
                if (target.UnitBuffs.HasBuff(BuffDB.StunBuff))
                {
                    BattleUnit next = battle.GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Splash, 1)
                        .FirstOrDefault(unit => unit != null && unit.IsAlive && !unit.UnitBuffs.HasBuff(BuffDB.TempleStunLink));
                    if (next != null)
                        buffs.AddBuff(buffInstance.Caster, next, BuffDB.TempleStunLink, buffInstance.AddBuffSkill, UnityEngine.Mathf.Max(1f, buffInstance.CurrentDuration));
                }
                break;
            case TempleBuffEffectType.ShieldDescentEnd:
                // The hit count is read before the counter buff is removed. For example, 3 hits
                // cast one explosion worth three times GetShieldDescentDamage at a random alive
                // enemy; if there are no hits, nothing is cast.
                int hits = target.UnitBuffs.GetBuffLayer(BuffDB.TempleShieldDescentCounter);
                buffs.RemoveBuff(target, BuffDB.TempleShieldDescentCounter);
                if (hits > 0)
                    TempleSkillEffect.CastHelper(buffInstance.Caster, battle.GetRandomAliveEnemy(), buffInstance.AddBuffSkill, SkillDB.TempleShieldDescentExplosion,
                        TempleSkillEffect.GetShieldDescentDamage(buffInstance.Caster.UnitStats, buffInstance.AddBuffSkill.RealLevel) * hits);
                break;
        }
    }
}
