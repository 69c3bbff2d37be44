/*
 * Manages the selected hero's skills. It keeps the cast-sequence slots in the save data and
 * computes skill costs, cooldowns and attack intervals. It turns soul skills on and off along with
 * their stat effects and auto-cast links, applies support-gem stat modifiers, locks and unlocks
 * skill stones, and works out each skill's real level. It also builds the named arguments for
 * localized skill descriptions. Nearly every method reaches save data through
 * HeroSaveDatas[SelectSaveIdx], so the models cached in OnInit must be set first, and changing the
 * selected save changes what every call reads and writes. Several flows depend on call order:
 * ActiveSoulSkill and DeactiveSoulSkill change the ActiveSoulSkills list before recalculating gem
 * effects, and CalSkillExtraLevel overwrites RealLevel, which drops any bonus added after it.
 */
using UnityEngine;
using System.Collections.Generic;
using QFramework;
using System;
using UnityEngine.Localization;
using System.Linq;

public class SkillSystem : AbstractSystem
{
    /// <summary>
    /// Supplies SelectSaveIdx and the live player state: PlayerStats, UsedSoulPoint,
    /// GemsEffectDict, AutoCastSkillInstances and the hand, click and pet skill instances.
    /// </summary>
    private PlayerModel _PlayerModel;
    /// <summary>
    /// Holds GameSaveData. Cast sequences, the skill inventory and ActiveSoulSkills for each hero
    /// live here and are indexed by the player model's SelectSaveIdx.
    /// </summary>
    private GameCoreModel _GameCoreModel;
    /// <summary>
    /// Both models are fetched once here. Every other method dereferences them, so none may run
    /// before the architecture initializes this system.
    /// </summary>
    protected override void OnInit()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
    }

    /// <summary>
    /// Stores an inventory slot index at a cast-sequence position. A value of -1 marks the position
    /// empty, and the rest of this class reads -1 the same way. The position must lie inside
    /// SkillCastSequence.
    /// </summary>
    public void SetSkill(int position, int skillPosition)
    {
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position] = skillPosition;
        // The event carries only the position, so listeners re-read the sequence themselves. The
        // guidance step completes only when a real slot is placed, not when a position is cleared.
        this.SendEvent(new SetSkillSequenceEvent(position));
        if (skillPosition >= 0)
            GuidanceProgressStore.Complete(GuidanceTopic.SkillEquip);
    }

    /// <summary>
    /// Swaps the slot indices stored at two cast positions.
    /// </summary>
    public void SwitchSkillCast(int position1, int position2)
    {
        // Swapping a position with itself would change nothing, so returning early avoids sending
        // two useless refresh events.
        if (position1 == position2)
            return;

        int temp = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position1];
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position1] = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position2];
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position2] = temp;

        // One event per position, so views showing either position refresh.
        this.SendEvent(new SetSkillSequenceEvent(position1));
        this.SendEvent(new SetSkillSequenceEvent(position2));
    }

    /// <summary>
    /// attackSpeed is a percentage, so 100 gives a factor of 1. Example: attackSpeed 150 with
    /// SpeedPhySup gives a factor of 1.5 × 1.15 = 1.725, and a CastTime of 1.2 gives an interval of
    /// 1.2 / 1.725 ≈ 0.70 s. HeavyStrikeSup lowers the factor, so at 100 speed a 1 s cast becomes 1
    /// / 0.6 ≈ 1.67 s.
    /// </summary>
    public float GetAttackInterval(SkillInstance skillInstance, int attackSpeed)
    {
        float attackSpeedFactor = attackSpeed * 0.01f;
        if (skillInstance.ContainsSupportGem(SupportGemDB.SpeedPhySup))
            attackSpeedFactor *= 1.15f;
        if (skillInstance.ContainsSupportGem(SupportGemDB.SpeedCastSup))
            attackSpeedFactor *= 1.2f;
        if (skillInstance.ContainsSupportGem(SupportGemDB.HeavyStrikeSup))
            attackSpeedFactor *= 0.6f;
        // ChargedLightningSup lengthens the interval by a quarter, applied to CastTime rather than
        // to the speed factor.
        float chargeCdTime = skillInstance.ContainsSupportGem(SupportGemDB.ChargedLightningSup) ? 1.25f : 1f;
        float attackInterval = GetSkillConfig(skillInstance.SkillID).CastTime * chargeCdTime / attackSpeedFactor;

        // The result has a floor of 0.1 s. A computed 0.05 s returns 0.1.
        return attackInterval > 0.1f ? attackInterval : 0.1f;
    }

    /// <summary>
    /// Builds the full cost from separate buckets in a fixed order: type-specific base amounts,
    /// soul points, level-scaled mana, trinket and gem multipliers, the Resurgence waiver, the
    /// career multiplier, clamping, the split between resources, and finally the auto-cast
    /// surcharge. The upcoming flag only reaches CareerTalentSystem and the cooldown lookup.
    /// </summary>
    public SkillCost GetSkillCost(SkillInstance skillInstance, UnitStats casterStats, bool upcoming = true)
    {
        SkillConfigSO skillConfig = GetSkillConfig(skillInstance.SkillID);

        SkillCost baseSkillCost = new SkillCost();

        float clickGoldCost = 0;
        float soulPointCost = 0;
        float clickManaCost = 0;
        float attackCostHp = 0;

        // Click attacks pay gold and mana scaled by ManaCost_Percent. Example: 80% with
        // ClickManaCost 10 gives 8 mana. The mana part is clamped at 0 after rounding; the gold
        // part is not clamped here.
        if (skillInstance.SkillType == SkillType.ClickAttack)
        {
            clickGoldCost = Mathf.RoundToInt(casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f
                * casterStats.GetStatsValue(StatsType.ClickGoldCost)
                );
            clickManaCost = Mathf.RoundToInt(casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f
                * casterStats.GetStatsValue(StatsType.ClickManaCost)) < 0 ? 0 :
                Mathf.RoundToInt(casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f
                * casterStats.GetStatsValue(StatsType.ClickManaCost));
        }

        // Normal attacks pay a flat HP amount plus a percentage of max MP. Example: 2% of 500
        // MaxMP gives 10 mana.
        if (skillInstance.SkillType == SkillType.NormalAttack)
        {
            attackCostHp = casterStats.GetStatsValue(StatsType.BaseAtkHpCost);
            clickManaCost = casterStats.GetStatsValue(StatsType.BaseAtkMpCost_Percent) * 0.01f * casterStats.GetResourceStatsValue(StatsType.MaxMP).ToIntClamped();
        }

        // A soul-point cost comes only from a positive config value. Summon skills then scale it,
        // so 10 points at 50% becomes 5.
        if (skillConfig.SoulPointCost > 0)
            soulPointCost = skillConfig.SoulPointCost;

        if (skillConfig.Tags.Contains(SkillTag.Summon))
            soulPointCost *= casterStats.GetStatsValue(StatsType.SummonSoulPointsCost_Percent) * 0.01f;

        // Every skill type gets this level-scaled cost. When the config's resource is not MP, the
        // amount ends up as HP cost further down.
        float manaCost = casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f *
            GetLevelCost(skillConfig.Cost, skillConfig.CostIncPara, skillInstance.RealLevel, skillConfig.CostResource);

        if (skillInstance.SkillType == SkillType.TrinketSkill)
            manaCost *= casterStats.GetStatsValue(StatsType.TrinketCost_Percent) * 0.01f;

        // SaveManaSup cuts every bucket except soul points to 70%. Example: 20 mana becomes 14.
        if (skillInstance.ContainsSupportGem(SupportGemDB.SaveManaSup))
        {
            manaCost *= 0.7f;
            clickGoldCost *= 0.7f;
            clickManaCost *= 0.7f;
            attackCostHp *= 0.7f;
        }

        // Resurgence waives all non-soul costs while the Surrounded condition is active.
        // CellDivisionSup below still raises soul points afterwards.
        if (skillInstance.ContainsSupportGem(SupportGemDB.ResurgenceSup) && _PlayerModel.AddedConditionStats.Contains(StatsConditionType.Surrounded))
        {
            manaCost = 0;
            clickGoldCost = 0;
            clickManaCost = 0;
            attackCostHp = 0;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.CellDivisionSup))
            soulPointCost *= 1.2f;

        // Gold and soul points are final here, before the career multiplier, so that multiplier
        // only touches manaCost.
        baseSkillCost.GoldCost = Mathf.RoundToInt(clickGoldCost);
        baseSkillCost.SoulPointCost = Mathf.RoundToInt(soulPointCost);

        if (casterStats is PlayerStats)
            manaCost *= this.GetSystem<CareerTalentSystem>().CostMultiplier(skillInstance, upcoming);

        if (manaCost < 0) { manaCost = 0; }

        // For MP skills, clickManaCost joins after the career multiplier and clamp. A share of the
        // total, with the transfer percentage clamped to 0 to 100%, moves to HP and is rounded up.
        // Example: 25 mana with 40% transfer gives ceil(10) = 10 HP and 15 mana, plus any rounded
        // attack HP cost.
        if (skillConfig.CostResource == ResourceType.MP)
        {
            manaCost += clickManaCost;
            int cosHpFromMana = Mathf.CeilToInt(Mathf.Clamp01(casterStats.GetStatsValue(StatsType.ManaCostTransferToHP_Percent) * 0.01f) * manaCost);
            baseSkillCost.HpCost = cosHpFromMana + Mathf.RoundToInt(attackCostHp);
            baseSkillCost.ManaCost = Mathf.RoundToInt(manaCost - cosHpFromMana) < 0 ? 0 : Mathf.RoundToInt(manaCost - cosHpFromMana);
        }
        else
            baseSkillCost.HpCost = Mathf.RoundToInt(manaCost);

        // Active skills linked as a soul skill's auto-cast pay extra in proportion to their
        // cooldown. Example: a 5 s cooldown gives a modifier of 0.5, so 20 HP becomes 30. Each
        // resource is rounded separately.
        if (skillInstance.SkillType == SkillType.ActiveSkill && IsSkillInstanceInsert(skillInstance))
        {
            float cdModifier = GetActualSkillCD(skillInstance, casterStats, upcoming) * 0.1f;
            baseSkillCost.HpCost += Mathf.RoundToInt(baseSkillCost.HpCost * cdModifier);
            baseSkillCost.ManaCost += Mathf.RoundToInt(baseSkillCost.ManaCost * cdModifier);
            baseSkillCost.GoldCost += Mathf.RoundToInt(baseSkillCost.GoldCost * cdModifier);
            baseSkillCost.SoulPointCost += Mathf.RoundToInt(baseSkillCost.SoulPointCost * cdModifier);
        }

        return baseSkillCost;
    }

    /// <summary>
    /// MP costs with growth above 1 grow exponentially up to level 20 and then add 10% of the
    /// level-20 value per extra level. Example: cost 10, growth 1.1, level 25 gives 10 × 1.1^20 ≈
    /// 67.3, times 1.5 ≈ 100.9. Other cases grow purely exponentially. A growth of 0 or less counts
    /// as 1, which keeps the cost flat.
    /// </summary>
    public static float GetLevelCost(float cost, float costGrowth, int level, ResourceType resource = ResourceType.MP)
    {
        if (resource == ResourceType.MP && costGrowth > 1f && level > 20)
            return cost * Mathf.Pow(costGrowth, 20f) * (1f + 0.1f * (level - 20));

        return cost * Mathf.Pow(costGrowth > 0f ? costGrowth : 1f, level);
    }

    /// <summary>
    /// Only Provoke scales with level; every other skill returns its configured cooldown. Provoke's
    /// reduction approaches 25%. Example: level 21 gives growth 20, so the factor is 1 − 0.25 × 20
    /// / 40 = 0.875.
    /// </summary>
    public static float GetLevelCooldown(SkillConfigSO config, int level)
    {
        float growth = Mathf.Max(0f, level - 1f);
        if (config.SkillID != SkillDB.Provoke)
            return config.Cooldown;

        return config.Cooldown * (1f - 0.25f * growth / (growth + 20f));
    }

    /// <summary>
    /// A null unitStats falls back to the player's stats. The career multiplier applies only to
    /// PlayerStats. StoreEnergy loses 0.2 s per real level.
    /// </summary>
    public float GetActualSkillCD(SkillInstance skillInstance, UnitStats unitStats = null, bool upcoming = false)
    {
        if (unitStats == null)
            unitStats = this.GetSystem<InfoSystem>().GetPlayerStats();

        float cooldown = GetLevelCooldown(GetSkillConfig(skillInstance.SkillID), skillInstance.RealLevel)
            * (unitStats is PlayerStats ? this.GetSystem<CareerTalentSystem>().CooldownMultiplier(skillInstance, upcoming) : 1f);
        if (skillInstance.SkillID == SkillDB.StoreEnergy)
            cooldown -= 0.2f * skillInstance.RealLevel;

        // Click attacks return here, scaled by ClickFreq_Percent, so CoolDownSup never affects
        // them. Example: 2 s with 50% gives 2 × 100 / 150 ≈ 1.33 s.
        if(skillInstance.SkillType == SkillType.ClickAttack)
        {
            return cooldown * 100 / (100 + unitStats.GetStatsValue(StatsType.ClickFreq_Percent));
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.CoolDownSup))
            cooldown *= 0.7f;

        // Active and soul skills are scaled by CoolDownAccelerate_Percent in the same way. Other
        // types return after the gem reduction alone.
        if (skillInstance.SkillType == SkillType.ActiveSkill || skillInstance.SkillType == SkillType.SoulSkill)
            return cooldown * 100 / (100 + unitStats.GetStatsValue(StatsType.CoolDownAccelerate_Percent));

        return cooldown;
    }

    /// <summary>
    /// Returns null for an empty slot. Items in the skill inventory are treated as SkillStones and
    /// their skill instance is returned.
    /// </summary>
    public SkillInstance GetSkillInstance(int slotIdx)
    {
        return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillInventory.Slots[slotIdx].Item == null ? null :
             (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillInventory.Slots[slotIdx].Item as SkillStone).skill;
    }

    /// <summary>
    /// The click, main-hand and off-hand getters return instances held on PlayerModel, not stones
    /// from the skill inventory.
    /// </summary>
    public SkillInstance GetClickSkillInstance()
    {
        return _PlayerModel.ClickSkillInstance;
    }

    public SkillInstance GetMainHandSkillInstance()
    {
        return _PlayerModel.MainHandSkillInstance;
    }

    public SkillInstance GetOffHandSkillInstance()
    {
        return _PlayerModel.OffHandSkillInstance;
    }
    
    /// <summary>
    /// Resolves a cast position to its inventory slot, then to the slot's skill. An empty position
    /// (-1) gives null.
    /// </summary>
    public SkillInstance GetSkillInstanceFromSequence(int position)
    {
        int skillIdx = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position];
        if (skillIdx == -1)
            return null;

        return GetSkillInstance(skillIdx);
    }

    /// <summary>
    /// Both config getters look up by ID in GameDBModel's databases, so an ID the database lacks
    /// fails there.
    /// </summary>
    public SkillConfigSO GetSkillConfig(int skillID)
    {
        return this.GetModel<GameDBModel>().SkillDB.Skills[skillID];
    }

    public SupportGemConfigSO GetSupportGemConfig(int gemID)
    {
        return this.GetModel<GameDBModel>().SupportGemDB.SupportGemConfigs[gemID];
    }

    /// <summary>
    /// Rejects gem ID -1 without showing a message. A gem already socketed in this skill shows a
    /// modal and is rejected, so no skill holds duplicate gems through this check.
    /// </summary>
    public bool CanEquipSpportGem(int gemID, SkillInstance skillInstance)
    {
        if (gemID == -1)
            return false;

        for (int i = 0; i < skillInstance.SupportGems.Slots.Length; i++)
        {
            if (skillInstance.SupportGems.Slots[i].Item != null && (skillInstance.SupportGems.Slots[i].Item as SupportGem).SupportGemID == gemID)
            {
                SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "SameSupportGemEquiped").GetLocalizedString(),
                null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
                "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); }, null);
                return false;
            }
        }

        SupportGemConfigSO supportGemConfig = GetSupportGemConfig(gemID);
        // A gem whose RequireTag includes None fits any skill.
        if (supportGemConfig.RequireTag.Contains(SkillTag.None))
            return true;

        // The loop body returns on its first element, so this only tests whether the skill's tags
        // and the gem's required tags share at least one tag.
        foreach (SkillTag skillTag in GetSkillConfig(skillInstance.SkillID).Tags.Intersect(supportGemConfig.RequireTag))
            return true;

        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "SkillNotSuitSupportGem").GetLocalizedString(),
            null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
            "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); }, null);

        return false;
    }

    /// <summary>
    /// Available soul points are the SoulPoint stat minus points already used. The skill's
    /// soul-point cost must fit in that remainder, or a modal is shown.
    /// </summary>
    public bool TryActiveSoulSkill(int index)
    {
        SkillInstance skillInstance = GetSkillInstance(index);
        if (_PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - _PlayerModel.UsedSoulPoint < GetSkillCost(skillInstance, _PlayerModel.PlayerStats).SoulPointCost)
        {
            SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "SoulPointIsNotEnough").GetLocalizedString(),
            null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
            "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); }, null);
            return false;
        }
        // The skill goes into ActiveSoulSkills before ActiveSoulSkill runs, because CalGemEffect
        // treats a soul skill as valid only while it is in that list. Adding it later would leave
        // the gem modifiers unapplied.
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills.Add(skillInstance);
        ActiveSoulSkill(skillInstance);
        if (GuidanceView.SoulReady(skillInstance))
            GuidanceProgressStore.Complete(GuidanceTopic.SoulSkill);
        return true;
    }

    /// <summary>
    /// Registers the soul skill's auto-cast driver when its config asks for one. Entries are keyed
    /// by skill ID and added with Dictionary.Add, which throws if that ID is already registered.
    /// </summary>
    public void ActiveSoulSkill(SkillInstance soulSkill)
    {
        SkillConfigSO skillConfig = GetSkillConfig(soulSkill.SkillID);
        if (skillConfig.IsNeedToInsertAutoSkill)
        {
            AutoCastSkillEffectInstance autoCastSkillEffectInstance = 
                new AutoCastSkillEffectInstance(skillConfig.GenEnergyType, skillConfig.GenEnergyValue, soulSkill);

            autoCastSkillEffectInstance.AutoCastSkill = soulSkill.AutoCastSkill;

            _PlayerModel.AutoCastSkillInstances.Add(soulSkill.SkillID, autoCastSkillEffectInstance);
        }

        // Gem effects and real level come first. After that the stat effect, used soul points, pet
        // state and the activation event follow.
        CalSkillGemsEffect(soulSkill);
        if (skillConfig.ConditionCastType == ConditionCastType.ApplyStats)
            this.ApplySoulEffect(soulSkill.SkillID, GetSoulEffect(soulSkill));

        // Used soul points go up by the current soul cost. DeactiveSoulSkill subtracts the cost it
        // computes at that later time.
        this.GetSystem<BattleManageSystem>().ModifyUsedSoulPoint(GetSkillCost(soulSkill, _PlayerModel.PlayerStats).SoulPointCost);
        this.GetSystem<PetSystem>().UpdateEquippedPet();
        this.SendEvent(new ModifySoulSkillActiviable(soulSkill.SkillID, true));
    }

    /// <summary>
    /// Returns the stat modifier that a soul skill with the ApplyStats cast type grants, or null
    /// for skills not listed. ResearchSup multiplies the amount by 1.1. Example: DeepCut at real
    /// level 5 gives 15 + 10 = 25% bleed damage, or 27.5 with ResearchSup.
    /// </summary>
    public StatsModifier GetSoulEffect(SkillInstance soulSkill, PlayerStats playerStats = null)
    {
        if (playerStats == null)
            playerStats = _PlayerModel.PlayerStats;

        var findResearchBuff = soulSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;

        if (soulSkill.SkillID == SkillDB.MagicFirewood)
            return new StatsModifier(StatsType.ExtraIgniteDmg, playerStats.MaxMP.ToIntClamped() * (0.01f + 0.001f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Multiply, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.PoisonResearch)
            return new StatsModifier(StatsType.PoisonDmg_Percent, playerStats.GetStatsValue(StatsType.Dexterity) / 5 * (3f + 0.2f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Increase, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.PetTraining)
            return new StatsModifier(StatsType.AllDamage_Percent, 0.2f + soulSkill.RealLevel * 0.01f * findResearchBuff, ModifierType.MultiplySeperate, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.ShakeEarth)
            return new StatsModifier(StatsType.TerrainDmg_Percent, playerStats.GetStatsValue(StatsType.Strength) * (1f + 0.1f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Increase, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.HolyShieldEcho)
            return new StatsModifier(StatsType.BlockShieldRegen, playerStats.MaxShield.ToIntClamped() * (0.005f + 0.0005f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Increase, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.DeepCut)
            return new StatsModifier(StatsType.BleedDmg_Percent, (15f + 2f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Increase, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.StrengthDexterity)
            return new StatsModifier(StatsType.PhysicalDmg_Percent, (playerStats.GetStatsValue(StatsType.Dexterity) / 10f) * (0.5f + 0.05f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Increase, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.SlowPoison)
            return new StatsModifier(StatsType.PoisonDuration_Percent, (15f + 2f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Increase, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.PotionPoison)
            return new StatsModifier(StatsType.PoisonDmg_Percent, (15f + 1f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Increase, StatsConditionType.WhenUsingPotion);
        else if (soulSkill.SkillID == SkillDB.ThunderShelter)
            return new StatsModifier(StatsType.ThunderDmg_Percent, (15f + 1f * soulSkill.RealLevel) * findResearchBuff, ModifierType.Increase, StatsConditionType.ShieldActive);
        else if (soulSkill.SkillID == SkillDB.ThornArmor)
            return new StatsModifier(StatsType.ThornsIgnoreArmor_Percent, Mathf.Min(80, (20f + 2f * soulSkill.RealLevel) * findResearchBuff), ModifierType.Increase, StatsConditionType.None);
        else if (soulSkill.SkillID == SkillDB.FaithReturn)
        {
            float extra = (playerStats.MaxMP.ToIntClamped() * (0.005f + 0.0005f * soulSkill.RealLevel) * findResearchBuff);
            // Never below 1, so a small MP pool still regenerates one point.
            return new StatsModifier(StatsType.BlockMpRegen, Mathf.Max(1, extra), ModifierType.Increase, StatsConditionType.None);
        }
        else if (soulSkill.SkillID == SkillDB.ImmovableFortress)
            return new StatsModifier(StatsType.ExtraMaxBlockRate_Percent, Mathf.Min(20, (5f + 0.5f * soulSkill.RealLevel) * findResearchBuff), ModifierType.Increase, StatsConditionType.None);
        return null;
    }

    /// <summary>
    /// Removes any previous effect for this skill first, so reapplying replaces the modifier
    /// instead of stacking it. A null modifier leaves the skill with no recorded effect.
    /// </summary>
    private void ApplySoulEffect(int skillId, StatsModifier modifier, PlayerStats playerStats = null)
    {
        if (playerStats == null)
            playerStats = _PlayerModel.PlayerStats;

        RemoveSoulEffect(skillId, playerStats);

        if (modifier == null)
            return;

        // Unconditional modifiers take effect immediately. Conditional ones are stored under their
        // condition in ConditionStatsDict; the list is created on first use.
        if (modifier.StatsConditionType == StatsConditionType.None)
            playerStats.ApplyStatsModifier(modifier);
        else
        {
            if (!playerStats.ConditionStatsDict.TryGetValue(modifier.StatsConditionType, out List<StatsModifier> modifiers))
            {
                modifiers = new List<StatsModifier>();
                playerStats.ConditionStatsDict.Add(modifier.StatsConditionType, modifiers);
            }
            modifiers.Add(modifier);

            // A conditional modifier is applied now only if its condition is already active and
            // the target is the live player stats from InfoSystem. Other stats objects only hold
            // it in the condition list.
            if (_PlayerModel.AddedConditionStats.Contains(modifier.StatsConditionType) 
                && playerStats == this.GetSystem<InfoSystem>().GetPlayerStats())
                playerStats.ApplyStatsModifier(modifier);
        }
        // The record here is what RemoveSoulEffect looks up, so every modifier that has been
        // applied or stored must be recorded.
        playerStats.SoulSkillEffectDict[skillId] = modifier;
    }

    /// <summary>
    /// Undoes ApplySoulEffect using the recorded modifier. It does nothing when the skill has no
    /// record.
    /// </summary>
    private void RemoveSoulEffect(int skillId, PlayerStats playerStats = null)
    {
        if (playerStats == null)
            playerStats = _PlayerModel.PlayerStats;

        if (!playerStats.SoulSkillEffectDict.TryGetValue(skillId, out StatsModifier modifier))
            return;

        playerStats.RemoveStatsModifier(modifier);

        // Conditional modifiers are also removed from their condition list, so the condition
        // cannot apply them again later.
        if(modifier.StatsConditionType != StatsConditionType.None 
            && playerStats.ConditionStatsDict.TryGetValue(modifier.StatsConditionType, out List<StatsModifier> modifiers))
        modifiers.Remove(modifier);

        playerStats.SoulSkillEffectDict.Remove(skillId);
    }

    /// <summary>
    /// Re-runs CalGemEffect for every socketed gem, which adds or removes each gem's modifier. Real
    /// level is then recomputed, because some gems raise it. A null skill is ignored.
    /// </summary>
    public void CalSkillGemsEffect(SkillInstance skill)
    {
        if (skill == null)
            return;

        for (int i = 0; i < skill.SupportGems.Slots.Length; i++)
        {
            if (skill.SupportGems.Slots[i].Item != null)
                CalGemEffect(skill, (skill.SupportGems.Slots[i].Item as SupportGem).SupportGemID);
        }

        CalSkillExtraLevel(skill);
    }

    /// <summary>
    /// A soul skill counts as valid while it is active. Any other skill counts as valid while a
    /// stone with its ID is in the skill inventory and it passes CanUseSkillInstance.
    /// </summary>
    public void CalGemEffect(SkillInstance skill, int supportGemID)
    {
        bool isSkillValid;
        if (skill.SkillType == SkillType.SoulSkill)
            isSkillValid = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills.Contains(skill);
        else
            isSkillValid = IsSkillInstanceExistInSkillEquip(skill.SkillID) && CanUseSkillInstance(skill);

        // GemsEffectDict is keyed by skill ID and then gem ID, so each pair applies its modifier
        // at most once no matter how often this runs.
        if (skill.ContainsSupportGem(supportGemID) && isSkillValid)
        {
            StatsModifier modifier = GetSupportGemStats(supportGemID);

            if (!_PlayerModel.GemsEffectDict.ContainsKey(skill.SkillID))
                _PlayerModel.GemsEffectDict.Add(skill.SkillID, new Dictionary<int, StatsModifier>());

            if (!_PlayerModel.GemsEffectDict[skill.SkillID].ContainsKey(supportGemID))
            {
                _PlayerModel.PlayerStats.ApplyStatsModifier(modifier);
                _PlayerModel.GemsEffectDict[skill.SkillID].Add(supportGemID, modifier);
            }
        }
        else if ((_PlayerModel.GemsEffectDict.ContainsKey(skill.SkillID)) && (_PlayerModel.GemsEffectDict[skill.SkillID].ContainsKey(supportGemID)))
        {
            _PlayerModel.PlayerStats.RemoveStatsModifier(_PlayerModel.GemsEffectDict[skill.SkillID][supportGemID]);
            _PlayerModel.GemsEffectDict[skill.SkillID].Remove(supportGemID);
        }
    }


    /// <summary>
    /// Only four support gems give player-wide stat modifiers, all multiplicative and
    /// unconditional. Every other gem ID returns null.
    /// </summary>
    public StatsModifier GetSupportGemStats(int supportGemID)
    {
        if (supportGemID == SupportGemDB.DodgeWindSup)
            return new StatsModifier(StatsType.DodgeValue, 0.1f, ModifierType.Multiply, StatsConditionType.None);
        else if (supportGemID == SupportGemDB.AccurateSup)
            return new StatsModifier(StatsType.Accuracy, 0.3f, ModifierType.Multiply, StatsConditionType.None);
        else if (supportGemID == SupportGemDB.MagicWrapSup)
            return new StatsModifier(StatsType.MpRegenPercentPerSec, 0.3f, ModifierType.Multiply, StatsConditionType.None);
        else if (supportGemID == SupportGemDB.DetonatorSup)
            return new StatsModifier(StatsType.CriticalDmg_Percent, 0.2f, ModifierType.Multiply, StatsConditionType.None);

        return null;
    }

    /// <summary>
    /// All steps except the pet update run only when the skill is currently active. It is removed
    /// from ActiveSoulSkills before CalSkillGemsEffect, so its gems now count as invalid and their
    /// modifiers are stripped.
    /// </summary>
    public void DeactiveSoulSkill(SkillInstance soulSkill)
    {
        SkillConfigSO skillConfig = GetSkillConfig(soulSkill.SkillID);
        if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills.Contains(soulSkill))
        {
            if (skillConfig.IsNeedToInsertAutoSkill)
            {
                _PlayerModel.AutoCastSkillInstances.Remove(soulSkill.SkillID);
            }

            if (skillConfig.ConditionCastType == ConditionCastType.ApplyStats)
                this.RemoveSoulEffect(soulSkill.SkillID);

            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills.Remove(soulSkill);

            CalSkillGemsEffect(soulSkill);

            // Refunds the soul cost as computed now, which can differ from the amount added at
            // activation if stats changed in between.
            this.GetSystem<BattleManageSystem>().ModifyUsedSoulPoint(-GetSkillCost(soulSkill, _PlayerModel.PlayerStats).SoulPointCost);
            this.SendEvent(new ModifySoulSkillActiviable(soulSkill.SkillID, false));
        }
        this.GetSystem<PetSystem>().UpdateEquippedPet();
    }

    /// <summary>
    /// Counts every non-empty position in the whole sequence against a base of 4 slots, plus 2 with
    /// MoreSkillSlot. Example: 3 used with MoreSkillSlot gives 4 − 3 + 2 = 3.
    /// </summary>
    public int GetUnEquipedSkillSlotCount()
    {
        int usedSlotCount = 0;
        foreach (int skillIndex in _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence)
        {
            if(skillIndex != -1)
                usedSlotCount++;
        }

        int unEquipedSlotCount = 4 - usedSlotCount;
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MoreSkillSlot))
            unEquipedSlotCount += 2;

        return unEquipedSlotCount;
    }

    /// <summary>
    /// Pet skill indices start at 13: indices 13 and 14 map to base attacks 0 and 1, and 15 upward
    /// maps to cast skills starting at 0. The index must be 13 or more. A pet that is not being
    /// observed gives null.
    /// </summary>
    public SkillInstance GetPetSkillInstance(int inventoryIndex)
    {
        if (_PlayerModel.CurrentObservePet == null)
            return null;

        if (inventoryIndex < 15)
            return _PlayerModel.CurrentObservePet.BaseAttackSkills[inventoryIndex - 13];
        else
            return _PlayerModel.CurrentObservePet.CastSkills[inventoryIndex - 15];
    }

    /// <summary>
    /// Returns the auto-cast skill linked to the soul skill in that slot, or null for an empty slot
    /// or no link.
    /// </summary>
    public SkillInstance GetSoulAutoCastSkillEffectInstance(int index) 
    {
        SkillInstance ownerSkillInstance = GetSkillInstance(index);
        return ownerSkillInstance?.AutoCastSkill;
    }

    /// <summary>
    /// Replaces a slot's auto-cast link. The inventory indices of the old and new linked skills are
    /// taken before the change, because they drive the lock update at the end. For soul skills the
    /// old linked skill stops auto-releasing and the new one starts.
    /// </summary>
    public void SetSoulAutoCastSkillInstance(int soulSkillIndex, SkillInstance soulAutoCastSkill)
    {
        SkillInstance ownerSkillInstance = GetSkillInstance(soulSkillIndex);
        if (ownerSkillInstance == null)
            return;

        int oldIdx = GetSkillIndex(ownerSkillInstance.AutoCastSkill);
        int curIdx = GetSkillIndex(soulAutoCastSkill);

        if(ownerSkillInstance.SkillType == SkillType.SoulSkill && ownerSkillInstance.AutoCastSkill != null)
            ownerSkillInstance.AutoCastSkill.IsAutoRelease = false;

        ownerSkillInstance.AutoCastSkill = soulAutoCastSkill;

        if (ownerSkillInstance.SkillType == SkillType.SoulSkill && ownerSkillInstance.AutoCastSkill != null)
            ownerSkillInstance.AutoCastSkill.IsAutoRelease = true;

        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        // A skill linked for auto-cast is removed from every cast-sequence position holding the
        // same skill ID. Passing null breaks out at once and clears nothing.
        for (int i = 0; i < heroSaveData.SkillCastSequence.Length; i++)
        {
            if (soulAutoCastSkill == null)
                break;

            if (heroSaveData.SkillCastSequence[i] != -1 && GetSkillInstance(heroSaveData.SkillCastSequence[i]).SkillID == soulAutoCastSkill.SkillID)
                SetSkill(i, -1);
        }

        int ownerSkillId = ownerSkillInstance.SkillID;
        // If the soul skill already has a registered auto-cast driver, it is pointed at the new
        // skill so the running effect follows the change.
        if (ownerSkillInstance.SkillType == SkillType.SoulSkill
            && _PlayerModel.AutoCastSkillInstances.TryGetValue(ownerSkillId, out AutoCastSkillEffectInstance soulEffect))
            soulEffect.AutoCastSkill = soulAutoCastSkill;

        // Unlocks the previously linked stone and locks the new one; a -1 index on either side is
        // skipped. Clearing a link therefore only unlocks.
        ModifyLockedSkill(oldIdx, curIdx);

        this.SendEvent(new SetSoulAutoCastSkillEvent(soulSkillIndex));

        if(soulAutoCastSkill != null && heroSaveData.ActiveSoulSkills.Contains(ownerSkillInstance))
            GuidanceProgressStore.Complete(GuidanceTopic.SoulSkill);
    }

    /// <summary>
    /// Both links are read, then both cleared, then both set crosswise. Clearing first matters:
    /// otherwise assigning slot 2 would unlock and stop auto-release on the skill just given to
    /// slot 1, because slot 2 still held it. Both slots must hold skills.
    /// </summary>
    public void SwitchSoulAutoSkillInstance(int soulSkillIndex1, int soulSkillIndex2)
    {
        SkillInstance ownerSkillInstance1 = GetSkillInstance(soulSkillIndex1);
        SkillInstance ownerSkillInstance2 = GetSkillInstance(soulSkillIndex2);

        SkillInstance temp1 = ownerSkillInstance1.AutoCastSkill;
        SkillInstance temp2 = ownerSkillInstance2.AutoCastSkill;

        SetSoulAutoCastSkillInstance(soulSkillIndex2, null);
        SetSoulAutoCastSkillInstance(soulSkillIndex1, null);

        SetSoulAutoCastSkillInstance(soulSkillIndex1, temp2);
        SetSoulAutoCastSkillInstance(soulSkillIndex2, temp1);
    }

    /// <summary>
    /// Matches by skill ID, not by reference, and returns the first inventory slot found. A null
    /// skill or no match gives -1.
    /// </summary>
    public int GetSkillIndex(SkillInstance skillInstance)
    {
        if (skillInstance == null)
            return -1;

        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            if(heroSaveData.SkillInventory.Slots[i].Item != null &&
                (heroSaveData.SkillInventory.Slots[i].Item as SkillStone).skill.SkillID == skillInstance.SkillID)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Linear searches of ActiveSoulSkills by skill ID; the first match decides.
    /// </summary>
    public bool IsSoulSkillActive(int soulSkillId)
    {
        List<SkillInstance> activeSkills = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills;
        for (int i = 0; i < activeSkills.Count; i++)
        {
            if(activeSkills[i].SkillID == soulSkillId)
                return true;
        }

        return false;
    }

    public SkillInstance GetActiveSoulSkill(int soulSkillId)
    {
        List<SkillInstance> activeSkills = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills;
        for (int i = 0; i < activeSkills.Count; i++)
        {
            if (activeSkills[i].SkillID == soulSkillId)
                return activeSkills[i];
        }

        return null;
    }

    /// <summary>
    /// Slot-based overload. It resolves the skill at the given index and then asks whether any
    /// inventory skill names it, by ID, as its auto-cast. The slot must hold a skill.
    /// </summary>
    public bool IsSkillInstanceInsert(int index)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        SkillInstance autoCastSkillInstance = GetSkillInstance(index);
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            SkillInstance soulSkillInstance = GetSkillInstance(i);
            if (soulSkillInstance != null && soulSkillInstance.AutoCastSkill != null
                && soulSkillInstance.AutoCastSkill.SkillID == autoCastSkillInstance.SkillID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Instance-based form of the same check. GetSkillCost uses it to decide the cooldown
    /// surcharge.
    /// </summary>
    public bool IsSkillInstanceInsert(SkillInstance skillInstance)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            SkillInstance soulSkillInstance = GetSkillInstance(i);
            if (soulSkillInstance != null && soulSkillInstance.AutoCastSkill != null
                && soulSkillInstance.AutoCastSkill.SkillID == skillInstance.SkillID)
                return true;
        }

        return false;
    }

    public bool IsSkillInstanceExistInSkillEquip(int skillID)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            Item slotItem = heroSaveData.SkillInventory.Slots[i].Item;
            if (slotItem != null && (slotItem as SkillStone).skill.SkillID == skillID)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only the first stone with the ID decides. It passes if the item is chaos or its base level
    /// is strictly above skillLevel; a lower-level first match returns false without checking
    /// further stones.
    /// </summary>
    public bool IsSkillInstanceExistAndHasLargeLevel(int skillID, int skillLevel)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            Item slotItem = heroSaveData.SkillInventory.Slots[i].Item;
            if (slotItem != null && (slotItem as SkillStone).skill.SkillID == skillID)
                return slotItem.IsChaos || (slotItem as SkillStone).skill.Level > skillLevel;
        }

        return false;
    }

    /// <summary>
    /// Unlike the check above, this scans every stone for one with both the ID and exactly this
    /// base level.
    /// </summary>
    public bool IsSkillInstanceExistAndHasSameLevel(int skillID, int skillLevel)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            Item slotItem = heroSaveData.SkillInventory.Slots[i].Item;
            if (slotItem != null && (slotItem as SkillStone).skill.SkillID == skillID
                && (slotItem as SkillStone).skill.Level == skillLevel)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Gives the slot of the soul skill whose auto-cast has this skill's ID, or -1 when no skill
    /// links it.
    /// </summary>
    public int GetSoulSkillIndexBySoulAutoCastSkillInstance(SkillInstance skillInstance)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            SkillInstance soulSkillInstance = GetSkillInstance(i);
            if (soulSkillInstance != null && soulSkillInstance.AutoCastSkill != null 
                && soulSkillInstance.AutoCastSkill.SkillID == skillInstance.SkillID)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// The description key is the config's SkillName plus "_Desc" in SkillTable. Its named
    /// placeholders are filled from the argument dictionary.
    /// </summary>
    public string GetSkillInfo(SkillInstance skill, UnitStats ownerStats = null, bool isPlayer = true)
    {
        LocalizedString skillString = new LocalizedString("SkillTable", GetSkillConfig(skill.SkillID).SkillName + "_Desc");
        return skillString.GetLocalizedString(GetSkillDescriptionArguments(skill, ownerStats, isPlayer));
    }

    /// <summary>
    /// Collects tooltip values from the skill's preview effects. Each value defaults to 0, and when
    /// several effects of one kind exist the last one overwrites earlier ones. Stats default to the
    /// player's.
    /// </summary>
    public Dictionary<string, string> GetSkillDescriptionArguments(SkillInstance skill, UnitStats ownerStats = null, bool isPlayer = true)
    {
        UnitStats unitStats = ownerStats != null ? ownerStats : this.GetSystem<InfoSystem>().GetPlayerStats();
        SkillConfigSO skillConfigSO = GetSkillConfig(skill.SkillID);

        SuperNumber attack = 0;
        int buffModifyValue = 0;
        int buffProb = 0;
        int buffLayer = 0;
        SuperNumber attackOpt = 0;
        SuperNumber regenAmount = 0;
        SuperNumber addiRegenAmount = 0;
        int genGold = 0;
        int extraCrit = 0;
        if (skillConfigSO.EffectPrefab != null)
        {
            SkillEffect[] skillEffects = GetSkillPreviewEffects(skill);
            for (int i = 0; i < skillEffects.Length; i++)
            {
                if (skillEffects[i] is DealDmgEffect dealDmgEffect)
                {
                    // Damage is base damage passed through CalculateDamage, so the tooltip shows
                    // post-modifier numbers. attackOpt uses the additional-damage value with
                    // argument 1.
                    attack = dealDmgEffect.GetBaseDamage(unitStats, skill, isPlayer);
                    dealDmgEffect.CalculateDamage(unitStats, skill, ref attack, isPlayer);

                    attackOpt = dealDmgEffect.GetAdditionalDamage(unitStats, skill, 1);
                    dealDmgEffect.CalculateDamage(unitStats, skill, ref attackOpt, isPlayer);
                    extraCrit = dealDmgEffect.ExtraCritChance;
                }
                if (skillEffects[i] is AddBuffEffect addBuffEffect)
                {
                    buffProb = addBuffEffect.AddBuffProb;
                    buffModifyValue = this.GetSystem<BuffSystem>().GetBuffModifiedValue(unitStats, addBuffEffect.Buff.Config.BuffID, skill,
                        addBuffEffect.GetBuffModifyValue(skill.RealLevel), isPlayer: isPlayer);
                    buffLayer = addBuffEffect.layer;
                }
                if (skillEffects[i] is RegenEffect regenEffect)
                {
                    regenAmount = regenEffect.GetRegenAmount(skill, regenEffect.GetResource(unitStats));
                    addiRegenAmount = regenEffect.GetAddiRegenAmount(skill, regenEffect.GetResource(unitStats));
                }
                if(skillEffects[i] is GenGoldEffect goldEffect)
                {
                    genGold = goldEffect.GetGenAmount(skill);
                }
            }
        }

        // The three enhance skills show the damage of their separate strike skill, built at the
        // same real level with the BuffEffect type. Every other skill gets -1 and keeps the value
        // computed above.
        int thunderStrikeSkillID =
            skill.SkillID == SkillDB.ThunderEnhance ? SkillDB.ThunderEnhanceStrike :
            skill.SkillID == SkillDB.FrostEnhance ? SkillDB.FrostEnhanceStrike :
            skill.SkillID == SkillDB.FireEnhance ? SkillDB.FireEnhanceStrike : -1;
        if (thunderStrikeSkillID != -1)
        {
            SkillInstance thunderStrike = new(thunderStrikeSkillID, skill.RealLevel, SkillType.BuffEffect);
            // First() throws unless the strike skill's prefab has a SkillEffectView with at least
            // one DealDmgEffect.
            DealDmgEffect strikeDmgEffect = GetSkillConfig(thunderStrikeSkillID).EffectPrefab.GetComponent<SkillEffectView>().Effects.OfType<DealDmgEffect>().First();
            attack = strikeDmgEffect.GetBaseDamage(unitStats, thunderStrike, isPlayer);
            strikeDmgEffect.CalculateDamage(unitStats, thunderStrike, ref attack, isPlayer);
        }

        Utility utility = this.GetUtility<Utility>();
        // Large-number values are formatted in the style the player chose in settings.
        SuperNumberShowType numberStyle = this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;

        Dictionary<string, string> args = new()
            {
                { "attack", utility.GetSuperNumberString(attack, numberStyle) },
                { "buffModifyValue", buffModifyValue.ToString() },
                { "attackOpt", utility.GetSuperNumberString(attackOpt,numberStyle) },
                { "buffProb", buffProb.ToString() },
                { "buffLayer", buffLayer.ToString() },
                { "regenAmount", utility.GetSuperNumberString(regenAmount,numberStyle) },
                { "addiRegenAmount", utility.GetSuperNumberString(addiRegenAmount,numberStyle) },
                { "genGold", genGold.ToString() },
                { "extraCrit", extraCrit.ToString() },
            };

        int skillId = skill.SkillID;
        // Inclusive ID ranges, plus two single IDs and MeteorShatteringExplosion, select skills
        // that get numbered buff arguments and per-skill overrides. Example: both 411 and 441
        // qualify.
        bool isAsceticPage = (skillId >= 411 && skillId <= 441) || skillId == SkillDB.MeteorShatteringExplosion;
        bool isSpiritcallerPage = skillId >= 486 && skillId <= 515;
        bool isRuneforgedPage = skillId == SkillDB.TurretArmorShatter || skillId == SkillDB.SpearBaseAttack;
        bool isArcanistPage = skillId >= 349 && skillId <= 367;
        if (isAsceticPage || isSpiritcallerPage || isRuneforgedPage || isArcanistPage)
            AddPageDescriptionArguments(args, skill, unitStats, isPlayer, numberStyle);

        // A fresh preview list is built again so Ascetic and Artificer effects can add or override
        // their own keys last.
        SkillEffect[] pageEffects = GetSkillPreviewEffects(skill);
        foreach (SkillEffect effect in pageEffects)
        {
            if (effect is AsceticSkillEffect asceticEffect)
                asceticEffect.AddDescriptionArguments(args, skill, unitStats, isPlayer);
            if (effect is ArtificerSkillEffect artificerEffect)
                artificerEffect.AddDescriptionArguments(args, skill, unitStats, isPlayer);
        }

        return args;
    }

    /// <summary>
    /// Copies the prefab's effect list, so the returned array is new while its effect objects are
    /// the prefab's own. A missing prefab or view gives an empty or inherited list.
    /// </summary>
    public SkillEffect[] GetSkillPreviewEffects(SkillInstance skill)
    {
        GameObject prefab = GetSkillConfig(skill.SkillID).EffectPrefab;
        if (prefab == null)
            return Array.Empty<SkillEffect>();

        SkillEffectView view = prefab.GetComponent<SkillEffectView>();
        SkillEffect[] inheritentEffects = view == null ? Array.Empty<SkillEffect>() : view.Effects ?? Array.Empty<SkillEffect>();
        List<SkillEffect> ret = new(inheritentEffects);

        // A live player unit is passed for previews only during Battle or Pause. In other states
        // the preview gets null.
        BattleUnit battleUnit = (GameCore.GameState.Value == GameStates.Battle || GameCore.GameState.Value == GameStates.Pause) == true ?
            this.GetSystem<BattleManageSystem>().GetPlayerUnit() : null;

        foreach (SkillEffect effect in inheritentEffects)
        {
            // Ascetic and Artificer effects may supply a status-buff preview. It is appended only
            // when it has a positive duration, so zero-length statuses stay out of tooltips.
            AddBuffEffect statusEffect = effect switch
            {
                AsceticSkillEffect asceticEffect => asceticEffect.GetStatusPreview(skill, battleUnit),
                ArtificerSkillEffect artificerEffect => artificerEffect.GetStatusPreview(skill),
                _ => null
            };
            if (statusEffect != null && statusEffect.AddBuffDuration > 0f)
                ret.Add(statusEffect);
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Adds numbered buff arguments and per-skill damage overrides. A skill without an effect
    /// prefab gets nothing.
    /// </summary>
    private void AddPageDescriptionArguments(Dictionary<string, string> args, SkillInstance skill,
        UnitStats stats, bool isPlayer, SuperNumberShowType numberStyle)
    {
        if (GetSkillConfig(skill.SkillID).EffectPrefab == null)
            return;

        SkillEffect[] effects = GetSkillPreviewEffects(skill);
        BuffSystem buffSystem = this.GetSystem<BuffSystem>();
        int statusIdx = 0;
        string GetValueString(SuperNumber value) =>
            this.GetUtility<Utility>().GetSuperNumberString(value, numberStyle);

        foreach (AddBuffEffect add in effects.OfType<AddBuffEffect>())
        {
            // Buffs are numbered in preview order as buff0, buff1 and so on, each with Duration
            // and Prob keys. Durations show at most one decimal, so 4.0 prints as "4" and 2.5 as
            // "2.5".
            string prefix = "buff" + statusIdx++;
            args[prefix + "Duration"] = buffSystem.GenerateBuffDuration(add.GetLevelDuration(skill.RealLevel),
                add.Buff, isPlayer, stats, null, skill).ToString("0.#");
            args[prefix + "Prob"] = add.AddBuffProb.ToString();

            if (add.Buff is StatBuffSO statBuff)
            {
                int scaling = buffSystem.GetBuffEnhanceValue(statBuff, stats, isPlayer, add.IsEffectCaster && isPlayer, skill);
                for (int i = 0; i < statBuff.StatModifierConfigs.Count; i++)
                {
                    BuffStatsConfig config = statBuff.StatModifierConfigs[i];
                    int value = buffSystem.GetBuffModifiedValue(stats, add.Buff.Config.BuffID, skill, add.GetBuffModifyValue(skill.RealLevel), isPlayer: isPlayer);
                    // ArmorBreak shows the modified value directly. Other stats use base plus
                    // per-level plus multiplier times value. Both are scaled by scaling × 0.01.
                    // Example: base 10, 2 per level, level 5, multiplier 0, scaling 100 gives 20.
                    float tooltipValue = (statBuff.Config.BuffID == BuffDB.ArmorBreak
                        ? value
                        : config.BaseValue + config.AddValuePerLevel * skill.RealLevel + config.ModifyValueMultiplier * value)
                        * scaling * 0.01f;
                    // Percentage armor-break values are floored at −0.95 divided by the maximum
                    // stack count. Example: 5 layers gives a floor of −0.19.
                    if (BuffSystem.IsPercentageArmorBreak(statBuff.Config.BuffID))
                        tooltipValue = Mathf.Max(-0.95f / Mathf.Max(1, buffSystem.GetBuffMaxLayer(statBuff, stats, isPlayer)), tooltipValue);
                    // Multiplicative modifiers are shown as percentages, and the absolute value
                    // drops the sign.
                    if (config.ModifierType is ModifierType.Multiply or ModifierType.MultiplySeperate)
                        tooltipValue *= 100f;

                    args[prefix + "Stat" + i] = Mathf.Abs(tooltipValue).ToString("0.#");
                }
            }

            // A periodic buff that casts a skill with a RegenEffect overrides regenAmount with
            // that skill's regen.
            if (add.Buff is PeriodicEffectBuffSO periodicBuff && periodicBuff.Effect is CastSkillEffect castSkillEffect)
            {
                RegenEffect regenEffect = GetSkillConfig(castSkillEffect.AutoCastSkillID).EffectPrefab.GetComponent<SkillEffectView>()
                    .Effects.OfType<RegenEffect>().FirstOrDefault();
                if (regenEffect != null)
                    args["regenAmount"] = GetValueString(regenEffect.GetRegenAmount(skill, regenEffect.GetResource(stats)));
            }
        }

        // Per-skill overrides keyed by raw skill ID. IDs not listed add nothing here.
        switch (skill.SkillID)
        {
            case 385:
                DealDmgEffect[] hits = effects.OfType<DealDmgEffect>().ToArray();
                // Single() needs exactly one hit with zero base damage and exactly one with
                // positive base damage, or it throws.
                DealDmgEffect mainHit = hits.Single(hit => hit.BaseDamage == 0);
                DealDmgEffect extraHit = hits.Single(hit => hit.BaseDamage > 0);
                SuperNumber mainDamage = mainHit.GetBaseDamage(stats, skill, isPlayer);
                SuperNumber extraDamage = extraHit.GetBaseDamage(stats, skill, isPlayer);
                mainHit.CalculateDamage(stats, skill, ref mainDamage, isPlayer);
                extraHit.CalculateDamage(stats, skill, ref extraDamage, isPlayer);
                args["attack"] = GetValueString(mainDamage);
                args["attackOpt"] = GetValueString(extraDamage);
                break;
            case 415:
                args["regenAmount"] = GetValueString(stats.MaxShield * (SuperNumber)TempleSkillEffect.GetHolyProtectionShieldPercent(skill.RealLevel));
                break;
            case 416:
                args["attack"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleHolyPunishmentHit, default, stats, skill, isPlayer));
                break;
            case 429:
                args["attack"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleShieldBlastDamage, default, stats, skill, isPlayer));
                break;
            case 430:
                args["splashDamage"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleJudgmentSplash, default, stats, skill, isPlayer));
                break;
            case 432:
                args["sweepDamage"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleHolyExecutionSweep, default, stats, skill, isPlayer));
                args["repeatDamage"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleHolyExecutionRepeat, default, stats, skill, isPlayer));
                break;
            case 433:
                args["attack"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleHolyFlameHit, default, stats, skill, isPlayer));
                args["regenAmount"] = GetValueString(stats.MaxShield * (SuperNumber)0.05f);
                break;
            case 436:
                args["attack"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleHolyBarrierTerrain, default, stats, skill, isPlayer));
                break;
            case 437:
                // attack holds the smaller damage. attackOpt holds the gap up to the damage
                // computed with GetInfusionDamage's third argument set to 1.
                SuperNumber minDamage = EvaluateSkillDamage(SkillDB.TempleHolyInfusionShock,
                    TempleSkillEffect.GetInfusionDamage(stats, skill.RealLevel), stats, skill, isPlayer);
                args["attack"] = GetValueString(minDamage);
                args["attackOpt"] = GetValueString(
                    EvaluateSkillDamage(SkillDB.TempleHolyInfusionShock,
                        TempleSkillEffect.GetInfusionDamage(stats, skill.RealLevel, 1), stats, skill, isPlayer) - minDamage);
                break;
            case 439:
                args["attack"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleDetonationDamage,
                    TempleSkillEffect.GetDetonationDamage(stats, skill.RealLevel), stats, skill, isPlayer));
                break;
            case 441:
                args["attack"] = GetValueString(EvaluateSkillDamage(SkillDB.TempleShieldDescentExplosion,
                    TempleSkillEffect.GetShieldDescentDamage(stats, skill.RealLevel), stats, skill, isPlayer));
                break;
        }
    }

    /// <summary>
    /// Builds a throwaway instance of sub-skill id at the source's real level, with the source's
    /// gems and auto-release flag. ModifyVaule carries the given value, so default passes zero. The
    /// sub-skill prefab must have exactly one DealDmgEffect.
    /// </summary>
    private SuperNumber EvaluateSkillDamage(int id, SuperNumber value, UnitStats stats, SkillInstance source, bool isPlayer)
    {
        SkillInstance previewSkill = new(id, source.RealLevel,
            id == SkillDB.TempleHolyBarrierTerrain ? SkillType.Terrain : SkillType.BuffEffect,
            source.IsAutoRelease);
        previewSkill.CopySupportGems(source);
        previewSkill.ModifyVaule = value;
        DealDmgEffect effect = GetSkillConfig(id).EffectPrefab.GetComponent<SkillEffectView>()
            .Effects.OfType<DealDmgEffect>().Single();
        SuperNumber damage = effect.GetBaseDamage(stats, previewSkill, isPlayer);
        effect.CalculateDamage(stats, previewSkill, ref damage, isPlayer);
        return damage;
    }

    /// <summary>
    /// Re-validates every stone in the skill inventory. Unusable soul skills are deactivated.
    /// Unusable active skills lose any soul link and are locked.
    /// </summary>
    public void CheckSkillInstanceAvailable()
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            SkillInstance skillInstance = GetSkillInstance(i);
            if (skillInstance != null)
            {
                if (!CanUseSkillInstance(skillInstance))
                {
                    if (skillInstance.SkillType == SkillType.SoulSkill)
                        DeactiveSoulSkill(skillInstance);
                    else if (skillInstance.SkillType == SkillType.ActiveSkill)
                    {
                        int soulSkillIndex = GetSoulSkillIndexBySoulAutoCastSkillInstance(skillInstance);
                        if (soulSkillIndex != -1)
                            SetSoulAutoCastSkillInstance(soulSkillIndex, null);
                        
                        ModifyLockedSkill(-1, i); // set current skill to locked
                    }
                }
                else if(CanUseSkillInstance(skillInstance) && GetSoulSkillIndexBySoulAutoCastSkillInstance(skillInstance) == -1)
                    ModifyLockedSkill(i, -1); // set current skill to unlocked
                
                // Gem effects run after the usability decisions so they see the updated activity
                // and usability. Equipment stats are re-added at the end.
                CalSkillGemsEffect(skillInstance);
            }
        }

        this.GetSystem<ItemManageSystem>().AddAllEquipStats();
    }

    /// <summary>
    /// Checks attribute, equipment and hero-level requirements, all derived from the stone's base
    /// Level and not RealLevel.
    /// </summary>
    public bool CanUseSkillInstance(SkillInstance skillInstance)
    {
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        SkillConfigSO skillConfig = GetSkillConfig(skillInstance.SkillID);
        if (!itemManageSystem.IsMeetAttributeRequirements(itemManageSystem.GetSkillStoneAttributeRequirements(skillConfig, skillInstance.Level))
            || !itemManageSystem.IsMeetEquipmentRequirements(skillConfig.EquipmentRequirements)
            || (itemManageSystem.GetSkillStoneLevelRequirement(skillInstance.Level)
                > _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel))
        {
            return false;
        }

        // Soul skills also fail whenever used soul points exceed the SoulPoint stat, regardless of
        // this skill's own cost. Example: 10 available and 12 used makes every soul skill
        // unusable.
        if (skillInstance.SkillType == SkillType.SoulSkill && _PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) < _PlayerModel.UsedSoulPoint)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Either index may be -1 to skip that side. Each real change sends its own lock event, and
    /// both slots must hold skills.
    /// </summary>
    public void ModifyLockedSkill(int unlockedSkillIndex, int lockedSkillIndex)
    {
        if (unlockedSkillIndex != -1)
        {
            GetSkillInstance(unlockedSkillIndex).IsLocked = false;
            this.SendEvent(new ModifySkillLockEvent(unlockedSkillIndex));
        }

        if (lockedSkillIndex != -1)
        {
            GetSkillInstance(lockedSkillIndex).IsLocked = true;
            this.SendEvent(new ModifySkillLockEvent(lockedSkillIndex));
        }
    }

    /// <summary>
    /// True when an equipped stone of the same ID has a lower base level than the picked stone.
    /// </summary>
    public bool CanUpgradePickedSkill(int skillID, SkillStone skillStone)
    {
        Inventory inventory = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.SkillEquip);
        for (int i = 0; i < inventory.Slots.Length; i++)
        {
            Item item = inventory.Slots[i].Item;
            if (item != null && ((SkillStone)item).skill.SkillID == skillID && ((SkillStone)item).skill.Level < skillStone.skill.Level)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Upgrades only the first matching stone. It keeps the higher stone level and recomputes real
    /// level. It then consumes one item from the slot currently under the mouse, so it expects the
    /// dragged source slot to be hovered.
    /// </summary>
    public void UpgradeOwnSkillStone(int skillId, int upgradeLevel, int skillStoneLevel)
    {
        Inventory inventory = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.SkillEquip);
        for (int i = 0; i < inventory.Slots.Length; i++)
        {
            SkillStone ownedSkillStone = inventory.Slots[i].Item as SkillStone;
            if (ownedSkillStone != null && ownedSkillStone.skill.SkillID == skillId)
            {
                ownedSkillStone.skill.Level = upgradeLevel;
                ownedSkillStone.SkillStoneLevel = Mathf.Max(skillStoneLevel, ownedSkillStone.SkillStoneLevel);
                CalSkillExtraLevel(ownedSkillStone.skill);
                InventorySlot mouseSlot = DragDisplay.instance.MouseData.InventorySlotViewMouseOver.GetInventorySlotInfo(DragDisplay.instance.MouseData.InventorySlotViewMouseOver);
                this.GetSystem<ItemManageSystem>().ConsumeItem(mouseSlot.SlotIdx, mouseSlot.InventoryType, 1);
                this.SendEvent(new InventorySlotModifyEvent(InventoryType.SkillEquip, i, 0));
                return;
            }
        }
    }

    /// <summary>
    /// Returns the first matching stone's base level, or -1 when no stone has that ID.
    /// </summary>
    public int GetEquipedSkillStoneLevelBySkillID(int skillID)
    {
        Inventory inventory = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.SkillEquip);
        for (int i = 0; i < inventory.Slots.Length; i++)
        {
            Item item = inventory.Slots[i].Item;
            if (item != null && (item as SkillStone).skill.SkillID == skillID)
                return (item as SkillStone).skill.Level;
        }
        return -1;
    }

    /// <summary>
    /// Clears the first cast position pointing at this slot, searching only the 4 or 6 active
    /// positions. GetSystem&lt;SkillSystem&gt; resolves to this system, so this goes through
    /// SetSkill.
    /// </summary>
    public void UnEquipeSkill(int slotIndex)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < GetCastSkillSequenceLength(); i++)
        {
            if (heroSaveData.SkillCastSequence[i] == slotIndex)
            {
                this.GetSystem<SkillSystem>().SetSkill(i, -1);
                break;
            }
        }
    }

    /// <summary>
    /// Places the slot at the first empty active position. It does nothing when all positions are
    /// full.
    /// </summary>
    public void EquipSkill(int slotIndex)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < GetCastSkillSequenceLength(); i++)
        {
            if (heroSaveData.SkillCastSequence[i] == -1)
            {
                this.GetSystem<SkillSystem>().SetSkill(i, slotIndex);
                break;
            }
        }
    }

    /// <summary>
    /// Active cast positions: 4 normally, 6 with MoreSkillSlot, matching
    /// GetUnEquipedSkillSlotCount.
    /// </summary>
    public int GetCastSkillSequenceLength()
    {
        if (!_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MoreSkillSlot))
            return 4;
        else
            return 6;
    }

    /// <summary>
    /// Uses the player's stats from InfoSystem.
    /// </summary>
    public void CalSkillExtraLevel(SkillInstance skillInstance)
    {
        CalSkillExtraLevel(skillInstance, this.GetSystem<InfoSystem>().GetPlayerStats());
    }

    /// <summary>
    /// Rebuilds RealLevel from base Level each time, so repeated calls do not stack. Example: level
    /// 10, AllSkillLevel 1, Fire tag with FireSkillLevel 2 and FireSpecializationSup gives 14.
    /// </summary>
    private void CalSkillExtraLevel(SkillInstance skillInstance, UnitStats unitStats)
    {
        skillInstance.RealLevel = skillInstance.Level + unitStats.GetStatsValue(StatsType.AllSkillLevel)
            + this.GetSystem<CareerTalentSystem>().SkillLevelBonus(skillInstance, unitStats);

        SkillConfigSO skillConfig = GetSkillConfig(skillInstance.SkillID);
        // Tag bonuses are added only when positive, while AllSkillLevel and the career bonus are
        // added as they are.
        if (skillConfig.Tags.Contains(SkillTag.Projectile) && unitStats.GetStatsValue(StatsType.ProjectileSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.ProjectileSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Physical) && unitStats.GetStatsValue(StatsType.PhysicSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.PhysicSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Magical) && unitStats.GetStatsValue(StatsType.MagicSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.MagicSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Summon) && unitStats.GetStatsValue(StatsType.SummonSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.SummonSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Ice) && unitStats.GetStatsValue(StatsType.IceSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.IceSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Fire) && unitStats.GetStatsValue(StatsType.FireSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.FireSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Thunder) && unitStats.GetStatsValue(StatsType.ThunderSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.ThunderSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Dark) && unitStats.GetStatsValue(StatsType.DarkSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.DarkSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Chaos) && unitStats.GetStatsValue(StatsType.ChaosSkillLevel) > 0)
            skillInstance.RealLevel += unitStats.GetStatsValue(StatsType.ChaosSkillLevel);
        CalSupportGemSkillLevel(skillInstance);
    }

    /// <summary>
    /// Each of these six gems adds one level, and they stack.
    /// </summary>
    public void CalSupportGemSkillLevel(SkillInstance skillInstance)
    {
        if (skillInstance.ContainsSupportGem(SupportGemDB.WushuSup))
            skillInstance.RealLevel += 1;
        if (skillInstance.ContainsSupportGem(SupportGemDB.FireSpecializationSup))
            skillInstance.RealLevel += 1;
        if (skillInstance.ContainsSupportGem(SupportGemDB.FrostSpecializationSup))
            skillInstance.RealLevel += 1;
        if (skillInstance.ContainsSupportGem(SupportGemDB.LightningSpecializationSup))
            skillInstance.RealLevel += 1;
        if (skillInstance.ContainsSupportGem(SupportGemDB.DarkSpecializationSup))
            skillInstance.RealLevel += 1;
        if (skillInstance.ContainsSupportGem(SupportGemDB.ChaosSpecializationSup))
            skillInstance.RealLevel += 1;
    }

    /// <summary>
    /// Recomputes real levels for the hand, click and trinket skills, then for every stone in the
    /// skill inventory. The off-hand is skipped when its ID is -1.
    /// </summary>
    public void UpdateEquipedSkill()
    {
        if (GetMainHandSkillInstance() != null)
            CalSkillExtraLevel(GetMainHandSkillInstance());
        if (GetOffHandSkillInstance() != null && GetOffHandSkillInstance().SkillID != -1)
            CalSkillExtraLevel(GetOffHandSkillInstance());
        if (GetClickSkillInstance() != null)
            CalSkillExtraLevel(GetClickSkillInstance());
        if (GetTrinketSkillInstance() != null)
        {
            CalSkillExtraLevel(GetTrinketSkillInstance());
            // The trinket bonus is added after the recompute, so any later CalSkillExtraLevel on
            // this instance drops it.
            GetTrinketSkillInstance().RealLevel += this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType.TrinketSkillLevel);
        }

        RefreshEquippedSkillStoneLevels(this.GetSystem<InfoSystem>().GetPlayerStats());
    }

    /// <summary>
    /// Recomputes every inventory stone's real level against the given stats.
    /// </summary>
    public void RefreshEquippedSkillStoneLevels(UnitStats stats)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            SkillInstance skillInstance = GetSkillInstance(i);
            if (skillInstance != null)
                CalSkillExtraLevel(skillInstance, stats);
        }
    }

    /// <summary>
    /// Joins localized tag names with ", " and skips None. Example: Fire and Projectile give the
    /// two localized names separated by a comma. No tags left gives the localized None_SkillTag
    /// text.
    /// </summary>
    public string GetSkillTags(List<SkillTag> skillTags)
    {
        string finalString = "";
        foreach (SkillTag skillTag in skillTags)
        {
            if (skillTag == SkillTag.None)
                continue;

            LocalizedString skillTagString = new LocalizedString("SkillTable", skillTag.ToString() + "_Tag");
            string tagString = skillTagString.GetLocalizedString();
            finalString += tagString + ", ";
        }

        if (finalString.IsNullOrEmpty())
        {
            LocalizedString skillTagString = new LocalizedString("SkillTable", "None_SkillTag");
            return skillTagString.GetLocalizedString();
        }

        // Strips the trailing separator added after the last tag.
        return finalString.TrimEnd(' ', ',');
    }

    /// <summary>
    /// Re-applies stat effects of all active ApplyStats soul skills against the given stats.
    /// ApplySoulEffect removes each old modifier first, so repeated calls do not stack.
    /// </summary>
    public void CalAllActiveSkillSoulEffects(PlayerStats playerStats = null)
    {
        if (playerStats == null)
            playerStats = _PlayerModel.PlayerStats;

        List<SkillInstance> actives = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills;
        for (int i = 0; i < actives.Count; i++)
        {
            if (GetSkillConfig(actives[i].SkillID).ConditionCastType == ConditionCastType.ApplyStats)
                this.ApplySoulEffect(actives[i].SkillID, GetSoulEffect(actives[i], playerStats), playerStats);
        }
    }

    /// <summary>
    /// Reads equipment slot 10. Returns null when that slot is empty or holds something other than
    /// Equipment.
    /// </summary>
    public SkillInstance GetTrinketSkillInstance()
    {
        if (this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Equipment).Slots[10].Item is not Equipment trinket)
            return null;

        return trinket.EquipmentSkill;
    }

    /// <summary>
    /// Matches exactly three flag skill IDs.
    /// </summary>
    public bool IsBannerSkill(SkillInstance skill)
    {
        return skill.SkillID == SkillDB.FlagOfAncestor
            || skill.SkillID == SkillDB.FlagOfCourage
            || skill.SkillID == SkillDB.FlagOfFlame;
    }

    /// <summary>
    /// A null skill is accepted so a link can be cleared. Otherwise the skill must be usable, and
    /// the target skill must either accept any tag or share one with it. Every failure shows the
    /// same modal.
    /// </summary>
    public bool CanSetAutoCastSkill(int setToSkillIdx, SkillInstance autoCastSkill)
    {
        if (autoCastSkill == null)
            return true;

        if (CanUseSkillInstance(autoCastSkill))
        {
            SkillInstance skillInstance = GetSkillInstance(setToSkillIdx);
            SkillConfigSO skillConfig = GetSkillConfig(skillInstance.SkillID);
            SkillConfigSO autoSkillConfig = GetSkillConfig(autoCastSkill.SkillID);
            if (skillConfig.RequireAutoSkillTag.Count == 0 || skillConfig.RequireAutoSkillTag.Contains(SkillTag.None))
                return true;

            // Returns on the first shared tag, so the loop only tests that the intersection is not
            // empty.
            foreach (SkillTag skillTag in skillConfig.RequireAutoSkillTag.Intersect(autoSkillConfig.Tags))
                return true;
        }

        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotEquipAsNotQualified").GetLocalizedString(),
            null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
            "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); }, null);

        return false;
    }

    public bool IsResEnough(SkillInstance skill)
    {
        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        // Missing skills, ID -1 and soul skills always pass, because their costs are handled
        // elsewhere.
        if (skill == null || skill.SkillID == -1 || skill.SkillType == SkillType.SoulSkill)
            return true;

        PlayerStats playerStats = this.GetSystem<InfoSystem>().GetPlayerStats();

        // Outside battle, HP is max HP minus the occupied percentage. Example: 1000 HP with 20%
        // occupied gives 800. During Battle or PrepareBattle the unit's current values are used.
        SuperNumber curHp = playerStats.MaxHP * (1 - playerStats.GetStatsValue(StatsType.HpOccupy_Percent) * 0.01f);
        SuperNumber curMp = playerStats.MaxMP;
        if (GameCore.GameState.Value == GameStates.Battle || GameCore.GameState.Value == GameStates.PrepareBattle)
        {
            curHp = battleManageSystem.GetPlayerUnit().CurHp;
            curMp = battleManageSystem.GetPlayerUnit().CurMp;
        }

        PlayerModel playerModel = this.GetModel<PlayerModel>();
        GameCoreModel gameCoreModel = this.GetModel<GameCoreModel>();

        SkillCost skillCost = GetSkillCost(skill, playerStats);
        // HP must stay above zero after paying. Example: an 800 cost with 800 HP fails.
        if (curHp - skillCost.HpCost <= 0)
            return false;

        // A mana shortfall is allowed only for active skills while IgnoreMpCost is present.
        if (curMp < skillCost.ManaCost)
        {
            if (!playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreMpCost) || skill.SkillType != SkillType.ActiveSkill)
                return false;
        }

        if (gameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) < skillCost.GoldCost)
            return false;

        // Soul points are checked against the remainder after used points, as in
        // TryActiveSoulSkill.
        if (playerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - playerModel.UsedSoulPoint < skillCost.SoulPointCost)
            return false;

        return true;
    }
}
