/*
 * Applies changes to a battle unit's HP, MP and shield, routes flat extra damage through shield
 * and then HP, and carries out the consequences of a unit's death. ApplyNewSkillExtraDamage and
 * ExplodeEngineerTurret feed DealResourceModifyValueToUnit. That method runs player special-effect
 * intercepts, clamps the value with the static calculators, raises events and, on threshold
 * crossings, swaps condition stats. It can call itself again for MP absorption, potion-driven
 * regen and overflow conversion. Counters such as MechCharge, BloodLost and several ready-times
 * live in _BattleStatsModel and persist between calls. DealWithDeadUnit is guarded by each unit's
 * DeathHandled flag, which only the pet revive callback clears.
 */
using QFramework;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using System;
using DamageNumbersPro;
using JetBrains.Annotations;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Pool;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// 战斗管理的系统
/// </summary>
public partial class BattleManageSystem : AbstractSystem
{

	/// <summary>
	/// Returns 30 when the target is casting and 15 otherwise, so a casting target is twice as
	/// likely to be stunned.
	/// </summary>
	public static int FighterStunChance(bool targetCasting) => targetCasting ? 30 : 15;

	/// <summary>
	/// Each pierced target keeps 80% of the previous multiplier: 0 pierced gives 1, 2 gives 0.64,
	/// and negative counts are clamped to 0 and give 1.
	/// </summary>
	public static float FighterPierceMultiplier(int piercedTargets) => Mathf.Pow(0.8f, Mathf.Max(0, piercedTargets));

	/// <summary>
	/// Null or dead targets are ignored. For HP the heal event is sent before the value changes, so
	/// listeners see it before DealResourceModifyValueToUnit applies the amount. The amount is
	/// passed through unchanged.
	/// </summary>
	public void UnitRegen(BattleUnit target, SuperNumber regenAmount, ResourceType resourceModifyType)
    {
        if (target == null || !target.IsAlive)
        {
            return;
        }
        if (resourceModifyType == ResourceType.HP)
        {
            this.SendEvent<BattleUnitHealEvent>(new BattleUnitHealEvent(target, regenAmount));
        }
        this.DealResourceModifyValueToUnit(target, resourceModifyType, regenAmount);
    }

	public void ApplyNewSkillExtraDamage(BattleUnit source, BattleUnit target, int skillId, SuperNumber amount, DamageType damageType, bool darkElement = true, ElementDamageType? element = null)
    {
        // A non-positive amount, or any dead or missing unit, does nothing.
        if (source == null || !source.IsAlive || target == null || !target.IsAlive || amount <= 0)
        {
            return;
        }
        // An explicit element wins. Otherwise darkElement true gives a Dark-only set and false
        // gives an empty set.
        HashSet<ElementDamageType> elements = element.HasValue ? new HashSet<ElementDamageType> { element.Value } : darkElement ? new HashSet<ElementDamageType> { ElementDamageType.Dark } : new HashSet<ElementDamageType>();
        Damage damage = new Damage(elements, new[] { damageType }, amount, false);
        // When a player-side source is blocked from dealing fire or chaos damage and the damage
        // carries either element, the whole hit is dropped before any reduction.
        if (IsPlayerCharacterUnit(source) && BlocksOutgoingElements(damage.ElementDamageTypes.Contains(ElementDamageType.Fire), damage.ElementDamageTypes.Contains(ElementDamageType.Chaos)))
        {
            return;
        }
        // The skill id is wrapped as a level-1 ExtraSkill instance so the reduction step treats
        // this damage as skill-sourced.
        SkillInstance damageSource = new SkillInstance(skillId, 1, SkillType.ExtraSkill, false);
        // Reduction rewrites damage through the ref parameter and may bring it to zero, which the
        // next check turns into a no-op.
        CalculateDmgReduction(target, damageSource, ref damage, source, source.UnitStats);
        if (damage.DamageValue <= 0)
        {
            return;
        }
        // The shield soaks first. With shield 30 and damage 100, the shield takes -30 and HP takes
        // -70. With shield 150, only the shield takes -100.
        SuperNumber shieldDamage = target.CurShield < damage.DamageValue ? target.CurShield : damage.DamageValue;
        if (shieldDamage > 0)
        {
            DealResourceModifyValueToUnit(target, ResourceType.Shield, -shieldDamage, source);
        }
        SuperNumber healthDamage = damage.DamageValue - shieldDamage;
        if (healthDamage > 0)
        {
            DealResourceModifyValueToUnit(target, ResourceType.HP, -healthDamage, source);
        }
    }

