/*
 * Per-tick battle bookkeeping for units, terrain effects, skill cooldowns and enemy counts.
 * UpdateBattleUnitStatus turns each frame's delta time into HP, MP and shield changes, runs the
 * shield and mech-charge rules for player special effects, and ages summons until they expire.
 * UpdateSkillEffectInstance ages terrain instances stored per battle position, and
 * GenerateTerrainEffect adds new ones to those lists. ModifyEnemyAmount keeps the live enemy
 * count, which drives the Surrounded condition and wave spawning or story progress;
 * DealWithSoloStatus is recomputed when a pet joins. The static cooldown helpers let a cooldown go
 * negative to store one extra charge.
 */
using QFramework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// Runs once per unit per tick. Regen amounts are gathered first, then changed by special
    /// effects, and only then applied, so later overrides such as NoHpRegen also cancel the
    /// emergency heal added above.
    /// </summary>
    public void UpdateBattleUnitStatus(BattleUnit unit, float deltaTime)
    {
        if (unit.IsAlive)
        {
            // A living unit clears DeathHandled, so a unit that comes back to life can have its
            // death handled again.
            unit.DeathHandled = false;
        }
        unit.UpdateStealTimer(deltaTime);
        float missHpRatio = 0f;
        float missMpRatio = 0f;
        float shieldRegenRatio = 1f;
        if (IsPlayerCharacterUnit(unit))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LessHpRegenEnMore))
            {
                // Fraction of HP missing, passed to the regen accumulator; e.g. MaxHP 100 and
                // CurHp 40 give 0.6.
                missHpRatio = ((unit.UnitStats.MaxHP - unit.CurHp) / unit.UnitStats.MaxHP).ToFloat();
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LessMpRegenEnMore))
            {
                missMpRatio = ((unit.UnitStats.MaxMP - unit.CurMp) / unit.UnitStats.MaxMP).ToFloat();
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ShiledUseMpRegenEn))
            {
                // Shield regen is scaled by the MP regen percent stat instead: a stat of 50 gives
                // a ratio of 0.5.
                shieldRegenRatio = unit.UnitStats.GetStatsValue(StatsType.MpRegenEnhance_Percent) * 0.01f;
            }
        }
        SuperNumber hpRegen = unit.AccumulateHpRegen(deltaTime, missHpRatio);
        SuperNumber mpRegen = unit.AccumulateMpRegen(deltaTime, missMpRatio);
        bool hasArmorForm = IsPlayerCharacterUnit(unit) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerArmorForm);
        // With armor form the normal shield regen is zero, and the shield is handled by the mech
        // rules below.
        SuperNumber shieldRegen = hasArmorForm ? (SuperNumber)0 : unit.AccumulateShieldRegen(deltaTime, false, GetSystem<CareerTalentSystem>().ShieldRecoverySpeed(unit)) * (SuperNumber)shieldRegenRatio;
        if (hasArmorForm)
        {
            if (unit.CurShield > 0)
            {
                float shieldDecayRate = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerMechOverclock) ? 0.02f : 0.01f;
                // The armor shield drains 1% of MaxShield per second, or 2% with overclock; e.g.
                // MaxShield 200, 2%, delta 0.5 gives -2.
                DealResourceModifyValueToUnit(unit, ResourceType.Shield, -unit.UnitStats.MaxShield * (SuperNumber)shieldDecayRate * (SuperNumber)deltaTime, null, true);
            }
            else if (Time.time >= _BattleStatsModel.MechArmorCooldownUntil && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerShieldRebuild))
            {
                float shieldRegenUpRatio = 1f + unit.UnitStats.GetStatsValue(StatsType.ShieldRegenSpeedUp_Percent) * 0.01f;
                // While the shield is down and off cooldown, MechCharge fills at 6% of MaxShield
                // per second, raised by the regen speed percent; MaxShield 100 at +50% gives 9 per
                // second.
                _BattleStatsModel.MechCharge += unit.UnitStats.MaxShield * 0.06f * (SuperNumber)shieldRegenUpRatio * (SuperNumber)deltaTime;
            }

            // The full shield is restored only once the shield is empty, the cooldown has passed
            // and MechCharge has reached MaxShield.
            if (unit.CurShield <= 0 && Time.time >= _BattleStatsModel.MechArmorCooldownUntil && _BattleStatsModel.MechCharge >= unit.UnitStats.MaxShield)
            {
                DealResourceModifyValueToUnit(unit, ResourceType.Shield, unit.UnitStats.MaxShield, null, true);
            }
            if (Time.time < _BattleStatsModel.MechEmergencyUntil)
            {
                // During the emergency window HP regen gains 4% of MaxHP per second, or 8% with
                // ArtificerEmergencyDodge.
                hpRegen += unit.UnitStats.MaxHP * (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerEmergencyDodge) ? 0.08f : 0.04f) * (SuperNumber)deltaTime;
            }
        }
        else if (IsPlayerCharacterUnit(unit) && unit.CurShield > 0 && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerMechOverclock))
        {
            // Without armor form, overclock replaces shield regen with a drain of 1% of MaxShield
            // per second.
            shieldRegen = 0f;
            DealResourceModifyValueToUnit(unit, ResourceType.Shield, -unit.UnitStats.MaxShield * 0.01f * (SuperNumber)deltaTime, null, true);
        }

        if (IsPlayerCharacterUnit(unit))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoHpRegen))
            {
                hpRegen = 0;
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RegenArmorShield))
            {
                shieldRegen = 0;
            }
        }
        // 超出上限的生命恢复
        SuperNumber overflowHpRegen = hpRegen - (unit.UnitStats.MaxHP - unit.CurHp);

        // The overflow above must be computed before HP is applied, because this call changes
        // CurHp; e.g. MaxHP 100, CurHp 95 and regen 8 leave an overflow of 3.
        DealResourceModifyValueToUnit(unit, ResourceType.HP, hpRegen);
        DealResourceModifyValueToUnit(unit, ResourceType.MP, mpRegen);
        DealResourceModifyValueToUnit(unit, ResourceType.Shield, shieldRegen, null, true);

        if (unit.IsSummon)
        {
            if (unit.UnitId == UnitDB.SummonRepairDrone && unit.IsAlive)
            {
                // Repair ticks fall on whole-second steps of RepairNextTick, up to the end of this
                // frame but never past the summon's lifetime.
                float repairEndTime = Mathf.Min(unit.SummonDuration, unit.SummonLifeTimer + deltaTime);
                // A frame long enough to cross several tick times casts once for each; e.g. timer
                // 2.9, delta 2.3 and next tick 3 give casts at 3, 4 and 5.
                while (unit.RepairNextTick <= repairEndTime)
                {
                    SkillInstance repairAura = unit.ActiveSkills.FirstOrDefault(skill => skill?.SkillID == SkillDB.DroneRepairAura);
                    if (repairAura != null)
                    {
                        // Casts a copy of the aura as an auto-released buff effect and passes the
                        // tick time. The stored skill itself is not changed.
                        CastSkill(unit, unit.BattlePosition, new SkillInstance(repairAura)
                        {
                            SkillType = SkillType.BuffEffect,
                            IsAutoRelease = true,
                        }, unit.RepairNextTick);
                    }

                    // The tick advances even when the aura skill is missing, so the loop always
                    // ends.
                    unit.RepairNextTick++;
                }
            }

            unit.SummonLifeTimer += deltaTime;
            SendEvent(new BattleUnitResourceModifyEvent(unit, ResourceType.SummonLifeTime));
            // When its lifetime runs out the summon's HP is set to zero and it goes through normal
            // death handling.
            if (unit.SummonLifeTimer >= unit.SummonDuration)
            {
                unit.CurHp = 0;
                DealWithDeadUnit(unit);
            }
        }

        if (IsPlayerCharacterUnit(unit))
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ShieldUseHpRegen))
            {
                if (overflowHpRegen > 0)
                {
                    // With ShieldUseHpRegen, only the part of HP regen above MaxHP goes to the
                    // shield; nothing is added if HP had room for all of it.
                    DealResourceModifyValueToUnit(unit, ResourceType.Shield, overflowHpRegen);
                }
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HpUseShieldRegen))
            {
                // With HpUseShieldRegen, the unit computes an extra HP amount from its shield
                // regen, which is added to HP.
                SuperNumber shieldRegenUseHp = unit.HpUseShieldRegen(deltaTime);
                DealResourceModifyValueToUnit(unit, ResourceType.HP, shieldRegenUseHp);
            }
        }
    }

    /// <summary>
    /// Terrain instances are kept in one list per battle position; empty lists are skipped.
    /// </summary>
    public void UpdateSkillEffectInstance(float deltaTime)
    {
        for (int i = 0; i < _BattleStatsModel.TerrainEffectInstances.Length; i++)
        {
            if (_BattleStatsModel.TerrainEffectInstances[i].Count == 0) continue;
            // Ended instances are gathered in a pooled list and removed after the inner loop, so
            // the list is never changed while it is indexed; the pool gets the list back when the
            // using block ends.
            using (CollectionPool<List<TerrainInstance>, TerrainInstance>.Get(out
            List<TerrainInstance> removeList))
            {
                for (int j = 0; j < _BattleStatsModel.TerrainEffectInstances[i].Count; j++)
                {
                    TerrainInstance instance = _BattleStatsModel.TerrainEffectInstances[i][j];
                    // One update reports both outcomes; an instance can trigger its cycle and end
                    // in the same frame, and then sends two trigger events.
                    instance.UpdateDuration(deltaTime, out bool cycleTriggered, out bool durationEnded);
                    if (cycleTriggered)
                    {
                        SendEvent(new TerrainTriggerEvent(instance.TerrainPosition, instance));
                    }

                    if (durationEnded)
                    {
                        if (instance.IsEndTriggerEffect)
                        {
                            SendEvent(new TerrainTriggerEvent(instance.TerrainPosition, instance));
                        }
                        if (this.GetModel<PlayerModel>().PlayerStats.SpecialEffects
                            .Contains(SpecialEffectType.TerrainEcho) &&
                            this.GetUtility<Utility>().IsSuccessTrigger(10))
                        {
                            // With TerrainEcho and a passing IsSuccessTrigger(10) roll, an ended
                            // terrain is recreated at its position with the player as caster. If
                            // that adds to the list being walked, the Count check reaches the new
                            // instance in this same pass.
                            GetSystem<BattleManageSystem>().GenerateTerrainEffect(GetPlayerUnit(),
                                instance.TerrainPosition,
                                instance.TerrianConfig,
                                instance.Skillinstance);
                        }
                        SendEvent(new TerrainEndEvent(instance.TerrainPosition, instance));
                        removeList.Add(instance);
                    }
                }

                foreach (TerrainInstance removeInstance in removeList)
                {
                    _BattleStatsModel.TerrainEffectInstances[i].Remove(removeInstance);
                }
            }
        }
    }
    /// <summary>
    /// Returns without effect if the config has no prefab or the prefab has no TerrainView.
    /// </summary>
    public void GenerateTerrainEffect(BattleUnit caster, BattlePosition position, SkillConfigSO terrainSkillConfig, SkillInstance skillInstance)
    {
        TerrainInstance instance = null;
        GameObject terrainPrefab = terrainSkillConfig.EffectPrefab;
        if (terrainPrefab == null)
        {
            return;
        }

        TerrainView terrainView = terrainPrefab.GetComponent<TerrainView>();
        if (terrainView == null)
        {
            return;
        }

        instance = new TerrainInstance(position, terrainSkillConfig, terrainView, skillInstance);
        if (instance == null)
        {
            return;
        }

        // Legendary effects run on the instance before it is stored, events are raised or the
        // CreateTerrain buff trigger fires.
        HybridLegendaryEffects.Terrain(caster, instance);
        _BattleStatsModel.TerrainEffectInstances[position.Position].Add(instance);
        GetSystem<BuffSystem>().TriggerBuffEvent(caster, caster.Target, EventBuffTriggerType.CreateTerrain);
        SendEvent(new GenerateTerrainEffectEvent(caster, position, instance));
    }

    public bool IsUnitOnTerrain(BattleUnit unit)
    {
        if (unit == null)
        {
            return false;
        }

        // Only enemy and dummy positions count, so a player-side unit is never reported as on
        // terrain.
        return (unit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy || unit.BattlePosition.DisplayType == BattleUnitDisplayType.Dummy) &&
            _BattleStatsModel.TerrainEffectInstances[unit.BattlePosition.Position].Count > 0;
    }
    public void UpdateUnitSkillCoolDown(BattleUnit unit, float deltaTime)
    {
        if (unit.ActiveSkills == null || !unit.IsAlive) return;
        for (int i = 0; i < unit.ActiveSkills.Length; i++)
        {
            if (unit.ActiveSkills[i] != null)
            {
                SkillInstance skill = unit.ActiveSkills[i];
                float actualCoolDown = GetSystem<SkillSystem>().GetActualSkillCD(skill, unit.UnitStats, false);
                bool doubleCastCharge = HasDoubleCastCharge(unit, skill);
                // With a double-cast charge the cooldown may fall to minus one full cooldown,
                // which stores a second charge; e.g. a 10 s skill can reach -10.
                float minimumCooldown = doubleCastCharge ? -actualCoolDown : 0f;
                if (skill.CurrentCooldown > minimumCooldown)
                {
                    // Cooldown acceleration scales the time step: a stat of 50 makes 1 s of play
                    // remove 1.5 s of cooldown.
                    float cooldownDecreaseRate = deltaTime * (1f + unit.UnitStats.GetStatsValue(StatsType.CoolDownAccelerate_Percent) * 0.01f);
                    skill.CurrentCooldown = TickStoredSkillCooldown(skill.CurrentCooldown, actualCoolDown, cooldownDecreaseRate, doubleCastCharge);
                    if (unit.BattlePosition == GetPlayerUnit().BattlePosition)
                    {
                        // The UI gets the remaining fraction clamped to 0–1, so a stored extra
                        // charge shows as ready, and a zero cooldown shows as 0.
                        SendEvent(new SkillCooldownModifyEvent(i, actualCoolDown <= 0f ? 0f : Mathf.Clamp01(skill.CurrentCooldown / actualCoolDown)));
                    }
                }
            }
        }
    }

    private bool HasDoubleCastCharge(BattleUnit unit, SkillInstance skill)
    {
        return skill.SkillType == SkillType.ActiveSkill &&
            IsPlayerCharacterUnit(unit) &&
            _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DoubleCastCharge);
    }

    public static float TickStoredSkillCooldown(float currentCooldown, float actualCooldown, float deltaTime, bool doubleCharge)
    {
        // Subtracts the elapsed time but stops at the floor: 0 normally, or minus one cooldown
        // with double charge.
        return Mathf.Max(doubleCharge ? -actualCooldown : 0f, currentCooldown - deltaTime);
    }

    public static float ConsumeStoredSkillCharge(float currentCooldown, float actualCooldown, bool doubleCharge)
    {
        if (!doubleCharge)
        {
            return actualCooldown;
        }

        // Using a charge adds one cooldown, capped at a full cooldown: with cooldown 10, -10
        // becomes 0 (one charge still ready), -4 becomes 6 and 0 becomes 10.
        return Mathf.Min(actualCooldown, currentCooldown + actualCooldown);
    }

    public void DealWithSoloStatus()
    {
        // Solo applies only while enemies remain, their count is within SoloCntBuffer and no other
        // player unit is alive; in every other case it is removed.
        if (_BattleStatsModel.CurrentEnemyAmount <= _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.SoloCntBuffer) && _BattleStatsModel.CurrentEnemyAmount > 0 && !IsOtherPlayerUnitAlive())
        {
            AddConditionStats(StatsConditionType.Solo, ref GetPlayerUnit().UnitStats);
        }
        else
        {
            RemoveConditionStats(StatsConditionType.Solo, ref GetPlayerUnit().UnitStats);
        }
    }

    public void DealWithSurroundedStatus()
    {
        // Surrounded holds while the live enemy count is at or above the player's
        // SurroundThreshold stat.
        if (_BattleStatsModel.CurrentEnemyAmount >= GetPlayerUnit().UnitStats.GetStatsValue(StatsType.SurroundThreshold))
        {
            AddConditionStats(StatsConditionType.Surrounded, ref GetPlayerUnit().UnitStats);
        }
        else
        {
            RemoveConditionStats(StatsConditionType.Surrounded, ref GetPlayerUnit().UnitStats);
        }
    }

    public void ModifyEnemyAmount(int amount, BattleUnit battleUnit)
    {
        if (battleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            // Only enemy-side units change the count; dummies do not.
            _BattleStatsModel.CurrentEnemyAmount += amount;
        }

        // Outside the battle state the count is still updated, but no conditions are changed and
        // no waves are spawned.
        if (GameCore.GameState.Value != GameStates.Battle) return;

        DealWithSurroundedStatus();

        if (_BattleStatsModel.CurrentEnemyAmount <= 0)
        {
            if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure && GetAdventrueModeSaveInfo().IsSpawnImmediate ||
                _BattleStatsModel.ChallengeType == ChallengeType.Abyss || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
            {
                // In immediate-spawn adventure and both abyss modes, clearing the field spawns the
                // next wave until the progress cap is reached.
                if (_BattleStatsModel.BattleProgress < BattleManager.ABYSSMAXPROGRESS)
                {
                    SpawnEnemyWave();
                }
            }

            if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
            {
                // Story mode stops at 5 cleared waves. The fifth sends the full event instead
                // of restarting the spawn timer.
                if (_BattleStatsModel.BattleProgress >= 5)
                {
                    return;
                }
                _BattleStatsModel.BattleProgress++;
                SendEvent(new BattleProgressModifyEvent(_BattleStatsModel.BattleProgress));
                if (_BattleStatsModel.BattleProgress >= 5)
                {
                    SendEvent<BattleProgressFullEvent>();
                }

                else
                {
                    _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Start();
                }
            }
        }
    }

    public void SpawnPetUnit(Pet pet, int position, int index)
    {
        BuffSystem buffSystem = GetSystem<BuffSystem>();
        UnitConfigSO unitConfigSO = GetUnitConfig(pet.UnitId);
        // The pet's stats are built from the equipped pet stats at the given index, not from the
        // pet object.
        UnitStats petStats = new(_PlayerModel.EquippedPetStats[index]);
        BattleUnit petBattleUnit = new(pet.UnitId, BattleUnitType.PlayerPet, position, petStats, pet.Level.CurLevel, unitConfigSO.PickTargetType);
        petBattleUnit.BaseAttackSkills = pet.BaseAttackSkills;
        petBattleUnit.ActiveSkills = pet.CastSkills;
        // Every base and active skill starts at zero cooldown, so a new pet can act at once.
        for (int i = 0; i < petBattleUnit.BaseAttackSkills.Length; i++)
        {
            if (petBattleUnit.BaseAttackSkills[i] != null)
            {
                petBattleUnit.BaseAttackSkills[i].CurrentCooldown = 0;
            }
        }
        for (int i = 0; i < petBattleUnit.ActiveSkills.Length; i++)
        {
            if (petBattleUnit.ActiveSkills[i] != null)
            {
                petBattleUnit.ActiveSkills[i].CurrentCooldown = 0;
            }
        }
        // The pet is stored in its slot before passive and aura buffs are applied and before the
        // spawn event is sent.
        _BattleStatsModel.PlayerUnits[position] = petBattleUnit;
        AddPetPassiveBuffs(petBattleUnit, pet);
        buffSystem.InitNewUnitAuraBuff(petBattleUnit);
        SendEvent(new SpawnUnitEvent(petBattleUnit.BattlePosition));
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetAtkSpdBuff))
        {
            buffSystem.AddBuff(petBattleUnit, petBattleUnit, BuffDB.PetAtkSpdTrigger);
        }
        // A new living player unit can end the Solo condition, so it is checked again here.
        DealWithSoloStatus();
    }
}
