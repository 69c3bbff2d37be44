/*
 * Spawns enemy waves for each challenge mode and decides whether a hit is dodged. It also holds
 * the level-scaled dodge, accuracy and armor formulas, abyss effect draws and end-of-battle
 * cleanup for BattleManageSystem. SpawnEnemyWave picks a count by challenge type, fills empty
 * enemy slots with units from the wave pool, and finishes by refreshing unit targets. IsDodge
 * first decides whether the attack can be dodged at all, then grants a guaranteed dodge or rolls a
 * per-mille chance from CalculateCurrentDodgeRate and CalAccuRateForLevel. Every successful dodge
 * runs the same chain of monk, cultivator, event and talent hooks. CalculateTotalDodgeValueForRate
 * and CalculateTotalArmorValueForRate solve the rate formulas backwards for the value needed to
 * reach a rate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using DG.Tweening;
using QFramework;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Array = System.Array;
    
    public partial class BattleManageSystem:AbstractSystem
    {
        /// <summary>
        /// Each challenge-mode case below replaces the default count chosen first. The Abyss case
        /// is the only one that can end the method early.
        /// </summary>
        public void SpawnEnemyWave()
        {
            var waveConfigSo = _BattleStatsModel.WaveDataConfig;
            // Integer Random.Range excludes its upper bound, so the default is 4, 5 or 6 enemies;
            // modes without their own case keep it.
            var wantCount = Random.Range(4,7);
            var wantWaveLevel = waveConfigSo.WaveEnemyLevel;
            //案例1 关卡
            if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
            {
                // The +1 makes the upper limit reachable, so limits 3 and 5 give 3 to 5, and the
                // player's StoryEnemyCnt stat is then added on top.
                wantCount = Random.Range(waveConfigSo.WaveEnemyLowerLimit, waveConfigSo.WaveEnemyUpperLimit + 1)+this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType.StoryEnemyCnt);
            }
            // 案例2 深渊
            if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss || (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == default(SecretRealmChallengeType)))
            {
                //敌人全场生成
                if (IsEnemyFull())
                {
                    // When IsEnemyFull is true, no enemies spawn; instead every alive enemy gets
                    // MoraleBuff with itself as caster, and null or dead slots are skipped.
                    for (int i = 0; i < _BattleStatsModel.EnemyUnits.Length; i++)
                    {
                        if (_BattleStatsModel.EnemyUnits[i] != null && _BattleStatsModel.EnemyUnits[i].IsAlive)
                        {
                            this.GetSystem<BuffSystem>().AddBuff(_BattleStatsModel.EnemyUnits[i],
                                _BattleStatsModel.EnemyUnits[i],
                                BuffDB.MoraleBuff);
                        }
                        
                    }

                    // Returning here also skips the boss spawn, the Hunt mark and
                    // AutoPickUnitsTarget at the end.
                    return;
                }
            }

            // 案例3 冒险
            if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
            {
                // Adventure counts follow the saved monster amount: 3 to 5 by default, 5 to 7 for
                // Normal and 8 to 11 for Many, each upper bound exclusive.
                wantCount = Random.Range(3,6);
                if (GetAdventrueModeSaveInfo().AdventureMonsterAmount == AdventureMonsterAmountType.Normal)
                {
                    wantCount = Random.Range(5, 8);
                }
                
                if (GetAdventrueModeSaveInfo().AdventureMonsterAmount == AdventureMonsterAmountType.Many)
                {
                    wantCount = Random.Range(8, 12);
                }
            }
            
            //案例4 限时击杀
            if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill || (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm && (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Massacre || _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Elite)))
            {
                // These modes ask for one enemy per enemy slot; iterations whose position comes
                // back as -1 spawn nothing, so the board fills as far as free slots allow.
                wantCount = _BattleStatsModel.EnemyUnits.Length;
            }

            if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Challenge)
            {
                // Challenge mode spawns the wave boss before the regular enemies, so it takes a
                // free slot first; its level comes from GenerateEnemyLevel with the Boss type.
                this.SpawnUnit(waveConfigSo.WaveBoss, this.RandomEmptyEnemyPosition(), BattleUnitType.Boss, GenerateEnemyLevel(waveConfigSo.WaveEnemyLevel,BattleUnitType.Boss));
            }
            //普通
            for (int i = 0; i < wantCount; i++)
            {
                // Each iteration draws a unit id uniformly from the wave pool and a random empty
                // slot, then rolls normal or enhanced type.
                var unitIdex = waveConfigSo.WaveEnemyPool[Random.Range(0, waveConfigSo.WaveEnemyPool.Length)];
                var rePos = this.RandomEmptyEnemyPosition();
                BattleUnitType type = GetBattleUnitType();
                // Outside SecretRealm, an enemy whose generated level is 10 or more may be swapped
                // for a chest unit. GenerateEnemyLevel is called again for the actual spawn below.
                if (_BattleStatsModel.ChallengeType != ChallengeType.SecretRealm && GenerateEnemyLevel(wantWaveLevel,type) >= 10)
                {
                    int rate = 3;
                    // The base rate of 3 is scaled by ChestsonRate_Percent and rounded: 200 gives
                    // 6, 100 keeps 3 and 0 gives 0. The result goes to IsSuccessTrigger with
                    // bounds 0 and 1000.
                    rate = Mathf.RoundToInt(rate * _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.ChestsonRate_Percent) / 100f);
                    if (this.GetUtility<Utility>().IsSuccessTrigger(rate, 0, 1000))
                    {
                        // A chest uses one of three consecutive ids starting at GoldChestson and
                        // always spawns as a plain Enemy, even if the type roll gave EnhanceEnemy.
                        unitIdex = UnitDB.GoldChestson + Random.Range(0, 3);
                        type = BattleUnitType.Enemy;
                    }
                }
                //前四个小怪变成强化
                if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Elite && i < 4)
                {
                    // Elite mode forces the first four loop iterations to EnhanceEnemy by
                    // iteration count, so an iteration with no free slot still uses up one of the
                    // four.
                    type = BattleUnitType.EnhanceEnemy;
                }
                // An iteration that finds no free slot still counts toward wantCount.
                if (rePos != -1)
                {
                    this.SpawnUnit(unitIdex,rePos,type,GenerateEnemyLevel(wantWaveLevel,type));
                }
            }

            if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Hunt)
            {
                // The Hunt mark is placed after all spawns, so newly spawned enemies are
                // candidates for it.
                var target = GetRandomAliveEnemy();
                if (target != null)
                {
                    this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.SecretRealmHuntingMarkBuff);
                }
            }
            // Targets are refreshed last so units can pick among the enemies just added.
            AutoPickUnitsTarget();
        }

        /// <summary>
        /// Returns Enemy unless world difficulty is Expert or higher and the roll succeeds.
        /// SpawnEnemyWave calls this once per enemy, so each enemy rolls on its own.
        /// </summary>
        public BattleUnitType GetBattleUnitType()
        {
            BattleUnitType type = BattleUnitType.Enemy;
            // From Expert difficulty up, each enemy has a 25 chance to be enhanced.
            if (_PlayerModel.WorldDifficulty >= Difficulty.Expert)
            {
                if (this.GetUtility<Utility>().IsSuccessTrigger(25))
                {
                    type = BattleUnitType.EnhanceEnemy;
                }
            }

            return type;
        }
        public WaveDataConfigSO GetWaveConfig(int waveConfigId)
        {
            // The id is used directly as an index into WaveDataConfigs, so it must be a valid
            // index there.
            return this.GetModel<GameDBModel>().WaveDB.WaveDataConfigs[waveConfigId];
        }

        /// <summary>
        /// Layers the conditional stats that apply to this skill use onto casterUnitStats: career
        /// talent temp stats first, then condition stats chosen by skill tags, skill type, target
        /// state and skill cost. IsDodge passes a UnitStats newly built from the caster's, so the
        /// changes only feed that roll.
        /// </summary>
        public void AddAllTempStats(ref UnitStats casterUnitStats, SkillInstance skillInstance, BattleUnit effectTarget)
        {
            this.GetSystem<CareerTalentSystem>().TempStats(casterUnitStats,skillInstance,effectTarget);
            var cfg = this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID);
            // Tag and skill-type conditions are applied only when ConditionStatsDict has the key;
            // the target-state conditions further down call AddConditionStats without that check.
            if (cfg.Tags.Contains(SkillTag.Terrian))
            {
                if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.Terrain))
                {
                    AddConditionStats(StatsConditionType.Terrain, ref casterUnitStats);
                }
            }
            if (cfg.Tags.Contains(SkillTag.Projectile))
            {
                if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.Projectile))
                {
                    AddConditionStats(StatsConditionType.Projectile, ref casterUnitStats);
                }
            }
            if (skillInstance.SkillType == SkillType.NormalAttack)
            {
                if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.WhenUsingBaseAtk))
                {
                    AddConditionStats(StatsConditionType.WhenUsingBaseAtk, ref casterUnitStats);
                }
            }
            if (skillInstance.SkillType == SkillType.ActiveSkill)
            {
                if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.WhenUsingCastAtk))
                {
                    AddConditionStats(StatsConditionType.WhenUsingCastAtk, ref casterUnitStats);
                }
            }
            
            // With a null target, only the tag, skill-type and cost conditions apply.
            if (effectTarget != null)
            {
                // Spear casting accuracy needs a spear equipped, a positive stat and a target with
                // a current skill attack set; the percent becomes a Multiply modifier on Accuracy,
                // so 30 gives a value of 0.3.
                int specialAccurMul = casterUnitStats.GetStatsValue(StatsType.SpearCastingAccuracy_Percent);
                if (effectTarget.CurSkillAtk != null && specialAccurMul > 0 && this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(StatsConditionType.EquipSpear))
                {
                    casterUnitStats.ApplyStatsModifier(new StatsModifier(StatsType.Accuracy, specialAccurMul*0.01f, ModifierType.Multiply, StatsConditionType.None));
                }
                // The buff checks below are independent, so a target that is both frozen and
                // poisoned grants both condition bonuses.
                if (this.GetSystem<BuffSystem>().IsStunnedForCondition(effectTarget, skillInstance, true))
                {
                    AddConditionStats(StatsConditionType.VsStunTarget, ref casterUnitStats);
                }

                if (effectTarget.UnitBuffs.HasBuff(BuffDB.CompleteArmorBreak))
                {
                    AddConditionStats(StatsConditionType.VsCArmorBreakTarget, ref casterUnitStats);
                }
                if (effectTarget.UnitBuffs.HasBuff(BuffDB.FrozenBuff))
                {
                    AddConditionStats(StatsConditionType.VsFrozeTarget, ref casterUnitStats);
                }
                if (effectTarget.UnitBuffs.HasBuff(BuffDB.Ignite))
                {
                    AddConditionStats(StatsConditionType.VsIgniteTarget, ref casterUnitStats);
                }
                if (effectTarget.UnitBuffs.HasBuff(BuffDB.PoisonBuff))
                {
                    AddConditionStats(StatsConditionType.VsPoisonTarget, ref casterUnitStats);
                }
                if (effectTarget.UnitBuffs.HasBuff(BuffDB.BleedBuff))
                {
                    AddConditionStats(StatsConditionType.VsBleedTarget, ref casterUnitStats);
                }
                if (effectTarget.UnitBuffs.HasBuff(BuffDB.ThunderBuff))
                {
                    AddConditionStats(StatsConditionType.VsThunderTarget, ref casterUnitStats);
                }
                if (effectTarget.UnitBuffs.HasBuff(BuffDB.DarkBuff))
                {
                    AddConditionStats(StatsConditionType.VsDarknessTarget, ref casterUnitStats);
                }
                
                if (IsUnitOnTerrain(effectTarget))
                {
                    AddConditionStats(StatsConditionType.TargetOnTerrain, ref casterUnitStats);
                }

                // Bosses also count for the VsEnhanceEnemy bonus.
                if (effectTarget.UnitType == BattleUnitType.EnhanceEnemy ||
                    effectTarget.UnitType == BattleUnitType.Boss)
                {
                    AddConditionStats(StatsConditionType.VsEnhanceEnemy, ref casterUnitStats);
                }
            }
            // The HP-cast bonus needs a positive cost and either an HP cost resource or any
            // ManaCostTransferToHP_Percent on the player, whatever the skill's own resource.
            if (cfg.Cost > 0)
            {
                if (cfg.CostResource == ResourceType.HP || this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType.ManaCostTransferToHP_Percent) > 0)
                {
                    AddConditionStats(StatsConditionType.WhenUsingHpToCast, ref casterUnitStats);
                }
            }
      

        }
        /// <summary>
        /// The form changes only for a player character in the martial monk style that has
        /// MonkForms or MartialForms.
        /// </summary>
        private void TryChangeMonkForm(BattleUnit player, MonkForm form)
        {
            if (!IsPlayerCharacterUnit(player) || !this.GetSystem<ItemManageSystem>().IsMartialMonkStyle() ||
                (!_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkForms) &&
                 !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialForms))) return;
            // Slot 3 of equipment inventory 0 is read as the hand slot; a form change needs it
            // empty or not available.
            var handSlot = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Equipment, 0).Slots[3];
            if (handSlot.Item != null && handSlot.IsAvaliable) return;
            bool martial = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialForms);
            _BattleStatsModel.SetMonkForm(player, form, martial, _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkFormCritBoost), Time.time);
            // A martial Crane change also opens a 3-second crane strike window from the current
            // time.
            if (form == MonkForm.Crane && martial) _BattleStatsModel.MonkCraneStrikeUntil = Time.time + 3f;
        }
        /// <summary>
        /// Reflected damage is 50% of prevented damage with martial or 25% without, capped at twice
        /// attack power. Example: 1000 prevented and attack 300, martial, gives 500, under the cap
        /// of 600; 2000 martial gives 1000, cut to 600. Non-positive inputs return 0.
        /// </summary>
        public static SuperNumber MonkDodgeReflectAmount(SuperNumber prevented, SuperNumber playerAttack, bool martial)
        {
            if (prevented <= 0 || playerAttack <= 0) return 0;
            SuperNumber raw = prevented * (martial ? 0.5f : 0.25f);
            SuperNumber cap = playerAttack * 2f;
            return raw > cap ? cap : raw;
        }
        /// <summary>
        /// Sends part of a dodged skill's damage back to the attacker as Thorns physical damage; it
        /// needs a live attacker and a player character target.
        /// </summary>
        private void ReflectMonkDodge(BattleUnit attacker, BattleUnit player, SkillInstance skill)
        {
            if (attacker == null || !attacker.IsAlive || !IsPlayerCharacterUnit(player)) return;
            var effects = _PlayerModel.PlayerStats.SpecialEffects;
            // The martial rate needs both MartialDodgeReflect and the martial monk style. Without
            // it, MonkDodgeReflect gives the base rate, and with neither nothing is reflected.
            bool martial = effects.Contains(SpecialEffectType.MartialDodgeReflect) &&
                           this.GetSystem<ItemManageSystem>().IsMartialMonkStyle();
            if (!martial && !effects.Contains(SpecialEffectType.MonkDodgeReflect)) return;
            var cfg = this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID);
            // A skill without an effect prefab carrying a SkillEffectView has no damage to
            // measure, so nothing is reflected.
            var view = cfg.EffectPrefab != null ? cfg.EffectPrefab.GetComponent<SkillEffectView>() : null;
            if (view == null) return;
            SuperNumber prevented = 0;
            // The prevented amount sums the base damage of every DealDmgEffect on the skill,
            // computed from the attacker's stats.
            foreach (var effect in view.Effects)
            {
                if (effect is DealDmgEffect dmg) prevented += dmg.GetBaseDamage(attacker.UnitStats, skill);
            }
            SuperNumber reflect = MonkDodgeReflectAmount(prevented, player.UnitStats.GetStatsValue(StatsType.AttackPower), martial);
            if (reflect > 0) ApplyNewSkillExtraDamage(player, attacker, SkillDB.Thorns, reflect, DamageType.Physical);
        }
        /// <summary>
        /// May summon a temporary Shadow illusion after a player dodge. The checks run in order:
        /// CultivatorAfterimage effect, flail or wand, illusion limit, chance roll and a free slot;
        /// failing any one returns.
        /// </summary>
        private void TrySpawnCultivatorAfterimage(BattleUnit player)
        {
            if (!IsPlayerCharacterUnit(player) || !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorAfterimage))
                return;

            var weaponConditions = this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions();
            if (!weaponConditions.Contains(StatsConditionType.EquipFlail) &&
                !weaponConditions.Contains(StatsConditionType.EquipWand))
                return;

            // Only alive player summons flagged as cultivator temporary illusions count toward the
            // limit BattleStatsModel checks.
            int activeIllusions = GetAlivePlayerSummon().Count(unit => unit.IsCultivatorTemporaryIllusion);
            if (!BattleStatsModel.CanSpawnCultivatorAfterimage(activeIllusions))
                return;

            // The chance is 25 plus CultivatorAfterimageChance_Percent, so a stat of 15 gives 40.
            int chance = 25 + player.UnitStats.GetStatsValue(StatsType.CultivatorAfterimageChance_Percent);
            if (!this.GetUtility<Utility>().IsSuccessTrigger(chance))
                return;

            int[] empty = NRandomEmptyPosition(1);
            if (empty.Length == 0)
                return;

            // The Shadow spawns at the player's level with the player as summoner, no soul point
            // cost and a level-1 Shadow extra skill.
            SpawnUnit(UnitDB.Shadow, empty[0], BattleUnitType.PlayerSummon, player.Level, 6f,
                summonner: player, soulPointCost: 0,
                summonSkill: new SkillInstance(SkillDB.Shadow, 1, SkillType.ExtraSkill, false));
        }
        /// <summary>
        /// Returns whether target avoids this hit and, on a dodge, runs the dodge hooks first. A
        /// null or dead target never dodges. dodgeable starts false, only normal and active attacks
        /// turn it on, and later rules can force it either way.
        /// </summary>
        public bool IsDodge(BattleUnit caster, BattleUnit target, SkillInstance skillInstance)
        {
            if (target == null || !target.IsAlive) return false;
            // Units with the same display type never dodge each other, except against Ignite.
            if (skillInstance.SkillID != SkillDB.Ignite && caster.BattlePosition.DisplayType == target.BattlePosition.DisplayType) {return false;}
            bool dodgeable = false;
            
            if (skillInstance.SkillType == SkillType.NormalAttack || skillInstance.SkillType == SkillType.ActiveSkill) {dodgeable = true;}
            if (IsPlayerCharacterUnit(target))
            {
                // A player with CantDodgeToArmor never dodges, and this return comes before any
                // roll or hook.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CantDodgeToArmor))
                {
                    return false;
                }
                // DodgeIgnite makes Ignite dodgeable for the player whatever its skill type.
                if (skillInstance.SkillID == SkillDB.Ignite && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DodgeIgnite))
                {
                    dodgeable = true;
                }
            }

            if (IsPlayerCharacterUnit(caster))
            {
                // BaseAtkAccuHit makes a player normal attack undodgeable on a successful 20 roll.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkAccuHit) &&skillInstance.SkillType == SkillType.NormalAttack && this.GetUtility<Utility>().IsSuccessTrigger(20))
                {
                    dodgeable = false;
                }
                // With MsSkillAccuHit and MagicSurge, a player active skill is undodgeable if any
                // damage effect carries fire, ice or thunder; the loop stops at the first match.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MsSkillAccuHit) && skillInstance.SkillType == SkillType.ActiveSkill && caster.UnitBuffs.HasBuff(BuffDB.MagicSurge))
                {
                    var cfg = this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID);
                    if (cfg.EffectPrefab != null)
                    {
                        var forEach = cfg.EffectPrefab.GetComponent<SkillEffectView>().Effects;
                        foreach (var skillEffect in forEach)
                        {
                            if (skillEffect is DealDmgEffect effect)
                            {
                                var types = effect.GetElementDamageTypes(true, skillInstance);
                                if (types.Contains(ElementDamageType.Fire) || types.Contains(ElementDamageType.Ice) ||
                                    types.Contains(ElementDamageType.Thunder))
                                {
                                    dodgeable = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                // BaseAtkDefHit makes every player normal attack undodgeable, so the 20 roll above
                // no longer matters in that case.
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkDefHit) && skillInstance.SkillType == SkillType.NormalAttack)
                {
                    dodgeable = false;
                }
            }
            // Pet attacks cannot be dodged by targets carrying PetAtkNoDodge.
            if (caster.UnitType == BattleUnitType.PlayerPet && target.UnitBuffs.HasBuff(BuffDB.PetAtkNoDodge)) {dodgeable = false;}

            if (dodgeable)
            {
                // A guaranteed dodge happens when the attacker carries MonkInsight and the player
                // has MonkWeakpoint; the buff is consumed and no roll is made. Its hooks match the
                // two rolled branches below, so all three must be changed together.
                if (IsPlayerCharacterUnit(target) && caster.UnitBuffs.HasBuff(BuffDB.MonkInsight) &&
                    _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkWeakpoint))
                {
                    this.GetSystem<BuffSystem>().RemoveBuff(caster, BuffDB.MonkInsight);
                    AsceticSkillEffect.OnDodge(target);
                    TryChangeMonkForm(target, MonkForm.Crane);
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkDodgeStrike))
                        _BattleStatsModel.MonkDodgeStrikeUntil = Time.time + 3f;
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkDodgeHaste))
                        this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.MonkDodgeHaste);
                    ReflectMonkDodge(caster, target, skillInstance);
                    TrySpawnCultivatorAfterimage(target);
                    this.SendEvent(new DodgeEvent(caster, target, skillInstance));
                    this.GetSystem<CareerTalentSystem>().Dodge(caster, target);
                    return true;
                }
                // utility holds the stats used for accuracy. For a player caster it is a new
                // UnitStats built from the caster's with AddAllTempStats applied, so temporary
                // bonuses stay off the caster's own stats.
                var utility = caster.UnitStats;
                if (IsPlayerCharacterUnit(caster))   //casterIsPlayer
                {
                    utility = new UnitStats(caster.UnitStats);
                    AddAllTempStats(ref utility, skillInstance, target);
                }
                int dodgeValue = target.UnitStats.GetStatsValue(StatsType.DodgeValue);
                // Against a non-boss attacker, a higher-level target gets extra dodge value; boss
                // attacks skip this.
                if (caster.UnitType!= BattleUnitType.Boss)
                {
                    dodgeValue += CalculateAdditionalDodgeValue(target.Level, caster.Level, dodgeValue);
                }

                // DodgeRate_Percent adds a flat rate on top of the value-based rate.
                float dodgeRate = CalculateCurrentDodgeRate(dodgeValue, target.Level, target.UnitStats.GetStatsValue(StatsType.DodgeRate_Percent));
                int accuracy = IsPlayerCharacterUnit(caster)
                    ? AsceticSkillEffect.EffectiveAccuracy(caster,
                        utility.GetStat(StatsType.Accuracy).ModifiedValue)
                    : utility.GetStat(StatsType.Accuracy).ModifiedValue;
                // TurretAccuracy can adjust accuracy for any caster, after the player-only
                // EffectiveAccuracy step.
                accuracy = this.GetSystem<CareerTalentSystem>().TurretAccuracy(caster, target, accuracy);
                // OmniarchAgility adds 0.002 per layer per point of Dexterity: 2 layers with 100
                // Dexterity gives 0.4.
                float omniarchDodgeBonus = target.UnitBuffs.GetBuffLayer(BuffDB.OmniarchAgility) * target.UnitStats.GetStatsValue(StatsType.Dexterity) * 0.002f;
                float finalDodgeRate = dodgeRate + AsceticSkillEffect.DodgeBonus(target) + omniarchDodgeBonus;
                // The bonuses below are flat additions: emergency window 0.2, or 0.4 with
                // ArtificerEmergencyDodge; 0.08 per active illusion with CultivatorResonance;
                // Crane 0.1, or 0.2 martial, plus 0.05 for MartialCrane.
                if (IsPlayerCharacterUnit(target) && Time.time < _BattleStatsModel.MechEmergencyUntil)
                    finalDodgeRate += _PlayerModel.PlayerStats.SpecialEffects.Contains(
                        SpecialEffectType.ArtificerEmergencyDodge)
                        ? 0.4f
                        : 0.2f;
                if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorResonance))
                    finalDodgeRate += 0.08f * _BattleStatsModel.CultivatorActiveIllusionCount;
                if (IsPlayerCharacterUnit(target) && _BattleStatsModel.CurrentMonkForm == MonkForm.Crane)
                    finalDodgeRate += (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialForms) && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle() ? 0.2f : 0.1f) +
                                      (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialCrane) && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle() ? 0.05f : 0f);
                // Unarmored dodge adds 0.03 with an empty or unavailable hand slot and caps the
                // total at 0.95 at this step only; the gold guard bonus below comes after this
                // cap.
                if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkUnarmoredDodge))
                {
                    InventorySlot hand = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Equipment, 0).Slots[3];
                    if (hand.Item == null || !hand.IsAvaliable) finalDodgeRate = Mathf.Min(0.95f, finalDodgeRate + 0.03f);
                }
                bool goldGuard = IsPlayerCharacterUnit(target) && target.UnitBuffs.HasBuff(BuffDB.GoldGuardDodge);
                if (goldGuard)
                    finalDodgeRate += _PlayerModel.PlayerStats.SpecialEffects.Contains(
                        SpecialEffectType.AlchemistGoldGuard)
                        ? 0.25f
                        : 0.1f;
                // Gold guard or any omniarch bonus caps the rate at 0.8; otherwise active
                // illusions on a player target cap it at 0.95, and with neither no cap applies
                // here.
                if (goldGuard || omniarchDodgeBonus > 0f)
                    finalDodgeRate = Mathf.Min(0.8f, finalDodgeRate);
                else if (IsPlayerCharacterUnit(target) && _BattleStatsModel.CultivatorActiveIllusionCount > 0)
                    finalDodgeRate = Mathf.Min(0.95f, finalDodgeRate);
                // The dodge chance in per mille minus the hit rate in per mille. Example: rate 0.3
                // gives 300, and accuracy 20 at caster level 20 gives 20/(20+80)*1000 = 200, so
                // random is 100 and a 0 to 999 roll dodges 10% of the time. Zero or less never
                // dodges.
                int random = Mathf.CeilToInt(finalDodgeRate* 1000)- CalAccuRateForLevel(caster.Level,accuracy);//闪避率-命中率
                if (Random.Range(0, 1000) < random)
                {
                    AsceticSkillEffect.OnDodge(target);
                    TryChangeMonkForm(target, MonkForm.Crane);
                    if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkDodgeStrike)) _BattleStatsModel.MonkDodgeStrikeUntil = Time.time + 3f;
                    if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkDodgeHaste)) this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.MonkDodgeHaste);
                    ReflectMonkDodge(caster, target, skillInstance);
                    TrySpawnCultivatorAfterimage(target);
                    this.SendEvent(new DodgeEvent(caster, target, skillInstance));
                    this.GetSystem<CareerTalentSystem>().Dodge(caster, target);
                    return true;
                }
                else if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DodgeTwice) && Random.Range(0, 1000) < random)
                {
                    AsceticSkillEffect.OnDodge(target);
                    TryChangeMonkForm(target, MonkForm.Crane);
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkDodgeStrike)) _BattleStatsModel.MonkDodgeStrikeUntil = Time.time + 3f;
                    if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkDodgeHaste)) this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.MonkDodgeHaste);
                    ReflectMonkDodge(caster, target, skillInstance);
                    TrySpawnCultivatorAfterimage(target);
                    this.SendEvent(new DodgeEvent(caster, target, skillInstance));
                    this.GetSystem<CareerTalentSystem>().Dodge(caster, target);
                    return true;
                }
            }
            // Undodgeable hits and failed rolls return false with no side effects.
            return false;
        }

        /// <summary>
        /// Hit rate in per mille. Positive accuracy gives accuracy/(accuracy + 4*level)*1000,
        /// rounded, so 40 at level 10 gives 500, rising toward 1000 as accuracy grows.
        /// </summary>
        public int CalAccuRateForLevel(int casterLevel, int accuracyValue)
        {
            // Zero or negative accuracy takes this branch and uses integer division. Accuracy -20
            // at level 10 gives -20 * 50 / 10 = -100, and accuracy 0 gives 0.
            if (accuracyValue <= 0)
            {
                // 命中率为负=闪避率
                return accuracyValue * 50 / casterLevel;
            }
            else
            {
                return Mathf.RoundToInt((float)accuracyValue / (accuracyValue + 4 * casterLevel) * 1000);
            }
        }
        /// <summary>
        /// Extra dodge value that lifts a higher-level target to a minimum rate of 0.08 per level
        /// of difference, at most 0.8. Example: target 15, caster 10 and base 0 give a floor of 0.4
        /// and a needed value of ceil(10*0.4*15/0.55) = 110, so 110 is added. A target at or below
        /// caster level gets 0.
        /// </summary>
        public int CalculateAdditionalDodgeValue(int targetLevel, int casterLevel, int baseDodgeValue)
        {
            int levelDifference = targetLevel - casterLevel;
            if (levelDifference <= 0) return 0;
            float dodgeRateBonus = Mathf.Min(0.8f, 0.08f * levelDifference);
            // Only the value-based rate is compared; DodgeRate_Percent is left out because
            // bonusPercent is 0.
            if (CalculateCurrentDodgeRate(baseDodgeValue,targetLevel,0)>= dodgeRateBonus)
            {
                return 0;
            }

            int addDodgeValue = CalculateTotalDodgeValueForRate(dodgeRateBonus, targetLevel) - baseDodgeValue;
            // Max keeps the result from going negative.
            return Mathf.Max(0, addDodgeValue);
        }
        /// <summary>
        /// Solves 0.95v/(v+10L) = r for v, giving v = 10*r*L/(0.95 - r), rounded up. Rates of 0.95
        /// or more would make the denominator zero or negative, so they are clamped to 0.94, which
        /// at level 10 needs 9400.
        /// </summary>
        public int CalculateTotalDodgeValueForRate(float targetRate, int level)
        {
            if (targetRate >= 0.95f)
            {
                targetRate = 0.94f;
            }
            float dodgeValue = 10  * targetRate * level / (0.95f - targetRate);
            return Mathf.CeilToInt(dodgeValue);
        }
        //目标调整的闪避率
        public float CalculateCurrentDodgeRate(int dodgeValue, int level, int bonusPercent = 0)
        {
            // The value part rises from 0 toward 0.95: value 100 at level 10 gives 0.95*100/200 =
            // 0.475, and 5 bonus percent makes 0.525. The sum is not capped here, and a
            // non-positive value gives only the bonus.
            if (dodgeValue <= 0) return bonusPercent * 0.01f;
            return 0.95f * dodgeValue / (dodgeValue + 10 * level) + bonusPercent * 0.01f;
        }
        /// <summary>
        /// Solves the positive branch of CalculateCurrentDefenceRate for armor: v = 15*r*L/(0.9 -
        /// r), rounded up, so 0.45 at level 10 needs 150.
        /// </summary>
        public int CalculateTotalArmorValueForRate(float targetRate, int level)
        {
            // 特殊情况：目标减伤率达到上限时，返回int最大值
            if (targetRate >= 0.9f)
            {
                return int.MaxValue;
            }
            // 解方程得到所需护甲值（向上取整确保最小值）
            float armorValue = 15 * targetRate * level / (0.9f - targetRate);
            return Mathf.CeilToInt(armorValue);
        }

        /// <summary>
        /// Positive armor gives 0.9*armor/(armor + 15*level), approaching 0.9, so 150 at level 10
        /// gives 0.45. Non-positive armor gives armor/(200*level), so -100 at level 10 is -0.05.
        /// </summary>
        public float CalculateCurrentDefenceRate(int ArmorValue, int level)
        {
            if (ArmorValue <= 0)
            {
                //特殊情况，护甲值
                return (float)ArmorValue/(200 * level);
            }
            return 0.9f * ArmorValue / (ArmorValue + 15 * level);
        }

        public void InitAbyssEffect()
        {
            // Floors 1 to 20 of the selected save get one effect, other floors up to 40 get two,
            // and higher floors get three. Effects are appended to ActiveAbyssEffectTypes, and
            // nothing here clears it.
            var floor = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SelectedAbyssFloor;
            // Each value equals its index, so casting either one to AbyssEffectType gives the same
            // type.
            var targetAbyssEffects = new List<int>(){0,1,2,3,4};
            if (floor>=1 && floor<=20)
            {
                // The single-effect case draws directly with Random.Range and does not use the
                // candidate list.
                _BattleStatsModel.ActiveAbyssEffectTypes.Add((AbyssEffectType)Random.Range(0, 5));
            }
            else if(floor<=40)
            {
                AddRandomAbyssEffects(targetAbyssEffects,2);
            }
            else
            {
                AddRandomAbyssEffects(targetAbyssEffects,3);
            }
        }

        /// <summary>
        /// The same randomIndexList goes into every GetRandomTFromArray call, so whatever the
        /// utility records there carries over between draws. Only a return of 1 adds an effect, so
        /// fewer than effectCount may be added.
        /// </summary>
        private void AddRandomAbyssEffects(List<int> targetAbyssEffects,int effectCount)
        {
            var randomIndexList = new List<int>();
            for (int i = 0; i < effectCount; i++)
            {
                int effectIdx;
                var ok = this.GetUtility<Utility>().GetRandomTFromArray(targetAbyssEffects, randomIndexList, out effectIdx);
                if (ok == 1)
                {
                    _BattleStatsModel.ActiveAbyssEffectTypes.Add((AbyssEffectType)effectIdx);
                }
            }
        }
        /// <summary>
        /// Tears down the battle in order: talent reset, monk form, artificer and ascetic state,
        /// DPS session, then the BattleEnd state before buffs, auto-cast pools, condition stats,
        /// potions and the field are reset.
        /// </summary>
        public void ConcludeBattle()
        {
            this.GetSystem<CareerTalentSystem>().Reset();
            _BattleStatsModel.ClearMonkForm(GetPlayerUnit());
            ArtificerSkillEffect.ClearBattle();
            AsceticSkillEffect.ClearBattle(this);
            _PlayerModel.DPSStatisticsManager.EndCurrentSession();
            GameCore.GameState.Value = GameStates.BattleEnd;
            // Null player slots are skipped, and enemy units are not stripped here.
            for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
            {
                if (_BattleStatsModel.PlayerUnits[i] != null)
                {
                    RemoveBuffs(_BattleStatsModel.PlayerUnits[i]);
                }
            }
            if (_BattleStatsModel.DummyUnit != null)
            {
                RemoveBuffs(_BattleStatsModel.DummyUnit);
            }

            foreach (var autoCastSkillInstance in _PlayerModel.AutoCastSkillInstances.Values)
            {
                // Auto-cast skills start the next battle with an empty energy pool and no cooldown
                // left.
                autoCastSkillInstance.EnergyPool = 0;
                autoCastSkillInstance.SoulSkill.CurrentCooldown = 0;
            }
            DeInitPlayerBattleConditionStats();
            //天赋页 刻印期限回退的天赋
            if (this.GetSystem<CareerTalentSystem>().Has(2219))
            {
                this.GetSystem<SkillSystem>().RefreshEquippedSkillStoneLevels(_PlayerModel.PlayerStats);
            }
            FullPotionCharge();
            ResetField();
        }

        /// <summary>
        /// The buff ids are copied into a list first, so RemoveBuff can change ActiveBuffs without
        /// disturbing the loop.
        /// </summary>
        private void RemoveBuffs(BattleUnit battleUnit)
        {
            var buffSystem = this.GetSystem<BuffSystem>();
            foreach (var id in battleUnit.UnitBuffs.ActiveBuffs.Select(buff => buff.BuffSO.Config.BuffID).ToList())
            {
                buffSystem.RemoveBuff(battleUnit,id);
            }
        }
        /// <summary>
        /// Normal attacks add ExtraNormalTargetCount and active skills add ExtraSkillTargetCount,
        /// while other types add only the BeiShuiYiZhan bonus. Example: an injured caster using
        /// BeiShuiYiZhan as an active skill with ExtraSkillTargetCount 1 gets 3.
        /// </summary>
        public int GetExtraTargetCount(SkillInstance skillInstance, BattleUnit caster)
        {
            int extraCount = 0;
            if (caster==null) {return 0;}
            if (skillInstance.SkillType == SkillType.NormalAttack) {extraCount += caster.UnitStats.GetStatsValue(StatsType.ExtraNormalTargetCount);}
            else if (skillInstance.SkillType == SkillType.ActiveSkill) {extraCount += caster.UnitStats.GetStatsValue(StatsType.ExtraSkillTargetCount);}
            if (skillInstance.SkillID == SkillDB.BeiShuiYiZhan && caster.IsInjured()) {extraCount += 2;}
            return extraCount;
        }
    }
