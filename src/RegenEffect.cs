/*
 * Restores HP, MP or shield to either the caster or the target. The amount is a flat level-scaled
 * part, plus a level-scaled percent of the chosen resource's maximum, plus the skill's modify
 * value. An optional extra amount is added when a configured injury condition holds. The total
 * goes to the battle manager's regen for the chosen resource type. GetResource supplies the
 * maximum that the percent terms multiply.
 */
using QFramework;
using UnityEngine;

public class RegenEffect : SkillEffect
{
    public int BaseRegenAmount;
    public int RegenAmountPerLevel;
    public float PercentRegen;
    public float PercentRegenPerLevel;
    public ResourceType resourceModifyType;
    public bool IsEffectCaster;

    public bool HasAddiCondiRegen;
    [ConditionalField("HasAddiCondiRegen", true)] public AdditionalCondition AddiHealCondition;
    [ConditionalField("HasAddiCondiRegen", true)] public int AddiBaseHeal;
    [ConditionalField("HasAddiCondiRegen", true)] public float AddiHealMultiplier;
    [ConditionalField("HasAddiCondiRegen", true)] public float AddiHealMultiplierPerLevel;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleUnit targetUnit = targetDiaplay.GetUnitInstance();

        // IsEffectCaster picks who receives the regen. The injury conditions below still check the
        // target or the caster, whichever is named, not necessarily the receiver.
        BattleUnit effectUnit = IsEffectCaster ? caster : targetUnit;
        if (effectUnit == null)
            return;
        // Example: Base 10, PerLevel 5, RealLevel 2, PercentRegen 0.02, PercentRegenPerLevel 0.01
        // and max HP 1000 give 20 + 0.04·1000 = 60, plus ModifyVaule.
        SuperNumber resource = GetResource(effectUnit.UnitStats); SuperNumber regenAmount = (BaseRegenAmount + RegenAmountPerLevel * skillInstance.RealLevel) 
                        + (PercentRegen + PercentRegenPerLevel * skillInstance.RealLevel) * resource + skillInstance.ModifyVaule;

        // Only TargetInjured and CasterInjured add anything. Any other condition leaves the amount
        // unchanged. Both add the same GetAddiRegenAmount, computed from the receiver's resource.
        if (HasAddiCondiRegen)
        {
            switch (AddiHealCondition)
            {
                case AdditionalCondition.TargetInjured:
                    if (targetUnit != null && targetUnit.IsInjured())
                        regenAmount += GetAddiRegenAmount(skillInstance, resource);
                    break;
                case AdditionalCondition.CasterInjured:
                    if (caster.IsInjured())
                        regenAmount += GetAddiRegenAmount(skillInstance, resource);
                    break;
            }
        }

        this.GetSystem<BattleManageSystem>().UnitRegen(effectUnit, regenAmount, resourceModifyType);
    }

    /// <summary>
    /// Returns the maximum of the resource matching resourceModifyType. Any other type yields 0,
    /// which zeroes both percent terms.
    /// </summary>
    public SuperNumber GetResource(UnitStats unitStats)
    {
        SuperNumber resource = 0;
        switch (resourceModifyType)
        {
            case ResourceType.HP:
                resource = unitStats.MaxHP;
                break;
            case ResourceType.MP:
                resource = unitStats.MaxMP;
                break;
            case ResourceType.Shield:
                resource = unitStats.MaxShield;
                break;
        }

        return resource;
    }

    /// <summary>
    /// Uses the same formula as CastSkill's base amount, without the conditional extra.
    /// </summary>
    public SuperNumber GetRegenAmount(SkillInstance skillInstance, SuperNumber resource)
    {
        return (BaseRegenAmount + RegenAmountPerLevel * skillInstance.RealLevel) + (PercentRegen + PercentRegenPerLevel * skillInstance.RealLevel) * resource + skillInstance.ModifyVaule;
    }

    /// <summary>
    /// The flat part grows by 15% per level, compounding. For example, AddiBaseHeal 20 at RealLevel
    /// 2 gives 20·1.15² ≈ 26.45, plus the level-scaled multiplier times the resource.
    /// </summary>
    public SuperNumber GetAddiRegenAmount(SkillInstance skill, SuperNumber resource)
    {
        return AddiBaseHeal * Mathf.Pow(1.15f, (float)skill.RealLevel) + (AddiHealMultiplier + AddiHealMultiplierPerLevel * skill.RealLevel) * resource;
    }

}
