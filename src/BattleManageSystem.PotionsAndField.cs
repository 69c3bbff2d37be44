/*
 * Part of the battle system that handles potion use, both automatic and manual, and resets the
 * field and the battle between fights. It also keeps the summon count and summon-count buffs,
 * spreads ignite and plague buffs, and answers queries about player-side units. Potion flow runs
 * TryAutoUsePotion → UsePotion → ApplyPotionRecovery. Slot 0 holds the HP potion and slot 1 the MP
 * potion. All methods read and write shared state in the battle stats model, the player model, and
 * the hero save selected by SelectSaveIdx, so they act on whichever save is current when called.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class BattleManageSystem : AbstractSystem
{
    public void RemoveAllCountDownTimers()
    {
        // This only flags the timers as destroyed; neither the dictionary nor the revive-timer
        // list is changed here.
        foreach (var countDownTimer in _BattleStatsModel.CountDownTimerDict.Values)
        {
            countDownTimer.IsDestoryed = true;
        }

        foreach (var countDownTimer in _BattleStatsModel.PetReviveCountDownTimers)
        {
            countDownTimer.IsDestoryed = true;
        }
    }

    public bool IsClickStunUnitSplash(BattleUnit caster, BattleUnit target, SkillInstance skillInstance)
    {
        // True only when the player unit casts a click attack on a controlled target while holding
        // the stun-splash effect. The caster check comes first, so the effect lookup is skipped
        // for every other caster.
        return caster == GetPlayerUnit() &&
               _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.THStunSplash) &&
               skillInstance.SkillType is SkillType.ClickAttack && IsUnitControlled(target);
    }

    public bool IsCritSplash(BattleUnit caster, Damage damage)
    {
        // Every condition must hold: the player is the caster, the hit crit, a giant sword is
        // equipped and the sword-crit-splash effect is owned.
        return caster == GetPlayerUnit() &&
               damage.IsCritical &&
               this.GetSystem<ItemManageSystem>().IsPlayerWearWeapon(EquipmentType.Weapon_GiantSword) &&
               _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.THSwordCritSplash);
    }

    public void ModifyPlayerAutoPickEnemy(PickTargetType pickTargetType)
    {
        // The save setting is written even when no player unit exists; the live unit is updated
        // only if one is present.
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.PlayerPickTargetType =
            pickTargetType;
        if (GetPlayerUnit() != null)
        {
            GetPlayerUnit().PickTargetType = pickTargetType;
        }
    }

    public void TryAutoUsePotion(int potionSlot)
    {
        // Nothing happens until auto-use is unlocked in the save.
        if (_GameCoreModel.GameSaveData.GameUnlockInfo.UnlockAutoUsePotions)
        {
            var heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
            // The threshold is a percentage of the maximum, e.g. MaxHP 1000 with HPUseThrehold 40
            // gives 1000 × 40 × 0.01 = 400.
            var preocentage = potionSlot == 1
                ? GetPlayerUnit().UnitStats.MaxMP * heroSaveData.IdleOptionInfo.MPUseThrehold * 0.01
                : GetPlayerUnit().UnitStats.MaxHP * heroSaveData.IdleOptionInfo.HPUseThrehold * 0.01;

            var resource = potionSlot == 1 ? GetPlayerUnit().CurMp : GetPlayerUnit().CurHp;
            // Reads the potion in the requested slot. Under the twin-potion effect, UsePotion may
            // take the charge from a different slot.
            var potion = heroSaveData.PotionInventory.Slots[potionSlot].Item as Potion;


            if (potion == null)
            {
                return;
            }

            var buffWithousePotion = potionSlot == 1 ? heroSaveData.IdleOptionInfo.UseMPPotionWithMPBuff : heroSaveData.IdleOptionInfo.UseHPPotionWithHPBuff;

            // Skips use while the matching potion regen buff is still active, unless the player
            // allowed using potions on top of that buff.
            if ((potionSlot == 1 ? GetPlayerUnit().UnitBuffs.HasBuff(BuffDB.MpPotionBuff) : GetPlayerUnit().UnitBuffs.HasBuff(BuffDB.HpPotionBuff)) && !buffWithousePotion)
            {
                return;
            }
            
            switch (potionSlot == 1
                        ? heroSaveData.IdleOptionInfo.MpPotionAutoUseType
                        : heroSaveData.IdleOptionInfo.HpPotionAutoUseType)
            {
                case AutoUsePotionType.LowThreshold:
                    // Fires only when the current resource is below the threshold, e.g. CurHp 350
                    // against 400 gives −50 < 0, so one potion is used.
                    if (resource - preocentage < 0 && CanUsePotion(potionSlot))
                    {
                        UsePotion(potionSlot);
                    }

                    break;
                case AutoUsePotionType.CanUse:
                {
                    // Uses potions back to back until CanUsePotion reports false; nothing else
                    // ends this loop.
                    while (CanUsePotion(potionSlot))
                    {
                        UsePotion(potionSlot);
                    }
                }
                    break;
                case AutoUsePotionType.KeepPotionInCharge:
                {
                    // Uses a potion only when its charge is at the cap, so charge gained at full
                    // capacity is not wasted.
                    if (potion.CurrentCharge >= potion.MaxCharge && CanUsePotion(potionSlot))
                    {
                        UsePotion(potionSlot);
                    }
                }
                    break;
            }
        }
    }

    public void UsePotion(int potionSlotIndex)
    {
        var buffSystem = this.GetSystem<BuffSystem>();
        var itemManageSystem = this.GetSystem<ItemManageSystem>();

        // 双效药剂：药水充能共享
        var isTwinPotion = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TwinPotion);
        // With the twin-potion effect, both potions draw from one shared charge slot. A negative
        // slot means no charge is available, and the method stops before any effect or event.
        var chargeSlot = isTwinPotion ? GetSharedPotionChargeSlot(potionSlotIndex) : potionSlotIndex;
        if (chargeSlot < 0)
        {
            return;
        }

        var potion = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory
            .Slots[chargeSlot].Item as Potion;
        // The charge is taken from chargeSlot, which may differ from the requested slot under twin
        // potion.
        ConsumePotionCharge(potion, chargeSlot);

        if (isTwinPotion)
        {
            // Twin potion applies the recovery of both slots for a single charge; each slot with
            // no potion is skipped inside ApplyPotionRecovery.
            ApplyPotionRecovery(0, buffSystem, itemManageSystem);
            ApplyPotionRecovery(1, buffSystem, itemManageSystem);
        }
        else
        {
            ApplyPotionRecovery(potionSlotIndex, buffSystem, itemManageSystem);
        }

        // 光之技能【二重奏】：药剂再生生命/魔力
        var dualPotionSkill = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.DualPotion);
        if (dualPotionSkill != null)
        {
            var hasResearchSup = dualPotionSkill.ContainsSupportGem(SupportGemDB.ResearchSup);
            var supGemBonus = hasResearchSup ? 1.1f : 1f;
            // The fraction grows by one point per skill level and is scaled 10% by the research
            // support gem, e.g. level 5 with the gem gives (0.1 + 0.05) × 1.1 = 0.165; with
            // ResourceRecovery 200 this is 33.
            var percentage = (0.1f + 0.01f * dualPotionSkill.RealLevel) * supGemBonus;
            var gainAmount = potion.ResourceRecovery * percentage;
            UnitRegen(GetPlayerUnit(), gainAmount, potionSlotIndex == 0 ? ResourceType.MP : ResourceType.HP);
        }

        // Each potion use adds one unit to the potion-use energy pool of auto-cast skills.
        UpdateAutoCastSkillEnergyPool(GenEnergyType.PotionUse, 1);

        // 药水小刀：使用药水时追加发射一次小刀
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PotionKnife) &&
            GetPlayerUnit().Target != null)
        {
            // The knife is cast only when the player has a current target, aimed at that target's
            // position.
            CastSkill(GetPlayerUnit(), GetPlayerUnit().Target.BattlePosition,
                new SkillInstance(SkillDB.PotionKnife, 1, SkillType.ExtraSkill), 0); // 追加/额外普攻
        }

        // The event carries the requested slot, not the slot whose charge was spent.
        this.SendEvent(new UsePotionEvent(potionSlotIndex));
    }

    /// <summary>
    /// Applies one slot's potion as a regen buff on the player. Depending on stats and effects, it
    /// also adds an HP shield, pet regen and summon regen.
    /// </summary>
    private void ApplyPotionRecovery(int potionSlotIndex, BuffSystem buffSystem, ItemManageSystem itemManageSystem)
    {
        var potion = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory
            .Slots[potionSlotIndex].Item as Potion;
        if (potion == null)
        {
            return;
        }

        var potionConfig = itemManageSystem.GetItemConfig(potion.ItemID) as PotionConfigSO;

        // 药水再生增效（药水再生+X% / 生命药水再生+X% / 魔力药水再生+X%）
        var recoveryBonusPercent = potionSlotIndex == 0
            ? _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionRegenEnhance_Percent)
            : _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.MpPotionRegenEnhance_Percent);
        recoveryBonusPercent += _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PotionRegenEnhance_Percent);
        // Slot-specific and general regen bonuses add together before scaling, e.g. recovery 500
        // with +20% and +10% gives RoundToInt(500 × 1.3) = 650.
        var potionRecovery = Mathf.RoundToInt(potion.ResourceRecovery * (1f + recoveryBonusPercent * 0.01f));
        // The potion's configured buff carries the scaled recovery as its modify value; every
        // later share below derives from this rounded value.
        buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), potionConfig.BuffID, null, 0, 1, potionRecovery, true);

        // 生命药水再生转护盾
        if (potionSlotIndex == 0)
        {
            // Only the HP slot converts regen to a shield, e.g. 650 regen at 20% gives a 130
            // shield; a result of 0 adds no buff.
            var shieldAmount = Mathf.RoundToInt(potionRecovery *
                                                _BattleStatsModel.PlayerBattleStats.GetStatsValue(
                                                    StatsType.HpPotionRegenShield_Percent) * 0.01f);
            if (shieldAmount > 0)
            {
                buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.HpPotionRegenShield, null, 0, 1,
                    shieldAmount, true);
            }
        }

        // 召唤再生 - 英雄的生命/魔力药剂再生效果按比例应用到所有上阵宠物
        var petRegenStat = potionSlotIndex == 0 ? StatsType.HpPotionRegenInc_Percent : StatsType.MpPotionRegenInc_Percent;
        // The pet share percentage is read from the player unit's stats, not the pet's; a zero
        // stat skips the whole pet pass.
        if (GetPlayerUnit().UnitStats.GetStatsValue(petRegenStat) != 0)
        {
            var selectedPets = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions;
            for (int i = 0; i < selectedPets.Length - 1; i++)
            {
                // Entries of −1 mark empty deploy positions. A pet is also skipped when the
                // pet-battle inventory slot at the same index is not available.
                if (selectedPets[i] == -1 ||
                    !itemManageSystem.GetInventory(InventoryType.PetBattle).Slots[i].IsAvaliable) continue;
                var petUnit = GetUnitInstance(new BattlePosition(BattleUnitDisplayType.Player, selectedPets[i]));
                // Missing or dead pets get nothing.
                if (petUnit is not { IsAlive: true }) continue;
                var petPotionRecovery = Mathf.RoundToInt(potionRecovery *
                                                         GetPlayerUnit().UnitStats.GetStatsValue(petRegenStat) * 0.01f);
                buffSystem.AddBuff(petUnit, petUnit, potionConfig.BuffID, null, 0, 1, petPotionRecovery, true);
            }
        }

        // 随从同样获得药水再生效果
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumGetPotionEffect))
        {
            var summons = GetAlivePlayerSummon();
            // Summons get a fixed quarter of the player's regen, e.g. 600 gives 150, on the same
            // potion buff.
            var extraModifyValue = Mathf.RoundToInt(potionRecovery * 0.25f);
            for (var i = 0; i < summons.Length; i++)
            {
                buffSystem.AddBuff(summons[i], summons[i], potionConfig.BuffID, null, 0, 1, extraModifyValue, true);
            }
        }
    }

    public AdventrueModeSaveInfo GetAdventrueModeSaveInfo()
    {
        // Returns the adventure-mode info of the currently selected hero save.
        return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].AdventrueModeSaveInfo;
    }

    public void ModifyAutoNextStage(bool isAutoNext)
    {
        // The choice is saved per challenge type: adventure, abyss, boss and demonic abyss each
        // have their own field. Any other type returns without changing anything or sending the
        // toggle event.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            // AutoNext and AutoRepeat share this one field, so passing false sets None and also
            // clears an earlier AutoRepeat choice.
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.BattleEndOperation =
                isAutoNext ? BattleEndOperation.AutoNext : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo
                    .AbyssBattleEndOperation =
                isAutoNext ? BattleEndOperation.AutoNext : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.BossBattleEndOperation =
                isAutoNext ? BattleEndOperation.AutoNext : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo
                    .DemonAbyssBattleEndOperation =
                isAutoNext ? BattleEndOperation.AutoNext : BattleEndOperation.None;
        }
        else
        {
            return;
        }

        this.SendEvent<AutoFarmToggleEvent>();
    }

    public void ModifyAutoRepeatStage(bool isAutoRepeat)
    {
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            // Mirrors ModifyAutoNextStage on the same fields, so turning repeat off also clears an
            // AutoNext setting.
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.BattleEndOperation =
                isAutoRepeat ? BattleEndOperation.AutoRepeat : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo
                    .AbyssBattleEndOperation =
                isAutoRepeat ? BattleEndOperation.AutoRepeat : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.BossBattleEndOperation =
                isAutoRepeat ? BattleEndOperation.AutoRepeat : BattleEndOperation.None;
        }
        else if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo
                    .DemonAbyssBattleEndOperation =
                isAutoRepeat ? BattleEndOperation.AutoRepeat : BattleEndOperation.None;
        }
        else
        {
            return;
        }

        this.SendEvent<AutoFarmToggleEvent>();
    }

    public SuperNumber GetInjuredThrehold(BattleUnit battleUnit)
    {
        // The base is 30% of MaxHP, raised by the unit's injured-threshold stat in percent points,
        // e.g. MaxHP 1000 with 10 gives 1000 × 0.4 = 400.
        return battleUnit.UnitStats.MaxHP *
               (0.3 + battleUnit.UnitStats.GetStatsValue(StatsType.InjuredThresholdPercent) * 0.01);
    }

    public SuperNumber GetLowMPThrehold(BattleUnit battleUnit)
    {
        // A fixed 30% of MaxMP, with no stat modifier.
        return battleUnit.UnitStats.MaxMP * 0.3f;
    }

    public void UpdateSpreadIgniteEffect()
    {
        // Targets are collected for all units first and buffed afterwards. A unit ignited in this
        // pass therefore does not spread again within the same call. A unit picked by several
        // sources appears several times and gets AddBuff once per entry.
        var targetPositions = new List<BattleUnit>();
        var buffSystem = this.GetSystem<BuffSystem>();
        for (var i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            GetSpreadIgniteEffectTarget(_BattleStatsModel.PlayerUnits[i], targetPositions);
        }

        for (var i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
        {
            GetSpreadIgniteEffectTarget(_BattleStatsModel.EnemyUnits[i], targetPositions);
        }

        // The dummy unit can also spread ignite, onto the front enemies.
        GetSpreadIgniteEffectTarget(_BattleStatsModel.DummyUnit, targetPositions);

        for (var i = 0; i < targetPositions.Count; i++)
        {
            buffSystem.AddBuff(GetPlayerUnit(), targetPositions[i], BuffDB.Ignite, null, 0, 1, 0, true);
        }
    }

    public void GetSpreadIgniteEffectTarget(BattleUnit battleUnit, List<BattleUnit> targetUnits)
    {
        if (battleUnit != null)
        {
            // Only ignites whose caster is the player unit spread; ignites from other casters are
            // ignored.
            if (battleUnit.UnitBuffs.HasBuff(BuffDB.Ignite) &&
                battleUnit.UnitBuffs.GetBuffInstance(BuffDB.Ignite).Caster == GetPlayerUnit())
            {
                // When no living neighbour exists, this source adds nothing.
                var targetBattleUnit = GetRandomUnitFormRoundUnits(battleUnit.BattlePosition);
                if (targetBattleUnit == null)
                {
                    return;
                }

                targetUnits.Add(targetBattleUnit);
            }
        }
    }

    public BattleUnit GetRandomUnitFormRoundUnits(BattlePosition battlePosition)
    {
        var roundUnits = new List<BattleUnit>();

        // A dummy unit has no grid neighbours of its own, so its candidates are the living units
        // in the first three enemy slots.
        if (battlePosition.DisplayType == BattleUnitDisplayType.Dummy)
        {
            for (int i = 0; i < 3; i++)
            {
                if (_BattleStatsModel.EnemyUnits[i] != null && _BattleStatsModel.EnemyUnits[i].IsAlive)
                {
                    roundUnits.Add(_BattleStatsModel.EnemyUnits[i]);
                }
            }
        }
        else
        {
            int[] explodeIdxs;
            BattleUnit[] checkUnit;
            if (battlePosition.DisplayType == BattleUnitDisplayType.Player)
            {
                // Neighbours come from the source's own side, using a width of 3 for the player
                // grid and 4 for the enemy grid, with radius 1 around the source position.
                explodeIdxs = this.GetUtility<BattleUtils>()
                    .GetExplodeIdxs(3, battlePosition.Position, 1);
                checkUnit = _BattleStatsModel.PlayerUnits;
            }
            else
            {
                explodeIdxs = this.GetUtility<BattleUtils>()
                    .GetExplodeIdxs(4, battlePosition.Position, 1);

                checkUnit = _BattleStatsModel.EnemyUnits;
            }

            for (var i = 0; i < explodeIdxs.Length; i++)
            {
                if (checkUnit[explodeIdxs[i]] != null && checkUnit[explodeIdxs[i]].IsAlive)
                {
                    roundUnits.Add(checkUnit[explodeIdxs[i]]);
                }
            }
        }

        if (roundUnits.Count == 0)
        {
            return null;
        }

        // The upper bound of the integer Random.Range is exclusive, so every candidate has an
        // equal chance; an empty list returned null above.
        return roundUnits[Random.Range(0, roundUnits.Count)];
    }

    public void RemoveAllTerrains()
    {
        for (var i = 0; i < _BattleStatsModel.TerrainEffectInstances.Length; i++)
        {
            // Each terrain container is emptied in place rather than replaced.
            _BattleStatsModel.TerrainEffectInstances[i].Clear();
        }
    }

    public void ResetField()
    {
        // Enemies and terrain are always cleared. Most other steps depend on the challenge type or
        // on whether the battle has ended.
        RemoveAllEnemy();
        RemoveAllTerrains();

        // Secret realm keeps its other timers across field resets; only its stage and spawn timers
        // are destroyed further down.
        if (_BattleStatsModel.ChallengeType is not ChallengeType.SecretRealm)
        {
            RemoveAllCountDownTimers();
        }

        if (_BattleStatsModel.DummyUnit != null)
        {
            RemoveUnit(_BattleStatsModel.DummyUnit);
        }

        _BattleStatsModel.BattleProgress = 0;
        _BattleStatsModel.CurrentEnemyAmount = 0;

        if (_BattleStatsModel.ChallengeType is ChallengeType.SecretRealm)
        {
            _BattleStatsModel.SecretRealmModeInfo.HuntAmount = 0;
            _BattleStatsModel.SecretRealmModeInfo.ChallengeType = SecretRealmChallengeType.None;

            if (_BattleStatsModel.CountDownTimerDict.TryGetValue(CountDownType.StageCountDown, out var stageTimer))
            {
                stageTimer.IsDestoryed = true;
            }

            if (_BattleStatsModel.CountDownTimerDict.TryGetValue(CountDownType.SpawnEnemy, out var spwanTimer))
            {
                spwanTimer.IsDestoryed = true;
            }
        }

        if (_BattleStatsModel.ChallengeType is ChallengeType.Abyss)
        {
            _BattleStatsModel.ActiveAbyssEffectTypes.Clear();
        }


        // Aura dictionaries, the secret realm round and its negative effects, and allied summons
        // are cleared only when the battle has ended. Between stages of the same battle they carry
        // over.
        if (GameCore.GameState.Value == GameStates.BattleEnd)
        {
            _BattleStatsModel.PlayerAuraBuffDict = new Dictionary<int, HashSet<int>>();
            _BattleStatsModel.EnemyAuraBuffDict = new Dictionary<int, HashSet<int>>();

            _BattleStatsModel.SecretRealmModeInfo.Round = 0;
            _BattleStatsModel.SecretRealmModeInfo.NegativeEffects.Clear();

            // 战斗结束时移除所有友军召唤物
            for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
            {
                var summonUnit = _BattleStatsModel.PlayerUnits[i];
                // Only summons are removed; pets and the player unit stay.
                if (summonUnit != null && summonUnit.UnitType == BattleUnitType.PlayerSummon)
                {
                    RemoveUnit(summonUnit);
                }
            }
        }

        _BattleStatsModel.KilledEnemyAmount = 0;
    }

    public void ModifyPlayerSummonAmount(BattleUnit battleUnit, int modifyValue)
    {
        if (battleUnit == null)
        {
            return;
        }

        // Only player-summon units change the counter, and the count is clamped so it never goes
        // below zero.
        if (battleUnit.UnitType is BattleUnitType.PlayerSummon)
        {
            _BattleStatsModel.PlayerSummonedUnitAmount += modifyValue;

            if (_BattleStatsModel.PlayerSummonedUnitAmount < 0)
            {
                _BattleStatsModel.PlayerSummonedUnitAmount = 0;
            }

            BuffSystem buffSystem = this.GetSystem<BuffSystem>();

            // 【独奏魔剑】召唤物只有一个时，给予召唤物独奏魔剑Buff
            bool isSingleStrongSum = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SingleStrongSum);
            if (isSingleStrongSum)
            {
                // With exactly one summon counted, the buff goes to the first living summon found.
                // With any other count, every living summon loses the buff. The check uses the
                // counter, not a fresh count of living units.
                if (_BattleStatsModel.PlayerSummonedUnitAmount == 1)
                {
                    for (var i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
                    {
                        if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive)
                        {
                            if (_BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerSummon)
                            {
                                buffSystem.AddBuff(GetPlayerUnit(), _BattleStatsModel.PlayerUnits[i],
                                    BuffDB.SingleStrongSum, null, 0, 1, 0, true);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
                    {
                        if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive)
                        {
                            if (_BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerSummon)
                            {
                                buffSystem.RemoveBuff(_BattleStatsModel.PlayerUnits[i],
                                    BuffDB.SingleStrongSum);
                            }
                        }
                    }
                }
            }

            // 召唤物数量伤害提升 - 按召唤物数量叠加层数
            bool hasSummonAmountDmg =
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonAmountDmg);
            if (hasSummonAmountDmg)
            {
                // The buff is always removed and then re-added with one layer per summon, e.g. 3
                // summons give 3 layers. At 0 summons it stays removed.
                buffSystem.RemoveBuff(GetPlayerUnit(), BuffDB.SummonAmountDmg);
                if (_BattleStatsModel.PlayerSummonedUnitAmount > 0)
                {
                    buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.SummonAmountDmg, null, 0,
                        _BattleStatsModel.PlayerSummonedUnitAmount, 0, true);
                }
            }
        }
    }

    public void ResetUnitSkill(BattleUnit target, int skillID)
    {
        // Dead units and units without an active skill array are left unchanged.
        if (target.ActiveSkills == null || !target.IsAlive)
        {
            return;
        }

        for (int i = 0; i < target.ActiveSkills.Length; i++)
        {
            // Every slot holding the skill ID is reset, not just the first.
            if (target.ActiveSkills[i] != null && target.ActiveSkills[i].SkillID == skillID)
            {
                target.ActiveSkills[i].CurrentCooldown = 0;
                // Only the player unit's UI is refreshed, matched by battle position. Because the
                // cooldown was just set to 0, the progress sent is 0 divided by the actual
                // cooldown.
                if (target.BattlePosition == this.GetSystem<BattleManageSystem>().GetPlayerUnit().BattlePosition)
                {
                    // 刷新技能冷却进度条
                    this.SendEvent(new SkillCooldownModifyEvent(i,
                        target.ActiveSkills[i].CurrentCooldown /
                        this.GetSystem<SkillSystem>().GetActualSkillCD(target.ActiveSkills[i],
                            target.UnitStats, false)));
                }
            }
        }
    }

    public void ResetBattle()
    {
        // Talent, artificer and ascetic battle state are reset before the units are rebuilt.
        this.GetSystem<CareerTalentSystem>().Reset();
        ArtificerSkillEffect.ClearBattle();
        AsceticSkillEffect.ClearBattle(this);
        _BattleStatsModel.GoldGainedThisBattle = 0;
        // Battle stats start again as a new PlayerStats built from the player's current base
        // stats, dropping all in-battle changes.
        _BattleStatsModel.PlayerBattleStats = new PlayerStats(_PlayerModel.PlayerStats);
        for (var i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null)
            {
                // Every player-side unit is removed before InitPlayerUnits builds them again, and
                // listeners hear ResetBattleEvent only after that.
                RemoveUnit(_BattleStatsModel.PlayerUnits[i]);
            }
        }

        InitPlayerUnits();
        this.SendEvent<ResetBattleEvent>();
    }

    public void ModifyUsedSoulPoint(int modifyValue)
    {
        // A zero change returns early, so no resource event is sent for it.
        if (modifyValue == 0)
        {
            return;
        }

        _PlayerModel.UsedSoulPoint += modifyValue;
        this.SendEvent(new PlayerResourceModifyEvent(ResourceType.SoulPoint));
    }

    public BattleUnit GetRandomSummonUnit(bool isPlayerSummon)
    {
        var units = isPlayerSummon ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;

        var aliveSummonUnits = new List<BattleUnit>();
        for (var i = 0; i < units.Length; i++)
        {
            if (units[i] != null && units[i].IsAlive)
            {
                // Either summon type counts on either side, whatever the flag says; null is
                // returned when no summon is alive.
                if (units[i].UnitType is BattleUnitType.PlayerSummon or BattleUnitType.EnemySummon)
                {
                    aliveSummonUnits.Add(units[i]);
                }
            }
        }

        if (aliveSummonUnits.Count > 0)
        {
            return aliveSummonUnits[Random.Range(0, aliveSummonUnits.Count)];
        }

        return null;
    }

    public void RemoveSummonUnits(bool isPlayerSummon)
    {
        var units = isPlayerSummon ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;

        for (var i = 0; i < units.Length; i++)
        {
            // Only living summons are removed; dead ones already in the array are left as they
            // are.
            if (units[i] != null && units[i].IsAlive)
            {
                if (units[i].UnitType is BattleUnitType.PlayerSummon or BattleUnitType.EnemySummon)
                {
                    RemoveUnit(units[i]);
                }
            }
        }
    }

    // 处理瘟疫Buff
    public void DealWithPlagueBuffs(BattleUnit battleUnit)
    {
        // Units on the player side never pass on plague or shared bleed.
        if (battleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Player)
        {
            return;
        }

        BuffSystem buffSystem = this.GetSystem<BuffSystem>();
        for (var i = 0; i < battleUnit.UnitBuffs.ActiveBuffs.Count; i++)
        {
            PeriodicBuffInstance sourceInstance = null;
            int modifyValue = 0;
            // Each active buff builds its own target list and uses its own source values.
            List<BattleUnit> plagueTargets = new List<BattleUnit>();

            // 瘟疫Buff：传染给随机存活敌人
            if (buffSystem.IsPlagueBuff(battleUnit.UnitBuffs.ActiveBuffs[i].BuffSO.Config.BuffID))
            {
                sourceInstance = battleUnit.UnitBuffs.ActiveBuffs[i] as PeriodicBuffInstance;
                // The copy starts from the buff's last modify value and goes to one random living
                // enemy, which may be null and is then skipped below.
                modifyValue = sourceInstance.GetLastModifyValue();
                plagueTargets.Add(GetRandomAliveEnemy());
            }

            // 苦难共享：流血事件下分担给相邻
            if (battleUnit.UnitBuffs.ActiveBuffs[i].BuffSO.Config.BuffID == BuffDB.BleedBuff)
            {
                var sufferingSharingSkill =
                    this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.SufferingSharing);
                if (sufferingSharingSkill != null)
                {
                    sourceInstance = battleUnit.UnitBuffs.ActiveBuffs[i] as PeriodicBuffInstance;
                    // The shared share is 30% plus 2 points per skill level, capped at 100%, e.g.
                    // level 5 with a last value of 100 gives RoundToInt(100 × 0.4) = 40.
                    modifyValue = Mathf.RoundToInt(sourceInstance.GetLastModifyValue() *
                                                   Mathf.Clamp01(0.3f + 0.02f * sufferingSharingSkill.RealLevel));

                    var extraAttackTargets =
                        GetExtraAttackTargets(battleUnit.BattlePosition, ExtraAttackType.Explode, 1);
                    foreach (var attackTarget in extraAttackTargets)
                    {
                        if (attackTarget != null && attackTarget.IsAlive)
                        {
                            plagueTargets.Add(attackTarget);
                        }
                    }
                }
            }

            if (sourceInstance != null)
            {
                for (var j = 0; j < plagueTargets.Count; j++)
                {
                    if (plagueTargets[j] != null)
                    {
                        // Each copy keeps the source buff's caster, skill, remaining duration and
                        // layer count, with only the modify value replaced.
                        buffSystem.AddBuff(sourceInstance.Caster, plagueTargets[j],
                            sourceInstance.BuffSO.Config.BuffID,
                            sourceInstance.AddBuffSkill,
                            sourceInstance.CurrentDuration, sourceInstance.Layer, modifyValue, true, true);
                    }
                }
            }
        }
    }

    // 宠物/召唤物被动光环Buff 12种
    private static readonly int[] PetPassiveBuffs = new[]
    {
        BuffDB.PetCritAtkSpeedTrigger, BuffDB.PetTakeDmgIncArmorTrigger,
        BuffDB.PetNorAtkRegenMP, BuffDB.PetIgnoreEleResist,
        BuffDB.PetIncAtkSpdAura, BuffDB.PetIncCastSpdAura, BuffDB.PetDodgeInc,
        BuffDB.PetDieRegenPlayer, BuffDB.PetExtraNorAtkCnt, BuffDB.PetNoMpConsume,
        BuffDB.PetTakeDmgAtkTrigger, BuffDB.PetBaseAtkStunTrigger
    };

    /// <summary>
    /// True when any other living player-side unit exists, meaning a summon, or a pet unless
    /// SoloCanHasPet is owned; the player's own unit type never counts here.
    /// </summary>
    public bool IsOtherPlayerUnitAlive()
    {
        for (var i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive)
            {
                // 拥有SoloCanHasPet效果时，宠物不算其他存活单位
                if ((_BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerPet &&
                     !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SoloCanHasPet)) || _BattleStatsModel.PlayerUnits[i].UnitType ==
                    BattleUnitType.PlayerSummon)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public List<BattleUnit> GetAlivePetUnits()
    {
        // Returns a new list on each call, empty when no pet is alive.
        var petUnits = new List<BattleUnit>();
        for (var i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive &&
                _BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerPet)
            {
                petUnits.Add(_BattleStatsModel.PlayerUnits[i]);
            }
        }

        return petUnits;
    }

    public Potion GetPotion(bool isHpPotion)
    {
        if (isHpPotion)
        {
            // Slot 0 is the HP potion; any other request reads slot 1. Null is returned when the
            // slot holds no potion.
            return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[0]
                .Item as Potion;
        }

        return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[1]
            .Item as Potion;
    }

    public BattleUnit[] GetAlivePlayerSummon()
    {
        var summons = new List<BattleUnit>();
        for (var i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive &&
                _BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerSummon)
            {
                summons.Add(_BattleStatsModel.PlayerUnits[i]);
            }
        }

        // Returns a new array on each call; an empty array means no summon is alive, so callers
        // can loop without a null check.
        return summons.ToArray();
    }
}