	/// <summary>
	/// Sign convention: negative values are losses and positive values are gains. A zero change or
	/// a dead unit is a no-op. isAutomaticShieldRecharge suppresses the shield-gain triggers.
	/// allowShieldOverflow lets the shield exceed its maximum. allowRecoveryConversion gates the
	/// overflow conversion at the end.
	/// </summary>
	public void DealResourceModifyValueToUnit(BattleUnit battleUnit, ResourceType resourceModifyType, SuperNumber modifiedValue, BattleUnit caster = null, bool isAutomaticShieldRecharge = false, bool allowShieldOverflow = false, bool allowRecoveryConversion = true)
    {
        if (battleUnit == null || !battleUnit.IsAlive || modifiedValue == 0)
        {
            return;
        }
        // Under ArtificerArmorForm, a player with no shield banks shield gains in MechCharge
        // instead of receiving them. Once the charge reaches MaxShield and the cooldown has
        // passed, a full MaxShield is granted and the charge resets. With MaxShield 100, gains of
        // 60 and then 50 leave charge 60, then 110, which grants 100; the extra 10 is discarded.
        if (resourceModifyType == ResourceType.Shield && modifiedValue > 0 && IsPlayerCharacterUnit(battleUnit) && battleUnit.CurShield <= 0 && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerArmorForm))
        {
            _BattleStatsModel.MechCharge += modifiedValue;
            if (_BattleStatsModel.MechCharge < battleUnit.UnitStats.MaxShield || Time.time < _BattleStatsModel.MechArmorCooldownUntil)
            {
                return;
            }
            modifiedValue = battleUnit.UnitStats.MaxShield;
            _BattleStatsModel.MechCharge = 0;
        }
        if (resourceModifyType == ResourceType.HP)
        {
            // When set, a change that would take HP to zero or below is discarded entirely.
            // Non-lethal changes still apply.
            bool ignoreThisReduceHpTime = false;
            if (IsPlayerCharacterUnit(battleUnit))
            {
                // HasShieldHpNoRed ignores every HP loss while any shield remains.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HasShieldHpNoRed) && battleUnit.CurShield > 0 && modifiedValue < 0)
                {
                    return;
                }
                // The 50 roll is made on every HP change, heals included, but it only matters for
                // a lethal change.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreDeath) && this.GetUtility<Utility>().IsSuccessTrigger(50))
                {
                    ignoreThisReduceHpTime = true;
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreDeathWithPet) && GetAlivePetUnits().Count > 0)
                {
                    ignoreThisReduceHpTime = true;
                }
                // MagicShield pays HP loss from MP first. With MP 80 and damage -50, MP drops by
                // 50 and HP is untouched. With MP 30, MP is drained to 0 and HP takes -20. With MP
                // exactly 50, MP is drained and a zero HP change continues on, so the events still
                // fire.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicShield) && modifiedValue < 0)
                {
                    if (battleUnit.CurMp > modifiedValue.Abs())
                    {
                        this.DealResourceModifyValueToUnit(battleUnit, ResourceType.MP, modifiedValue, caster);
                        return;
                    }
                    else
                    {
                        modifiedValue += battleUnit.CurMp;
                        this.DealResourceModifyValueToUnit(battleUnit, ResourceType.MP, -battleUnit.CurMp, caster);
                    }
                }
                // HpNoRegen blocks every positive HP change for the player.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HpNoRegen) && modifiedValue > 0)
                {
                    return;
                }
            }
            // A player summon is protected from lethal HP loss while the player unit carries the
            // HP potion buff and PotionSumWontDie is active.
            if (battleUnit.UnitType == BattleUnitType.PlayerSummon && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PotionSumWontDie) && GetPlayerUnit().UnitBuffs.HasBuff(BuffDB.HpPotionBuff))
            {
                ignoreThisReduceHpTime = true;
            }
            if (battleUnit.CurHp + modifiedValue <= 0 && ignoreThisReduceHpTime)
            {
                return;
            }
        }
        // oldResourceValue holds the pre-change value that every threshold-crossing test below
        // compares against.
        SuperNumber oldResourceValue = 0;
        SuperNumber recoveryOverflow = 0;
        switch (resourceModifyType)
        {
            case ResourceType.HP:
                oldResourceValue = battleUnit.CurHp;
                if (modifiedValue < 0)
                {
                    // Recorded before clamping, so a unit killed by this hit still remembers its
                    // last HP. ExplodeEngineerTurret reads it for dead turrets.
                    battleUnit.HpBeforeLastDamage = oldResourceValue;
                }
                SuperNumber recoveryMaximum = battleUnit.UnitStats.MaxHP;
                if (modifiedValue > 0)
                {
                    // Only gains are capped by HpOccupy_Percent. With MaxHP 1000 and occupy 30,
                    // healing stops at 700. A negative occupy is capped back to MaxHP, and 100 or
                    // more floors the cap at 1.
                    SuperNumber occupiedMaximum = battleUnit.UnitStats.MaxHP * (SuperNumber)(1f - battleUnit.UnitStats.GetStatsValue(StatsType.HpOccupy_Percent) * 0.01f);
                    recoveryMaximum = occupiedMaximum > battleUnit.UnitStats.MaxHP ? battleUnit.UnitStats.MaxHP : occupiedMaximum < 1 ? 1 : occupiedMaximum;
                }
                // The overflow must be computed before CurHp is overwritten, because it depends on
                // the old value.
                recoveryOverflow = CalculateRecoveryOverflow(battleUnit.CurHp, modifiedValue, recoveryMaximum);
                // Damage uses the full MaxHP as its cap, while healing uses the reduced cap
                // computed above.
                battleUnit.CurHp = CalculateResourceValue(battleUnit.CurHp, modifiedValue, recoveryMaximum);
                break;
            case ResourceType.MP:
                oldResourceValue = battleUnit.CurMp;
                recoveryOverflow = CalculateRecoveryOverflow(battleUnit.CurMp, modifiedValue, battleUnit.UnitStats.MaxMP);
                battleUnit.CurMp = CalculateResourceValue(battleUnit.CurMp, modifiedValue, battleUnit.UnitStats.MaxMP);
                break;
            case ResourceType.Shield:
                oldResourceValue = battleUnit.CurShield;
                // The shield uses its own calculator so gains can be allowed to overflow and an
                // existing overflow is kept.
                battleUnit.CurShield = CalculateShieldResourceValue(battleUnit.CurShield, modifiedValue, battleUnit.UnitStats.MaxShield, allowShieldOverflow);
                break;
        }
        // The event is sent for every unit, not only the player, and only after the new value is
        // stored.
        this.SendEvent<BattleUnitResourceModifyEvent>(new BattleUnitResourceModifyEvent(battleUnit, resourceModifyType));
        if (resourceModifyType == ResourceType.HP)
        {
            DealWithUnitHpResource(battleUnit);
        }
        if (IsPlayerCharacterUnit(battleUnit))
        {
            if (resourceModifyType == ResourceType.HP)
            {
                //玩家生命全满与未全满，生命满足80%，生命过低
                if (oldResourceValue == battleUnit.UnitStats.MaxHP && battleUnit.CurHp < battleUnit.UnitStats.MaxHP)
                {
                    // Full and NonFull are swapped as a pair only when HP crosses the maximum, so
                    // staying at full HP never adds the condition twice.
                    RemoveConditionStats(StatsConditionType.FullHealth, ref GetPlayerUnit().UnitStats);
                    AddConditionStats(StatsConditionType.NonFullHealth, ref GetPlayerUnit().UnitStats);
                }
                if (oldResourceValue < battleUnit.UnitStats.MaxHP && battleUnit.CurHp >= battleUnit.UnitStats.MaxHP)
                {
                    AddConditionStats(StatsConditionType.FullHealth, ref GetPlayerUnit().UnitStats);
                    RemoveConditionStats(StatsConditionType.NonFullHealth, ref GetPlayerUnit().UnitStats);
                }
                SuperNumber healthyHpThreshold = battleUnit.UnitStats.MaxHP * 0.8f;
                // The Healthy line sits at 80% of MaxHP. With MaxHP 1000, going from 850 to 790
                // removes Healthy, and going from 790 to 800 adds it.
                if (oldResourceValue >= healthyHpThreshold && battleUnit.CurHp < healthyHpThreshold)
                {
                    RemoveConditionStats(StatsConditionType.Healthy, ref GetPlayerUnit().UnitStats);
                }
                if (oldResourceValue < healthyHpThreshold && battleUnit.CurHp >= healthyHpThreshold)
                {
                    AddConditionStats(StatsConditionType.Healthy, ref GetPlayerUnit().UnitStats);
                }
                SuperNumber injuredHpThreshold = GetInjuredThrehold(battleUnit);
                // The injured line is inclusive. HP exactly at the threshold counts as injured, so
                // Injured is removed only on rising above it.
                if (oldResourceValue <= injuredHpThreshold && battleUnit.CurHp > injuredHpThreshold)
                {
                    RemoveConditionStats(StatsConditionType.Injured, ref GetPlayerUnit().UnitStats);
                }
                if (oldResourceValue > injuredHpThreshold && battleUnit.CurHp <= injuredHpThreshold)
                {
                    AddConditionStats(StatsConditionType.Injured, ref GetPlayerUnit().UnitStats);
                }
                //嗜血扳机
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BloodBullet) && oldResourceValue > battleUnit.CurHp)
                {
                    // BloodLost accumulates only HP decreases, measured after clamping, across
                    // calls.
                    _BattleStatsModel.BloodLost += oldResourceValue - battleUnit.CurHp;
                    // One bullet is fired per 5% of MaxHP lost, and the remainder carries over.
                    // With MaxHP 1000 each bullet costs 50, so losing 120 fires two bullets and
                    // keeps 20.
                    SuperNumber oldBlood = battleUnit.UnitStats.MaxHP * 0.05;
                    // The slightly-below-one factor lets an accumulated loss that falls a rounding
                    // error short of the step still fire. The oldBlood > 0 test stops the loop
                    // from spinning when MaxHP is zero.
                    while (oldBlood > 0 && _BattleStatsModel.BloodLost >= oldBlood * 0.999999999999)
                    {
                        BattleUnit randomAliveEnemy = GetRandomAliveEnemy();
                        if (randomAliveEnemy == null)
                        {
                            // With no enemy alive the loop stops and the banked loss is kept for a
                            // later hit.
                            break;
                        }
                        _BattleStatsModel.BloodLost -= oldBlood;
                        // The tolerance can make the subtraction dip just below zero, so the
                        // counter is clamped back to 0.
                        if (_BattleStatsModel.BloodLost < 0)
                        {
                            _BattleStatsModel.BloodLost = 0;
                        }
                        this.CastSkill(battleUnit, randomAliveEnemy.BattlePosition, new SkillInstance(SkillDB.BloodBullet, 1, SkillType.ActiveSkill));
                    }
                }
                // Auto-potion logic is checked after every player HP change, damage or heal.
                TryAutoUsePotion((int)ResourceType.HP);
            }
            if (resourceModifyType == ResourceType.MP)
            {
                //玩家蓝量过高和过低
                SuperNumber highManaThreshold = battleUnit.UnitStats.MaxMP * 0.8f;
                // HighMP uses the same 80% crossing pattern as Healthy.
                if (oldResourceValue >= highManaThreshold && battleUnit.CurMp < highManaThreshold)
                {
                    RemoveConditionStats(StatsConditionType.HighMP, ref GetPlayerUnit().UnitStats);
                }
                if (oldResourceValue < highManaThreshold && battleUnit.CurMp >= highManaThreshold)
                {
                    AddConditionStats(StatsConditionType.HighMP, ref GetPlayerUnit().UnitStats);
                }
                SuperNumber lowManaThreshold = GetLowMPThrehold(battleUnit);
                // LowMP is exclusive at the threshold: MP exactly on the threshold is not low.
                // This is the opposite of the inclusive Injured test.
                if (oldResourceValue < lowManaThreshold && battleUnit.CurMp >= lowManaThreshold)
                {
                    RemoveConditionStats(StatsConditionType.LowMP, ref GetPlayerUnit().UnitStats);
                }
                if (oldResourceValue >= lowManaThreshold && battleUnit.CurMp < lowManaThreshold)
                {
                    AddConditionStats(StatsConditionType.LowMP, ref GetPlayerUnit().UnitStats);
                }
                TryAutoUsePotion((int)ResourceType.MP);
            }
            if (resourceModifyType == ResourceType.Shield)
            {
                // Both shield-gain triggers need a real net increase that did not come from
                // automatic recharge. A gain that is clamped away at max triggers nothing.
                if (!isAutomaticShieldRecharge && battleUnit.CurShield > oldResourceValue && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerFalseShield))
                {
                    this.GetSystem<BuffSystem>().AddBuff(battleUnit, battleUnit, BuffDB.OathbreakerFalseShield);
                }
                if (!isAutomaticShieldRecharge && battleUnit.CurShield > oldResourceValue && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathkeeperShieldStrike))
                {
                    // The bonus equals the shield actually gained after clamping, not the
                    // requested amount.
                    _BattleStatsModel.AddOathkeeperShieldAttackBonus(battleUnit.CurShield - oldResourceValue);
                }
                // Raising the shield from exactly zero arms the Oathbreaker flag, so the frenzy
                // below fires at most once per shield-up, shield-down cycle.
                if (oldResourceValue == 0 && battleUnit.CurShield > 0)
                {
                    _BattleStatsModel.OathbreakerShieldBreakArmed = true;
                    AddConditionStats(StatsConditionType.ShieldActive, ref GetPlayerUnit().UnitStats);
                    RemoveConditionStats(StatsConditionType.ShieldInactive, ref GetPlayerUnit().UnitStats);
                }
                // The shield broke on this call.
                if (oldResourceValue > 0 && battleUnit.CurShield <= 0)
                {
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerArmorForm))
                    {
                        // This cooldown is what blocks the ArmorForm regrant at the top of the
                        // method for 30 seconds.
                        _BattleStatsModel.MechArmorCooldownUntil = Time.time + 30f;
                        _BattleStatsModel.MechCharge = 0;
                    }
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerEmergencyDodge) || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerEmergency))
                    {
                        // The base is 5 s when ArtificerEmergencyDodge is present, including when
                        // both effects are present, and 3 s for EngineerEmergency alone. The
                        // duration stat bonus is added to either.
                        _BattleStatsModel.MechEmergencyUntil = Time.time + (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerEmergencyDodge) ? 5f : 3f) + battleUnit.UnitStats.GetStatsValue(StatsType.EngineerMechEmergencyDurationBonus);
                    }
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LightbringerShieldBreakMana) && Time.time >= _BattleStatsModel.LightbringerShieldBreakManaReadyTime)
                    {
                        // The 5 s internal cooldown is set before regenerating 20% of MaxMP.
                        // UnitRegen re-enters this method for MP.
                        _BattleStatsModel.LightbringerShieldBreakManaReadyTime = Time.time + 5f;
                        this.UnitRegen(battleUnit, battleUnit.UnitStats.MaxMP * 0.2f, ResourceType.MP);
                    }
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerShieldBreakFrenzy) && _BattleStatsModel.OathbreakerShieldBreakArmed)
                    {
                        _BattleStatsModel.OathbreakerShieldBreakArmed = false;
                        this.GetSystem<BuffSystem>().AddBuff(battleUnit, battleUnit, BuffDB.OathbreakerFrenzy);
                    }
                    RemoveConditionStats(StatsConditionType.ShieldActive, ref GetPlayerUnit().UnitStats);
                    AddConditionStats(StatsConditionType.ShieldInactive, ref GetPlayerUnit().UnitStats);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LowShieldHighAS))
                {
                    // Attack speed rises 3% per full tenth of missing shield. With MaxShield 200
                    // and shield 50, missing is 150, which gives 7.5 tenths, floored to 7, so 21%.
                    SuperNumber missingShield = battleUnit.CurShield >= battleUnit.UnitStats.MaxShield ? 0 : battleUnit.UnitStats.MaxShield - battleUnit.CurShield;
                    SuperNumber percent = missingShield * 10 / battleUnit.UnitStats.MaxShield;
                    float asIncrease = percent.FloorToInt() * 3f;
                    // The previous modifier is removed before the new one is applied, so
                    // recalculating on every shield change never stacks bonuses.
                    battleUnit.UnitStats.RemoveStatsModifier(_BattleStatsModel.LowShieldHighASStats);
                    _BattleStatsModel.LowShieldHighASStats = new StatsModifier(StatsType.AttackSpeed_Percent, asIncrease);
                    battleUnit.UnitStats.ApplyStatsModifier(_BattleStatsModel.LowShieldHighASStats);
                }
            }
            // Sent only for the player character, after the condition stats are updated.
            this.SendEvent<PlayerResourceModifyEvent>(new PlayerResourceModifyEvent(resourceModifyType));
            // Healing beyond the cap moves to the other resource. With HP 950/1000 and a heal of
            // 100, the 50 overflow becomes MP. The nested call passes false for conversion, so HP
            // and MP cannot ping-pong.
            if (allowRecoveryConversion && recoveryOverflow > 0)
            {
                if (resourceModifyType == ResourceType.HP && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExHpRegenMp))
                {
                    this.DealResourceModifyValueToUnit(battleUnit, ResourceType.MP, recoveryOverflow, null, false, false, false);
                }
                else if (resourceModifyType == ResourceType.MP && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExMpRegenHp))
                {
                    this.DealResourceModifyValueToUnit(battleUnit, ResourceType.HP, recoveryOverflow, null, false, false, false);
                }
            }
        }
    }

	/// <summary>
	/// Returns the part of a gain that exceeds the room left. Losses give 0. With current 80, max
	/// 100 and recovery 50 the result is 30. When current is already above max, the whole recovery
	/// counts as overflow.
	/// </summary>
	public static SuperNumber CalculateRecoveryOverflow(SuperNumber current, SuperNumber recovery, SuperNumber maximum)
    {
        if (recovery <= 0)
        {
            return 0;
        }
        SuperNumber recoverableAmount = maximum > current ? maximum - current : 0;
        return recovery > recoverableAmount ? recovery - recoverableAmount : 0;
    }

    /// <summary>
    /// Clamps the result to [0, max]. Any result at or above max returns max, and anything at or
    /// below zero returns 0.
    /// </summary>
    private SuperNumber CalculateResourceValue(SuperNumber current, SuperNumber modifyValue, SuperNumber max)
    {
        if (current + modifyValue <= 0)
        {
            return 0;
        }
        return current + modifyValue >= max ? max : current + modifyValue;
    }

	/// <summary>
	/// Losses and allowed overflow return the raw sum, floored at 0. A gain while already at or
	/// above max keeps the current value, so an overflowed shield is kept. With max 100, 120 + 10
	/// stays 120, 90 + 30 gives 100, and with overflow allowed 90 + 30 gives 120.
	/// </summary>
	public static SuperNumber CalculateShieldResourceValue(SuperNumber current, SuperNumber modifyValue, SuperNumber max, bool allowOverflow)
    {
        SuperNumber result = current + modifyValue;
        if (result <= 0)
        {
            return 0;
        }
        if (modifyValue <= 0 || allowOverflow)
        {
            return result;
        }
        if (current >= max)
        {
            return current;
        }
        return result >= max ? max : result;
    }

	/// <summary>
	/// The base chance of 50 is scaled up by enhancement and down by resistance, then rounded up.
	/// Enhance 20 with resist 30 gives 50 × 1.2 × 0.7 = 42. Resist 100 or more gives 0, and
	/// negative resist is capped at a factor of 1.
	/// </summary>
	public static int CalculateBlockStunChance(int stunEnhancePercent, int stunResistPercent) => Mathf.CeilToInt(50 * (1 + stunEnhancePercent * 0.01f) * Mathf.Clamp01(1 - stunResistPercent * 0.01f));

	/// <summary>
	/// Damage above 10% of MaxHP is halved. With MaxHP 1000, a 300 hit becomes 100 + 200 × 0.5 =
	/// 200.
	/// </summary>
	public static SuperNumber ApplyBulwarkHeavyHitBuffer(SuperNumber hpDamage, SuperNumber maxHP) => ApplyHeavyHitBuffer(hpDamage, maxHP, 0.5f);
	/// <summary>
	/// Damage above 10% of MaxHP is scaled by 0.4. With MaxHP 1000, a 300 hit becomes 180.
	/// </summary>
	public static SuperNumber ApplyIroncladHeavyHitBuffer(SuperNumber hpDamage, SuperNumber maxHP) => ApplyHeavyHitBuffer(hpDamage, maxHP, 0.4f);
	private static SuperNumber ApplyHeavyHitBuffer(SuperNumber hpDamage, SuperNumber maxHP, float excessMultiplier)
	{
		SuperNumber threshold = maxHP * 0.1f;
		// Hits at or below the 10% threshold pass through unchanged.
		return hpDamage <= threshold ? hpDamage : threshold + (hpDamage - threshold) * excessMultiplier;
	}

	/// <summary>
	/// The trigger fires only for hits that are not consistent, once the ready time has passed, and
	/// when damage is strictly above half of MaxHP.
	/// </summary>
	public static bool IsGreaterHitAegisTrigger(SuperNumber damage, SuperNumber maxHP, bool isConsistent, float currentTime, float readyTime) => !isConsistent && currentTime >= readyTime && damage > maxHP * 0.5f;

    private void ExplodeEngineerTurret(BattleUnit turret)
    {
        // The blast centers on the turret's target if it is still alive, and otherwise on a random
        // living enemy. The blast is skipped without a center or a living player.
        BattleUnit center = turret.Target != null && turret.Target.IsAlive ? turret.Target : GetRandomAliveEnemy();
        BattleUnit player = GetPlayerUnit();
        if (center == null || player == null || !player.IsAlive)
        {
            return;
        }
        int centerPosition = center.BattlePosition.Position;
        int range = 1 + player.UnitStats.GetStatsValue(StatsType.EngineerTurretExplosionRangeBonus);
        // A dead turret uses its HP before the killing blow. Damage is twice the larger of that HP
        // and 25% of MaxHP. With MaxHP 400 and HP 60 the floor is 100, so the blast deals 200.
        SuperNumber turretHp = turret.IsAlive ? turret.CurHp : turret.HpBeforeLastDamage;
        SuperNumber floor = turret.UnitStats.MaxHP * 0.25f;
        SuperNumber ruptureHp = (turretHp > floor ? turretHp : floor) * 2f;
        foreach (BattleUnit target in GetTargetBattleUnits(false))
        {
            // Positions from 16 up lie outside the 4-column grid and are skipped.
            if (target == null || !target.IsAlive || target.BattlePosition.Position >= 16)
            {
                continue;
            }
            int position = target.BattlePosition.Position;
            // Manhattan distance on a 4-wide grid, with row = position / 4 and column = position %
            // 4. With center 5 and range 1, positions 1, 4, 5, 6 and 9 are hit.
            if (Mathf.Abs((position / 4) - (centerPosition / 4)) + Mathf.Abs((position % 4) - (centerPosition % 4)) > range)
            {
                continue;
            }
            // Routing through ApplyNewSkillExtraDamage applies damage reduction, the player
            // element blocks and shield-first absorption. Ignite is then added only to survivors.
            this.ApplyNewSkillExtraDamage(player, target, SkillDB.FireTurretShot, ruptureHp, DamageType.Magical, true, ElementDamageType.Fire);
            if (target.IsAlive)
            {
                this.GetSystem<BuffSystem>().AddBuff(player, target, BuffDB.Ignite, null, 4f);
            }
        }
    }

    private void DealWithDeadUnit(BattleUnit battleUnit)
    {
        // The DeathHandled flag makes a second call for the same death a no-op.
        if (GameCore.GameState.Value == GameStates.BattleEnd || battleUnit.IsAlive || battleUnit.DeathHandled)
        {
            return;
        }

        battleUnit.DeathHandled = true;
        // The turret explodes only if it died before its summon lifetime ran out, that is, it was
        // killed rather than expiring.
        if (battleUnit.IsEngineerTurret && battleUnit.SummonLifeTimer < battleUnit.SummonDuration && (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerTacticalBlast) || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryExplosion)))
        {
            ExplodeEngineerTurret(battleUnit);
        }
        // Allied repair drones get a 2 s overdrive on their own life timer whenever an ally dies.
        // Summons that merely expired do not count.
        if (!battleUnit.IsSummon || battleUnit.SummonLifeTimer < battleUnit.SummonDuration)
        {
            foreach (BattleUnit ally in battleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Player ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits)
            {
                if (ally != null && ally.IsAlive && ally.UnitId == UnitDB.SummonRepairDrone)
                {
                    ally.RepairOverdriveUntil = ally.SummonLifeTimer + 2f;
                }
            }
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DeadGainArmor))
        {
            this.GetSystem<BuffSystem>().AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.DeadGainArmor);
        }
        battleUnit.Target = null;
        // Each hunting-mark kill counts toward 3. The third kill ends the round immediately and
        // returns, skipping every later death trigger. Earlier kills spawn a new wave and
        // continue.
        if (battleUnit.UnitBuffs.HasBuff(BuffDB.SecretRealmHuntingMarkBuff))
        {
            _BattleStatsModel.SecretRealmModeInfo.HuntAmount++;
            if (_BattleStatsModel.SecretRealmModeInfo.HuntAmount >= 3)
            {
                RemoveBuffs(battleUnit);
                RemoveDeadUnit(battleUnit);
                this.SendEvent<BattleUnitDieEvent>(new BattleUnitDieEvent(battleUnit));
                SecretRealmRoundEnd();
                return;
            }
            else
            {
                SpawnEnemyWave();
            }
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FreezeSpread) && battleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy && battleUnit.UnitBuffs.HasBuff(BuffDB.FreezeBuff))
        {
            // The dying enemy's freeze stacks are copied whole onto a random living enemy.
            int layer = battleUnit.UnitBuffs.GetBuffLayer(BuffDB.FreezeBuff);
            BattleUnit randomAliveEnemy = GetRandomAliveEnemy();
            if (randomAliveEnemy != null)
            {
                this.GetSystem<BuffSystem>().AddBuff(GetPlayerUnit(), randomAliveEnemy, BuffDB.FreezeBuff, null, 0, layer);
            }
        }
        DealWithPlagueBuffs(battleUnit);
        if (battleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            BattleUnit eventTarget = GetPlayerUnit();
            if (eventTarget != null && eventTarget.IsAlive)
            {
                SkillSystem skillSystem = this.GetSystem<SkillSystem>();
                if (battleUnit.UnitBuffs.HasBuff(BuffDB.BleedBuff))
                {
                    SkillInstance bloodRageSkill = skillSystem.GetActiveSoulSkill(SkillDB.BloodRage);
                    if (bloodRageSkill != null)
                    {
                        float multiplier = bloodRageSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                        // Rage gets 1 layer, or 2 on a roll of 5% per skill level, capped at 100.
                        // At level 4 with the support gem, 5 × 4 × 1.1 rounds to 22%.
                        int layer = 1 + (this.GetUtility<Utility>().IsSuccessTrigger(Mathf.Min(100, Mathf.RoundToInt(5f * bloodRageSkill.RealLevel * multiplier))) ? 1 : 0);
                        this.GetSystem<BuffSystem>().AddBuff(eventTarget, eventTarget, BuffDB.RageBuff, null, 0, layer);
                    }
                }
                if (battleUnit.UnitBuffs.HasBuff(BuffDB.PoisonBuff))
                {
                    SkillInstance potionSkill = skillSystem.GetActiveSoulSkill(SkillDB.PoisonPotion);
                    if (potionSkill != null)
                    {
                        float multiplier = potionSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                        // Both potion slots are charged. With MaxCharge 100 at level 10 each slot
                        // gains round(100 × 0.03) = 3, and never less than 1.
                        for (int slotIndex = 0; slotIndex < 2; slotIndex++)
                        {
                            if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[slotIndex].Item is Potion potion)
                            {
                                ChargePotion(Mathf.Max(1, Mathf.RoundToInt(potion.MaxCharge * (0.02f + 0.001f * potionSkill.RealLevel) * multiplier)), slotIndex);
                            }
                        }
                    }
                    SkillInstance residualPoisonSkill = skillSystem.GetActiveSoulSkill(SkillDB.ResidualPoison);
                    // A random target is only looked up when the residual poison skill is active.
                    BattleUnit residualPoisonTarget = residualPoisonSkill != null ? GetRandomAliveEnemy() : null;
                    if (residualPoisonTarget != null && battleUnit.UnitBuffs.GetBuffInstance(BuffDB.PoisonBuff) is PeriodicBuffInstance poisonBuff)
                    {
                        float multiplier = residualPoisonSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                        // The new poison lasts a fraction of the remaining duration: 0.3 + 0.03
                        // per level, capped at the full duration. Level 10 gives 60%.
                        float duration = poisonBuff.CurrentDuration * Mathf.Min(1f, (0.3f + 0.03f * residualPoisonSkill.RealLevel) * multiplier);
                        if (duration > 0)
                        {
                            // The dying unit's last poison modify value is carried over, so the
                            // spread poison ticks for the same amount.
                            int modifyValue = poisonBuff.GetLastModifyValue();
                            this.GetSystem<BuffSystem>().AddBuff(eventTarget, residualPoisonTarget, BuffDB.PoisonBuff, new SkillInstance(SkillDB.ResidualPoison, residualPoisonSkill.RealLevel, SkillType.SoulSkill, true), duration, 1, modifyValue);
                        }
                    }
                }
            }
        }
        // Death-triggered buff events run before the buffs are removed, so those buffs still exist
        // when they fire.
        this.GetSystem<BuffSystem>().TriggerBuffEvent(battleUnit, battleUnit, EventBuffTriggerType.Death);
        RemoveBuffs(battleUnit);
        RemoveDeadUnit(battleUnit);
        if (battleUnit.UnitType == BattleUnitType.PlayerPet)
        {
            // The base respawn time of 10 s is scaled by 1 minus PetRespawn_Percent, clamped to
            // 0.01–6. Respawn 50 gives 5 s, and -100 gives 20 s.
            _BattleStatsModel.PetReviveCountDownTimers.Add(new CountDownTimer(false, 10f * Mathf.Clamp(1f - _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PetRespawn_Percent) * 0.01f, 0.01f, 6f), () =>
            {
                // Clearing DeathHandled lets the revived pet's next death be processed again. All
                // three resources are restored to maximum.
                battleUnit.DeathHandled = false;
                battleUnit.CurHp = battleUnit.UnitStats.MaxHP;
                battleUnit.CurMp = battleUnit.UnitStats.MaxMP;
                battleUnit.CurShield = battleUnit.UnitStats.MaxShield;
                // Finds the deploy slot matching the pet's position and reapplies the passive
                // buffs of the pet in that slot.
                for (int i = 0; i < _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions.Length - 1; i++)
                {
                    if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[i] == battleUnit.BattlePosition.Position)
                    {
                        Pet petData = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetBattle).Slots[i].Item as Pet;
                        AddPetPassiveBuffs(battleUnit, petData);
                        break;
                    }
                }
                DealWithSoloStatus();
                this.SendEvent<ReviveUnitEvent>(new ReviveUnitEvent(battleUnit.BattlePosition));
            }, (left, total) => { }));
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetDieAttack))
            {
                CastSkill(battleUnit, GetRandomEnemySlotPosition(), new SkillInstance(SkillDB.PetDieAttack, battleUnit.Level));
            }
        }
        
        // The die event is sent after the unit is removed, and retargeting follows.
        this.SendEvent<BattleUnitDieEvent>(new BattleUnitDieEvent(battleUnit));
        AutoPickUnitsTarget();
        if (battleUnit.UnitType == BattleUnitType.Player)
        {
            this.SendEvent<BattleFinishedEvent>(new BattleFinishedEvent(false));
            SystemManager.instance.steamAchievement.IncreaseDeath();
        }
        else if (battleUnit.UnitType >= BattleUnitType.Enemy && battleUnit.UnitType <= BattleUnitType.Boss)
        {
            // This range test relies on the enum declaring the enemy types from Enemy through Boss
            // contiguously.
            DealWithDeadEnemyUnit(battleUnit);
        }
        // Runs for every death that reaches this point, not only summons, passing the unit and -1.
        ModifyPlayerSummonAmount(battleUnit, -1);
        DealWithSoloStatus();
    }

    /// <summary>
    /// 获取技能的目标位置
    /// </summary>
    public List<BattlePosition> GetSkillTargetPositions(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, SkillConfigSO skillConfig)
    {
        List<BattlePosition> resultBattlePositions = new List<BattlePosition>();
        // Projectile skills never get extra targets.
        int extraTargetCount = skillConfig.IsProjectile ? 0 : GetExtraTargetCount(skillInstance, caster);
        TargetCountType targetCountType = GetSkillTargetCountType(skillConfig, caster);
        // Enemy-targeted skills spread from the chosen target's position. All other skills spread
        // from the caster's own position.
        if (skillConfig.TargetType == SkillTargetType.Enemy)
        {
            resultBattlePositions = GetBattlePositionsByTargetCountType(targetDisplay.BattlePosition, skillConfig, skillInstance, extraTargetCount, targetCountType);
        }
        else
        {
            resultBattlePositions = GetBattlePositionsByTargetCountType(caster.BattlePosition, skillConfig, skillInstance, extraTargetCount, targetCountType);
        }
        return resultBattlePositions;
    }

    public TargetCountType GetSkillTargetCountType(SkillConfigSO skillConfig, BattleUnit caster)
    {
        TargetCountType targetCountType = skillConfig.TargetCountType;
        // BeishuiyizhanDuel widens to all targets only when the player character casts it while
        // the Surrounded condition is active.
        if (skillConfig.SkillID == SkillDB.BeishuiyizhanDuel
            && IsPlayerCharacterUnit(caster)
            && _PlayerModel.AddedConditionStats.Contains(StatsConditionType.Surrounded))
        {
            targetCountType = TargetCountType.All;
        }
        return targetCountType;
    }
}
