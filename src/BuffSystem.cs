using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.Pool;

/// <summary>
/// Caches two models in OnInit, and every method reads them without null checks, so OnInit must
/// have run before any buff call is made.
/// </summary>
public class BuffSystem:AbstractSystem
{
    /// <summary>
    /// Supplies the unit arrays, the dummy unit, both aura dictionaries, the player battle stats
    /// used for potion timing, and a few shared flags and timers that AddBuff writes.
    /// </summary>
    private BattleStatsModel _BattleStatsModel;
    /// <summary>
    /// Its PlayerStats.SpecialEffects set gates most optional behaviour here. The checks read this
    /// single set directly, not the stats of whichever unit is involved.
    /// </summary>
    private PlayerModel _PlayerModel;
    protected override void OnInit()
    {
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    /// <summary>
    /// Indexes the Buffs collection of GameDBModel's BuffDB by id, with no fallback for ids that
    /// are missing.
    /// </summary>
    public BuffSO GetBuffSO(int buffId)
    {
        var buffSO = this.GetModel<GameDBModel>().BuffDB.Buffs[buffId];
        return buffSO;
    }

    /// <summary>
    /// These percentage variants are handled apart from flat ArmorBreak. They skip the
    /// armor-modifier conversion in TryAddArmorBreak, have a floor applied in GenerateBuffInstance,
    /// and take their support-gem value factor in GetBuffEnhanceValue rather than in
    /// GetBuffModifiedValue.
    /// </summary>
    public static bool IsPercentageArmorBreak(int id) => id == BuffDB.AsceticBoneCrush || id == BuffDB.AsceticWeakness || id == BuffDB.AsceticShadowBreak || id == BuffDB.TearSpearArmorBreak || id == BuffDB.ThornguardArmorBreak || id == BuffDB.SpearArmorBreak;
    /// <summary>
    /// This wider set is only used for duration scaling in CalculateDurationExtendRate. It adds
    /// flat ArmorBreak and CompleteArmorBreak to the percentage set.
    /// </summary>
    public static bool IsArmorBreak(int id) => id == BuffDB.ArmorBreak || id == BuffDB.SpearArmorBreak || id == BuffDB.CompleteArmorBreak || IsPercentageArmorBreak(id);

    /// <summary>
    /// Adds auto-cast energy only when a player-character unit applies one of the listed debuffs to
    /// a unit displayed as an enemy. Stun contributes its final duration as the amount, so a 2.5s
    /// stun adds 2.5; every other listed buff adds 1.
    /// </summary>
    public void AutoCastEnergyInc(BattleUnit caster, BattleUnit buffOwner, int buffId, float buffDuration)
    {
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        if (battleManageSystem.IsPlayerCharacterUnit(caster) &&
            buffOwner.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            // The checks below run one after another rather than as else-ifs, so if two of them
            // ever matched the same id, the later type would win.
            GenEnergyType genEnergyType = GenEnergyType.None;
            float genValue = 1f;
            if (buffId == BuffDB.StunBuff)
            {
                genEnergyType = GenEnergyType.Stun;
                genValue = buffDuration;
            }

            if (buffId == BuffDB.FrozenBuff)
                genEnergyType = GenEnergyType.FrozenTarget;
            if (buffId == BuffDB.ThunderBuff)
                genEnergyType = GenEnergyType.ThunderTarget;
            if (buffId == BuffDB.DarkBuff)
                genEnergyType = GenEnergyType.Dark;
            if (buffId == BuffDB.BleedBuff)
                genEnergyType = GenEnergyType.BleedTarget;
            // Flat ArmorBreak and the percentage variants share one energy type.
            // CompleteArmorBreak is not in this check, so it adds no energy.
            if (buffId == BuffDB.ArmorBreak || IsPercentageArmorBreak(buffId))
                genEnergyType = GenEnergyType.ArmorBreakTarget;
            if (buffId == BuffDB.PoisonBuff)
                genEnergyType = GenEnergyType.PoisonTarget;

            // Any id not matched above leaves the type at None and produces no energy update.
            if (genEnergyType == GenEnergyType.None)
                return;
            battleManageSystem.UpdateAutoCastSkillEnergyPool(genEnergyType, genValue);
        }
    }
    /// <summary>
    /// The order of steps matters. First come the rejection checks, then burst conversion, the
    /// apply event, the oil and ignite interaction, the cooldown start, elemental triggers, a
    /// second conversion point, and refresh-or-create. Follow-on effects come last and may call
    /// AddBuff again. A duration of 0 means the config default. useSnapshot takes duration and
    /// value as given, and isAuraEffect marks instances that an aura granted.
    /// </summary>
    public void AddBuff(BattleUnit caster, BattleUnit buffOwner, int buffId, SkillInstance addBuffSkill = null,
        float duration = 0, int layer = 1, int buffmodifiedValue = 0, bool allowTempleStunPropagation = true, bool useSnapshot = false, bool isAuraEffect = false)
    {
        // The definition is fetched before the null and alive checks, so buffId must be a valid id
        // even when the call is about to be ignored.
        BuffSO buffSO = GetBuffSO(buffId);
        if(caster == null || buffOwner == null || !caster.IsAlive|| !buffOwner.IsAlive)
            return;
        // This owner-side gate runs before any event or side effect, so a refused buff leaves
        // nothing behind.
        if (!buffOwner.UnitBuffs.CanAddBuff(buffSO))
            return;
        // Limits how many distinct plague kinds a target may carry; see CanAddPlagueBuff for the
        // count.
        if (IsPlagueBuff(buffId) && !CanAddPlagueBuff(caster,buffOwner,buffId))
        {
            return;
        }
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        // Immunities apply only when the owner is a player-character unit. They are read from the
        // player's special effects, not from the owner's own set.
        if (battleManageSystem.IsPlayerCharacterUnit(buffOwner))
        {
            // With StatsResistElement, the owner ignores the element tied to whichever of its
            // primary stats is strictly highest, as IsImmuneEffect decides.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.StatsResistElement) && IsImmuneEffect(buffOwner.UnitStats, buffId))
                return;
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnorePoison) && buffId == BuffDB.PoisonBuff)
                return;
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreIgnite) && buffId == BuffDB.Ignite)
                return;
        }

        // Keeps the real caster before it may be reassigned below. The PetHunt follow-up at the
        // end still sees the pet even when ignite has been credited to the player.
        var originSourceUnit = caster;
        // Because && binds tighter than ||, this reads as (pet and PetIgniteAsPlayerCast) or
        // (summon and SummonIgniteAsPlayer). When it holds, every later step computes stats,
        // duration and value from the player unit.
        if (buffId == BuffDB.Ignite &&
            (caster.UnitType == BattleUnitType.PlayerPet &&
             _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetIgniteAsPlayerCast) ||
             caster.UnitType == BattleUnitType.PlayerSummon &&
             _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonIgniteAsPlayer)))
            caster = battleManageSystem.GetPlayerUnit();

        // Burst-conversion gems on the applying skill turn freeze or poison into a different
        // effect. The modified layer, duration and value are worked out here and passed to
        // ConvertBuff, and the method then returns before the apply event, the cooldown start or
        // any refresh or creation. Snapshot applications skip this path.
        if (!useSnapshot && (
                (buffId == BuffDB.FreezeBuff && SupportGemExpansion.Has(addBuffSkill, SupportGemDB.IceBurstConversionSup)) ||
                (buffId == BuffDB.PoisonBuff && SupportGemExpansion.Has(addBuffSkill, SupportGemDB.PoisonBurstConversionSup))))
        {
            var moddedLayer = layer;
            if (buffId == BuffDB.FreezeBuff)
            {
                // The extra layers are read into a long, so layer + extra is added in 64-bit
                // arithmetic and then clamped. For example, 1 + int.MaxValue clamps to
                // int.MaxValue before the cast back to int.
                long extra = caster.UnitStats.GetStatsValue(StatsType.ExtraFreezeLayer);
                moddedLayer = (int)Math.Min(int.MaxValue, layer + extra);
            }

            var moddedDuration = GenerateBuffDuration(duration, buffSO, battleManageSystem.IsPlayerCharacterUnit(caster), caster.UnitStats, buffOwner.UnitStats, addBuffSkill);
            var moddedValue = GetBuffModifiedValue(caster.UnitStats, buffId, addBuffSkill, buffmodifiedValue, buffOwner.UnitBuffs, battleManageSystem.IsPlayerCharacterUnit(caster));
            // The boolean that ConvertBuff returns is not used here; this branch returns in every
            // case.
            SupportGemExpansion.ConvertBuff(caster, buffOwner, buffId, addBuffSkill, ref moddedLayer, moddedDuration, moddedValue, buffSO.Config.Duration);
            return;
        }

        // This event is raised for every application that gets past the filters, including ones
        // that then trigger an oil explosion or are converted at the second ConvertBuff call.
        this.SendEvent(new ApplyBuffEvent(caster, buffOwner, buffId));
        //增减益火油互动
        if (buffId== BuffDB.OilBuff && buffOwner.UnitBuffs.HasBuff(BuffDB.Ignite))
        {
            // Applying oil to a burning unit spends it at once. The player unit casts OilExplode
            // at the owner's position, whoever the caster was, and the oil buff itself is never
            // stored.
            SkillInstance OilExplodeSkill = new SkillInstance(SkillDB.OilExplode, 1);
            this.SendEvent(new UnitCastEvent(battleManageSystem.GetPlayerUnit(),
                                             buffOwner.BattlePosition,
                                             OilExplodeSkill,
                                             0));
            return;
        }else if(buffId == BuffDB.Ignite && buffOwner.UnitBuffs.HasBuff(BuffDB.OilBuff))
        {
            // Igniting an oiled unit also casts OilExplode and removes the oil. Execution then
            // continues, so the ignite itself is still applied.
            SkillInstance OilExplodeSkill = new SkillInstance(SkillDB.OilExplode, 1);
            this.SendEvent(new UnitCastEvent(battleManageSystem.GetPlayerUnit(),
                                             buffOwner.BattlePosition,
                                             OilExplodeSkill,
                                             0));
            RemoveBuff(buffOwner, BuffDB.OilBuff);
        }

        // The cooldown starts before the duration is computed and before the second conversion
        // point, so it also starts for buffs that ConvertBuff then consumes.
        buffOwner.UnitBuffs.StartBuffCoolDown(buffSO);
        // For snapshot applications the passed duration is used unchanged. Otherwise
        // GenerateBuffDuration scales it, and 0 selects the config duration.
        var moddedBuffDuration = useSnapshot?duration:GenerateBuffDuration(duration, buffSO, battleManageSystem.IsPlayerCharacterUnit(caster), caster.UnitStats, buffOwner.UnitStats,
            addBuffSkill);
        // When all of these conditions hold, the stun lasts half again as long as computed. For
        // example, a 2s stun becomes 3s. MonkInsight is checked on the owner, not on the caster.
        if (buffId == BuffDB.StunBuff && battleManageSystem.IsPlayerCharacterUnit(caster)
          && buffOwner.UnitBuffs.HasBuff(BuffDB.MonkInsight) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialInsight)
          && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle())
            moddedBuffDuration *= 1.5f;

        if (buffId == BuffDB.FreezeBuff)//执剑人陷阱illusory
        {
            // Freeze gains the caster's extra freeze layers before the instance is built. For a
            // new instance, the total is later clamped to MaxLayer in GenerateBuffInstance.
            layer += caster.UnitStats.GetStatsValue(StatsType.ExtraFreezeLayer);
            // Event triggers fire on the caster's own buffs with the owner as the target, and they
            // fire before the freeze itself is stored.
            TriggerBuffEvent(caster,buffOwner,EventBuffTriggerType.ApplyFreezeBuff);
        }

        if (buffId == BuffDB.ThunderBuff)
        {
            TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyThunderBuff);
        }

        if (buffId == BuffDB.DarkBuff)
        {
            // DarkClick makes the player unit cast its click skill at the owner's position
            // whenever a player character applies dark.
            if (battleManageSystem.IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DarkClick))
            {
                this.SendEvent(new UnitCastEvent(battleManageSystem.GetPlayerUnit(),
                    buffOwner.BattlePosition,
                    this.GetSystem<SkillSystem>().GetClickSkillInstance(),
                    0));
            }
            // Dark applied by the ExtraDark skill skips the ApplyDarkBuff trigger. Every other
            // source fires it, including a null skill.
            if (addBuffSkill == null || addBuffSkill.SkillID != SkillDB.ExtraDark) { TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyDarkBuff); }
        }

        if (!useSnapshot)
        {
            // The caller's value is replaced by the computed strength, so both refresh and
            // creation below use the scaled number. Snapshot applications keep the value they were
            // given.
            buffmodifiedValue = GetBuffModifiedValue(caster.UnitStats, buffId, addBuffSkill, buffmodifiedValue, buffOwner.UnitBuffs, battleManageSystem.IsPlayerCharacterUnit(caster));
            // At this second conversion point, a true result means the buff was consumed and
            // nothing is stored. The apply event and any element triggers above have already fired
            // by then.
            if (SupportGemExpansion.ConvertBuff(caster, buffOwner, buffId, addBuffSkill, ref layer, moddedBuffDuration, buffmodifiedValue, buffSO.Config.Duration))
                return;
        }

        if (buffId == BuffDB.Ignite)
        {
            TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyIgniteBuff);
        }

        if (buffId == BuffDB.CompleteArmorBreak)
        {
            TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ApplyCompleteArmorBreak);
        }
        
        // Exactly one of refresh or create runs. Either way, buffInstance ends up referring to the
        // stored instance, which the freeze-cap check further down reads.
        BuffInstance buffInstance = null;
        // 先判断刷新
        if (buffOwner.UnitBuffs.HasBuff(buffId))
        {
            // Matches on the definition reference rather than on the id.
            buffInstance = buffOwner.UnitBuffs.ActiveBuffs.Find(b => b.BuffSO == buffSO);
            
            // 等价于 new instance，再copy给 原有instance
            var newBuffInstance = GenerateBuffInstance(caster, buffSO, addBuffSkill, moddedBuffDuration, layer, buffmodifiedValue, buffOwner, useSnapshot);
            newBuffInstance.IsAuraEffect = isAuraEffect;
            // TryAddArmorBreak may add a separate ArmorBreak buff and strip armor modifiers from
            // this instance. CalArmorBreak may then add CompleteArmorBreak. Both of these re-enter
            // AddBuff.
            TryAddArmorBreak(newBuffInstance, caster, buffOwner);
            CalArmorBreak(newBuffInstance, caster, buffOwner);

            // On refresh, the value is multiplied by the caster's duration-extend rate and
            // rounded. For example, 10 at a rate of 1.5 gives 15. Snapshot applications and
            // ResidualPoison keep the value unchanged.
            var newBuffModifiedValue = (useSnapshot || (addBuffSkill != null && addBuffSkill.SkillID == SkillDB.ResidualPoison))?buffmodifiedValue:Mathf.RoundToInt(buffmodifiedValue * CalculateDurationExtendRate(buffSO, caster.UnitStats));
            // For periodic buffs carrying CompressedEmber or ConcentratedPoison, the value instead
            // scales with final duration over config duration. For example, value 10 with duration
            // 2 against a config of 4 gives 5.
            if (!useSnapshot && buffSO.Config.BuffType == BuffType.PeriodicEffectBuff && (SupportGemExpansion.Has(addBuffSkill, SupportGemDB.CompressedEmberSup) || SupportGemExpansion.Has(addBuffSkill, SupportGemDB.ConcentratedPoisonSup)))
            {
                // The 0.01 floor on the divisor means a config duration of zero cannot divide by
                // zero.
                newBuffModifiedValue = Mathf.RoundToInt(buffmodifiedValue * moddedBuffDuration / Mathf.Max(0.01f, buffSO.Config.Duration));
            }
            buffOwner.UnitBuffs.RefreshBuff(buffInstance,moddedBuffDuration, layer, newBuffModifiedValue, newBuffInstance);
            
            // A refresh raises BuffUpdateEvent rather than BuffAddEvent. Condition stats and the
            // temple stun propagation are left alone on refresh.
            this.SendEvent(new BuffUpdateEvent(buffOwner,buffInstance));
            if (buffId == BuffDB.ThunderBuff)
            {
                // ReapplyThunderBuff only fires when thunder was already present, which is in
                // addition to the ApplyThunderBuff trigger above.
                TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.ReapplyThunderBuff);
            }
        }
        // 再新添加BuffInstance
        else
        {
            // The new instance is stored only after armor-break processing, so it no longer
            // carries any armor reduction that was moved into a separate ArmorBreak buff.
            buffInstance = GenerateBuffInstance(caster, buffSO, addBuffSkill, moddedBuffDuration, layer, buffmodifiedValue, buffOwner, useSnapshot);
            buffInstance.IsAuraEffect = isAuraEffect;
            TryAddArmorBreak(buffInstance, caster, buffOwner);
            CalArmorBreak(buffInstance, caster, buffOwner);
            buffOwner.UnitBuffs.AddBuff(buffInstance);
            
            // 这只是对aura光环额外的逻辑处理，如果光环buff的持续时间刚好到了也会被加进去，而且创建瞬间得到的稳定的Caster才正确(因为光环可能是全局的而不是特定的来源单位施加的)
            // 如果直接用刚创建的buffInstance信息，由于其无法刷新Caster引用，会出现mod来源出现错误的问题
            // 把AddAuraBuff放到光环buff实际创建时候
            if (buffInstance.BuffType == BuffType.AuraBuff)
            {
                AddAuraBuff(buffOwner, buffId);
            }

            // Condition stats are added once per creation, and only for player-character owners.
            // RemoveBuff takes them off again only for the player unit itself.
            if (battleManageSystem.IsPlayerCharacterUnit(buffOwner))
            {
                // Player Condition Stats 玩家状态属性添加
                if (buffId == BuffDB.RageBuff)
                    battleManageSystem.AddConditionStats(StatsConditionType.RageActive,
                        ref buffOwner.UnitStats);
                if (buffId == BuffDB.MagicSurge)
                    battleManageSystem.AddConditionStats(StatsConditionType.MagicSurgeActive,
                        ref buffOwner.UnitStats);
                // Each potion buff adds both its own condition and the shared WhenUsingPotion
                // condition. RemoveBuff keeps the shared one while the other potion is still
                // active.
                if (buffId == BuffDB.HpPotionBuff)
                {
                    battleManageSystem.AddConditionStats(StatsConditionType.WhenUsingHpPotion,
                        ref buffOwner.UnitStats);
                    battleManageSystem.AddConditionStats(StatsConditionType.WhenUsingPotion,
                        ref buffOwner.UnitStats);
                }

                if (buffId == BuffDB.MpPotionBuff)
                {
                    battleManageSystem.AddConditionStats(StatsConditionType.WhenUsingMpPotion,
                        ref buffOwner.UnitStats);
                    battleManageSystem.AddConditionStats(StatsConditionType.WhenUsingPotion,
                        ref buffOwner.UnitStats);
                }

                // Both stun and frozen add BeControlled. RemoveBuff clears it only after
                // IsUnitControlled reports that the unit is no longer controlled.
                if (IsControlBuff(buffId))
                    battleManageSystem.AddConditionStats(StatsConditionType.BeControlled,
                        ref buffOwner.UnitStats);
                if (buffId == BuffDB.Ignite)
                    battleManageSystem.AddConditionStats(StatsConditionType.IsIgnite,
                        ref buffOwner.UnitStats);
                // HasBuff is added for any beneficial buff. RemoveBuff clears it only once no
                // beneficial buff remains on the unit.
                if (buffSO.Config.IsBuff)
                    battleManageSystem.AddConditionStats(StatsConditionType.HasBuff,
                        ref buffOwner.UnitStats);
                if (buffId == BuffDB.KeenEyeBuff)
                    battleManageSystem.AddConditionStats(StatsConditionType.KeenEyeActive,
                        ref buffOwner.UnitStats);
                if (buffId == BuffDB.FrozenBuff) 
                    battleManageSystem.AddConditionStats(StatsConditionType.BeFrozen,
                        ref buffOwner.UnitStats);
            }
            // Raised only for newly created instances; refreshes raise BuffUpdateEvent instead.
            this.SendEvent(new BuffAddEvent(buffOwner, buffId));

            if (buffId == BuffDB.StunBuff)
            {
                // Only a newly created stun goes through the temple handler, and the caller's
                // propagation flag is passed along with it.
                TempleSkillEffect.OnStunAdded(this, caster, buffOwner, moddedBuffDuration, allowTempleStunPropagation);
            }
        }

        // Applications that come from auto-released skills add no auto-cast energy.
        if ((addBuffSkill == null || !addBuffSkill.IsAutoRelease))
        {
            AutoCastEnergyInc(caster, buffOwner, buffId, moddedBuffDuration);
        }

        if (buffId == BuffDB.ArmorBreak || IsPercentageArmorBreak(buffId))
        {
            if (battleManageSystem.IsPlayerCharacterUnit(caster) && (addBuffSkill == null || !addBuffSkill.IsAutoRelease))
            {
                // The ArmorBreakMana soul skill restores MP in proportion to its level. At level
                // 10 without ResearchSup it restores MaxMP × (0.002 + 0.0002 × 10), which is 0.4%
                // of MaxMP. ResearchSup multiplies that by 1.1.
                var skillInst = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.ArmorBreakMana);
                if (skillInst != null)
                {
                    var manaMult = skillInst.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                    battleManageSystem.UnitRegen(caster,
                        caster.UnitStats.MaxMP * (0.002f + 0.0002f * skillInst.RealLevel) * manaMult, ResourceType.MP);
                }
            }
        }

        // Player Special Effects 玩家特殊效果
        if (buffId == BuffDB.FreezeBuff && buffInstance.Layer == buffInstance.MaxLayer)
        {
            RemoveBuff(buffOwner, BuffDB.FreezeBuff);
            if (!battleManageSystem.IsPlayerCharacterUnit(buffOwner) ||
                !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreFrozen))
            {
                // Frozen is added with duration 0, so its length comes from the config, scaled by
                // the caster's IceEffectEnhance in GenerateBuffDuration.
                AddBuff(caster, buffOwner, BuffDB.FrozenBuff);
                TriggerBuffEvent(caster, buffOwner, EventBuffTriggerType.FrozeTarget);
            }       
        }
        if (battleManageSystem.IsPlayerCharacterUnit(buffOwner))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonEleResist) &&
                buffId == BuffDB.PoisonBuff)
            {
                // The resist buff copies the poison's remaining duration, and the owner acts as
                // its own caster.
                var poisonDuration = buffOwner.UnitBuffs.GetBuffInstance(BuffDB.PoisonBuff).CurrentDuration;
                AddBuff(buffOwner, buffOwner, BuffDB.PoisonEleResist,
                    null, poisonDuration);
            }

            // Player effects are recomputed after every application to a player-character owner,
            // including refreshes, because buffs and condition stats feed the derived values.
            CalEffects(buffOwner.UnitStats as PlayerStats);
        }

        // ProtectiveWarCrySup gives the owner a companion buff with the same remaining duration as
        // the buff just applied. Passing useSnapshot keeps that duration from being scaled again.
        if (addBuffSkill != null && addBuffSkill.ContainsSupportGem(SupportGemDB.ProtectiveWarCrySup))
        {
            BuffInstance originalBuff = buffOwner.UnitBuffs.GetBuffInstance(buffId);
            if (originalBuff != null)
            {
                AddBuff(buffOwner, buffOwner, BuffDB.ProtectiveWarCrySup,
                    null, originalBuff.CurrentDuration, useSnapshot:true);
            }
        }

        // Elemental applications by a player character may re-apply ElementPattern to the caster
        // using the same skill. They may also restore shield.
        if (battleManageSystem.IsPlayerCharacterUnit(caster) && (buffId == BuffDB.Ignite || buffId == BuffDB.FreezeBuff ||
                                                                 buffId == BuffDB.ThunderBuff))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementPattern))
                AddBuff(caster, caster, BuffDB.ElementPattern, addBuffSkill);

            // This restores 5% of max shield each time, so 40 from a max of 800.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementEffectRegenShield))
                battleManageSystem.UnitRegen(caster, caster.UnitStats.MaxShield * 0.05f, ResourceType.Shield);
        }

        // This only sets a flag on the battle model; whatever reads the flag consumes it.
        if (battleManageSystem.IsPlayerCharacterUnit(caster) && buffId == BuffDB.ThunderBuff && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathkeeperThunderInfusion))
            this.GetModel<BattleStatsModel>().OathkeeperThunderInfusionReady = true;

        // Rate-limited by game time. After a regen, the next one is allowed 0.5s later, so thunder
        // applied at 10.0 and again at 10.3 regenerates only once. Each regen restores 2% of
        // MaxShield.
        if (battleManageSystem.IsPlayerCharacterUnit(caster) && buffId == BuffDB.ThunderBuff && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LightbringerConductiveShield))
        {
            BattleStatsModel battleStatsModel = this.GetModel<BattleStatsModel>();
            if (Time.time >= battleStatsModel.LightbringerConductiveShieldReadyTime)
            {
                battleStatsModel.LightbringerConductiveShieldReadyTime = Time.time + 0.5f;
                battleManageSystem.UnitRegen(caster, caster.UnitStats.MaxShield * 0.02f, ResourceType.Shield);
            }
        }

        // Uses originSourceUnit so that a pet's elemental application still counts after ignite
        // has been credited to the player. PetHunt is applied with the pet as caster.
        if (originSourceUnit.UnitType == BattleUnitType.PlayerPet && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetHunt) &&
            (buffId == BuffDB.Ignite || buffId == BuffDB.FreezeBuff || buffId == BuffDB.ThunderBuff || buffId == BuffDB.DarkBuff))
            AddBuff(originSourceUnit, buffOwner, BuffDB.PetHunt, addBuffSkill);

    }

    /// <summary>
    /// 计算持续时间乘数
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="casterStats"></param>
    /// <returns></returns>
    public float CalculateDurationExtendRate(BuffSO buff, UnitStats casterStats)
    {
        //是否是BUFF
        if (buff.Config.IsBuff)
        {
            // The method returns a duration multiplier where 1 means unchanged. For beneficial
            // buffs, BuffLastTime_Percent is read as an absolute percent, so 130 gives 1.3.
            var buffDurationPercent = casterStats.GetStatsValue(StatsType.BuffLastTime_Percent);
            
            // 增幅燎原之火
            if (buff.Config.BuffID == BuffDB.RageBuff)
            {
                // Rage adds its own stat to the same percent. For example, 120 + 30 gives 1.5.
                buffDurationPercent += casterStats.GetStatsValue(StatsType.RageLastTime_Percent);
            }

            return buffDurationPercent*0.01f;
        }

        // In debuff
        int DurationMultiplier = 100;

        // 持续性效果的增益词缀
        if (buff.Config.BuffType == BuffType.PeriodicEffectBuff) {
            // Periodic debuffs replace the base of 100 with ConsistentDuration_Percent, used as an
            // absolute value.
            DurationMultiplier =  casterStats.GetStatsValue(StatsType.ConsistentDuration_Percent);
        }

        // 出血
        if (buff.Config.BuffID == BuffDB.BleedBuff)
        {
            // Bleed treats 100 as neutral. A BleedDuration_Percent of 120 adds 20, so a base of
            // 100 becomes 1.2.
            DurationMultiplier +=  casterStats.GetStatsValue(StatsType.BleedDuration_Percent) - 100;
            var playerUnit = this.GetSystem<BattleManageSystem>().GetPlayerUnit();
            // DeepCut counts only when the stats passed in are the player unit's own stats,
            // compared by reference. That way an enemy's bleed never gets the player's soul skill
            // bonus.
            var skillInst = playerUnit != null && casterStats == playerUnit.UnitStats ? this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.DeepCut) : null;
            if (skillInst != null)
            {
                var outMult = skillInst.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                // Adds 15 plus the skill level, times 1.1 with ResearchSup, rounded. At level 5
                // with the gem that is round(22) = 22 percentage points.
                DurationMultiplier += Mathf.RoundToInt((15f + skillInst.RealLevel) * outMult);
            }
        }

        // 破甲
        if (IsArmorBreak(buff.Config.BuffID))
        {
            // Armor-break debuffs also treat 100 as neutral. An ArmorBreakBuffDuration_Percent of
            // 90 shortens them by 10 points.
            DurationMultiplier += casterStats.GetStatsValue(StatsType.ArmorBreakBuffDuration_Percent) - 100;
        }

        // A debuff with no matching stats returns 1.0 here.
        return DurationMultiplier *0.01f;
    }

    /// <summary>
    /// 计算持续时间
    /// </summary>
    /// <param name="duration"></param>
    /// <param name="buffSO"></param>
    /// <param name="isPlayer"></param>
    /// <param name="casterStats"></param>
    /// <param name="targetStats"></param>
    /// <returns></returns>
    public float GenerateBuffDuration(float duration, BuffSO buffSO, bool isPlayer,
                                                 UnitStats casterStats, UnitStats targetStats = null,
                                                 SkillInstance addBuffSkill = null)
    {
        // Turns a requested duration into the final one. Config default, flat additions, stat
        // multipliers, gem factors, control reduction, the extend rate and career talents are
        // applied in that order.
        int buffId = buffSO.Config.BuffID;
        // Remembers whether the caller passed an explicit positive duration; only the poison
        // scaling below looks at this.
        bool isSpecifiedDuration = duration > 0f;
        // Exactly 0 selects the config duration. A hammer-equipped player's stun then gains a flat
        // 1s before any multiplier, so later percentages scale that extra second too.
        duration = duration == 0 ? buffSO.Config.Duration : duration;

        // 玩家装备锤子眩晕加时
        if (buffId == BuffDB.StunBuff && isPlayer && this.GetSystem<ItemManageSystem>().IsPlayerWearWeapon(EquipmentType.Weapon_Hammer) 
                                      && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EquipHammerStunLonger))
            duration += 1;

        // 玩家冰冻时长
        if (buffId == BuffDB.FrozenBuff)
            duration *= 1 + casterStats.GetStatsValue(StatsType.IceEffectEnhance_Percent) * 0.01f;

        // 药水时长
        if (buffId == BuffDB.HpPotionBuff || buffId == BuffDB.MpPotionBuff)
        {
            // Potions always start from the config duration whatever was passed in, and they read
            // the player's battle stats instead of the caster's.
            duration = buffSO.Config.Duration;
            int potionDuration = buffId == BuffDB.HpPotionBuff
                ? _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionDuration_Percent)
                : _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.MpPotionDuration_Percent);
            // The shared potion stat counts above 100. HpPotionDuration 110 plus PotionDuration
            // 120 gives 130, which is × 1.3.
            potionDuration += _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PotionDuration_Percent) - 100;
            duration *= potionDuration * 0.01f;
        }

        if (buffId == BuffDB.PoisonBuff)
        {
            // Poison is scaled by PoisonDuration_Percent, read as an absolute percent, only when
            // the config duration was used. An explicit poison duration is not scaled here.
            if (!isSpecifiedDuration)
                duration *= casterStats.GetStatsValue(StatsType.PoisonDuration_Percent) * 0.01f;
        }

        // ProlongedSup on the applying skill lengthens any buff by a quarter.
        if (addBuffSkill != null && addBuffSkill.ContainsSupportGem(SupportGemDB.ProlongedSup))
            duration *= 1.25f;

        // Control buffs are shortened by the target's ControlTimeReduction, with the factor
        // clamped between 0.01 and 1. A reduction of 30 gives × 0.7, 150 gives × 0.01, and a
        // negative reduction cannot lengthen the buff.
        if (IsControlBuff(buffId) && targetStats != null)
            duration *= Mathf.Clamp((100 - targetStats.GetStatsValue(StatsType.ControlTimeReduction_Percent)) * 0.01f, .01f, 1f);

        // ResidualPoison returns here and skips the support-gem factor, the extend rate and the
        // talent multiplier.
        if (addBuffSkill != null && addBuffSkill.SkillID == SkillDB.ResidualPoison)
            return duration;

        // The final duration is this value times the gem factor, the extend rate and, for
        // player-character casters, the career talent multiplier. A 4s debuff with both the gem
        // and talent factors at 1 and a rate of 1.2 ends at 4.8s.
        duration *= SupportGemExpansion.BuffDuration(buffId, addBuffSkill);

        // 最终的持续时间
        return duration * CalculateDurationExtendRate(buffSO, casterStats) * (isPlayer ? this.GetSystem<CareerTalentSystem>().DurationMultiplier(buffId) : 1);
    }

    /// <summary>
    /// Only flat ArmorBreak instances are considered, and they are cast to StatsBuffInstance. The
    /// first modifier is taken to be the armor reduction.
    /// </summary>
    public void CalArmorBreak(BuffInstance buffInstance, BattleUnit caster, BattleUnit buffOwner)
{
    if(buffInstance.BuffSO.Config.BuffID == BuffDB.ArmorBreak)
    {
        var instance = (StatsBuffInstance)buffInstance;
        int perfectChance = caster.UnitStats.GetStatsValue(StatsType.CompleteArmorBreakRate_Percent);
                // The upgrade happens when the reduction already covers the owner's armor, or on a
                // rate roll. A modifier of -120 against armor 100 qualifies. With a rate of 25,
                // Random.Range(0, 100) picks from 0 to 99, so 25 of the 100 values succeed.
                if(Mathf.Abs(instance.StatsModifiers[0].Value) >= buffOwner.UnitStats.GetStatsValue(StatsType.Armor) || (perfectChance > 0 && UnityEngine.Random.Range(0, 100) < perfectChance))
                {
                    // The reduction is set to exactly minus the current armor, and
                    // CompleteArmorBreak is then applied through AddBuff.
                    instance.StatsModifiers[0].Value = -buffOwner.UnitStats.GetStatsValue(StatsType.Armor);
                    AddBuff(caster, buffOwner, BuffDB.CompleteArmorBreak);
                }
    }
}

    //修改该Aura光环buff对应Recipient集合
    public void AddAuraBuff(BattleUnit buffOwner, int auraBuffId)
    {
        // Records the owner's position as a source of this aura on its side. Then every living
        // unit from that side's list that lacks the granted buff receives it. Only DisplayType
        // Player selects the player dictionary; any other display type uses the enemy one.
        AuraBuffSO AuraBuff = (AuraBuffSO)GetBuffSO(auraBuffId);
        bool isPlayer = buffOwner.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        Dictionary<int, HashSet<int>> AuraBuffDict = isPlayer ? _BattleStatsModel.PlayerAuraBuffDict : _BattleStatsModel.EnemyAuraBuffDict;
        // Each set is a HashSet, so registering the same position twice leaves it unchanged.
        if (AuraBuffDict.ContainsKey(AuraBuff.Config.BuffID))
        {
            AuraBuffDict[AuraBuff.Config.BuffID].Add(buffOwner.BattlePosition.Position);
        }
        else
        {
            AuraBuffDict.Add(AuraBuff.Config.BuffID, new HashSet<int>() {buffOwner.BattlePosition.Position });
        }
        // Null slots and dead units in the returned array are skipped.
        BattleUnit[] AllPlayer = this.GetSystem<BattleManageSystem>().GetTargetBattleUnits(isPlayer);
        foreach (BattleUnit unit in AllPlayer)
        {
            // Aura can't remove ApplyBuff, so it doesn't need to add extra Aura
            if (unit != null && unit.IsAlive && !unit.UnitBuffs.HasBuff(AuraBuff.AuraAddBuff.Config.BuffID))
            {
                // Can return null, for example when the only source is the recipient itself and
                // the aura excludes self. That unit then gets nothing.
                BattleUnit Source = GetAuraCaster(isPlayer, AuraBuffDict[auraBuffId], AuraBuff, unit);
                if (Source != null)
                {
                    AddBuff(Source, unit, AuraBuff.AuraAddBuff.Config.BuffID, isAuraEffect: true);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first living source in the set that may grant to this recipient. Any source
    /// qualifies when IsIncludeSelf is set; otherwise the source must sit at a different
    /// BattlePosition. HashSet enumeration order is not defined, so with several valid sources,
    /// which one wins is not fixed.
    /// </summary>
    private BattleUnit GetAuraCaster(bool isPlayer, HashSet<int> sources, AuraBuffSO aura, BattleUnit recipient)
    {
        BattleUnit[] allUnits = this.GetSystem<BattleManageSystem>().GetTargetBattleUnits(isPlayer);

        foreach (int sourceIndex in sources)
        {
            // On the non-player side, index 16 resolves to the dummy unit instead of an array
            // slot. Any other index outside the array gives null and is skipped.
            BattleUnit unit = !isPlayer && sourceIndex == 16
                ? _BattleStatsModel.DummyUnit
                : sourceIndex >= 0 && sourceIndex < allUnits.Length ? allUnits[sourceIndex] : null;

            if (unit != null && unit.IsAlive)
            {
                if (aura.IsIncludeSelf || unit.BattlePosition!=recipient.BattlePosition)
                    return unit;
            }
        }

        // No living, eligible source was found.
        return null;
    }

    /// <summary>
    /// Covers the four elemental buff ids.
    /// </summary>
    public bool IsElementBuff(int buffId)
    {
        return buffId == BuffDB.Ignite || buffId == BuffDB.FreezeBuff || buffId == BuffDB.ThunderBuff || buffId == BuffDB.DarkBuff;
    }

    /// <summary>
    /// Gives a newly placed unit every active aura's granted buff from its side, unless it already
    /// holds it. The unit is not registered as a source, and IsAlive is not checked here.
    /// </summary>
    public void InitNewUnitAuraBuff(BattleUnit newUnit)
    {
        bool isPlayer = newUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        Dictionary<int, HashSet<int>> AuraBuffDict =
            isPlayer ? _BattleStatsModel.PlayerAuraBuffDict : _BattleStatsModel.EnemyAuraBuffDict;
        foreach (int auraBuffId in AuraBuffDict.Keys)
        {
            // The cast requires every id in the dictionary to map to an AuraBuffSO.
            AuraBuffSO AuraBuff = (AuraBuffSO)GetBuffSO(auraBuffId);
            // Aura can't remove ApplyBuff, so it doesn't need to add extra Aura
            if (!newUnit.UnitBuffs.HasBuff(AuraBuff.AuraAddBuff.Config.BuffID))
            {
                BattleUnit Source = GetAuraCaster(isPlayer, AuraBuffDict[auraBuffId], AuraBuff, newUnit);
                if (Source != null)
                {
                    AddBuff(Source, newUnit, AuraBuff.AuraAddBuff.Config.BuffID, isAuraEffect: true);
                }
            }
        }
    }

    /// <summary>
    /// Only acts when the aura id is still tracked on the owner's side; otherwise nothing changes.
    /// </summary>
    public void RemoveAuraBuff(BattleUnit buffOwner, int auraBuffId)
    {
        AuraBuffSO AuraBuff = (AuraBuffSO)GetBuffSO(auraBuffId);
        bool isPlayer = buffOwner.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        Dictionary<int, HashSet<int>> AuraBuffDict = isPlayer ? _BattleStatsModel.PlayerAuraBuffDict : _BattleStatsModel.EnemyAuraBuffDict;
        // After the owner's position is dropped, each living unit on that side is reconciled
        // against the remaining sources.
        if (AuraBuffDict.ContainsKey(AuraBuff.Config.BuffID))
        {
            AuraBuffDict[AuraBuff.Config.BuffID].Remove(buffOwner.BattlePosition.Position);
            BattleUnit[] AllPlayers = this.GetSystem<BattleManageSystem>().GetTargetBattleUnits(isPlayer);
            for(int i=0;i< AllPlayers.Length;i++)
            {
                if (AllPlayers[i] != null && AllPlayers[i].IsAlive)
                {
                    // Picks a new source for this unit; a null result means no remaining source
                    // may grant to it.
                    BattleUnit Source = GetAuraCaster(isPlayer, AuraBuffDict[auraBuffId], AuraBuff, AllPlayers[i]);
                    //只剩下从其它Aura生成的Buff，
                    BuffInstance temp = AllPlayers[i].UnitBuffs.GetBuffInstance(AuraBuff.AuraAddBuff.Config.BuffID);
                    if (Source == null && temp != null && temp.IsAuraEffect)
                    {
                        // With no source left, a copy marked IsAuraEffect is removed. A copy
                        // applied by other means is kept.
                        RemoveBuff(AllPlayers[i], AuraBuff.AuraAddBuff.Config.BuffID);
                    }else if (Source != null && temp == null)
                    {
                        // With a source but no copy, the buff is granted as an aura effect. This
                        // covers units the departed source could not grant to, such as itself.
                        AddBuff(Source, AllPlayers[i], AuraBuff.AuraAddBuff.Config.BuffID, isAuraEffect:true);
                    }else if (Source != null && temp.IsAuraEffect)
                    {
                        // With both present, an aura-granted copy is pointed at the new source, so
                        // it no longer refers to the unit that left. Copies not marked
                        // IsAuraEffect are untouched.
                        temp.Caster = Source;
                    }
                }
            }
            // Deleting the empty key makes the aura inactive for InitNewUnitAuraBuff and
            // RestoreAuraEffect.
            if (AuraBuffDict[AuraBuff.Config.BuffID].Count == 0)
                AuraBuffDict.Remove(AuraBuff.Config.BuffID);
        }
    }

    /// <summary>
    /// 生成一个新的Buff实例
    /// </summary>
    /// <param name="buff">BuffSO</param>
    /// <returns></returns>
    public BuffInstance GenerateBuffInstance(BattleUnit caster, BuffSO buff, SkillInstance addBuffSkill, 
        float duration = 0, int layer = 1, int buffmodifiedValue = 0, BattleUnit target = null, bool useSnapshot = false)
    {
        // Builds a fresh instance of the subclass that matches the definition's type. Any
        // definition passed in must be one of the five handled types, because MaxLayer is set on
        // the result unconditionally.
        BuffInstance buffInstance = null;
        BattleManageSystem battleManageSyatem = this.GetSystem<BattleManageSystem>();
        var isPlayer = battleManageSyatem.IsPlayerCharacterUnit(caster);
        // The maximum layer is computed from the caster's stats and caster side, not from the
        // owner's.
        int maxLayer_NEW = GetBuffMaxLayer(buff, caster.UnitStats, isPlayer);
        if (buff is PeriodicEffectBuffSO)
        {
            buffInstance = new PeriodicBuffInstance(caster, buff, addBuffSkill, duration, layer, buffmodifiedValue);
            if (useSnapshot)
            {
                //新建实例时减去原 buff 在旧 stacks 下的累计量，避免重复计入历史 tick 伤害
                var pb = (PeriodicBuffInstance)buffInstance;
                pb.ChangeBuffModifyValue(buffmodifiedValue - pb.GetLastModifyValue());
            }
        }
        else if(buff is StatBuffSO)
        {
            // Stat buffs get the heaviest processing: config multipliers, per-buff overrides,
            // appended modifiers, then enhance scaling and the armor-break floor.
            buffInstance = new StatsBuffInstance(caster, (StatBuffSO)buff, addBuffSkill, duration, layer);
            var configs = ((StatBuffSO)buff).StatModifierConfigs;
            // Each config modifier grows by its multiplier times the value, so multiplier 0.5 with
            // value 20 adds 10. This pairs index i of the configs with index i of StatsModifiers.
            // Flat ArmorBreak then simply overwrites the first modifier with the value, which
            // TryAddArmorBreak passes in as a negative armor change.
            for (int i = 0;i<configs.Count;i++)
            {
                ((StatsBuffInstance)buffInstance).StatsModifiers[i].Value +=
                    configs[i].ModifyValueMultiplier * buffmodifiedValue;
            }

            // 破甲buff特殊处理
            if (buff.Config.BuffID == BuffDB.ArmorBreak)
            {
                ((StatsBuffInstance)buffInstance).StatsModifiers[0].Value =
                    buffmodifiedValue;
            }

            // 技巧动能，速度直接为目标敏捷2倍
            if (buff.Config.BuffID == BuffDB.OmniarchAgility && isPlayer)
                ((StatsBuffInstance)buffInstance).StatsModifiers[0].Value =
                    caster.UnitStats.GetStatsValue(StatsType.Dexterity) * 2;

            // 黄金铸炉极速施法速度
            if (buff.Config.BuffID == BuffDB.GoldFastCast && isPlayer)
            {
                var specialEffects = _PlayerModel.PlayerStats.SpecialEffects;
                // The strongest special effect owned decides the base: 100, else 50, else 25, else
                // 0. The caster's GoldCastSpeedBonus is then added, so 50 + 20 = 70 before enhance
                // scaling.
                int baseCastSpeedBonus = specialEffects.Contains(SpecialEffectType.AlchemistGoldFastCast) ? 100 : (specialEffects.Contains(SpecialEffectType.PolymathGoldFastCast) ? 50 : (specialEffects.Contains(SpecialEffectType.PolymathGoldQuickCast) ? 25 : 0));
                ((StatsBuffInstance)buffInstance).StatsModifiers[0].Value =
                    baseCastSpeedBonus + caster.UnitStats.GetStatsValue(StatsType.GoldCastSpeedBonus_Percent);
            }
            // 黄金铸炉护盾应用实际使用量
            if (buff.Config.BuffID == BuffDB.GoldGuardShield && isPlayer)
                ((StatsBuffInstance)buffInstance).StatsModifiers[0].Value = buffmodifiedValue;

            // 武技连击效果
            if (buff.Config.BuffID == BuffDB.MonkCombo && isPlayer)
            {
                // The monk combo value is hits times the per-hit bonus. With MartialCombo in monk
                // style and a bonus stat of 10, 5 hits give 5 × 22 = 110.
                var baseMulti = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialCombo) && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle() ? 12 : 6;
                int num = baseMulti +
                          caster.UnitStats.GetStatsValue(StatsType.MonkComboAttackSpeedBonus_Percent);
                ((StatsBuffInstance)buffInstance).StatsModifiers[0].Value =
                    this.GetModel<BattleStatsModel>().MonkComboHits * num;
            }

            // 青云决洞悉效果的进一步减免
            if (buff.Config.BuffID == BuffDB.MonkInsight && isPlayer &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialInsight)
                && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle())
            {
                ((StatsBuffInstance)buffInstance).StatsModifiers[0].Value = -40;
            }

            // Rage extras are appended as new modifiers, so the enhance scaling loop below
            // multiplies them as well.
            if (buff.Config.BuffID == BuffDB.RageBuff && isPlayer)
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageMagicRed))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.MagicDmgReduction_Percent,
                        1, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageArmor))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.Armor,
                        0.01f, ModifierType.Multiply, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageMagicDmg))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.MagicDmg_Percent,
                        1, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageHpRegen))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.HPRegenPerSec_TenTimes,
                        20, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageAttackPower))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.AttackPower,
                        0.01f, ModifierType.Multiply, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageBaseAtk))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.BaseAtkDmg_Percent,
                        0.01f, ModifierType.Multiply, StatsConditionType.None));
                }

                if (this.GetSystem<SkillSystem>().IsSoulSkillActive(SkillDB.FranticRage))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.LifeSteal_Percent,
                        1, ModifierType.Increase, StatsConditionType.None));
                }
            }

            if (buff.Config.BuffID == BuffDB.MagicSurge && isPlayer)
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeAtkSpd))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.AttackSpeed_Percent,
                        10, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeCstSpd))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.CastSpeed_Percent,
                        15, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeAP))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.AttackPower,
                        50, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeThunder))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.ThunderDmg_Percent,
                        40, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeFire))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.FireDmg_Percent,
                        40, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MagicSurgeIce))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.IceDmg_Percent,
                        40, ModifierType.Increase, StatsConditionType.None));
                }
            }

            if (buff.Config.BuffID == BuffDB.KeenEyeBuff)
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.KeenEyeCritDmg))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.CriticalDmg_Percent,
                        10, ModifierType.Increase, StatsConditionType.None));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.KeenEyeProjDmg))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.ProjectileDmg_Percent,
                        5, ModifierType.Increase, StatsConditionType.None));
                }
            }

            // The first modifier is lowered by 2 for each caster level above 1, so level 6
            // subtracts 10. The optional DamageTaken modifier is appended at the end and is not
            // changed by this step.
            if (buff.Config.BuffID == BuffDB.ProjMark)
            {
                if(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjMarkEnhance))
                    ((StatsBuffInstance)buffInstance).StatsModifiers.Add(new StatsModifier(StatsType.DamageTaken_Percent,
                    30, ModifierType.Increase, StatsConditionType.None));
                ((StatsBuffInstance)buffInstance).StatsModifiers[0].Value -= 2*Mathf.Max(0,caster.Level -1);
            }


            // Every modifier is scaled by the enhance percent, including overrides and appended
            // ones, so 150 turns 10 into 15. A negative percent, as with reversed freeze, flips
            // their signs.
            var modifier = GetBuffEnhanceValue(buff, caster.UnitStats, isPlayer, target != null && battleManageSyatem.IsPlayerCharacterUnit(target), addBuffSkill);
            for (int i = 0; i < ((StatsBuffInstance)buffInstance).StatsModifiers.Count; ++i)
            {
                ((StatsBuffInstance)buffInstance).StatsModifiers[i].Value *= modifier * 0.01f;
                
                // Percentage armor breaks are floored at -0.95 divided by the max layer. With a
                // max of 5, no single modifier can go below -0.19.
                if (IsPercentageArmorBreak(buff.Config.BuffID))
                {
                    ((StatsBuffInstance)buffInstance).StatsModifiers[i].Value =
                        Mathf.Max((-0.95f)/Mathf.Max(1,maxLayer_NEW), ((StatsBuffInstance)buffInstance).StatsModifiers[i].Value);
                }
            }
        }
        else if(buff is EventTriggerBuffSO)
        {
            buffInstance = new EventTriggerBuffInstance(caster, (EventTriggerBuffSO)buff, addBuffSkill, duration, layer);
        }
        else if (buff is AuraBuffSO)
        {
            buffInstance = new AuraBuffInstance(caster, buff, addBuffSkill, duration, layer);
        }
        else if (buff is DmgChargeBuffSO)
        {
            buffInstance = new DmgChargeBuffInstance(caster, (DmgChargeBuffSO)buff, addBuffSkill, duration, layer);
        }
        
        // The layer is capped only here, on creation. A refresh hands its raw layer count to
        // RefreshBuff instead.
        buffInstance.MaxLayer = maxLayer_NEW;
        if (buffInstance.Layer > buffInstance.MaxLayer) buffInstance.Layer = buffInstance.MaxLayer;

        return buffInstance;
    }

    /// <summary>
    /// Returns a strength percent where 100 is neutral. Armor break, thunder and freeze add their
    /// stats on top. Rage, magic surge and dark reset to 100 plus their own stat.
    /// </summary>
    public int GetBuffEnhanceValue(BuffSO buff, UnitStats casterStats, bool isCasterPlayer, bool isTargetPlayer, SkillInstance addBuffSkill)
    {
        int buffModifier = 100;

        // Flat ArmorBreak gets this percent only through TryAddArmorBreak's instance path, since
        // the ArmorBreak override in GenerateBuffInstance happens before scaling.
        if (buff.Config.BuffID == BuffDB.ArmorBreak || IsPercentageArmorBreak(buff.Config.BuffID))
        {
            buffModifier += casterStats.GetStatsValue(StatsType.ArmorBreakEnhance_Percent);
        }

        if (buff.Config.BuffID == BuffDB.ThunderBuff)
        {
            buffModifier += casterStats.GetStatsValue(StatsType.ThunderEffectEnhance_Percent);
            // ChargedLightning multiplies after the stat has been added, so 100 + 25 = 125 becomes
            // round(200) = 200.
            if (SupportGemExpansion.Has(addBuffSkill, SupportGemDB.ChargedLightningSup))
                buffModifier = Mathf.RoundToInt(buffModifier*1.6f);
        }

        if (buff.Config.BuffID == BuffDB.RageBuff)
        {
            buffModifier = 100 + casterStats.GetStatsValue(StatsType.RageEnhance_Percent);

            SkillSystem SkillSystem = this.GetSystem<SkillSystem>();
            if (isCasterPlayer && SkillSystem.IsSoulSkillActive(SkillDB.FranticRage))
            {
                // Frantic Rage adds its level plus 15 points, so level 3 gives 118 with no rage
                // stat. This only applies for player-character casters.
                buffModifier += SkillSystem.GetActiveSoulSkill(SkillDB.FranticRage).RealLevel + 15;
            }
        }

        if (buff.Config.BuffID == BuffDB.MagicSurge)
        {
            buffModifier = 100 + casterStats.GetStatsValue(StatsType.MagicSurgeEnhance_Percent);
        }

        // 黑暗BUFF
        if (buff.Config.BuffID == BuffDB.DarkBuff)
        {
            buffModifier = 100 + casterStats.GetStatsValue(StatsType.DarkEffectEnhance_Percent);
        }

        if (buff.Config.BuffID == BuffDB.FreezeBuff)
        {
            buffModifier += casterStats.GetStatsValue(StatsType.IceEffectEnhance_Percent);

            // The single & evaluates both sides as a boolean AND. ReverseFreezeBuff is read from
            // the player's set whatever the caster is, and it flips the freeze sign when the
            // target is a player character.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ReverseFreezeBuff) &
                isTargetPlayer)
                buffModifier *= -1;
        }

        // ResearchSup raises the result by 10% and rounds it, so 120 becomes 132.
        if (addBuffSkill != null && addBuffSkill.ContainsSupportGem(SupportGemDB.ResearchSup))
            buffModifier = Mathf.RoundToInt(buffModifier * 1.1f);

        // Percentage armor breaks take their gem value factor here, plus × 1.5 with
        // ReduceArmorSup. For example, 120 with a factor of 1 becomes 180.
        if (IsPercentageArmorBreak(buff.Config.BuffID))
            buffModifier = Mathf.RoundToInt(buffModifier * SupportGemExpansion.BuffValue(buff.Config.BuffID, addBuffSkill) *
                                            (SupportGemExpansion.Has(addBuffSkill, SupportGemDB.ReduceArmorSup) ? 1.5f : 1f));

        return buffModifier;
    }

    /// <summary>
    /// Returns the config cap plus caster stat bonuses. Poison and keen eye get the bonus from any
    /// caster; rage and war intent only from player-character casters.
    /// </summary>
    public int GetBuffMaxLayer(BuffSO buffSO, UnitStats casterStats, bool isPlayer)
    {
        int maxLayer = buffSO.Config.MaxLayer;
        if (buffSO.Config.BuffID == BuffDB.PoisonBuff)
        {
            maxLayer += casterStats.GetStatsValue(StatsType.ExtraPoisonLayer);
        }

        if (buffSO.Config.BuffID == BuffDB.RageBuff && isPlayer)
        {
            maxLayer += casterStats.GetStatsValue(StatsType.RageMaxLayer);
        }
        if (buffSO.Config.BuffID == BuffDB.WarIntent && isPlayer)
        {
            maxLayer += casterStats.GetStatsValue(StatsType.WarIntentMaxLayer);
        }

        if (buffSO.Config.BuffID == BuffDB.KeenEyeBuff)
        {
            maxLayer += casterStats.GetStatsValue(StatsType.KeenEyeMaxStack);
        }
        
        if (buffSO.Config.BuffID == BuffDB.BulwarkWall && isPlayer && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkWallCapacity))
        {
            // BulwarkWall with its special effect is set to exactly 8, which replaces the config
            // cap and any bonus rather than adding to them.
            maxLayer = 8;
        }

        return maxLayer;
    }

    /// <summary>
    /// Companion buffs are removed first, then the buff itself. Each companion removal goes through
    /// the full RemoveBuff path, including events and aura restoration.
    /// </summary>
    public void RemoveBuff(BattleUnit battleUnit, int buffId)
    {
        //清除自律-真空身躯时，一起清除刻印专属状态
        if (buffId == BuffDB.AsceticVoidBody)
        {
            RemoveBuff(battleUnit, BuffDB.AsceticVoidSeal);
        }

        //清除修行无心时，一起清除修行连击状态
        if (buffId == BuffDB.AsceticAccuracyConversion)
        {
            RemoveBuff(battleUnit, BuffDB.AsceticConversionHits);
        }

        //清除都破甲后，清除全破甲状态
        if (buffId == BuffDB.ArmorBreak)
        {
            // Complete armor break is cleared only from living units. battleUnit still has to be
            // non-null, because the removal below reads its UnitBuffs either way.
            if (battleUnit != null && battleUnit.IsAlive)
            {
                RemoveBuff(battleUnit, BuffDB.CompleteArmorBreak);
            }
        }

        // A null result means the unit did not hold the buff. No events fire in that case,
        // although the companions above may already have been removed.
        BuffInstance removedBuff = battleUnit.UnitBuffs.RemoveBuff(buffId);
        if (removedBuff == null)
            return;

        // Removing an aura from its holder updates that aura's source set and its recipients.
        if (removedBuff.BuffType == BuffType.AuraBuff)
            RemoveAuraBuff(battleUnit,buffId);

        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        // Condition stats are removed only when the unit is the player unit itself, compared by
        // reference.
        if (battleUnit == battleManageSystem.GetPlayerUnit())
        {
            // Player Condition Stats 玩家状态属性移除
            if (buffId == BuffDB.RageBuff)
                battleManageSystem.RemoveConditionStats(StatsConditionType.RageActive, ref battleUnit.UnitStats);
            if (buffId == BuffDB.MagicSurge)
                battleManageSystem.RemoveConditionStats(StatsConditionType.MagicSurgeActive, ref battleUnit.UnitStats);
            // The shared potion condition stays while the other potion is active. Removing the HP
            // potion while the MP potion runs keeps WhenUsingPotion.
            if (buffId == BuffDB.HpPotionBuff)
            {
                battleManageSystem.RemoveConditionStats(StatsConditionType.WhenUsingHpPotion, ref battleUnit.UnitStats);
                if (!battleUnit.UnitBuffs.HasBuff(BuffDB.MpPotionBuff))
                    battleManageSystem.RemoveConditionStats(StatsConditionType.WhenUsingPotion,
                        ref battleUnit.UnitStats);
            }

            if (buffId == BuffDB.MpPotionBuff)
            {
                battleManageSystem.RemoveConditionStats(StatsConditionType.WhenUsingMpPotion, ref battleUnit.UnitStats);
                if (!battleUnit.UnitBuffs.HasBuff(BuffDB.HpPotionBuff))
                    battleManageSystem.RemoveConditionStats(StatsConditionType.WhenUsingPotion,
                        ref battleUnit.UnitStats);
            }

            // BeControlled is cleared only when no control effect remains, so removing a stun
            // during a freeze keeps it.
            if (IsControlBuff(buffId) && !battleManageSystem.IsUnitControlled(battleUnit))
                battleManageSystem.RemoveConditionStats(StatsConditionType.BeControlled, ref battleUnit.UnitStats);
            if (buffId == BuffDB.Ignite)
                battleManageSystem.RemoveConditionStats(StatsConditionType.IsIgnite, ref battleUnit.UnitStats);
            // The Any check runs after the removal, so this buff no longer counts toward it.
            if (removedBuff.BuffSO.Config.IsBuff && !battleUnit.UnitBuffs.ActiveBuffs.Any(buff => buff.BuffSO.Config.IsBuff)) 
                battleManageSystem.RemoveConditionStats(StatsConditionType.HasBuff, ref battleUnit.UnitStats);
            if (buffId == BuffDB.KeenEyeBuff)
                battleManageSystem.RemoveConditionStats(StatsConditionType.KeenEyeActive, ref battleUnit.UnitStats);
            if (buffId == BuffDB.FrozenBuff)
                battleManageSystem.RemoveConditionStats(StatsConditionType.BeFrozen, ref battleUnit.UnitStats);

            CalEffects(battleUnit.UnitStats as PlayerStats);
        }

        this.SendEvent(new BuffRemoveEvent(battleUnit, buffId));

        // Runs last, once the buff list already reflects the removal, so an active aura can
        // immediately grant the same buff again.
        RestoreAuraEffect(battleUnit, buffId);
    }

    /// <summary>
    /// 如果状态被删除，但singleRecipient满足aura append条件，则重新添加光环状态
    /// </summary>
    /// <param name="recipient"></param>
    /// <param name="buffId"></param>
    private void RestoreAuraEffect(BattleUnit recipient, int buffId)
    {
        // Skips this outside Battle and Pause, for dead units, and when the unit still holds the
        // buff. It looks for the first active aura on the unit's side that grants this buff id.
        if ((GameCore.GameState.Value != GameStates.Battle&&GameCore.GameState.Value != GameStates.Pause)||!recipient.IsAlive|| recipient.UnitBuffs.HasBuff(buffId))
            return;
        bool isPlayer = recipient.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        Dictionary<int, HashSet<int>> AuraBuffDict = isPlayer ? _BattleStatsModel.PlayerAuraBuffDict : _BattleStatsModel.EnemyAuraBuffDict;
        foreach (int ids in AuraBuffDict.Keys)
        {
            AuraBuffSO AuraBuff = (AuraBuffSO)GetBuffSO(ids);
            // If that aura has no valid source, the search stops there rather than trying other
            // auras that grant the same buff.
            if (AuraBuff.AuraAddBuff.Config.BuffID == buffId)
            {
                BattleUnit Source = GetAuraCaster(isPlayer, AuraBuffDict[ids], AuraBuff, recipient);
                if (Source == null)
                {
                    break;
                }
                AddBuff(Source, recipient, buffId, isAuraEffect: true);
                return;
            }
        }

    }

    /// <summary>
    /// Stun and frozen are the only control buffs. They shorten under ControlTimeReduction and
    /// toggle the BeControlled condition.
    /// </summary>
    public bool IsControlBuff(int buffId)
    {
        return buffId == BuffDB.StunBuff || buffId == BuffDB.FrozenBuff;
    }

    /// <summary>
    /// True only for stun applications where the caller allowed propagation.
    /// </summary>
    public static bool ShouldTriggerTempleStunPropagation(int buffId, bool allowTempleStunPropagation)
    {
        return buffId == BuffDB.StunBuff && allowTempleStunPropagation;
    }

    /// <summary>
    /// TempleJudgmentMark also counts as stunned. With BaseAtkFakeStun, a player normal attack
    /// treats any target as stunned. The property pattern is false for a null skill, and a null
    /// unit is never stunned.
    /// </summary>
    public bool IsStunnedForCondition(BattleUnit battleUnit, SkillInstance skill = null, bool isPlayerAttack = false)
    {
        return battleUnit != null &&
               (battleUnit.UnitBuffs.HasBuff(BuffDB.StunBuff) ||
                battleUnit.UnitBuffs.HasBuff(BuffDB.TempleJudgmentMark) ||
                (isPlayerAttack &&
                 skill is { SkillType: SkillType.NormalAttack } &&
                 _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkFakeStun)));
    }
    /// <summary>
    /// Every cooldown goes down by deltaTime, and entries that reach zero or less are dropped. For
    /// example, 0.3 left with a delta of 0.5 becomes -0.2 and is removed.
    /// </summary>
    public static void UpdateBuffCooldowns(Dictionary<BuffSO, float> cooldowns, float deltaTime)
    {
        if (cooldowns.Count == 0)
            return;

        // Keys are copied into a pooled list first, because removing from a Dictionary while
        // enumerating its own Keys would throw. The list goes back to the pool on dispose.
        using (ListPool<BuffSO>.Get(out var keys))
        {
            keys.AddRange(cooldowns.Keys);
            foreach (var buff in keys)
            {
                cooldowns[buff] -= deltaTime;
                if (cooldowns[buff] <= 0)
                    cooldowns.Remove(buff);
            }
        }
    }

    /// <summary>
    /// Turns time spent stunned on an enemy into whole-second ticks and returns how many fired this
    /// frame. The leftover fraction for each stun instance is kept in PeriodicBuffTimers.
    /// </summary>
    public static int AdvanceThornguardStunTimer(UnitBuffs buffs, float deltaTime, bool enabled)
    {
        var stunInstance = buffs.GetBuffInstance(BuffDB.StunBuff);
        if (stunInstance == null)
            return 0;
        // When disabled, when the owner is dead or not an enemy, or when the stun is due for
        // removal, the stored remainder is discarded so a later stun starts from zero.
        if (!enabled || !buffs.Owner.IsAlive || buffs.Owner.BattlePosition.DisplayType != BattleUnitDisplayType.Enemy || stunInstance.IsBuffNeedToRemove())
        {
            buffs.PeriodicBuffTimers.Remove(stunInstance);
            return 0;
        }
        buffs.PeriodicBuffTimers.TryGetValue(stunInstance, out var accumulated);
        // A stun that is not permanent counts at most its remaining duration, so a 0.3s remainder
        // within a 0.5s frame adds only 0.3.
        accumulated += Mathf.Max(0f, stunInstance.BuffSO.Config.IsPermanent ? deltaTime : Mathf.Min(deltaTime, stunInstance.CurrentDuration));
        // The 1e-5 tolerance absorbs float drift. For example, 0.7 carried plus 0.5 gives 1 tick
        // and keeps 0.2 for the next frame.
        var firedTicks = Mathf.FloorToInt(accumulated + 0.00001f);
        buffs.PeriodicBuffTimers[stunInstance] = Mathf.Max(0f, accumulated - firedTicks);
        return firedTicks;
    }

    /// <summary>
    /// Steps a periodic buff in chunks no longer than its interval, so one long frame fires every
    /// tick it covers. Time is scaled by GetExtraFreqValue: the interval timer advances by the
    /// scaled time while duration drops by real time. At frequency 2 with interval 1, one second
    /// gives two ticks and costs one second of duration.
    /// </summary>
    private void AdvancePeriodicBuff(UnitBuffs buffs, PeriodicBuffInstance buff, float deltaTime)
    {
        var currentFreq = buff.GetExtraFreqValue();
        if (currentFreq <= 0 || buff.TriggerInterval <= 0)
            return;
        // A frequency or interval of zero or less returns early, leaving both the timer and the
        // duration untouched.
        var remaining = Mathf.Max(0, deltaTime) * currentFreq;
        var accumulated = 0f;
        buffs.PeriodicBuffTimers.TryGetValue(buff, out accumulated);
        var periodicSO = (PeriodicEffectBuffSO)buff.BuffSO;
        while (remaining > 0 && !buff.IsBuffNeedToRemove())
        {
            // Each chunk goes at most to the next tick boundary, and for non-permanent buffs at
            // most the remaining duration.
            var advance = Mathf.Min(remaining, Mathf.Max(0, buff.TriggerInterval - accumulated));
            if (!periodicSO.Config.IsPermanent)
                advance = Mathf.Min(advance, buff.CurrentDuration);
            // The chunk is divided back by the frequency before duration is reduced. This converts
            // scaled time back into real time.
            buff.ReduceDuration(advance / currentFreq);
            remaining -= advance;
            accumulated += advance;
            // A tick is counted when the timer reaches the interval within 1e-5, so float drift
            // cannot skip one.
            var fullTick = accumulated + 1e-05f >= buff.TriggerInterval;
            var durationExhausted = !periodicSO.Config.IsPermanent && buff.CurrentDuration <= 1e-05f;
            // When the duration runs out between ticks, the tiny leftover is trimmed and a final
            // tick fires even though the interval was not reached.
            if (durationExhausted && buff.CurrentDuration > 0)
                buff.ReduceDuration(buff.CurrentDuration / currentFreq);
            if (fullTick || durationExhausted)
            {
                accumulated = fullTick ? Mathf.Max(0, accumulated - buff.TriggerInterval) : 0;
                buffs.PeriodicBuffTimers[buff] = accumulated;
                // The effect hits the owner's current target or the owner, depending on the
                // definition. The timer was saved just before, so if the effect kills the owner or
                // removes this buff, returning here keeps it.
                periodicSO.Effect.ApplyEffect(periodicSO.IsDealToOwnersTarget ? buffs.Owner.Target : buffs.Owner, buff);
                if (!buffs.Owner.IsAlive || !buffs.ActiveBuffs.Contains(buff))
                    return;
            }
            if (durationExhausted)
                break;
        }
        // Stores the partial progress so the next frame continues from it.
        buffs.PeriodicBuffTimers[buff] = accumulated;
    }

    /// <summary>
    /// One frame of buff upkeep for a unit. Cooldowns come first, then Thornguard stun ticks, then
    /// one duration pass over a snapshot of the active buffs, with removals held back for a second
    /// pass.
    /// </summary>
    private void _UpdateUnitBuffs(ref UnitBuffs buffs, float deltaTime)
    {
        if (GameCore.GameState.Value != GameStates.Battle ) 
            return;
        //冷却时间减少
        UpdateBuffCooldowns(buffs.BuffCooldowns, deltaTime);

        if (buffs.ActiveBuffs.Count == 0)
            return;
        
        // Thornguard (沙血)
        bool thornguardStunnedEarly = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardStunnedDamage);
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        BattleUnit player = thornguardStunnedEarly ? battleManageSystem.GetPlayerUnit() : null;
        // Ticks can only be positive when player is non-null and alive. Each tick casts the Thorns
        // skill at the stunned unit for the player's Thorns value, and stops once the unit dies or
        // loses the stun.
        int ticks = AdvanceThornguardStunTimer(buffs, deltaTime, player != null && player.IsAlive);
        for (int tick = 0; tick < ticks && buffs.Owner.IsAlive && buffs.HasBuff(BuffDB.StunBuff); tick++)
        {
            int damageAmount = player.UnitStats.GetStatsValue(StatsType.Thorns);
            if (damageAmount > 0)
                battleManageSystem.CastSkill(player, buffs.Owner.BattlePosition,
                    new SkillInstance(SkillDB.Thorns, 1,SkillType.ExtraSkill, true), damageAmount);
        }

        // Update buff layers in one sweep.
        using var allBuffsPool = ListPool<BuffInstance>.Get(out var allBuffs);
        // Both lists are pooled and returned when the method exits, including the early return on
        // death.
        using var _buffsNeedToRemovePooled = ListPool<BuffInstance>.Get(out var buffsNeedtoRemove);

        // Iterating a copy lets effects add or remove buffs during the loop. Each buff is checked
        // against the live list before and after its update.
        allBuffs.AddRange(buffs.ActiveBuffs);

        foreach (var buff in allBuffs)
        {
            // In case dot killed
            if (!buffs.ActiveBuffs.Contains(buff))
                continue;

            // Periodic buffs manage their own duration inside AdvancePeriodicBuff, while every
            // other buff simply loses deltaTime.
            if (buff as PeriodicBuffInstance is { } periodicBuff)
                AdvancePeriodicBuff(buffs, periodicBuff, deltaTime);
            else
                buff.ReduceDuration(deltaTime);

            // If any effect kills the owner, the whole update stops, and the removals collected so
            // far are not processed.
            if (!buffs.Owner.IsAlive)
                return;

            if (!buffs.ActiveBuffs.Contains(buff))
                continue;

            this.SendEvent(new BuffUpdateEvent(buffs.Owner, buff));

            // A ReduceLayer buff that runs out is refreshed with a freshly computed default
            // duration and a layer argument of -1. This is the same form RemoveBuffLayers uses to
            // drop layers, so the buff steps down rather than ending outright.
            if (buff.CurrentDuration <= 0 && buff.BuffSO.Config.EndType == BuffEndType.ReduceLayer)
                buffs.RefreshBuff(buff, 
                    GenerateBuffDuration(0,buff.BuffSO, this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(buff.Caster), buff.Caster.UnitStats, buffs.Owner.UnitStats, addBuffSkill:buff.AddBuffSkill), -1);

            if (buff.IsBuffNeedToRemove())
                buffsNeedtoRemove.Add(buff);

            // An expiring damage-charge buff releases its stored effect as it goes, on the owner
            // or its target depending on IsDealToSelf.
            if (buffsNeedtoRemove.Contains(buff))//当执剑人的虚妄被冰冻抹除时，执行刺魂
            {
                if (buff.BuffType == BuffType.DmgChargeBuff)
                {
                    DmgChargeBuffSO buffSo = buff.BuffSO as DmgChargeBuffSO;
                    if (buffSo.IsDealToSelf)
                        buffSo.Effect.ApplyEffect(buffs.Owner, buff);
                    else
                        buffSo.Effect.ApplyEffect(buffs.Owner.Target, buff);
                }
            }
        }

        // Removal is deferred to this second loop so that it does not disturb the sweep above.
        foreach (var buff in buffsNeedtoRemove)
        {
            // Rechecked because earlier removals in this loop may already have taken the buff off,
            // including companion removals inside RemoveBuff. Removal is done by id.
            if (buffs.ActiveBuffs.Contains(buff) && buff.IsBuffNeedToRemove())
            {
                RemoveBuff(buffs.Owner, buff.BuffSO.Config.BuffID);
            }
        }
    }

    /// <summary>
    /// 所有buffs的更新（持续时间），内部先更新再移除
    /// </summary>
    public void UpdateUnitsBuffs(float deltaTime)
    {
        // Player units come first, then enemies, then the dummy unit if there is one; null slots
        // are skipped.
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null)
            {
                _UpdateUnitBuffs(ref _BattleStatsModel.PlayerUnits[i].UnitBuffs, deltaTime);
            }
        }
        for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
        {
            if (_BattleStatsModel.EnemyUnits[i] != null)
            {
                _UpdateUnitBuffs(ref _BattleStatsModel.EnemyUnits[i].UnitBuffs, deltaTime);
            }
        }
        if(_BattleStatsModel.DummyUnit!=null)
            _UpdateUnitBuffs(ref _BattleStatsModel.DummyUnit.UnitBuffs, deltaTime);
    }

    /// <summary>
    /// Per-frame entry point. It returns outside Battle, so Pause freezes every buff timer and
    /// cooldown.
    /// </summary>
    public void UpdateBuffStatusPerFrame(float deltaTime)
    {
        if (GameCore.GameState.Value != GameStates.Battle) return;
        UpdateUnitsBuffs(deltaTime);
    }

    public GameObject GetBuffEffect(int buffId)
    {
        return GetBuffSO(buffId).Config.BuffEffectObj;
    }

    /// <summary>
    /// Fires the event on buffOwner's buffs with target as the subject, then removes each buff
    /// registered to end on that event.
    /// </summary>
    public void TriggerBuffEvent(BattleUnit buffOwner, BattleUnit target, EventBuffTriggerType eventType,SkillType skillType = SkillType.None)
    {
        buffOwner.UnitBuffs.TriggerEvent(eventType, target);
        
        //如果有事件触发移除的buff
        if (buffOwner.UnitBuffs.EventTriggerRemoveBuffs.TryGetValue(eventType, out List<BuffInstance> eventRemoveBuffs))
        {
            // Walks backwards, which keeps the indices valid if removals shrink this list.
            for (int i = eventRemoveBuffs.Count - 1; i >=0; --i)
            {
                // Keen eye survives when KeenEyePossibleKeep is owned and IsSuccessTrigger(20)
                // succeeds, or always on normal attacks with BaseAtkNoCostKeenEye. This applies
                // only when the owner is a player character.
                if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(buffOwner) &&
                    eventRemoveBuffs[i].BuffSO.Config.BuffID == BuffDB.KeenEyeBuff &&
                    (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.KeenEyePossibleKeep) &&
                     this.GetUtility<Utility>().IsSuccessTrigger(20) ||
                     (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkNoCostKeenEye) && skillType == SkillType.NormalAttack)
                     ))
                    continue;
                RemoveBuff(buffOwner, eventRemoveBuffs[i].BuffSO.Config.BuffID);
            }
        }
    }

    /// <summary>
    /// Turns a base value into the integer strength stored on an instance. Ignite and poison ignore
    /// the input and compute their value from the caster's stats.
    /// </summary>
    public int GetBuffModifiedValue(UnitStats casterStats, int buffID, SkillInstance skillInstance = null, float modifyValue = 0.0f, UnitBuffs targetBuffs = null, bool isPlayer = true)
    {
        // ReduceArmorSup makes a flat armor break half again as strong, so -20 becomes -30.
        if(buffID == BuffDB.ArmorBreak && skillInstance != null && skillInstance.ContainsSupportGem(SupportGemDB.ReduceArmorSup))
            modifyValue *= 1.5f;

        //燃烧持续伤害(攻击力影响)
        if(buffID == BuffDB.Ignite)
        {
            // Ignite strength is 20 plus ExtraIgniteDmg, times the fire enhance bonus. With
            // ExtraIgniteDmg 10 and FireEffectEnhance 50, that is 30 × 1.5 = 45, and
            // MoreIgniteDmgSup raises it to 81.
            modifyValue = (20 + casterStats.GetStatsValue(StatsType.ExtraIgniteDmg)) * (1.0f + casterStats.GetStatsValue(StatsType.FireEffectEnhance_Percent) * 0.01f);
            if (skillInstance != null && skillInstance.ContainsSupportGem(SupportGemDB.MoreIgniteDmgSup))
                modifyValue *= 1.8f;
        }

        //中毒伤害(中毒伤害和攻击力影响)
        if (buffID == BuffDB.PoisonBuff)
        {
            // ResidualPoison keeps the given value, rounded up, and skips the gem factor.
            if (skillInstance != null && skillInstance.SkillID == SkillDB.ResidualPoison)
                return Mathf.CeilToInt(modifyValue);

            int percent = casterStats.GetStatsValue(StatsType.PoisonDmg_Percent);
            // Each elemental percent adds its amount above 100. Fire 120, ice 100, thunder 100 and
            // dark 110 add 30 points to the poison percent.
            if (isPlayer && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EleToPoisonDmg))
            {
                StatsType[] eleTypes = new StatsType[] { StatsType.FireDmg_Percent, StatsType.IceDmg_Percent, StatsType.ThunderDmg_Percent, StatsType.DarkDmg_Percent };
                for (int i = 0; i < eleTypes.Length; ++i)
                    percent += (casterStats.GetStatsValue(eleTypes[i]) - 100);
            }
            // Poison is 2% of attack power scaled by the percent, so attack 1000 at 150 gives 30.
            modifyValue = casterStats.AttackPower * 0.02f * percent * 0.01f;

            if (skillInstance != null && skillInstance.ContainsSupportGem(SupportGemDB.CompoundSup) &&
                targetBuffs != null && targetBuffs.HasBuff(BuffDB.BleedBuff))
            {
                modifyValue *= 1.2f;
            }
        }

        // Rounds up, which moves negatives toward zero, so -20.5 becomes -20. Percentage armor
        // breaks skip the gem factor here because GetBuffEnhanceValue applies it.
        double final = System.Math.Ceiling(modifyValue * (IsPercentageArmorBreak(buffID) ? 1f : SupportGemExpansion.BuffValue(buffID, skillInstance)));
        // NaN gives 0. Other values are clamped to ±int.MaxValue before the cast.
        return !double.IsNaN(final) ? (int)System.Math.Max(-int.MaxValue, System.Math.Min(int.MaxValue, final)) : 0;
    }

    /// <summary>
    /// With EndlessRage, half of the player's rage consumptions are skipped entirely, and the
    /// ConsumedRage flag is not set.
    /// </summary>
    public void RemoveBuffLayers(BattleUnit buffOwner, int buffId, int layerCnt, SkillInstance consumingSkill = null)
    {
        //圣言：杀戮怒意不减层概率触发
        if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(buffOwner) && buffId == BuffDB.RageBuff 
                                                                                 && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EndlessRage)
                                                                                 && this.GetUtility<Utility>().IsSuccessTrigger(50))
            return;

        var buffInstance = buffOwner.UnitBuffs.GetBuffInstance(buffId);
        if (buffInstance != null)
        {
            // The flag is set only when a player-character's rage actually has layers to give up.
            if (consumingSkill != null && buffId == BuffDB.RageBuff && layerCnt > 0 && buffInstance.Layer > 0 && this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(buffOwner))
                consumingSkill.ConsumedRage = true;
            // Drops layers by refreshing with -layerCnt, along with a freshly computed default
            // duration based on the stored caster and skill.
            buffOwner.UnitBuffs.RefreshBuff(buffInstance,GenerateBuffDuration(0,buffInstance.BuffSO,this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(buffInstance.Caster), buffInstance.Caster.UnitStats, buffOwner.UnitStats, buffInstance.AddBuffSkill), -layerCnt);
            // Once rage reaches zero layers, SacrificeofWrath is removed alongside it.
            if (buffOwner.UnitBuffs.GetBuffLayer(buffId) == 0 && buffId==BuffDB.RageBuff)
                RemoveBuff(buffOwner,BuffDB.SacrificeofWrath);
            if (buffInstance.IsBuffNeedToRemove())
                RemoveBuff(buffOwner, buffId);
        }
    }

    public bool IsPlagueBuff(int buffID) => buffID == BuffDB.FrostPlague || buffID == BuffDB.HeatPlague || buffID ==BuffDB.RotPlague;
    /// <summary>
    /// Counts the plague kinds already on the target other than the one being applied.
    /// </summary>
    public bool CanAddPlagueBuff(BattleUnit caster, BattleUnit buffOwner,int buffID)
    {
        // 计算目标身上异种状态的层数
        int plagueLayers = 0;
        if (buffOwner.UnitBuffs.HasBuff(BuffDB.FrostPlague) && buffID != BuffDB.FrostPlague)
            plagueLayers++;
        if (buffOwner.UnitBuffs.HasBuff(BuffDB.HeatPlague) && buffID != BuffDB.HeatPlague)
            plagueLayers++;
        if (buffOwner.UnitBuffs.HasBuff(BuffDB.RotPlague) && buffID != BuffDB.RotPlague)
            plagueLayers++;
        // The new plague is allowed only while that count is below 1 + ExtraDiseaseCnt. With no
        // bonus, a target with frost plague can take frost again but not heat. With a bonus of 1,
        // a third kind is refused once two others are present.
        return plagueLayers < 1+caster.UnitStats.GetStatsValue(StatsType.ExtraDiseaseCnt);
    }

    //破甲buff转换为减防buff
    public void TryAddArmorBreak(BuffInstance buffInstance, BattleUnit caster, BattleUnit buffOwner)
    {
        // Only ordinary stat buffs are examined; flat and percentage armor breaks are excluded.
        if (buffInstance.BuffType == BuffType.StatsBuff &&
            buffInstance.BuffSO.Config.BuffID != BuffDB.ArmorBreak &&
            !IsPercentageArmorBreak(buffInstance.BuffSO.Config.BuffID))
        {
            StatsBuffInstance statsBuffInstance = (StatsBuffInstance)buffInstance;
            // The buff's Armor modifiers are added to a ModifiableInt built from the owner's armor
            // stat, and its ModifiedValue is compared before and after to get the net change.
            ModifiableInt unitArmor = new ModifiableInt(buffOwner.UnitStats.GetStat(StatsType.Armor));
            int oldValue = unitArmor.ModifiedValue;
            List<StatsModifier> list = new List<StatsModifier>();
            for (int index = 0; index < statsBuffInstance.StatsModifiers.Count; ++index)
            {
                if (statsBuffInstance.StatsModifiers[index].AttributeType == StatsType.Armor)
                {
                    unitArmor.AddModifier(statsBuffInstance.StatsModifiers[index]);
                    list.Add(statsBuffInstance.StatsModifiers[index]);
                }
            }
            int armorChange = unitArmor.ModifiedValue - oldValue;
            if (armorChange < 0)
            {
                // A net reduction becomes a separate flat ArmorBreak carrying the change as its
                // value, so a -30 armor modifier produces ArmorBreak with -30. The armor modifiers
                // are then stripped from this instance. A net increase stays on the buff.
                AddBuff(caster, buffOwner, BuffDB.ArmorBreak, buffInstance.AddBuffSkill, buffmodifiedValue: armorChange);
                for (int index = 0; index < list.Count; ++index)
                {
                    statsBuffInstance.StatsModifiers.Remove(list[index]);
                }
            }
        }
    }

    /// <summary>
    /// Immunity goes to the strictly highest primary stat: strength for ignite, dexterity for
    /// thunder, intelligence for freeze. Ties give no immunity, so STR 50, DEX 50, INT 30 is immune
    /// to nothing.
    /// </summary>
    public bool IsImmuneEffect(UnitStats unitStats,int BuffID)
    {
        if (BuffID == BuffDB.Ignite)
            return unitStats.GetStatsValue(StatsType.Strength) >
                   Mathf.Max(unitStats.GetStatsValue(StatsType.Dexterity),
                       unitStats.GetStatsValue(StatsType.Intelligence));
        if(BuffID == BuffDB.ThunderBuff)
            return unitStats.GetStatsValue(StatsType.Dexterity) >
                   Mathf.Max(unitStats.GetStatsValue(StatsType.Strength),
                       unitStats.GetStatsValue(StatsType.Intelligence));
        if(BuffID == BuffDB.FreezeBuff)
            return unitStats.GetStatsValue(StatsType.Intelligence) >
                   Mathf.Max(unitStats.GetStatsValue(StatsType.Strength),
                       unitStats.GetStatsValue(StatsType.Dexterity));
        return false;
    }

    /// <summary>
    /// Recomputes derived player values in a fixed order: special effects with the no-weapon flag,
    /// then three stat transfers, then soul-skill effects, then a stats-modified event.
    /// </summary>
    public void CalEffects(PlayerStats playerStats)
    {
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        HashSet<StatsConditionType> conditionsType = itemManageSystem.GetPlayerWeaponConditions();
        playerStats.CalAllSpecialEffects(conditionsType.Contains(StatsConditionType.NoWeapon));//必须靠后，那时候才有转换属性的数值

        // Convert special attributes
        itemManageSystem.CalTransferStats(StatsType.DodgeToDeflect_Percent);
        itemManageSystem.CalTransferStats(StatsType.MpAddShield_Percent);
        itemManageSystem.CalTransferStats(StatsType.ArmorToShield_Percent);

        // Soul-skill effects are recalculated after the transfers, so they see the converted
        // values.
        this.GetSystem<SkillSystem>().CalAllActiveSkillSoulEffects(playerStats);
        this.SendEvent(new PlayerStatsModifyEvent());
    }
    /// <summary>
    /// Each damage-charge buff on the owner gets to act on the incoming damage. Triggered buffs
    /// release their effect on the owner or the target and are then removed by id.
    /// </summary>
    public void CalculateDmgCharge(BattleUnit buffOwner, ref SuperNumber damage, BattleUnit target)
    {
        List<BuffInstance> removeBuffList = new List<BuffInstance>();//不能在foreach里remove buff
        for (int i = 0; i < buffOwner.UnitBuffs.ActiveBuffs.Count; i++)
        {
            if (buffOwner.UnitBuffs.ActiveBuffs[i].BuffType == BuffType.DmgChargeBuff)
            {
                DmgChargeBuffInstance dmgChargeBuffInstance = buffOwner.UnitBuffs.ActiveBuffs[i] as DmgChargeBuffInstance;
                // The damage is passed by ref, so CanCastDmgChargeSkill may change it before later
                // charge buffs see it.
                bool isTrigger = dmgChargeBuffInstance.CanCastDmgChargeSkill(ref damage);
                DmgChargeBuffSO buffSo = dmgChargeBuffInstance.BuffSO as DmgChargeBuffSO;
                if (isTrigger)
                {
                    if (buffSo.IsDealToSelf)
                        buffSo.Effect.ApplyEffect(buffOwner, dmgChargeBuffInstance);
                    else
                        buffSo.Effect.ApplyEffect(target, dmgChargeBuffInstance);
                    removeBuffList.Add(dmgChargeBuffInstance);
                }
            }
        }
        // Removal by id happens after the scan, so the ActiveBuffs indices stay valid while
        // iterating.
        for (int i = 0; i < removeBuffList.Count; i++)
        {
            RemoveBuff(buffOwner,removeBuffList[i].BuffSO.Config.BuffID);
        }
    }
}
