/*
 * Creates battle units from unit configs, places them in the shared battle model, and keeps every
 * unit's target current. SpawnUnit builds stats from the config and the computed level, then
 * applies summoner inheritance, player special effects and support gems on the summoning skill
 * before it constructs the BattleUnit. It then writes the unit into EnemyUnits, DummyUnit or
 * PlayerUnits, and only after that runs aura buffs and targeting, which read those arrays. The
 * targeting helpers return slot indexes, and 16 stands for the dummy on the enemy side.
 * UpdateCastProgress moves a per-skill progress fraction forward each call and fires the skill
 * when it reaches 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QFramework;

using UnityEngine;

public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// Order matters here: all stat work happens on the local unitStats before the BattleUnit is
    /// built, and placement into a model array happens before AutoPickUnitTarget runs. With a null
    /// summonner the unit gets no duration scaling, support gems, special effects or skill level
    /// override. With a summonner, summonSkill is read for its support gems, so callers pass both
    /// together.
    /// </summary>
    public void SpawnUnit(int unitId, int position,
        BattleUnitType battleUnitType,
        int unitLevel,
        float summonDuration = 0f, BattleUnit summonner = null, int soulPointCost = 0,
        SkillInstance summonSkill = null
        )
    {

        var buffSystem = GetSystem<BuffSystem>();
        // Relies on enum order: every BattleUnitType from Enemy through Dummy gets enemy-side stats;
        // all but the Dummy are placed in EnemyUnits below.
        var isEnemyOrDummy = battleUnitType >= BattleUnitType.Enemy && battleUnitType <= BattleUnitType.Dummy;
        var config = GetUnitConfig(unitId);
        // For a player summoner with unitLevel 3 this gives 1 + 3*4 = 13, and that level feeds
        // GenerateUnitStats.
        int level = GenerateSummonLevel(summonner, unitLevel);
        var unitStats = GenerateUnitStats(config, level, isEnemyOrDummy);
        // An illusion is a Shadow summoned by an extra skill while the player has either
        // cultivator effect. The flag changes its stats, its copied skills and the volley at the
        // end of this method.
        bool isCultivatorIllusion = unitId == UnitDB.Shadow
            && summonSkill != null
            && summonSkill.SkillType == SkillType.ExtraSkill
            && (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorIllusion)
                || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorAfterimage));
        // The test uses the duration as passed in, before the summoner's SummonDuration_Percent
        // and the gems rescale it further down.
        bool isCultivatorTemporaryIllusion = isCultivatorIllusion && summonDuration <= 10f;
        bool isEngineerTurret = unitId == UnitDB.SummonBasicTurret
            && summonSkill != null
            && summonSkill.SkillType == SkillType.ExtraSkill
            && (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerTurret)
                || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryTurret));

        // Only the basic turret (0.6) and the three elemental turrets (0.45) inherit stats by
        // default. Every other unit starts at 0 and skips the inheritance block unless it is an
        // engineer turret.
        float inheritedSummonAttackPowerRatio = unitId == UnitDB.SummonBasicTurret ? 0.6f
            : (unitId == UnitDB.SummonFireTurret || unitId == UnitDB.SummonIceTurret || unitId == UnitDB.SummonThunderTurret ? 0.45f : 0);
        if (isEngineerTurret)
        {
            // The engineer turret ratio replaces the default: 0.5 with ArtilleryTurret, otherwise
            // 0.35, plus the summoner's bonus percent as a fraction. A bonus of 20 gives 0.35 +
            // 0.2 = 0.55.
            inheritedSummonAttackPowerRatio = (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryTurret) ? 0.5f : 0.35f)
                + summonner.UnitStats.GetStatsValue(StatsType.EngineerTurretInheritanceBonus_Percent) * 0.01f;
        }
        if (inheritedSummonAttackPowerRatio > 0 && summonner != null)
        {
            // The value is floored and clamped to at least 1. A summoner attack of 100 at ratio
            // 0.6 gives 60, and an attack of 1 at ratio 0.45 gives 1 instead of 0.
            unitStats.SetStatsValue(StatsType.AttackPower, Mathf.Max(1, Mathf.FloorToInt(summonner.UnitStats.AttackPower * inheritedSummonAttackPowerRatio)));
            unitStats.SetStatsValue(StatsType.AttackSpeed_Percent, Mathf.Max(1, Mathf.FloorToInt(summonner.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent) * inheritedSummonAttackPowerRatio)));
            if (isEngineerTurret)
            {
                // This overwrites the attack speed set just above. The clamp to 10 applies before
                // the bonus is added, so a summoner speed of 150 gives max(10, 105) = 105, plus
                // the bonus.
                unitStats.SetStatsValue(StatsType.AttackSpeed_Percent,
                    Mathf.Max(10, Mathf.RoundToInt(summonner.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent) * 0.7f))
                    + summonner.UnitStats.GetStatsValue(StatsType.EngineerTurretAttackSpeedBonus_Percent));
                // With ArtilleryTurret the turret copies the summoner's crit rate in full.
                // Otherwise it gets half, rounded, so 25 becomes 13 (12.5 rounds to even 12 under
                // Mathf.RoundToInt).
                unitStats.SetStatsValue(StatsType.CriticalRate_Percent, _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryTurret)
                    ? summonner.UnitStats.GetStatsValue(StatsType.CriticalRate_Percent) : Mathf.RoundToInt(summonner.UnitStats.GetStatsValue(StatsType.CriticalRate_Percent) * 0.5f));
                // In this file, MultiplySeperate modifiers take fractions (percent times 0.01) and
                // Increase modifiers take percentage points, as the range line below shows.
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MaxHP, summonner.UnitStats.GetStatsValue(StatsType.EngineerTurretHealthBonus_Percent) * 0.01f,
                    ModifierType.MultiplySeperate, StatsConditionType.None));
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.ProjectileRange_Percent, summonner.UnitStats.GetStatsValue(StatsType.EngineerTurretRangeBonus_Percent),
                    ModifierType.Increase, StatsConditionType.None));
            }
        }

        // A non-illusion Shadow discards the config stats and copies the player's stats whole. An
        // illusion keeps its config stats and overrides only attack and dodge.
        if (unitId == UnitDB.Shadow)
        {
            if (isCultivatorIllusion)
            {
                // This uses rounding, not the floor used for turrets: an attack of 15 at 0.6 gives
                // 9.
                unitStats.SetStatsValue(StatsType.AttackPower, Mathf.Max(1, Mathf.RoundToInt(summonner.UnitStats.AttackPower * 0.6f)));
                // A dodge of 50 with a 20 percent inheritance bonus becomes round(50 * 1.2) = 60.
                unitStats.SetStatsValue(StatsType.DodgeValue, Mathf.RoundToInt(summonner.UnitStats.GetStatsValue(StatsType.DodgeValue)
                    * (1f + summonner.UnitStats.GetStatsValue(StatsType.CultivatorDodgeInheritanceBonus_Percent) * 0.01f)));
            }
            else
            {
                unitStats = new UnitStats(GetPlayerUnit().UnitStats);
            }
        }
        if (unitId == UnitDB.SummonAncestorBanner)
        {
            // The banner also starts from a copy of the player's stats, which replaces everything
            // computed above for it.
            unitStats = new UnitStats(GetPlayerUnit().UnitStats);
            // Each index from 0 up to the member count is cast to StatsType, so every member is
            // covered only while the enum values run contiguously from zero.
            for (int i = 0; i < Enum.GetValues(typeof(StatsType)).Length; i++)
            {
                // The factor is RealLevel*0.02 - 0.22: level 5 gives -0.12, level 11 gives 0, and
                // level 16 gives +0.10, applied to every stat.
                unitStats.ApplyStatsModifier(new StatsModifier((StatsType)i, summonSkill.RealLevel * 0.02f - 0.22f,
                                ModifierType.MultiplySeperate, StatsConditionType.None));
            }
            // The cast speed change is -31 + RealLevel points, so level 31 breaks even and lower
            // levels cast slower.
            unitStats.ApplyStatsModifier(new StatsModifier(StatsType.CastSpeed_Percent, -31 + summonSkill.RealLevel,
                            ModifierType.Increase, StatsConditionType.None));
        }
        if (unitId == UnitDB.SummonShieldWall)
        {
            // The wall's MaxHP is set to 20 percent of the player's MaxHP, so a player with 1000
            // gives a wall with 200.
            unitStats.SetStatsValue(StatsType.MaxHP, GetPlayerUnit().UnitStats.MaxHP * 0.2f);
        }
        if(unitId == UnitDB.SummonDummy)
        {
            // The dummy's armor is reset to the raw config value, so whatever GenerateUnitStats
            // derived for armor is dropped.
            unitStats.SetStatsValue(StatsType.Armor, config.Stats.Armor);
        }

        if (summonner != null)
        {
            // The duration is scaled by the summoner's percent stat: 10 seconds at 120 gives 12. A
            // stat of 0 makes the product 0.
            summonDuration *= summonner.UnitStats.GetStatsValue(StatsType.SummonDuration_Percent) * 0.01f;

            if (IsPlayerCharacterUnit(summonner))
            {
                // Condition stats and the player special effects below apply only when the
                // summoner is the player character, not when an enemy summons.
                AddConditionStats(StatsConditionType.Summon, ref unitStats);
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumMagicDmg))
                {
                    // Only the summoner's excess over 100 is passed on: a summoner at 150 percent
                    // magic damage adds 50 points to the summon.
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MagicDmg_Percent, summonner.UnitStats.GetStatsValue(StatsType.MagicDmg_Percent) - 100,
                    ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumShield))
                {
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MaxShield, summonner.UnitStats.MaxShield.ToFloat(),
                        ModifierType.Increase, StatsConditionType.None));
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumInhProj))
                {
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.ProjectileDmg_Percent, summonner.UnitStats.GetStatsValue(StatsType.ProjectileDmg_Percent) - 100,
                        ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumHpToShield))
                {
                    // This reads the summon's MaxHP at this point, after every earlier HP change,
                    // so 400 HP adds a 200 shield.
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MaxShield, unitStats.MaxHP.ToIntClamped() * 0.5f, ModifierType.Increase, StatsConditionType.None));
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ShieldToSumMag))
                {
                    unitStats.ApplyStatsModifier(new StatsModifier(StatsType.MagicDmg_Percent, summonner.UnitStats.MaxShield.ToFloat(), ModifierType.Increase, StatsConditionType.None));
                }
            }

            // The gem duration factors multiply together. ShortLived (0.5), Steady (1.25) and
            // Swift (0.9) combined give 0.5625 of the scaled duration.
            if (summonSkill.ContainsSupportGem(SupportGemDB.ShortLivedLegionSup))
            {
                summonDuration *= 0.5f;
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.AllDamage_Percent, -0.2f, ModifierType.MultiplySeperate, StatsConditionType.None));
            }

            if (summonSkill.ContainsSupportGem(SupportGemDB.SteadySummonSup))
            {
                summonDuration *= 1.25f;
            }

            if (summonSkill.ContainsSupportGem(SupportGemDB.SwiftSummonSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.AttackSpeed_Percent, 0.15f, ModifierType.MultiplySeperate, StatsConditionType.None));
                summonDuration *= 0.90f;
            }

            if (summonSkill.ContainsSupportGem(SupportGemDB.ElementalSkinSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.FireDmgReduction_Percent, 30, ModifierType.Increase, StatsConditionType.None));
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.IceDmgReduction_Percent, 30, ModifierType.Increase, StatsConditionType.None));
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.ThunderDmgReduction_Percent, 30, ModifierType.Increase, StatsConditionType.None));
            }

            if (summonSkill.ContainsSupportGem(SupportGemDB.CellDivisionSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.AllDamage_Percent, -0.3f, ModifierType.MultiplySeperate, StatsConditionType.None));
            }

            if (summonSkill.ContainsSupportGem(SupportGemDB.SummonBerserkerSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.AllDamage_Percent, 30, ModifierType.Increase, StatsConditionType.None));
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.DamageTaken_Percent, 15, ModifierType.Increase, StatsConditionType.None));
            }

            if (summonSkill.ContainsSupportGem(SupportGemDB.SummoningMagusSup))
            {
                unitStats.ApplyStatsModifier(new StatsModifier(StatsType.CoolDownAccelerate_Percent, 40, ModifierType.Increase, StatsConditionType.None));
            }
        }

        // From here on, stat changes go through unit.UnitStats, as the shadow soul skill does
        // below. The local unitStats has been handed over.
        var unit = new BattleUnit(unitId, battleUnitType, position, unitStats, level, config.PickTargetType, summonDuration, soulPointCost);
        // The Ironwall gem stores an absolute game time ten seconds from now, and 0 when the gem
        // is absent.
        unit.GemIronwallUntil = SupportGemExpansion.Has(summonSkill, SupportGemDB.IronwallCovenantSup) ? Time.time + 10f : 0f;
        unit.IsCultivatorIllusion = isCultivatorIllusion;
        unit.IsCultivatorTemporaryIllusion = isCultivatorTemporaryIllusion;
        unit.IsEngineerTurret = isEngineerTurret;
        GetSystem<CareerTalentSystem>().TurretSpawned(unit);

        // Config skills start at level 1. For summoned units the loop after the targeting pass
        // overwrites these levels.
        unit.BaseAttackSkills = new SkillInstance[config.BaseAttackIds.Length];
        for (int i = 0; i < unit.BaseAttackSkills.Length; i++)
        {
            unit.BaseAttackSkills[i] = new SkillInstance(config.BaseAttackIds[i], 1, SkillType.NormalAttack, false);
        }
        unit.ActiveSkills = new SkillInstance[config.CastSkillIds.Length];
        for (int i = 0; i < unit.ActiveSkills.Length; i++)
        {
            unit.ActiveSkills[i] = new SkillInstance(config.CastSkillIds[i], 1, SkillType.ActiveSkill, false);
        }

        // Unlike the gem block above, this check also runs for spawns without a summoner, so it
        // tests summonSkill for null itself.
        if (summonSkill != null && summonSkill.ContainsSupportGem(SupportGemDB.SiphonBladeSup))
        {
            buffSystem.AddBuff(unit, unit, BuffDB.SiphonBladeTrigger);
        }

        // A Shadow replaces its config base attacks with copies of the player's, with cooldowns
        // cleared so it can act at once. Null slots stay null.
        if (unitId == UnitDB.Shadow)
        {
            var pSkil = GetPlayerUnit().BaseAttackSkills;
            unit.BaseAttackSkills = new SkillInstance[pSkil.Length];
            for (int i = 0; i < pSkil.Length; i++)
            {
                if (pSkil[i] != null)
                {
                    unit.BaseAttackSkills[i] = new SkillInstance(pSkil[i])
                    {
                        CurrentCooldown = 0
                    };
                }
            }
            // Only a full Shadow also copies active skills. Locked or empty player slots are left
            // null, so slot indexes still line up with the player's.
            if (!isCultivatorIllusion)
            {
                pSkil = GetPlayerUnit().ActiveSkills;
                unit.ActiveSkills = new SkillInstance[pSkil.Length];
                for (int i = 0; i < pSkil.Length; i++)
                {
                    if (pSkil[i] != null && !pSkil[i].IsLocked)
                    {
                        unit.ActiveSkills[i] = new SkillInstance(pSkil[i])
                        {
                            CurrentCooldown = 0
                        };
                    }
                }
                var shadowSoulSkill = GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.Shadow);
                if (shadowSoulSkill != null)
                {
                    // The soul skill factor is RealLevel*0.01 - 0.30: level 10 gives -0.20 to all
                    // damage, and level 30 breaks even.
                    unit.UnitStats.ApplyStatsModifier(new StatsModifier(StatsType.AllDamage_Percent, shadowSoulSkill.RealLevel * 0.01f - 0.30f, ModifierType.MultiplySeperate, StatsConditionType.None));
                }
            }
        }

        // Enemy-side units go into their slot and get the mode buffs. The dummy takes the single
        // DummyUnit slot, and every other type lands in PlayerUnits at the given position.
        if (isEnemyOrDummy && battleUnitType != BattleUnitType.Dummy)
        {
            _BattleStatsModel.EnemyUnits[position] = unit;

            // The enemy count is changed only after the slot is written, so the new unit is
            // already in EnemyUnits.
            ModifyEnemyAmount(1, unit);

            if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss && _BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.StrongBuff))
            {
                buffSystem.AddBuff(unit, unit, BuffDB.StrongBuff);
            }
            if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
            {
                // The DemonGas buff skill takes its level from the demonic abyss floor selected in
                // the current save.
                buffSystem.AddBuff(unit, unit, BuffDB.DemonGas, new SkillInstance(
                    SkillDB.DemonGas, _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SelectedDemonAbyssFloor,
                     SkillType.BuffEffect, false));
            }


            if (battleUnitType == BattleUnitType.EnhanceEnemy)
            {
                buffSystem.AddBuff(unit, unit, GenerateEnhanceEnemyBuff());
            }

            if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
            {
                // Secret realm negative effects not aimed at the player are cast by each new enemy
                // on itself.
                for (int i = 0; i < _BattleStatsModel.SecretRealmModeInfo.NegativeEffects.Count; i++)
                {
                    if (!_BattleStatsModel.SecretRealmModeInfo.NegativeEffects[i].IsEffectPlayer)
                    {
                        CastSkill(unit, unit.BattlePosition, new SkillInstance(_BattleStatsModel.SecretRealmModeInfo.NegativeEffects[i].SecretRealmNagetiveEffectId, 1, SkillType.BuffEffect, false));
                    }
                }
            }

            if (summonner != null && summonner.UnitId == UnitDB.BossMummyKing)
            {
                // Units summoned by the mummy king get SpellInterruption with the king as its
                // source.
                buffSystem.AddBuff(summonner, unit, BuffDB.SpellInterruption);
            }
        }
        else if (battleUnitType == BattleUnitType.Dummy)
        {
            _BattleStatsModel.DummyUnit = unit;
        }
        else
        {
            _BattleStatsModel.PlayerUnits[position] = unit;
        }

        buffSystem.InitNewUnitAuraBuff(unit);
        // Targeting must come after placement, because the pickers scan the model arrays and the
        // dummy slot written above.
        AutoPickUnitTarget(unit);


        // Player-side units whose target is null re-pick now, so a newly spawned enemy becomes a
        // target for idle units. Units that still hold a dead target are not touched here.
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive && _BattleStatsModel.PlayerUnits[i].Target == null)
            {
                AutoPickUnitTarget(_BattleStatsModel.PlayerUnits[i]);
            }

        }
        if (summonner != null)
        {
            // The skill level starts from the raw unitLevel, not the 1+4n unit level. TriSumSkill
            // triples it, so 3 becomes 9.
            var skillLevel = unitLevel;
            if (IsPlayerCharacterUnit(summonner))
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumBaseAtkIce))
                {
                    buffSystem.AddBuff(summonner, unit, BuffDB.SumBaseAtkIceTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumDmgEn))
                {
                    buffSystem.AddBuff(unit, unit, BuffDB.SumDmgBaseAtkTrigger);
                    buffSystem.AddBuff(unit, unit, BuffDB.SumDmgCastSkillTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonArmorBreak))
                {
                    buffSystem.AddBuff(unit, unit, BuffDB.SummonArmorBreakTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonHealCharacter))
                {
                    buffSystem.AddBuff(unit, unit, BuffDB.SummonHealPlayerTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonInhBaseAtk))
                {
                    // This replaces whatever base attacks the unit had, including a Shadow's
                    // copies. The copies keep the summoner's cooldown state, because no reset
                    // happens here.
                    unit.BaseAttackSkills = new SkillInstance[summonner.BaseAttackSkills.Length];
                    for (int i = 0; i < unit.BaseAttackSkills.Length; i++)
                    {
                        if (summonner.BaseAttackSkills[i] != null)
                        {
                            unit.BaseAttackSkills[i] = new SkillInstance(summonner.BaseAttackSkills[i]);
                        }
                    }
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonBaseAtkIgnite))
                {
                    buffSystem.AddBuff(unit, unit, BuffDB.SummonBaseAtkIgniteTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SummonDieIncPDmg))
                {
                    buffSystem.AddBuff(summonner, unit, BuffDB.SummonDieIncPDmgTrigger);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumTemSpd))
                {
                    buffSystem.AddBuff(summonner, unit, BuffDB.SumTemSpd);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumAddAllFreeze))
                {
                    var player = GetPlayerUnit();
                    // The freeze is cast from the player at the player's current target, at the
                    // summoning skill's RealLevel. It is skipped when the player has no target.
                    if (player.Target != null && summonSkill != null)
                    {
                        CastSkill(player, player.Target.BattlePosition, new SkillInstance(SkillDB.SumAddAllFreeze, summonSkill.RealLevel, SkillType.BuffEffect, summonSkill.IsAutoRelease));
                    }
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TriSumSkill))
                {
                    skillLevel *= 3;
                }

            }
            // Both Level and RealLevel are overwritten on every non-null skill, including copied
            // and inherited ones.
            for (int i = 0; i < unit.BaseAttackSkills.Length; i++)
            {
                if (unit.BaseAttackSkills[i] != null)
                {
                    unit.BaseAttackSkills[i].Level = skillLevel;
                    unit.BaseAttackSkills[i].RealLevel = skillLevel;
                }
            }
            for (int i = 0; i < unit.ActiveSkills.Length; i++)
            {
                if (unit.ActiveSkills[i] != null)
                {
                    unit.ActiveSkills[i].Level = skillLevel;
                    unit.ActiveSkills[i].RealLevel = skillLevel;
                }
            }
        }

        // This runs after the level override, so the banner's single active skill keeps the auto
        // cast skill's own level.
        if (unitId == UnitDB.SummonAncestorBanner && summonSkill.AutoCastSkill != null)
        {
            var skill = summonSkill.AutoCastSkill;
            unit.ActiveSkills = new SkillInstance[]{ new SkillInstance(skill)};
        }

        ModifyPlayerSummonAmount(unit, 1);

        DealWithSoloStatus();
        SendEvent(new SpawnUnitEvent(unit.BattlePosition));
        // Only a lasting illusion triggers the volley. Each other illusion alive on the player
        // side casts its first non-null base attack at the player's living target.
        if (isCultivatorIllusion && !isCultivatorTemporaryIllusion
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorVolley))
        {
            var target = GetPlayerUnit().Target;
            if (target != null && target.IsAlive)
            {
                foreach (var other in GetAlivePlayerSummon())
                {
                    if (other != unit && other.IsCultivatorIllusion)
                    {
                        if (other.BaseAttackSkills == null)
                        {
                            continue;
                        }
                        var skill = other.BaseAttackSkills.FirstOrDefault(candidate => candidate != null);
                        if (skill == null)
                        {
                            continue;
                        }
                        // A volley bonus of 25 percent gives an ExtraDmgMultiplier of 1.25 on the
                        // copied skill.
                        var volleySkill = new SkillInstance(skill)
                        {
                            IsCultivatorVolley = true,
                            ExtraDmgMultiplier = 1f + GetPlayerUnit().UnitStats.GetStatsValue(StatsType.CultivatorVolleyDamageBonus_Percent) * 0.01f
                        };
                        CastSkill(other, target.BattlePosition, volleySkill);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The level rule has three cases: no summoner returns sumLevel unchanged, the player character
    /// gives 1 + 4*sumLevel, and any other summoner passes on its own level and ignores sumLevel.
    /// </summary>
    public int GenerateSummonLevel(BattleUnit summonner, int sumLevel)
    {
        if (summonner == null)
        {
            return sumLevel;
        }

        if (IsPlayerCharacterUnit(summonner))
        {
            return 1 + sumLevel * 4;
        }
        else
        {
            return summonner.Level;
        }
    }

    /// <summary>
    /// Picks uniformly among PetPassiveBuffs not in the excluded ids and returns -1 when every id
    /// is excluded. A null array excludes nothing.
    /// </summary>
    public int GeneratePetPassiveBuff(params int[] excludedBuffIds)
    {
        var availableBuffIds = PetPassiveBuffs
            .Where(buffId => excludedBuffIds == null || !excludedBuffIds.Contains(buffId))
            .ToArray();
        return availableBuffIds.Length == 0 ? -1 : availableBuffIds[UnityEngine.Random.Range(0, availableBuffIds.Length)];
    }

    /// <summary>
    /// Each passive buff from the pet is added with the unit as both source and target. A null unit
    /// or pet is a no-op.
    /// </summary>
    private void AddPetPassiveBuffs(BattleUnit unit, Pet pet)
    {
        if (unit == null || pet == null)
        {
            return;
        }
        foreach (var buffId in pet.GetPassiveBuffIds())
        {
            GetSystem<BuffSystem>().AddBuff(unit, unit, buffId);
        }
    }

    public static bool IsPetPassiveBuff(int buffId)
    {
        // This is a linear search over PetPassiveBuffs.
        return Array.IndexOf(PetPassiveBuffs, buffId) >= 0;
    }

    /// <summary>
    /// Each of the five aura and bloodthirst buffs is equally likely.
    /// </summary>
    public int GenerateEnhanceEnemyBuff()
    {
        var buffPool = new int[]
           {
            BuffDB.FireDmgRedAura,
            BuffDB.IceDmgRedAura,
            BuffDB.ThunderDmgRedAura,
            BuffDB.DarkDmgRedAura,
            BuffDB.BloodThirst
           };

        return buffPool[UnityEngine.Random.Range(0, buffPool.Length)];
    }

    public UnitConfigSO GetUnitConfig(int unitID)
    {
        // The unit id is used directly as the key or index into the DB's Units collection.
        return this.GetModel<GameDBModel>().UnitDB.Units[unitID];
    }

    /// <summary>
    /// The player's target is resolved from the position. With PetSharePlayerTarget, every living
    /// pet takes the same target, and the event fires either way.
    /// </summary>
    public void PickPlayerTarget(BattlePosition targetPosition)
    {
        var target = GetUnitBaseOnBattlePosition(targetPosition);
        GetPlayerUnit().Target = target;
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetSharePlayerTarget))
        {
            var petUnits = GetAlivePetUnits();
            for (int i = 0; i < petUnits.Count; i++)
            {
                petUnits[i].Target = target;
            }
        }
        SendEvent(new PickTargetEvent(targetPosition));
    }

    /// <summary>
    /// A living current target is kept. Otherwise the unit re-picks on the opposite side by its
    /// PickTargetType, and any type not listed leaves targetID at -1, which resets the target.
    /// </summary>
    public void AutoPickUnitTarget(BattleUnit unit)
    {
        if (unit == null || !unit.IsAlive)
        {
            return;
        }
        if (unit.Target == null || !unit.Target.IsAlive)
        {
            // Any unit not displayed as the player side picks among player units. Player-side
            // units pick among enemies, where the dummy counts.
            var isPickPlayer = unit.BattlePosition.DisplayType != BattleUnitDisplayType.Player;

            int targetID = -1;

            switch (unit.PickTargetType)
            {
                case PickTargetType.FrontFirst:
                    {
                        if (isPickPlayer)
                        {
                            targetID = GetFrontActivePlayerIndex();
                        }
                        else
                        {
                            targetID = GetFrontActiveEnemyIndex();
                        }
                        break;
                    }
                case PickTargetType.BackFirst:
                    {
                        if (isPickPlayer)
                        {
                            targetID = GetBackActivePlayerIndex();
                        }
                        else
                        {
                            targetID = GetBackActiveEnemyIndex();
                        }
                        break;
                    }
                case PickTargetType.Random:
                    {
                        if (isPickPlayer)
                        {
                            targetID = GetRandomActiveIndex(true);
                        }
                        else
                        {
                            targetID = GetRandomActiveIndex(false);
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            if (targetID != -1)
            {
                var units = isPickPlayer ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;

                // The player unit is routed through PickPlayerTarget so pets and the pick event
                // follow. That path always reads EnemyUnits or the dummy.
                if (unit == GetPlayerUnit())
                {
                    // Index 16 is not an array slot. It stands for DummyUnit, as returned by the
                    // enemy-side pickers.
                    PickPlayerTarget(targetID == 16 ? _BattleStatsModel.DummyUnit.BattlePosition : _BattleStatsModel.EnemyUnits[targetID].BattlePosition);
                }
                else
                {
                    unit.Target = targetID == 16 ? _BattleStatsModel.DummyUnit : units[targetID];
                }
            }
            else
            {
                // When no living unit is found, the target is cleared through ResetUnitTarget.
                ResetUnitTarget(unit);
            }
        }
    }

    /// <summary>
    /// Every slot on both sides is refreshed, and empty or dead slots return early inside
    /// AutoPickUnitTarget.
    /// </summary>
    public void AutoPickUnitsTarget()
    {
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            AutoPickUnitTarget(_BattleStatsModel.PlayerUnits[i]);
        }
        for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
        {
            AutoPickUnitTarget(_BattleStatsModel.EnemyUnits[i]);
        }
    }

    /// <summary>
    /// The back of the player side is the lowest living index, the opposite end from
    /// GetFrontActivePlayerIndex, which scans rows 2 down to 0.
    /// </summary>
    public int GetBackActivePlayerIndex()
    {
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if(_BattleStatsModel.PlayerUnits[i]!=null && _BattleStatsModel.PlayerUnits[i].IsAlive)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns a uniform pick among living slots from GetTargetBattleUnits, or -1 when none are
    /// alive.
    /// </summary>
    public int GetRandomActiveIndex(bool isPlayerUnits)
    {
        var units = GetTargetBattleUnits(isPlayerUnits);
        var activeIndexes = new List<int>();

        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null && units[i].IsAlive)
            {
                activeIndexes.Add(i);
            }
        }

        if (activeIndexes.Count == 0)
        {
            return -1;
        }

        // On the enemy side 16 is the dummy slot, as laid out by GetTargetBattleUnits.
        return activeIndexes[UnityEngine.Random.Range(0, activeIndexes.Count)];
    }

    /// <summary>
    /// The player grid is read as three rows of three, front row first: indexes 6 to 8, then 3 to
    /// 5, then 0 to 2. With units only at 1 and 4, it returns 4.
    /// </summary>
    public int GetFrontActivePlayerIndex()
    {
        for (int rowIndex = 2; rowIndex >= 0; rowIndex--)
        {
            for (int i = 0; i < 3; i++)
            {
                if (_BattleStatsModel.PlayerUnits[rowIndex * 3 + i] != null && _BattleStatsModel.PlayerUnits[rowIndex * 3 + i].IsAlive)
                {
                    return rowIndex * 3 + i;
                }
            }
        }

        return -1;
    }

    public int GetFrontActiveEnemyIndex()
    {
        // A living dummy always takes priority as the front enemy. Otherwise the lowest living
        // enemy index is the front.
        if (_BattleStatsModel.DummyUnit != null && _BattleStatsModel.DummyUnit.IsAlive)
        {
            return 16;
        }
        for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
        {
            if (_BattleStatsModel.EnemyUnits[i] != null && _BattleStatsModel.EnemyUnits[i].IsAlive)
            {
                return i;
            }
        }

        return -1;
    }
    public int GetBackActiveEnemyIndex()
    {
        // The enemy grid is read as four rows of four from the back: 12 to 15 first, down to 0 to
        // 3. The dummy is chosen only when no enemy lives.
        for (int rowIndex = 3; rowIndex >= 0; rowIndex--)
        {

            for (int i = 0; i < 4; i++)
            {
                if (_BattleStatsModel.EnemyUnits[rowIndex * 4 + i] != null && _BattleStatsModel.EnemyUnits[rowIndex * 4 + i].IsAlive)
                {
                    return rowIndex * 4 + i;
                }
            }
        }
        if (_BattleStatsModel.DummyUnit != null && _BattleStatsModel.DummyUnit.IsAlive)
        {
            return 16;
        }
        return -1;
    }

    public bool IsUnitControlled(BattleUnit battleUnit)
    {
        // Only stun and frozen count as control here. Silence is handled separately in
        // UpdateCastProgress.
        if (battleUnit.UnitBuffs.HasBuff(BuffDB.StunBuff) || battleUnit.UnitBuffs.HasBuff(BuffDB.FrozenBuff))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Progress is a 0 to 1 fraction of the skill's interval. With a 2 second interval, a 0.5
    /// second delta adds 0.25. The second GetAtkSpd argument is true for attack progress and false
    /// for cast progress.
    /// </summary>
    void UpdateCastProgress(ref float progress, SkillInstance skill, BattleUnit unit, float deltaTime, AttackProgressType progressType, Action onComplete = null)
    {
        if (skill == null)
        {
            return;
        }

        var isCast = progressType == AttackProgressType.Cast;
        int atkSpd = GetAtkSpd(unit, !isCast);
        var interval = GetSystem<SkillSystem>().GetAttackInterval(skill, atkSpd);
        if (isCast)
        {
            // A pending cast slow is taken only at the start of a cast, while progress is at 0. It
            // then stays on for that whole cast and makes the interval 1.5 times longer.
            if (unit.GemNextCastSlow && progress <= 0)
            {
                unit.GemCastSlowed = true;
                unit.GemNextCastSlow = false;
            }
            if (unit.GemCastSlowed) { interval *= 1.5f; }
        }

        if (unit.UnitBuffs.HasBuff(BuffDB.Silence) && skill.SkillType == SkillType.ActiveSkill)
        {
            // Silence freezes progress only for active skills. Base attacks keep charging.
            deltaTime = 0;
        }

        progress += deltaTime / interval;
        if (progress >= 1f)
        {
            if (isCast) unit.GemCastSlowed = false;
            CastSkillSequence(unit, skill, isCast);
            // Overshoot beyond 1 is dropped, and onComplete runs after the reset, so the event
            // below reports 0 progress and a full interval remaining.
            progress = 0f;
            onComplete?.Invoke();
        }

        var remainTime = interval * (1 - progress);
        SendEvent(new BattleUnitAttackProgressModifyEvent(progressType, unit, progress, remainTime, skill));
    }

    /// <summary>
    /// The idle option lets skills whose config needs no target fire without one. Any other skill
    /// needs a non-null target, and its liveness is not checked here.
    /// </summary>
    public bool CanCastSkill(SkillInstance skill, BattleUnit target)
    {
        if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].IdleOptionInfo.IsCastSkillWithoutTarget && GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).NoNeedTarget)
        {
            return true;
        }
        if (target == null)
        {
            return false;
        }

        return true;
    }
}
