/*
 * Resolves one damaging hit of a skill against a target, then fans out into follow-up effects.
 * CastSkill builds working caster stats and derives base damage through GetBaseDamage and
 * GetUnitStats. It adds conditional extra damage, applies support-gem and battle-system scaling
 * through CalculateDamage, rolls critical, block and deflection, and hands a Damage value to
 * BattleManageSystem to finalize and settle. After settling, it launches sweep, splash and
 * explosion hits as new ExtraSkill casts through the battle system, and it can end by applying a
 * bleed buff. The serialized fields configure each instance, and player special effects and
 * support gems on the SkillInstance add to or override behaviour throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
[Serializable]
public class DealDmgEffect : SkillEffect
{
    public StatsType DmgStatsType = StatsType.AttackPower;//依赖的属性值类型
    public int BaseDamage;//基础伤害值
    public float BaseAttackPowerMultiplier;//基础攻击力系数
    public float AttackPowerMultiplierPerLevel;//每级基础攻击倍率

    /// <summary>
    /// Flat amount added to the caster's CriticalRate_Percent before the other crit modifiers and
    /// the CritRateSup scaling.
    /// </summary>
    public int CriticalRateBonus;
    /// <summary>
    /// Default answer of CantCrit. Player special effects can only switch it off for matching
    /// skills, never switch it on.
    /// </summary>
    public bool CantCirt;
    /// <summary>
    /// Marks this effect as one that deals direct damage, so code holding a SkillEffect can tell it
    /// apart from non-damaging effects.
    /// </summary>
    public override bool DealsDirectDamage => true;

    /// <summary>
    /// Base damage categories. GetDamageTypes dedupes them through a HashSet, and for player
    /// casters it may add Magical and Physical.
    /// </summary>
    public DamageType[] DamageTypes;
    /// <summary>
    /// Base elements. GetElementDamageTypes copies them into a fresh set for each call, so per-hit
    /// additions never change this array.
    /// </summary>
    public ElementDamageType[] ElementalTypes;

    /// <summary>
    /// Starting bleed chance before additions. A value of 0 or less ends CastSkill before the bleed
    /// roll unless a hybrid legendary effect forces bleed.
    /// </summary>
    public int BleedProb;
    /// <summary>
    /// Starting flags for follow-up attacks. CastSkill works on a local copy and ORs in Explode,
    /// Sweep or Splash, so this field is never changed by a cast.
    /// </summary>
    public ExtraAttackType ExtraAttackType;
    /// <summary>
    /// Number of sweep targets configured for this effect. CastSkill adds the caster's SweepCnt
    /// stat and any increments from gems or effects to it.
    /// </summary>
    [ConditionalField(nameof(ExtraAttackType), ExtraAttackType.Sweep)]
    public int SweepCnt;

    /// <summary>
    /// Everything below HasAdditionalDmg is read only when that flag is set. GetAdditionalDamage
    /// returns 0 otherwise.
    /// </summary>
    [Header("Additional Damage")]
    public bool HasAdditionalDmg;//是否拥有额外伤害
    /// <summary>
    /// Selects which check in CastSkill's additional-damage switch must pass before
    /// GetAdditionalDamage is added.
    /// </summary>
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public AdditionalCondition AdditionalDamageCondition;//额外伤害条件
    /// <summary>
    /// Scaled like BaseDamage, by 1.2 per level above 1, then multiplied by the consumed layer
    /// count for TargetHasBuff.
    /// </summary>
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public int AddiBaseDmg;//额外基础伤害
    /// <summary>
    /// Flat share of the GetUnitStats value added to additional damage at every level.
    /// </summary>
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public float AddiAPMultiplier;//额外AP系数
    /// <summary>
    /// Per-level share, grown by 1.15 per level above 1, added on top of AddiAPMultiplier.
    /// </summary>
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public float AddiAPMultiplierPerLevel;//每级额外倍率系数
    /// <summary>
    /// Added to the crit rate only when the TargetHasBuff condition passes. The other
    /// additional-damage conditions ignore it.
    /// </summary>
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public int ExtraCritChance;//效果触发额外暴击率
    /// <summary>
    /// Buff rule for TargetHasBuff: which buff to check, whether its layers are consumed, and how
    /// many layers GetCostBuffLayers requires.
    /// </summary>
    [ConditionalField(nameof(HasAdditionalDmg), true)]
    public BuffCondition BuffConditional;
    /// <summary>
    /// Only shown in the inspector for the SacrificeSummons condition, which the switch in
    /// CastSkill does not handle, so it adds no damage there.
    /// </summary>
    [ConditionalField(nameof(AdditionalDamageCondition), AdditionalCondition.SacrificeSummons)]
    public SacrificeNumType SacrificeNum;

    /// <summary>
    /// Weight on the SkillInstance's ModifyVaule in GetBaseDamage. It is added to the per-level
    /// weight times RealLevel, which grows linearly rather than exponentially.
    /// </summary>
    [Header("ModifyValueMultipliers")]
    public float BaseModifyValueMultiplier;
    public float ModifyValueMultiplierPerLevel;




    /// <summary>
    /// Resolves one hit. penetrateCnt and bounceCnt count earlier pierces or bounces of the same
    /// projectile, and each one scales damage down by the caster's penetrate or bounce percent. A
    /// dead or missing target ends the call before any system is touched. Order matters throughout:
    /// flat bonuses come before multipliers, the crit result feeds bleed and SmashSup, and
    /// damageBeforeExplode is captured before explosion gems change the direct hit.
    /// </summary>
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        // Targets are addressed by their display. The unit may already be gone or dead when a
        // delayed or chained cast arrives, hence the check below.
        BattleUnit targetUnit = targetDiaplay.GetUnitInstance();
        if (targetUnit == null || !targetUnit.IsAlive)
            return;
        BuffSystem buffSys = this.GetSystem<BuffSystem>();
        BattleManageSystem battleSys = this.GetSystem<BattleManageSystem>();
        PlayerModel playerModel = this.GetModel<PlayerModel>();



        // All temporary bonuses and the gilded crit-damage modifier are applied to this separate
        // UnitStats instance, and it is passed on to every later damage step.
        UnitStats casterStats = new UnitStats(caster.UnitStats);
        bool isPlayer = battleSys.IsPlayerCharacterUnit(caster);
        // Local copies let gems and special effects add follow-up attacks and sweep targets for
        // this cast only, without touching the serialized configuration.
        ExtraAttackType extraAttackType = ExtraAttackType;
        int sweepCnt = SweepCnt;
        if (isPlayer)
        {
            #region Battle temporary buffs
            // Temporary battle stats depend on the skill and the target, so they are added before
            // any damage is derived from casterStats.
            battleSys.AddAllTempStats(ref casterStats, skillInstance, targetUnit);
            #endregion

            #region 特殊效果前提条件处理

            // Explode is added for Ignite with IgniteExplode, or for any skill against a target
            // that counts as stunned when HitStunTargetExplode is owned.
            if ((skillInstance.SkillID == SkillDB.Ignite && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteExplode)) ||
            (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HitStunTargetExplode) && buffSys.IsStunnedForCondition(targetUnit,skillInstance,isPlayer)))
            {
                extraAttackType |= ExtraAttackType.Explode;
            }

            if (skillInstance.SkillType == SkillType.ClickAttack && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickSweep))
            {
                extraAttackType |= ExtraAttackType.Sweep;
                sweepCnt++;
            }

            // BleedSplash adds Splash to Bleed hits only when a roll with 25 passes
            // IsSuccessTrigger, so it varies from hit to hit.
            if (skillInstance.SkillID == SkillDB.Bleed && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BleedSplash)
                && this.GetUtility<Utility>().IsSuccessTrigger(25))
            {
                extraAttackType |= ExtraAttackType.Splash;
            }

            // ElementPatternEnhance needs at least 100 ElementPattern layers on the caster before
            // an active skill explodes.
            if (skillInstance.SkillType == SkillType.ActiveSkill && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementPatternEnhance) && caster.UnitBuffs.GetBuffLayer(BuffDB.ElementPattern) >= 100)
            {
                extraAttackType |= ExtraAttackType.Explode;
            }

            // For disease-tagged skills, every plague buff on the target has its modify value
            // raised to the ceiling of 1.5 times its last value. For example, 10 becomes 15 and 7
            // becomes 11, before this hit's damage is dealt.
            if (this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID).Tags.Contains(SkillTag.Disease) && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PlagueDmgEnh50))
            {
                for (int i = 0; i < targetUnit.UnitBuffs.ActiveBuffs.Count; i++)
                {
                    if (buffSys.IsPlagueBuff(targetUnit.UnitBuffs.ActiveBuffs[i].BuffSO.Config.BuffID))
                    {
                        PeriodicBuffInstance buff = targetUnit.UnitBuffs.ActiveBuffs[i] as PeriodicBuffInstance;
                        buff.ChangeBuffModifyValue(Mathf.CeilToInt(buff.GetLastModifyValue() * 0.5f));
                    }
                }
            }

            if (skillInstance.SkillID == SkillDB.BlazingSpear && caster.UnitBuffs.HasBuff(BuffDB.RageBuff))
            {
                extraAttackType |= ExtraAttackType.Explode;
            }

            #endregion
        }



        // SweepSup applies to any caster, not just the player. It also cuts direct damage by 0.9
        // in CalculateSupportGemEffect.
        if (skillInstance.ContainsSupportGem(SupportGemDB.SweepSup))
        {
            extraAttackType |= ExtraAttackType.Sweep;
            sweepCnt++;
        }

        // Must run before GetBaseDamage, because it changes casterStats, which GetUnitStats reads
        // for the attack-power term.
        if (isPlayer)
            this.GetSystem<CareerTalentSystem>().ConvertAttackPower(casterStats, skillInstance);

        // Holds the raw base damage. For IceBurstConversionSup, the first base value seen per
        // target is stored in the gem state and never overwritten by later hits.
        SuperNumber damageValue = GetBaseDamage(casterStats, skillInstance, isPlayer);
        if (skillInstance.ContainsSupportGem(SupportGemDB.IceBurstConversionSup) && !SupportGemExpansion.State(skillInstance).BaseHits.ContainsKey(targetUnit))
            SupportGemExpansion.State(skillInstance).BaseHits[targetUnit] = damageValue;
        if (isPlayer && skillInstance.SkillType == SkillType.ActiveSkill)
        {
            // MartialAccuracyStrike with a martial monk style takes precedence at 0.35, otherwise
            // MonkAccuracyStrike gives 0.10. For example, 200 Accuracy adds 70 or 20 flat damage.
            float accuracyBonusRate = playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialAccuracyStrike) && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle() ? 0.35f
                : playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkAccuracyStrike) ? 0.10f
                : 0f;
            damageValue += casterStats.GetStatsValue(StatsType.Accuracy) * accuracyBonusRate;
        }

        // The crit rate is kept as a percent-style number and built up additively, then scaled.
        // For example, 20 from stats plus a CriticalRateBonus of 5 gives 25.
        float criticalRate = casterStats.GetStatsValue(StatsType.CriticalRate_Percent) + CriticalRateBonus;

        #region 额外伤害

        if (HasAdditionalDmg)
        {
            // Each case adds GetAdditionalDamage only when its condition holds. SacrificeSummons
            // has no case, so it adds nothing here.
            switch (AdditionalDamageCondition)
            {
                case AdditionalCondition.TargetHasBuff:
                    {
                        // The required layer count: every layer currently on the target for All, 1
                        // for Single, or LayerCnt for Multi.
                        int bufflayer = GetCostBuffLayers(targetUnit);
                        // The bonus is skipped when the target has fewer layers than required. A
                        // stun condition still passes without enough layers if
                        // IsStunnedForCondition says the target counts as stunned. Layers are read
                        // as real buff layers when they are consumed, and as condition layers
                        // otherwise.
                        if ((BuffConditional.IsCostBuffLayer ? targetUnit.UnitBuffs.GetBuffLayer(BuffConditional.BuffID) : targetUnit.UnitBuffs.GetConditionLayer(BuffConditional.BuffID))
                        < bufflayer && (BuffConditional.BuffID != BuffDB.StunBuff || !buffSys.IsStunnedForCondition(targetUnit,skillInstance,isPlayer)))
                            break;

                        // The additional damage is multiplied by the required layer count. For
                        // example, Multi with LayerCnt 3 gives three times the single-layer bonus.
                        damageValue += GetAdditionalDamage(casterStats, skillInstance, bufflayer);
                        if (BuffConditional.IsCostBuffLayer)
                            buffSys.RemoveBuffLayers(targetUnit, BuffConditional.BuffID, bufflayer, targetUnit == caster ? skillInstance : null);
                        criticalRate += ExtraCritChance;

                    }
                    break;
                case AdditionalCondition.CasterInjured:
                    if (!caster.IsInjured())
                        break;
                    damageValue += GetAdditionalDamage(casterStats, skillInstance);
                    break;
                case AdditionalCondition.TargetInjured:
                    if (!targetUnit.IsInjured())
                        break;
                    damageValue += GetAdditionalDamage(casterStats, skillInstance);
                    break;
                case AdditionalCondition.InSolo:
                    // The player-character check is repeated here because isPlayer is not used in
                    // this case. An enemy caster never gets the Solo bonus.
                    if (!(battleSys.IsPlayerCharacterUnit(caster) && playerModel.AddedConditionStats.Contains(StatsConditionType.Solo)))
                        break;
                    damageValue += GetAdditionalDamage(casterStats, skillInstance);
                    break;

            }
        }


        #endregion



        // Built once per hit and reused by CalculateDamage, the Ascetic and Artificer multipliers,
        // the value-blast check and the Damage object, so all of them see the same element set.
        HashSet<ElementDamageType> elementTypes = GetElementDamageTypes(isPlayer, skillInstance);
        if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementCycle))
            elementTypes = battleSys.ApplyElementCycle(elementTypes);
        // Applies the support-gem multipliers, then the battle system's damage scaling, to the
        // base plus all flat bonuses.
        CalculateDamage(casterStats, skillInstance, ref damageValue, isPlayer, elementTypes);




        // Career talents may change both the damage and the crit rate by reference before the crit
        // rate is finalized below.
        this.GetSystem<CareerTalentSystem>().PrepareDamage(caster, targetUnit, skillInstance, ref damageValue, ref criticalRate, sweepCnt, casterStats);

        bool critical = false;
        if (isPlayer && skillInstance.SkillType == SkillType.ActiveSkill && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistPrecisionBlock))
        {
            BattleStatsModel battleStatsModel = this.GetModel<BattleStatsModel>();
            criticalRate += battleStatsModel.ConsumeDuelistPrecisionBlockBonus(Time.time);
        }

        // BleedCrit adds a flat 25 to Bleed's rate here, and CantCrit also lets Bleed crit under
        // the same effect.
        if (skillInstance.SkillID == SkillDB.Bleed && isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BleedCrit))
        {
            criticalRate += 25;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.CritRateSup))
        {
            // Scales everything added so far. For example, a rate of 45 becomes 63. Only the flat
            // adjustments above are included.
            criticalRate *= 1.4f;
        }
        // LockCirt pins the rate at 3. Otherwise ProjPenCrit raises it by 1.15 for each
        // penetration, for example 63 × 1.15² ≈ 83.3 after two pierces.
        criticalRate = GetActualCriticalRate(criticalRate, isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LockCirt),
        isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjPenCrit) ? penetrateCnt : 0);

        // When CantCrit is true, critical stays false and none of the forced-crit effects below
        // can set it.
        if (!CantCrit(isPlayer, skillInstance))
        {
            bool steadyCritical = isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SteadyCritical);
            // SteadyCritical uses the battle system's own roll. Otherwise the rate is rounded up
            // to an integer, so 83.3 is passed as 84.
            critical = steadyCritical ? battleSys.RollSteadyCritical(criticalRate) : this.GetUtility<Utility>().IsSuccessTrigger(Mathf.CeilToInt(criticalRate));

            // ThunderTwiceCrit gives a second, independent roll on a miss against a Thunder-buffed
            // target. It is not used together with SteadyCritical.
            if (!critical && targetUnit.UnitBuffs.HasBuff(BuffDB.ThunderBuff) && isPlayer && !steadyCritical && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThunderTwiceCrit))
            {
                critical = this.GetUtility<Utility>().IsSuccessTrigger(Mathf.CeilToInt(criticalRate));
            }

            // Disease-tagged skills, Gladiator block counters and every eighth monk strike as
            // judged by BattleStatsModel force a crit whatever the roll.
            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DiseaseCrit) && this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID).Tags.Contains(SkillTag.Disease))
            {
                critical = true;
            }

            if (isPlayer && skillInstance.GladiatorBlockCounter)
            {
                critical = true;
            }

            if (isPlayer && skillInstance.SkillType == SkillType.ActiveSkill &&
                ((playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialCombo) && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle()) ||
                 playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkEighthStrike)))
            {
                if (this.GetModel<BattleStatsModel>().IsMonkEighthHit(targetUnit, Time.time))
                    critical = true;
            }
        }

        // A crit with SmashSup immediately casts a level-1 SmashStun at the target, before this
        // hit's damage is settled.
        if (skillInstance.ContainsSupportGem(SupportGemDB.SmashSup) && critical)
        {
            battleSys.CastSkill(caster, targetUnit.BattlePosition, new SkillInstance(SkillDB.SmashStun, 1, SkillType.ExtraSkill, skillInstance.IsAutoRelease));
        }

        // By default only normal attacks can be blocked. The checks below look at effects owned by
        // the player when the player character is the one being hit.
        bool isBlockable = false;
        if (skillInstance.SkillType == SkillType.NormalAttack)
            isBlockable = true;

        if (battleSys.IsPlayerCharacterUnit(targetUnit))
        {
            if (skillInstance.SkillType == SkillType.ActiveSkill && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockSkill))
            {
                isBlockable = true;
            }

            // NoBlock is checked last, so it overrides BlockSkill.
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoBlock))
            {
                isBlockable = false;
            }
        }




        bool blockSuccess = false;
        // Block and deflection roll against the target's own UnitStats, not against any temporary
        // stats.
        if (isBlockable && this.GetUtility<Utility>().IsSuccessTrigger(targetUnit.UnitStats.GetStatsValue(StatsType.BlockRate_Percent)))
        {
            blockSuccess = true;
        }

        bool deflectionSuccess = false;
        // Deflection can apply to every skill type except BuffEffect, unlike block.
        if (skillInstance.SkillType != SkillType.BuffEffect && this.GetUtility<Utility>().IsSuccessTrigger(targetUnit.UnitStats.GetStatsValue(StatsType.DeflectionRate_Percent)))
        {
            deflectionSuccess = true;
        }

        if (penetrateCnt > 0 && !skillInstance.ContainsSupportGem(SupportGemDB.FullPenetrationSup))
        {
            // Each prior pierce multiplies by the penetrate percent. For example, 80% with
            // penetrateCnt 2 gives 0.8² = 0.64. FullPenetrationSup skips this loss.
            damageValue *= Mathf.Pow(casterStats.GetStatsValue(StatsType.PenetrateDmg_Percent) * 0.01f, penetrateCnt);
        }

        if (bounceCnt > 0)
        {
            // Same rule for bounces. For example, 50% after 3 bounces leaves 0.125 of the damage.
            damageValue *= Mathf.Pow(casterStats.GetStatsValue(StatsType.BounceDmg_Percent) * 0.01f, bounceCnt);
        }

        damageValue *= AsceticSkillEffect.DamageMultiplier(caster, targetUnit, skillInstance, elementTypes);
        damageValue *= ArtificerSkillEffect.DamageMultiplier(targetUnit, elementTypes);

        bool alchemistValueBlast = isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AlchemistValueBlast);
        // Value blast needs at least one element on the hit and scales with the sell value of
        // equipped items. alchemistValueBlast selects the Alchemist variant of the formula.
        if (isPlayer && elementTypes.Count > 0 &&
            (alchemistValueBlast ||
             playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PolymathValueBlast)))
        {
            damageValue *= ItemManageSystem.EquipmentValueDamageMultiplier(
                this.GetSystem<ItemManageSystem>().GetEquippedSellValue(),
                casterStats.GetStatsValue(StatsType.EquipmentValueCapBonus),
                alchemistValueBlast);
        }

        if (isPlayer && (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PolymathGildedStrike) ||
                         playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AlchemistGildedStrike)))
        {
            BattleStatsModel battleStatsModel = this.GetModel<BattleStatsModel>();
            bool alchemistGildedStrike = playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AlchemistGildedStrike);
            damageValue *= battleStatsModel.GildedDamageMultiplier(
                alchemistGildedStrike,
                casterStats.GetStatsValue(StatsType.GildedBonus_PercentPerHundred));
            // The gilded crit-damage bonus is added to casterStats. It therefore affects the crit
            // scaling read below and inside CalculateFinalDamage, but only after 500 gold has been
            // gained this battle.
            if (alchemistGildedStrike && battleStatsModel.GoldGainedThisBattle >= 500)
                casterStats.ApplyStatsModifier(new StatsModifier(StatsType.CriticalDmg_Percent, battleStatsModel.GildedCriticalDamageBonus(), ModifierType.Increase));
        }

        if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterArmorBreak))
        {
        HashSet<StatsConditionType> fighterWeaponConditions = this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions();

            // The spear bonus needs a spear equipped and either an actual pierce on this hit or a
            // skill tagged Penetrate.
            if (System.Linq.Enumerable.Contains(fighterWeaponConditions, StatsConditionType.EquipSpear) &&
                (penetrateCnt > 0 || this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID).Tags.Contains(SkillTag.Penetrate)))
            {
                // Each SpearArmorBreak layer on the target adds 15%. For example, 4 layers
                // multiply by 1.6.
                damageValue *= 1f + 0.15f * targetUnit.UnitBuffs.GetBuffLayer(BuffDB.SpearArmorBreak);
            }
        }

        if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialInsight) &&
            this.GetSystem<ItemManageSystem>().IsMartialMonkStyle() &&
            targetUnit.UnitBuffs.HasBuff(BuffDB.StunBuff))
        {
            damageValue *= 1.3f;
        }

        // A flat bonus added after all multipliers above, so none of them scale it.
        if (isPlayer)
            damageValue += AsceticSkillEffect.AccuracyBonus(caster, skillInstance);

        //计算extra damage
        if (isPlayer)
        {
            if (skillInstance.SkillType == SkillType.ActiveSkill)
            {
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OmniarchAttributeConversion) ||
                    playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PolymathAttributeConversion))
                {
                    bool omniarch = playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OmniarchAttributeConversion);
                    // GetDamageTypes can roll PhysicAsMagic anew on each call, so this array and
                    // the one given to Damage below come from separate calls.
                    DamageType[] damageTypes = GetDamageTypes(isPlayer, skillInstance);
                    // The Physical and Magical conversions stack when a hit is both. Only the
                    // strength conversion takes the extra StrengthConversionBonus_Percent.
                    if (damageTypes.Contains(DamageType.Physical))
                        damageValue += BattleStatsModel.AttributeConversionDamage(casterStats.GetStatsValue(StatsType.Strength), omniarch, casterStats.GetStatsValue(StatsType.StrengthConversionBonus_Percent));
                    if (damageTypes.Contains(DamageType.Magical))
                        damageValue += BattleStatsModel.AttributeConversionDamage(casterStats.GetStatsValue(StatsType.Intelligence), omniarch);
                }
            }
        }

        //造成伤害
        bool useFireMultiplier = elementTypes.Contains(ElementDamageType.Fire);
        
        // useFireMultiplier was taken before the Fire additions below, so Fire added by
        // BaseAtkAsFire or FlameSkin does not set it.
        Damage damage = new Damage(elementTypes, GetDamageTypes(isPlayer, skillInstance), damageValue, critical, blockSuccess,deflectionSuccess);
        if (battleSys.IsPlayerCharacterUnit(targetUnit) && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkAsFire)
            && skillInstance.SkillType == SkillType.ActiveSkill && targetUnit.UnitBuffs.HasBuff(BuffDB.Ignite))
        {
            damage.ElementDamageTypes.Add(ElementDamageType.Fire);
        }

        if (targetUnit.UnitBuffs.HasBuff(BuffDB.FlameSkin))
        {
            damage.ElementDamageTypes.Add(ElementDamageType.Fire);
        }

        // A snapshot for SupportGemExpansion.AfterHit: the pre-finalization value times
        // ExtraDmgMultiplier, scaled by CriticalDmg_Percent on a crit. For example, 1000 × 1 on a
        // crit at 150% gives 1500.
        SuperNumber hitInstanceBeforeExtraDmg = damage.DamageValue * skillInstance.ExtraDmgMultiplier;
        if (damage.IsCritical)
        {
            hitInstanceBeforeExtraDmg *= casterStats.GetStatsValue(StatsType.CriticalDmg_Percent) * 0.01f;
        }
        // Finalizes damage by reference. Every later multiplier and every follow-up attack works
        // from the finalized value.
        battleSys.CalculateFinalDamage(caster, casterStats, targetUnit, skillInstance, ref damage, skillInstance.ExtraDmgMultiplier, useFireMultiplier);

        // The Snake form multiplies the finalized damage by 1.5 against a target that counts as
        // stunned. The crane and dodge multipliers below come from BattleStatsModel using the
        // current time.
        if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialForms) &&
            this.GetSystem<ItemManageSystem>().IsMartialMonkStyle() &&
            this.GetModel<BattleStatsModel>().CurrentMonkForm == MonkForm.Snake &&
            buffSys.IsStunnedForCondition(targetUnit, skillInstance, true))
        {
            damage.DamageValue *= 1.5f;
        }

        if (isPlayer && skillInstance.SkillType == SkillType.ActiveSkill && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialForms) &&
            this.GetSystem<ItemManageSystem>().IsMartialMonkStyle())
        {
            damage.DamageValue *= this.GetModel<BattleStatsModel>().ConsumeMonkCraneStrike(Time.time);
        }

        if (isPlayer && skillInstance.SkillType == SkillType.ActiveSkill && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkDodgeStrike))
        {
            damage.DamageValue *= this.GetModel<BattleStatsModel>().ConsumeMonkDodgeStrike(Time.time);
        }

        // Captured before DirectedExplosionSup doubles or ReverseExplosionSup zeroes the direct
        // hit, so explosion damage is based on the unmodified value.
        SuperNumber damageBeforeExplode = damage.DamageValue;
        if ((extraAttackType & ExtraAttackType.Explode) != 0)
        {
            if (skillInstance.ContainsSupportGem(SupportGemDB.DirectedExplosionSup))
            {
                damage.DamageValue *= 2;
            }

            if (skillInstance.ContainsSupportGem(SupportGemDB.ReverseExplosionSup))
            {
                damage.DamageValue = 0;
            }
        }

        // Settles the direct hit first. Block reactions, plague spread and follow-up attacks all
        // happen after it.
        battleSys.SettleUnitDamage(caster, targetUnit, skillInstance, damage, casterStats);
        SupportGemExpansion.AfterHit(caster,targetUnit,skillInstance,damage,hitInstanceBeforeExtraDmg);

        if (blockSuccess)
        {
            //防御时触发串剑被动
            buffSys.TriggerBuffEvent(targetUnit, caster, EventBuffTriggerType.Block);

            BattleStatsModel battleStatsModel = this.GetModel<BattleStatsModel>();
            // Linzhenyidai counters with the main-hand skill at most once every 0.5 seconds, and
            // only while the blocking target is still alive.
            if (targetUnit.IsAlive && targetUnit.UnitBuffs.HasBuff(BuffDB.Linzhenyidai) && Time.time >= battleStatsModel.LinzhenyidaiReadyTime)
            {
                battleStatsModel.LinzhenyidaiReadyTime = Time.time + 0.5f;
                battleSys.CastSkill(targetUnit, caster.BattlePosition, this.GetSystem<SkillSystem>().GetMainHandSkillInstance());
            }
        }

        //判断腐化瘟疫是否要传播
        if (targetUnit.UnitBuffs.HasBuff(BuffDB.RotPlague) && skillInstance.SkillID == SkillDB.RotPlagueStrike)
        {
            // RotPlague spreads to a random nearby unit. The new cast is owned by the buff's
            // original caster at the level of the skill that applied the buff.
            BattleUnit randomUnit = battleSys.GetRandomUnitFormRoundUnits(targetUnit.BattlePosition);
            if (randomUnit != null)
            {
                PeriodicBuffInstance buff = targetUnit.UnitBuffs.GetBuffInstance(BuffDB.RotPlague) as PeriodicBuffInstance;
                battleSys.CastSkill(buff.Caster, randomUnit.BattlePosition, new SkillInstance(SkillDB.RotPlague, buff.AddBuffSkill.Level, SkillType.BuffEffect, skillInstance.IsAutoRelease));
            }
        }

        // TryGladiatorSweep may raise sweepCnt by reference and, when it returns true, enables
        // Sweep even if nothing else did.
        if (isPlayer && this.GetSystem<CareerTalentSystem>().TryGladiatorSweep(caster, targetUnit, skillInstance, ref sweepCnt))
        {
            extraAttackType |= ExtraAttackType.Sweep;
        }

        //扫射
        if ((extraAttackType & ExtraAttackType.Sweep) != 0)
        {
            // The target count is the local sweepCnt plus the caster's SweepCnt stat. Empty or
            // dead slots are skipped unless NoWasteSweep refills them.
            BattleUnit[] extraTargets = battleSys.GetExtraAttackTargets(targetUnit.BattlePosition, ExtraAttackType.Sweep, sweepCnt + casterStats.GetStatsValue(StatsType.SweepCnt));
            // Sweep damage is a percentage of the finalized direct hit. SweepDmgEnh150 multiplies
            // it by 2.5, for example 1000 × 40% = 400, then 1000.
            SuperNumber extraDmg = damage.DamageValue * casterStats.GetStatsValue(StatsType.SweepDmg_Percent) * 0.01f;
            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SweepDmgEnh150))
            {
                extraDmg *= 2.5f;
            }

            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoWasteSweep))
            {
                for (int i = 0; i < extraTargets.Length; i++)
                {
                    if (extraTargets[i] == null || !extraTargets[i].IsAlive)
                    {
                        // NoWasteSweep replaces each null or dead slot with a random alive enemy,
                        // so the same unit can be picked more than once.
                        extraTargets[i] = battleSys.GetRandomAliveEnemy();
                    }
                }
            }

            bool hitAnyExtraTarget = false;
            for (int i = 0; i < extraTargets.Length; i++)
            {
                if (extraTargets[i] != null && extraTargets[i].IsAlive)
                {
                    float sweepMultiplier = isPlayer ? this.GetSystem<CareerTalentSystem>().SweepDamageMultiplier(extraTargets[i]) : 1f;
                    battleSys.CastSkill(caster, extraTargets[i].BattlePosition, new SkillInstance(SkillDB.Sweep, 1, SkillType.ExtraSkill, skillInstance.IsAutoRelease), extraDmg * sweepMultiplier);
                    hitAnyExtraTarget = true;
                }
            }

            // With NoOtherSweep, the sweep falls back to the main target itself when no extra
            // target was hit.
            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoOtherSweep) && !hitAnyExtraTarget)
            {
                float sweepMultiplier = isPlayer ? this.GetSystem<CareerTalentSystem>().SweepDamageMultiplier(targetUnit) : 1f;
                battleSys.CastSkill(caster, targetUnit.BattlePosition, new SkillInstance(SkillDB.Sweep, 1, SkillType.ExtraSkill, skillInstance.IsAutoRelease), extraDmg * sweepMultiplier);
            }
        }

        //溅射

        bool dualSweepSplash = isPlayer &&
            skillInstance.SkillType == SkillType.ActiveSkill &&
            (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistDualSplash) ||
             playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.GladiatorDualSplash)) &&
            this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(StatsConditionType.DualWield);
        // Dual splash needs an active skill, a dual-wield weapon condition, and either the Duelist
        // effect or, for the Gladiator effect, swords in both of the first two equipment slots.
        bool gladiatorDualSwords = false;
        if (dualSweepSplash && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.GladiatorDualSplash))
        {
            InventorySlot[] equipmentSlots = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Equipment, 0).Slots;
            // An empty slot or a non-equipment item yields null through ?., which never equals
            // Weapon_Sword, so the check fails.
            gladiatorDualSwords =
                (equipmentSlots[0].Item as Equipment)?.EquipmentType == EquipmentType.Weapon_Sword &&
                (equipmentSlots[1].Item as Equipment)?.EquipmentType == EquipmentType.Weapon_Sword;
        }
        // Gladiator dual splash alone is dropped unless both weapons are swords. Duelist dual
        // splash needs no sword check.
        dualSweepSplash = dualSweepSplash &&
            (gladiatorDualSwords || playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistDualSplash));
        // RecordDuelistDanceHit is called only when dual splash and DuelistSwordDance both apply.
        // A count of 3 later widens splash by one and each count adds 5% splash damage.
        int duelistDanceHits = dualSweepSplash && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistSwordDance) ?
            this.GetModel<BattleStatsModel>().RecordDuelistDanceHit(targetUnit) : 0;

        // The crit-splash test is skipped for Thorns and SweepDealIceMagDmg. Dual splash, the
        // Splash flag, click-stun splash and ReleaseAnger splash each trigger splash on their own.
        if (dualSweepSplash || (extraAttackType & ExtraAttackType.Splash) != 0 || battleSys.IsClickStunUnitSplash(caster, targetUnit, skillInstance)
            || (skillInstance.SkillID != SkillDB.Thorns && skillInstance.SkillID != SkillDB.SweepDealIceMagDmg && battleSys.IsCritSplash(caster, damage) || IsReleaseAngerSplash(skillInstance)))
        {
            // Two swords start the range at 2, otherwise 1, plus the SplashRange stat. For
            // example, dual swords, 0 stat, a third dance hit and SplashSup give 4.
            int splashRange = (gladiatorDualSwords ? 2 : 1) + casterStats.GetStatsValue(StatsType.SplashRange);
            if (duelistDanceHits == 3)
                splashRange++;
            if (skillInstance.ContainsSupportGem(SupportGemDB.SplashSup))
            {
                splashRange++;
            }

            BattleUnit[] extraTargets = battleSys.GetExtraAttackTargets(targetUnit.BattlePosition, ExtraAttackType.Splash, splashRange);
            // Dual splash uses a fixed 0.7 with two swords or 0.35 otherwise, ignoring
            // SplashDmg_Percent. For example, 1000 with two dance hits gives 700 × 1.1 = 770.
            SuperNumber extraDmg = damage.DamageValue * (dualSweepSplash ? gladiatorDualSwords ? 0.7f : 0.35f : casterStats.GetStatsValue(StatsType.SplashDmg_Percent) * 0.01f);
            if (duelistDanceHits > 0)
                extraDmg *= 1f + duelistDanceHits * 0.05f;

            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DoubleStunSplashDmg) && buffSys.IsStunnedForCondition(targetUnit,skillInstance,isPlayer))
                extraDmg *= 2;


            int extraSkillID = SkillDB.Splash;
            // SweepDealIceMagDmg swaps the splash skill ID for every splash target, so those hits
            // resolve as that skill instead of Splash.
            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SweepDealIceMagDmg))
            {
                extraSkillID = SkillDB.SweepDealIceMagDmg;
            }
            for (int i = 0; i < extraTargets.Length; i++)
            {
                if (extraTargets[i] != null && extraTargets[i].IsAlive)
                {
                    battleSys.CastSkill(caster, extraTargets[i].BattlePosition, new SkillInstance(extraSkillID, 1, SkillType.ExtraSkill, skillInstance.IsAutoRelease), extraDmg);
                }
            }
        }
        //爆炸

        if ((extraAttackType & ExtraAttackType.Explode) != 0)
        {

            // A base range of 1 plus the ExplodeRange stat. ExlodeRangeSup adds one, and
            // DirectedExplosionSup removes one with a floor of 0.
            int explodeRange = 1 + casterStats.GetStatsValue(StatsType.ExplodeRange);

            if (skillInstance.ContainsSupportGem(SupportGemDB.ExlodeRangeSup))
            {
                explodeRange++;
            }

            if (skillInstance.ContainsSupportGem(SupportGemDB.DirectedExplosionSup))
            {
                explodeRange = Mathf.Max(0, explodeRange - 1);
            }

            BattleUnit[] extraTargets = battleSys.GetExtraAttackTargets(targetUnit.BattlePosition, ExtraAttackType.Explode, explodeRange);
            // Based on damageBeforeExplode, so ReverseExplosionSup can zero the direct hit while
            // the explosion takes 2.2 times the normal share.
            SuperNumber extraDmg = damageBeforeExplode * casterStats.GetStatsValue(StatsType.ExplodeDmg_Percent) * 0.01f;

            if (skillInstance.ContainsSupportGem(SupportGemDB.ReverseExplosionSup))
            {
                extraDmg *= 2.2f;
            }

            if (skillInstance.ContainsSupportGem(SupportGemDB.ShrapnelSup))
            {
                extraDmg *= 2;
            }

            if (isPlayer && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExplodeDmgEnh50))
            {
                // ExplodeDmgEnh50 compounds 1.5 for each live target in range. For example, 3 live
                // targets multiply by 3.375, and 0 leaves the damage unchanged.
                int hitCount = 0;
                for (int i = 0; i < extraTargets.Length; i++)
                {
                    if (extraTargets[i] != null && extraTargets[i].IsAlive)
                    {
                        hitCount++;
                    }
                }
                extraDmg *= Mathf.Pow(1.5f, hitCount);
            }

            for (int i = 0; i < extraTargets.Length; i++)
            {
                if (extraTargets[i] != null && extraTargets[i].IsAlive)
                {
                    battleSys.CastSkill(caster, extraTargets[i].BattlePosition, new SkillInstance(SkillDB.Explode, 1, SkillType.ExtraSkill, skillInstance.IsAutoRelease), extraDmg);
                }
            }

            // The ExplodeTarget buff event fires whenever Explode was set, even when no extra
            // target was alive.
            buffSys.TriggerBuffEvent(caster, targetUnit, EventBuffTriggerType.ExplodeTarget);
        }




        int finalBleedProb = BleedProb;

        // A hybrid legendary effect can force bleed, which skips both the zero-chance exit and the
        // roll below.
        bool hybridBleed = HybridLegendaryEffects.ForcesBleed(caster, skillInstance, damage);
        if (skillInstance.SkillType == SkillType.ActiveSkill)
        {
            finalBleedProb += casterStats.GetStatsValue(StatsType.BaseAtkBleedRate_Percent);
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.BleedSup))
        {
            finalBleedProb += 50;
        }

        if (isPlayer && skillInstance.SkillID == SkillDB.BloodBullet && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BloodBulletEnhance))
        {
            finalBleedProb += 100;
        }
        // This pet check reads the player's effects without isPlayer, because the caster here is
        // the player's pet.
        if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetSkillBleed) && caster.UnitType == BattleUnitType.PlayerPet && skillInstance.SkillType == SkillType.ActiveSkill)
        {
            finalBleedProb += 100;
        }

        if (caster.UnitBuffs.HasBuff(BuffDB.BlademailThorn) && skillInstance.SkillID == SkillDB.Thorns)
        {
            finalBleedProb += 25;
        }

        if (isPlayer && skillInstance.SkillID == SkillDB.Qiangtiaosifang && caster.UnitBuffs.HasBuff(BuffDB.KeenEyeBuff))
        {
            finalBleedProb += 50;
        }

        if (isPlayer && skillInstance.SkillID == SkillDB.PiercingSpear && targetUnit.UnitBuffs.HasBuff(BuffDB.CompleteArmorBreak))
        {
            finalBleedProb += 100;
        }

        // LaceratedWoundSup always ends the method here, even when bleed is forced, so no bleed
        // buff is added by this path.
        if ((!hybridBleed && finalBleedProb <= 0) || skillInstance.ContainsSupportGem(SupportGemDB.LaceratedWoundSup)) return;

        // BleedRate_Percent scales the summed chance, rounded up. For example, 20 + 50 = 70 with a
        // 30% bonus becomes ceil(91.0) = 91.
        finalBleedProb = Mathf.CeilToInt(finalBleedProb * (1 + casterStats.GetStatsValue(StatsType.BleedRate_Percent) * 0.01f));


        if (hybridBleed || this.GetUtility<Utility>().IsSuccessTrigger(finalBleedProb))
        {
            // The bleed's stored value is 60% of the finalized hit scaled by BleedDmg_Percent. For
            // example, 1000 at 100% gives 600, or 1200 with MoreBleedDmg.
            SuperNumber bleedDamageValue = 0.6f * damage.DamageValue * casterStats.GetStatsValue(StatsType.BleedDmg_Percent) * 0.01f;
            if (isPlayer)
            {
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MoreBleedDmg))
                    bleedDamageValue *= 2;
                if (skillInstance.SkillID != SkillDB.Thorns && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritBleedDouble) && critical)
                    bleedDamageValue *= 2;
            }

            if (skillInstance.ContainsSupportGem(SupportGemDB.CompoundSup))
            {
                if (targetUnit.UnitBuffs.HasBuff(BuffDB.PoisonBuff))
                {
                    bleedDamageValue *= 1.2f;
                }
            }

            if (skillInstance.ContainsSupportGem(SupportGemDB.AbuseSup))
            {
                bleedDamageValue *= 2;
            }

            if (isPlayer && caster.UnitBuffs.HasBuff(BuffDB.RageBuff))
            {
                SkillInstance releaseAngerBleedSkill = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.RageBleed);
                if (releaseAngerBleedSkill != null)
                {
                    float researchMultiplier = releaseAngerBleedSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                    // Each Rage layer adds 0.02 plus 0.002 per RageBleed level. For example, 10
                    // layers at level 5 give 1.3, or 1.33 with ResearchSup.
                    bleedDamageValue *= 1f + caster.UnitBuffs.GetBuffLayer(BuffDB.RageBuff) *
                        (0.02f + 0.002f * releaseAngerBleedSkill.RealLevel) * researchMultiplier;
                }
            }

            // The bleed buff's modify value is the bleed damage rounded up to an int.
            buffSys.AddBuff(caster, targetUnit, BuffDB.BleedBuff, skillInstance, buffmodifiedValue: bleedDamageValue.CeilToInt());
        }


    }

    /// <summary>
    /// Shared damage-scaling step: support-gem multipliers first, then BattleManageSystem's
    /// scaling. When no element set is passed, one is built here, and GetDamageTypes is always
    /// called anew.
    /// </summary>
    public void CalculateDamage(UnitStats casterStats, SkillInstance skillInstance, ref SuperNumber damageValue, bool isPlayer, HashSet<ElementDamageType> elementDamageTypes = null)
    {
        CalculateSupportGemEffect(skillInstance, ref damageValue);
        this.GetSystem<BattleManageSystem>().CalculateDamage(casterStats, skillInstance,
        elementDamageTypes ?? GetElementDamageTypes(isPlayer, skillInstance), ref damageValue, isPlayer, GetDamageTypes(isPlayer, skillInstance));
    }

    /// <summary>
    /// Sums three terms for a skill's real level L. First, BaseDamage × 1.2^(L−1). Second, the stat
    /// value × (BaseAttackPowerMultiplier + AttackPowerMultiplierPerLevel × 1.15^(L−1)). Third,
    /// ModifyVaule × (BaseModifyValueMultiplier + L × ModifyValueMultiplierPerLevel). For example,
    /// base 100, stat 50, multipliers 1 and 0.1, at L = 3 gives 144 + 50 × 1.13225 ≈ 200.6 plus the
    /// modify term.
    /// </summary>
    public SuperNumber GetBaseDamage(UnitStats casterStats, SkillInstance skillInstance, bool isPlayer = false)
    {
        SuperNumber damageValue = BaseDamage * Mathf.Pow(1.2f, skillInstance.RealLevel - 1) + GetUnitStats(casterStats) * (BaseAttackPowerMultiplier + AttackPowerMultiplierPerLevel * Mathf.Pow(1.15f, skillInstance.RealLevel - 1))
        + skillInstance.ModifyVaule * (BaseModifyValueMultiplier + skillInstance.RealLevel * ModifyValueMultiplierPerLevel);
        if (isPlayer && this.GetModel<PlayerModel>().PlayerStats.SpecialEffects.Contains(SpecialEffectType.SkillThorns))
        {
            damageValue += casterStats.GetStatsValue(StatsType.Thorns);
        }

        // LifeFireSrike adds the tenths-based HPRegenPerSec_TenTimes stat divided by 10. For
        // example, a stat of 55 adds 5.5 flat damage.
        if (skillInstance.SkillID == SkillDB.LifeFireSrike)
        {
            damageValue += casterStats.GetStatsValue(StatsType.HPRegenPerSec_TenTimes) / 10f;
        }

        return damageValue;
    }

    /// <summary>
    /// Uses the same level curves as GetBaseDamage but without the modify term, multiplied by
    /// layer. For example, AddiBaseDmg 50 at level 2 with layer 2 gives (60 + stat term) × 2. A
    /// layer of 0 yields 0.
    /// </summary>
    public SuperNumber GetAdditionalDamage(UnitStats casterStats, SkillInstance skillInstance, int layer = 1)
    {
        if (!HasAdditionalDmg)
        {
            return 0;
        }

        return (AddiBaseDmg * Mathf.Pow(1.2f, skillInstance.RealLevel - 1) + GetUnitStats(casterStats) * (AddiAPMultiplier + AddiAPMultiplierPerLevel * Mathf.Pow(1.15f, skillInstance.RealLevel - 1))) * layer;
    }

    /// <summary>
    /// Reads the stat named by DmgStatsType, which the attack-power terms of GetBaseDamage and
    /// GetAdditionalDamage use as their scaling base.
    /// </summary>
    public SuperNumber GetUnitStats(UnitStats casterStats)
    {
        SuperNumber statsValue;
        // MaxHP, MaxMP and MaxShield are read through GetResourceStatsValue; every other type goes
        // through GetStatsValue.
        if (DmgStatsType == StatsType.MaxHP || DmgStatsType == StatsType.MaxMP || DmgStatsType == StatsType.MaxShield)
        {
            statsValue = casterStats.GetResourceStatsValue(DmgStatsType);
        }
        else
        {
            statsValue = casterStats.GetStatsValue(DmgStatsType);
        }
        return statsValue;
    }

    /// <summary>
    /// Multiplies damage once for each support gem on the skill, so gems compound. For example,
    /// HeavyStrikeSup and SweepSup give 1.5 × 0.9 = 1.35. FixedProjectileSup counts only for
    /// projectile skills, and DeepChillSup does not apply to BuffEffect skills.
    /// </summary>
    public void CalculateSupportGemEffect(SkillInstance skillInstance, ref SuperNumber damageValue)
    {
        if (skillInstance.ContainsSupportGem(SupportGemDB.FixedProjectileSup) && this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID).IsProjectile)
        {
            damageValue *= 1.35f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.DeepChillSup) && skillInstance.SkillType != SkillType.BuffEffect)
        {
            damageValue *= 0.85f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.ExpandSup))
        {
            damageValue *= 0.75f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.StrongProjectileSup))
        {
            damageValue *= 1.2f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.SharpProjectileSup))
        {
            damageValue *= 1.3f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.ReduceArmorSup))
        {
            damageValue *= 0.9f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.SplashSup))
        {
            damageValue *= 0.8f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.ExlodeRangeSup))
        {
            damageValue *= 0.6f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.RepeatAtkSup))
        {
            damageValue *= 0.4f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.FocusSup))
        {
            damageValue *= 1.3f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.MoreIgniteDmgSup))
        {
            damageValue *= 0.4f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.BounceSup))
        {
            damageValue *= 0.75f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.HeavyStrikeSup))
        {
            damageValue *= 1.5f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.CritRateSup))
        {
            damageValue *= 0.85f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.EleForceSup))
        {
            damageValue *= 1.3f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.SweepSup))
        {
            damageValue *= 0.9f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.AbuseSup))
        {
            damageValue *= 0.85f;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.ShrapnelSup))
        {
            damageValue *= 0.9f;
        }
    }


    /// <summary>
    /// Starts from ElementalTypes and adds player-effect elements in order. OathbreakerConversion
    /// sees Thunder added by ThunderThorns above. RemovePhyEle clears everything added so far for
    /// physical hits, and the Ignite rule then replaces the set with Chaos alone.
    /// </summary>
    public HashSet<ElementDamageType> GetElementDamageTypes(bool isCasterPlayer, SkillInstance skillInstance)
    {
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        HashSet<ElementDamageType> damageTypes = new HashSet<ElementDamageType>(ElementalTypes);
        if (isCasterPlayer)
        {
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AddFireDmg))
                damageTypes.Add(ElementDamageType.Fire);
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DarkClick) && skillInstance.SkillType == SkillType.ClickAttack)
                damageTypes.Add(ElementDamageType.Dark);
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThunderThorns) && skillInstance.SkillID == SkillDB.Thorns)
                damageTypes.Add(ElementDamageType.Thunder);
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerConversion) && damageTypes.Contains(ElementDamageType.Thunder))
                damageTypes.Add(ElementDamageType.Dark);
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChaosClick) && skillInstance.SkillType == SkillType.ClickAttack)
                damageTypes.Add(ElementDamageType.Chaos);
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChaosBleed) && skillInstance.SkillID == SkillDB.Bleed)
                damageTypes.Add(ElementDamageType.Chaos);
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkChaos) && skillInstance.SkillType == SkillType.ActiveSkill)
                damageTypes.Add(ElementDamageType.Chaos);
            // This calls GetDamageTypes, which can roll PhysicAsMagic, so the physical check uses
            // its own set of damage types.
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RemovePhyEle) && GetDamageTypes(isCasterPlayer, skillInstance).Contains(DamageType.Physical))
                damageTypes.Clear();
            if (skillInstance.SkillID == SkillDB.Ignite && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonIgniteAsPlayer) && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos))
            {
                damageTypes.Clear();
                damageTypes.Add(ElementDamageType.Chaos);
            }
        }

        return damageTypes;
    }

    /// <summary>
    /// Returns the layer count the TargetHasBuff condition requires and consumes. For example,
    /// Multi with LayerCnt 3 returns 3. Any LayerType outside the three cases returns 0.
    /// </summary>
    public int GetCostBuffLayers(BattleUnit buffOwner)
    {
        int bufflayers = 0;
        switch (BuffConditional.LayerType)
        {
            case LayerType.All:
                bufflayers = buffOwner.UnitBuffs.GetBuffLayer(BuffConditional.BuffID);
                break;
            case LayerType.Single:
                bufflayers = 1;
                break;
            case LayerType.Multi:
                bufflayers = BuffConditional.LayerCnt;
                break;
        }
        return bufflayers;
    }
    /// <summary>
    /// ReleaseAnger splashes only when its ModifyVaule is above zero.
    /// </summary>
    public bool IsReleaseAngerSplash(SkillInstance skillInstance)
    {
        return skillInstance.SkillID == SkillDB.ReleaseAnger && skillInstance.ModifyVaule > 0;
    }

    /// <summary>
    /// Non-player casters get the configured types without duplicates. For players, PhysicAsMagic
    /// rolls 10 on IsSuccessTrigger on every call, so repeated calls within one hit can differ.
    /// </summary>
    public DamageType[] GetDamageTypes(bool isPlayer, SkillInstance skillInstance)
    {
        HashSet<DamageType> damageTypes = new HashSet<DamageType>(DamageTypes);
        if (!isPlayer) return damageTypes.ToArray();

        PlayerModel playerModel = this.GetModel<PlayerModel>();
        if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PhyMagicClick) && skillInstance.SkillType == SkillType.ClickAttack)
        {
            damageTypes.Add(DamageType.Magical);
            damageTypes.Add(DamageType.Physical);
        }

        if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PhysicAsMagic) && !damageTypes.Contains(DamageType.Magical) && this.GetUtility<Utility>().IsSuccessTrigger(10))
        {
            damageTypes.Add(DamageType.Magical);
        }

        return damageTypes.ToArray();
    }

    /// <summary>
    /// Returns 3 when locked, whatever the input. Otherwise each penetration multiplies the rate by
    /// 1.15, for example 20 with 2 penetrations gives 26.45. Negative counts are treated as 0.
    /// </summary>
    static public float GetActualCriticalRate(float criticalRate, bool locked, int penetrateCount)
    {
        if (!locked)
            return criticalRate * Mathf.Pow(1.15f, Mathf.Max(0, penetrateCount));
        else
            return 3;
    }

    /// <summary>
    /// Starts from CantCirt. For players, each listed effect can only clear it for its matching
    /// skill, so a configured false is never turned to true.
    /// </summary>
    public bool CantCrit(bool isPlayer, SkillInstance skillInstance)
    {
        bool cant = CantCirt;
        if (!isPlayer)
            return cant;
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        if (skillInstance.SkillType == SkillType.ClickAttack && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickCanCrit))
        {
            cant = false;
        }

        if (skillInstance.SkillID == SkillDB.Poison && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonCanCrit))
        {
            cant = false;
        }

        if (skillInstance.SkillID == SkillDB.Bleed && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BleedCrit))
        {
            cant = false;
        }
        if (skillInstance.SkillID == SkillDB.Thorns && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardCritical))
        {
            cant = false;
        }



        return cant;
    }
}
