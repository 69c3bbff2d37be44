/*
 * Heals the target by a percent of its max HP. The percent is chosen by comparing a tick value,
 * taken from the skill's modify value, with the caster's RepairOverdriveUntil. No heal happens
 * when the tick is not positive or when either unit is missing or dead.
 */
using QFramework;
using UnityEngine;

[System.Serializable]
public class RepairDroneEffect : SkillEffect
{
    public float HealPercent = 0.05f;
    public float OverdriveHealPercent = 0.15f;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skill, int penetrateCnt = 0, int bounceCnt = 0)
        => Heal(caster, targetDisplay.GetUnitInstance(), (float)skill.ModifyVaule.ToDouble());

    public void Heal(BattleUnit caster, BattleUnit target, float tick)
    {
        if (tick <= 0f || caster == null || !caster.IsAlive || target == null || !target.IsAlive)
            return;
        // A tick at or before RepairOverdriveUntil uses the overdrive rate. For example, max HP
        // 400 heals 60 at 0.15 rather than 20 at 0.05.
        float percent = tick <= caster.RepairOverdriveUntil ? OverdriveHealPercent : HealPercent;
        this.GetSystem<BattleManageSystem>().UnitRegen(target, target.UnitStats.MaxHP * percent, ResourceType.HP);
    }
}
