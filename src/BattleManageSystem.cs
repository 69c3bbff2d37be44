/*
 * Runs a battle from setup to per-frame play. OnInit caches three models that every other method
 * reads, and subscribes to equipment and base-skill change events. InitBattle resets state, builds
 * the timers and wave config for the current challenge type, sets the game state to Battle,
 * auto-uses potions and spawns the first wave. UpdateGameStatusPerFrame does nothing until that
 * state is set; after that it drives class-specific summons and buffs, all countdown timers, unit
 * updates and skill cooldowns each frame. The recurring one-second timer created in InitBattle
 * calls UpdatePotionsPerSec.
 */
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using System;
using System.Linq;
using DG.Tweening;
using QFramework;
using UnityEngine;

public partial class BattleManageSystem : AbstractSystem
{
	/// <summary>
	/// Filled in OnInit; every other method reads the models through these fields, so none of them
	/// may run before OnInit.
	/// </summary>
	private BattleStatsModel _BattleStatsModel;
	private PlayerModel _PlayerModel;
	private GameCoreModel _GameCoreModel;

	/// <summary>
	/// Length in seconds of the LimitTimeKill stage countdown; when it expires the battle finishes
	/// with BattleFinishedEvent(true).
	/// </summary>
	public const float MASSARCETIMER = 180;

	/// <summary>
	/// Length in seconds of the Abyss stage countdown; unlike the LimitTimeKill one, it ends the
	/// battle with BattleFinishedEvent(false).
	/// </summary>
	public const float ABYSSTIMER = 180;

	/// <summary>
	/// Gives the wave id for a LimitTimeKill ticket's MonsterType; a monster type missing from this
	/// table makes InitBattle throw KeyNotFoundException.
	/// </summary>
	public static readonly Dictionary<MonsterType, int> MonsterType2WaveIdDict = new()
	{
		{ MonsterType.Human, WaveDataDB.MassRush1 },
		{ MonsterType.Spirit, WaveDataDB.MassRush2 },
		{ MonsterType.Cultivator, WaveDataDB.MassRush3 },
		{ MonsterType.Demon, WaveDataDB.MassRush4 },
		{ MonsterType.FairyLand, WaveDataDB.MassRush5 },
		{ MonsterType.Candy, WaveDataDB.MassRush6 },
		{ MonsterType.Undead, WaveDataDB.MassRush7 },
		{ MonsterType.Robot, WaveDataDB.MassRush8 },
		{ MonsterType.Animal, WaveDataDB.MassRush9 },
		{ MonsterType.Forest, WaveDataDB.ForestEnemyWave },
		{ MonsterType.Cave, WaveDataDB.CaveEnemyWave },
		{ MonsterType.Volcano, WaveDataDB.VolcanoEnemyWave },
		{ MonsterType.IceLand, WaveDataDB.IceLandEnemyWave },
		{ MonsterType.Desert, WaveDataDB.DesertEnemyWave },
		{ MonsterType.TreasureBay, WaveDataDB.TreasureBay },
	};

	protected override void OnInit()
	{
		_BattleStatsModel = this.GetModel<BattleStatsModel>();
		_PlayerModel = this.GetModel<PlayerModel>();
		_GameCoreModel = this.GetModel<GameCoreModel>();
		this.RegisterEvent<InventorySlotModifyEvent>(e =>
		{
			// Changing equipment slot 0 or 1 clears scepter damage, and a change to any equipment
			// slot refreshes the talent equipment conditions.
			if (e.InventoryType == InventoryType.Equipment && (e.SlotIdx == 0 || e.SlotIdx == 1))
			{
				_BattleStatsModel.ClearScepterDamage();
			}
			if (e.InventoryType == InventoryType.Equipment)
			{
				this.GetSystem<CareerTalentSystem>().RefreshEquipmentConditions();
			}
		});
		this.RegisterEvent<BaseSkillModifyEvent>(e =>
		{
			// The player unit is only looked up during Battle or Pause; in other states the change
			// is ignored here.
			if (GameCore.GameState.Value != GameStates.Battle && GameCore.GameState.Value != GameStates.Pause) return;
			var player = GetPlayerUnit();
			if (player?.BaseAttackSkills == null)
			{
				return;
			}
			var isMainHand = e.IsMainHand;
			var instance = isMainHand ? _PlayerModel.MainHandSkillInstance : _PlayerModel.OffHandSkillInstance;

			// Index 0 holds the main hand and index 1 the off hand. A null instance or one with a
			// negative SkillID empties the slot, e.g. an off hand with SkillID -1 sets
			// BaseAttackSkills[1] to null.
			player.BaseAttackSkills[isMainHand ? 0 : 1] = instance is { SkillID: >= 0 } ? instance : null;
			if (player.BaseAttackSkills[isMainHand ? 0 : 1] != null)
			{
				// The off-hand flag is only set when the slot was actually filled.
				player.BaseAttackSkills[isMainHand ? 0 : 1].IsOffHandAttack = !isMainHand;
			}
		});
	}

	/// <summary>
	/// The player character is the PlayerUnits entry at the index stored in element 3 of the
	/// selected hero save's DeployPositions; the result is whatever that entry holds, including
	/// null.
	/// </summary>
	public BattleUnit GetPlayerUnit()
	{
		var pos = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].DeployPositions[3];
		return _BattleStatsModel.PlayerUnits[pos];
	}

	/// <summary>
	/// Returns null for any display type other than Player, Enemy or Dummy.
	/// </summary>
	public BattleUnit GetUnitBaseOnBattlePosition(BattlePosition battlePosition)
	{
		BattleUnit battleUnit = null;
		switch (battlePosition.DisplayType)
		{
			case BattleUnitDisplayType.Player:
				battleUnit = _BattleStatsModel.PlayerUnits[battlePosition.Position];
				break;
			case BattleUnitDisplayType.Enemy:
				battleUnit = _BattleStatsModel.EnemyUnits[battlePosition.Position];
				break;
			case BattleUnitDisplayType.Dummy:
				battleUnit = _BattleStatsModel.DummyUnit;
				break;
		}
		return battleUnit;
	}

	/// <summary>
	/// Builds a pool from progress = chapter * 5 + stage and picks one wave with equal odds (the
	/// int Random.Range excludes its upper bound). For example, chapter 2 stage 3 gives 13, so the
	/// pool is Story_1_5 and Story_2_5.
	/// </summary>
	private int GetAdventrueWave()
	{
		List<int> waves = new List<int> { WaveDataDB.Story_1_5 };
		var progress = _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryChapter * 5 +
		               _GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedStoryStage;
		if (progress >= 9)
		{
			waves.Add(WaveDataDB.Story_2_5);
		}

		if (progress >= 14)
		{
			waves.Add(WaveDataDB.Story_3_5);
		}

		if (progress >= 19)
		{
			waves.Add(WaveDataDB.Story_4_5);
		}

		if (progress >= 24)
		{
			waves.Add(WaveDataDB.Story_5_5);
		}

		return waves[UnityEngine.Random.Range(0, waves.Count)];
	}

	/// <summary>
	/// Steps run in a fixed order: reset, challenge-specific timers and waves, set Battle state,
	/// potions, ShadowTrigger, then the first spawn. SecretRealm and BossChanllenge return before
	/// that spawn.
	/// </summary>
	public void InitBattle()
	{
		this.GetSystem<CareerTalentSystem>().Reset();
		_BattleStatsModel.ClearScepterDamage();
		// Recurring one-second timer that drives potion charging for every challenge type.
		_BattleStatsModel.CountDownTimerDict[CountDownType.EverySecond] =
			new CountDownTimer(true, 1, UpdatePotionsPerSec, (left, total) => { }, 0);
		if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
		{
			// Adventure respawns a wave each time the interval from its save info expires;
			// progress events send the time left and the elapsed time (total - left).
			_BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy] = new CountDownTimer(true,
				GetAdventrueModeSaveInfo().WaveInterval, () =>
				{
					this.SendEvent<SpawnTimerBarFinishEvent>();
					SpawnEnemyWave();
				}, (left, total) =>
				{
					this.SendEvent<EnemySpawnTimerBarProgressModifyEvent>(
						new EnemySpawnTimerBarProgressModifyEvent(left, total - left));
				}, 0);
			// 冒险特有的波次组合
			_BattleStatsModel.WaveDataConfig = GetWaveConfig(GetAdventrueWave());
		}
		
		if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
		{
			// Story uses a 3-second spawn timer that is paused right after creation and again
			// after each spawn, so it only runs when something else resumes it.
			_BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy] = new CountDownTimer(true, 3,
				() =>
				{
					this.SendEvent<SpawnTimerBarFinishEvent>();
					SpawnEnemyWave();
					_BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Pause();
				}, (left, total) =>
				{
					this.SendEvent<EnemySpawnTimerBarProgressModifyEvent>(
						new EnemySpawnTimerBarProgressModifyEvent(left, total - left));
				}, 0);
			_BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy].Pause();

			// 主线的波次组合
			var stage = _BattleStatsModel.StoryModeInfo.CurrentStoryChapter * 5 +
			            _BattleStatsModel.StoryModeInfo.CurrentStoryStage;
			// StoryWaves is indexed by chapter * 5 + stage, e.g. chapter 1 stage 2 reads index 7.
			_BattleStatsModel.WaveDataConfig = GetWaveConfig(WaveDataDB.StoryWaves[stage]);
		}

		if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
		{
			// The ticket is copied into the battle stats first, because its MonsterType and
			// EnemyLevel are read just below.
			_BattleStatsModel.MassarceTicket = _PlayerModel.MassarceModeInfo.MassarceTicket;
			_BattleStatsModel.CountDownTimerDict[CountDownType.StageCountDown] = new CountDownTimer(false, MASSARCETIMER,
				() => { this.SendEvent<BattleFinishedEvent>(new BattleFinishedEvent(true)); },
				(left, total) =>
				{
					this.SendEvent<CountDownModifyEvent>(new CountDownModifyEvent(left, total - left));
				}, 0);
			// 车票特有的波次组合
			_BattleStatsModel.WaveDataConfig =
				GetWaveConfig(MonsterType2WaveIdDict[_BattleStatsModel.MassarceTicket.MonsterType]);
			// Set after GetWaveConfig, so the ticket's enemy level replaces the level that came
			// with the wave config.
			_BattleStatsModel.WaveDataConfig.WaveEnemyLevel = _BattleStatsModel.MassarceTicket.EnemyLevel;
		}
		
		if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
		{
			var buffSystem = this.GetSystem<BuffSystem>();
			// StickyBuff is applied once at battle start, with the player as both source and
			// target.
			if (_BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.StickyBuff))
			{
				// 激活粘性buff
				buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.StickyBuff, null, 0, 1, 0);
			}
			// 虚无特有的波次组合
			_BattleStatsModel.WaveDataConfig =
				GetWaveConfig(
					WaveDataDB.AbyssWaves[
						UnityEngine.Random.Range(0, WaveDataDB.AbyssWaves.Length)]);
			_BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy] =
				new CountDownTimer(true, 5, () =>
				{
					this.SendEvent<SpawnTimerBarFinishEvent>();
					SpawnEnemyWave();
				}, (left, total) =>
				{
					this.SendEvent<EnemySpawnTimerBarProgressModifyEvent>(
						new EnemySpawnTimerBarProgressModifyEvent(left, total - left));
				}, 0);

			// Abyss has both a 5-second recurring spawn timer and this 180-second stage countdown.
			_BattleStatsModel.CountDownTimerDict[CountDownType.StageCountDown] =
				new CountDownTimer(false, ABYSSTIMER,
					() => { this.SendEvent<BattleFinishedEvent>(new BattleFinishedEvent(false)); },
					(left, total) =>
					{
						this.SendEvent<CountDownModifyEvent>(new CountDownModifyEvent(left, total - left));
					}, 0);
			if (_BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.PlagueBuff))
			{
				// PlagueBuff is applied to the player every 15 seconds; this timer has no progress
				// callback.
				_BattleStatsModel.CountDownTimerDict[CountDownType.Plague] = new CountDownTimer(true, 15,
					() => { buffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PlagueBuff, null, 0, 1, 0); },
					null, 0);
			}
			if (_BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.Thunder))
			{
				// Every 10 seconds AbyssThunder is cast from the player onto the player's own
				// position.
				_BattleStatsModel.CountDownTimerDict[CountDownType.Thunder] = new CountDownTimer(true, 10,
					() =>
					{
						CastSkill(GetPlayerUnit(), GetPlayerUnit().BattlePosition,
							new SkillInstance(SkillDB.AbyssThunder, 1, SkillType.ExtraSkill, false), 0);
					},
					null, 20);

			}
		}
		
		// DemonicAbyss shares Abyss's random wave pick and 5-second spawn timer, but has no stage
		// countdown and none of the abyss effects.
		if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
		{
			_BattleStatsModel.WaveDataConfig =
				GetWaveConfig(
					WaveDataDB.AbyssWaves[
						UnityEngine.Random.Range(0, WaveDataDB.AbyssWaves.Length)]);
			_BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy] =
				new CountDownTimer(true, 5, () =>
				{
					this.SendEvent<SpawnTimerBarFinishEvent>();
					SpawnEnemyWave();
				}, (left, total) =>
				{
					this.SendEvent<EnemySpawnTimerBarProgressModifyEvent>(
						new EnemySpawnTimerBarProgressModifyEvent(left, total - left));
				}, 0);
		}

		// Must be set before the steps below and before any frame update, because
		// UpdateGameStatusPerFrame returns early in any other state.
		GameCore.GameState.Value = GameStates.Battle;
		
		// 自动使用药水

		TryAutoUsePotion(0);
		TryAutoUsePotion(1);

		// A ShadowTrigger buff already on the player fires its periodic effect once at start. The
		// buff's SO must be a PeriodicEffectBuffSO, and the instance is built from the active
		// Shadow soul skill.
		if (GetPlayerUnit().UnitBuffs.HasBuff(BuffDB.ShadowTrigger))
		{
			var buffSystem = this.GetSystem<BuffSystem>();
			var buff = buffSystem.GetBuffSO(BuffDB.ShadowTrigger);
			(buff as PeriodicEffectBuffSO).Effect.ApplyEffect(GetPlayerUnit(),buffSystem.GenerateBuffInstance(GetPlayerUnit(),buff, this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.Shadow)));
		}

		if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
		{
			// The wave id is SecretRealm1 offset by the stone type's enum value minus 14: value 14
			// gives SecretRealm1 and 15 gives the id after it.
			_BattleStatsModel.WaveDataConfig =
				GetWaveConfig(WaveDataDB.SecretRealm1 + ((int)_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType - 14));
			return;
		}
		
		// No wave config is set and no enemies spawn for a boss challenge.
		if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
		{
			// 不出敌人
			return;
		}

		// Every other challenge type spawns its first wave at once instead of waiting for the
		// spawn timer.
		SpawnEnemyWave();
	}

	/// <summary>
	/// A null target is ignored. Otherwise the target is picked even when the click skill is still
	/// cooling down or cannot be cast.
	/// </summary>
	public void ClickAttack(BattleUnit target)
	{
		if (target == null)
		{
			return;
		}

		PickPlayerTarget(target.BattlePosition);
		var skillSystem = this.GetSystem<SkillSystem>();
		// Resources are consumed before the cast, and only when both the cooldown and the cast
		// check pass.
		if (_BattleStatsModel.ClickSkill.CurrentCooldown <= 0 &&
		    IsAbleToCast(GetPlayerUnit(), skillSystem.GetClickSkillInstance()))
		{
			// 单体目标技能造成伤害
			ConsumeResource(GetPlayerUnit(), skillSystem.GetClickSkillInstance());
			CastSkill(GetPlayerUnit(), target.BattlePosition, skillSystem.GetClickSkillInstance(), 0);

			if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorCausality))
			{
				// Stored stacks are used up on each cast. Bonus damage is min(stacks * AP * 0.8,
				// AP * 28), so it caps at 35 stacks; with AP 100, 10 stacks give 800 and 50 stacks
				// give 2800.
				var shadowCount = _BattleStatsModel.ConsumeCultivatorCausality();
				if (shadowCount > 0)
				{
					ApplyNewSkillExtraDamage(GetPlayerUnit(), target, SkillDB.Shadow,
						Mathf.Min(shadowCount * GetPlayerUnit().UnitStats.AttackPower * 0.8f,
							GetPlayerUnit().UnitStats.AttackPower * 28), DamageType.Magical);
				}
			}
			GuidanceProgressStore.Complete(GuidanceTopic.BattleClick);

			// Cooldown is reset to the configured base value; the per-frame update then reduces it
			// faster according to ClickFreq_Percent.
			_BattleStatsModel.ClickSkill.CurrentCooldown =
				skillSystem.GetSkillConfig(_BattleStatsModel.ClickSkill.SkillID).Cooldown;
		}
	}

	public void ClickPlayer(BattleUnit battleUnit)
	{
		// An alive turret clicked while TacticalBlast or ArtilleryExplosion is active explodes and
		// is removed; the return skips the character check below.
		if (battleUnit is { IsAlive: true, IsEngineerTurret: true })
		{
			if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerTacticalBlast)
			    || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryExplosion))
			{
				this.ExplodeEngineerTurret(battleUnit);
				RemoveUnit(battleUnit);
				return;
			}
		}

		// With ClickAllDmgRed, clicking a player character unit casts BerserkerClickCharacter from
		// the player onto that unit's position.
		if (IsPlayerCharacterUnit(battleUnit)&&
		    _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickAllDmgRed))
		{
			this.CastSkill(GetPlayerUnit(), battleUnit.BattlePosition,
				new SkillInstance(SkillDB.BerserkerClickCharacter, 1, SkillType.ClickAttack, false), 0);
		}
		
	}

	public void UpdateGameStatusPerFrame(float deltaTime)
	{
		// Nothing updates outside Battle, so pausing freezes timers, units and cooldowns.
		if (GameCore.GameState.Value != GameStates.Battle)
		{
			return;
		}
		// 施法者
		if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorIllusion))
		{
			// Illusions need an equipped flail or wand. At most 3 may exist with CultivatorVolley,
			// otherwise 1, and ShouldSpawnCultivatorIllusion decides timing from Time.time and the
			// respawn-reduction stat.
			var weaponTypes = this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions();
			if (weaponTypes.Contains(StatsConditionType.EquipFlail) ||
			    weaponTypes.Contains(StatsConditionType.EquipWand))
			{
				var currentCount = GetAlivePlayerSummon().Count(p => p.UnitId == UnitDB.Shadow);
				var maxCount = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorVolley)
					? 3
					: 1;
				if (_BattleStatsModel.ShouldSpawnCultivatorIllusion(
					    currentCount,
					    Time.time,
					    GetPlayerUnit().UnitStats.GetStatsValue(StatsType.CultivatorRespawnReductionSeconds),
					    maxCount))
				{
					var pos = NRandomEmptyPosition(1);
					if (pos.Length > 0)
					{
						SpawnUnit(UnitDB.Shadow, pos[0], BattleUnitType.PlayerSummon,
							GetPlayerUnit().Level,
							3600, GetPlayerUnit(),
							0,
							new SkillInstance(SkillDB.Shadow, 1, SkillType.ExtraSkill));
						// The recorded count includes the new illusion.
						_BattleStatsModel.CultivatorPreviousIllusionCount = currentCount + 1;
					}
				}
			}
		}

		// 工程师
		if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerTurret)
		    || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryTurret))
		{
			BattleUnit playerUnit = GetPlayerUnit();
			if (playerUnit != null && playerUnit.IsAlive)
			{
				var playerSummons = GetAlivePlayerSummon().Where(p => p.IsEngineerTurret).ToArray();
				if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryGiant))
				{
					// The first three non-giant turrets merge. The first becomes a giant with
					// separate multiply modifiers (1.5 on AttackPower, 1 on MaxHP) and +75
					// projectile range percent, and is healed to full. The other two are removed,
					// and the turret list is rebuilt.
					var towers = playerSummons.Where(p => !p.IsEngineerGiantTurret).Take(3).ToArray();
					if (towers.Length == 3)
					{
						var towerIn = towers[0];
						towerIn.IsEngineerGiantTurret = true;
						towerIn.UnitStats.ApplyStatsModifier(new StatsModifier(StatsType.AttackPower,
							1.5f, ModifierType.MultiplySeperate));
						towerIn.UnitStats.ApplyStatsModifier(new StatsModifier(StatsType.MaxHP,
							1, ModifierType.MultiplySeperate));
						towerIn.UnitStats.ApplyStatsModifier(new StatsModifier(
							StatsType.ProjectileRange_Percent,
							75, ModifierType.Increase));
						towerIn.CurHp = towerIn.UnitStats.MaxHP;
						RemoveUnit(towers[1]);
						RemoveUnit(towers[2]);
						playerSummons = GetAlivePlayerSummon().Where(p => p.IsEngineerTurret).ToArray();
					}
				}
				var turretCount = playerSummons.Length;
				var giantCount = playerSummons.Count(p => p.IsEngineerGiantTurret);
				// Giants are counted in both turretCount and giantCount, so each giant fills two
				// slots: 2 normal turrets plus 1 giant give a total of 4.
				var currentTotalCount = turretCount + giantCount;
				// The cap is 4 plus EngineerTurretMaxBonus with ArtilleryTurret, otherwise 1.
				var maxCount = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryTurret)
					? 4 + playerUnit.UnitStats.GetStatsValue(StatsType.EngineerTurretMaxBonus)
					: 1;
				// A turret lost since the last frame delays the next spawn by 5 seconds.
				if (turretCount < _BattleStatsModel.EngineerTurretPreviousCount)
				{
					_BattleStatsModel.EngineerTurretReadyTime = Time.time + 5;
				}

				_BattleStatsModel.EngineerTurretPreviousCount = turretCount;

				// With ArtilleryGiant and exactly one giant, one extra slot is allowed: with a cap
				// of 4, one giant plus 2 turrets total 4 against a limit of 5, so one more spawns.
				var maxTurretCount = maxCount + (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryGiant)&&giantCount>0 &&
				                              giantCount < 2
					? 1
					: 0);
				if (currentTotalCount < maxTurretCount && Time.time >= _BattleStatsModel.EngineerTurretReadyTime)
				{
					var pos = NRandomEmptyPosition(1);
					if (pos.Length > 0)
					{
						SpawnUnit(UnitDB.SummonBasicTurret, pos[0], BattleUnitType.PlayerSummon,
							playerUnit.Level,
							3600, playerUnit,
							0,
							new SkillInstance(SkillDB.SummonBasicTurret, 1, SkillType.ExtraSkill));
						// Records the count including the new turret, so next frame's count is
						// compared against it.
						_BattleStatsModel.EngineerTurretPreviousCount = turretCount + 1;
					}
				}
				
				if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerTurretLink)
				    || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryLink))
				{
					// Adding 1000 once the total reaches the cap changes the key even when
					// turretCount stays the same, e.g. 3 turrets below a cap of 4 give 3, and 4 at
					// the cap give 1004. Modifiers are only rebuilt when the key changes.
					var linkCount = turretCount + (currentTotalCount >= maxCount ? 1000 : 0);
					if (linkCount != _BattleStatsModel.EngineerLinkCount)
					{
						// The previous modifiers are removed before new ones are applied, so link
						// bonuses never stack across rebuilds.
						if (_BattleStatsModel.EngineerLinkShield != null)
						{
							playerUnit.UnitStats.RemoveStatsModifier(_BattleStatsModel.EngineerLinkShield);
						}
						if (_BattleStatsModel.EngineerLinkRegen != null)
						{
							playerUnit.UnitStats.RemoveStatsModifier(_BattleStatsModel.EngineerLinkRegen);
						}
						if (_BattleStatsModel.EngineerLinkReduction != null)
						{
							playerUnit.UnitStats.RemoveStatsModifier(_BattleStatsModel.EngineerLinkReduction);
						}
						var isArtillery = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryLink);
						// Values scale per turret: artillery gives 0.08 shield and 15 regen,
						// otherwise 0.04 and 8. Three artillery turrets give 0.24 and 45. The -10
						// damage-taken modifier applies only to artillery at the cap; otherwise a
						// 0 modifier is still applied.
						_BattleStatsModel.EngineerLinkShield = new StatsModifier(StatsType.MaxShield,
							turretCount * (isArtillery ? 0.08f : 0.04f), ModifierType.MultiplySeperate);
						_BattleStatsModel.EngineerLinkRegen = new StatsModifier(
							StatsType.ShieldRegenSpeedUp_Percent,
							turretCount * (isArtillery ? 15 : 8), ModifierType.Increase);
						_BattleStatsModel.EngineerLinkReduction = new StatsModifier(
							StatsType.DamageTaken_Percent,isArtillery&&currentTotalCount >= maxCount?-10:0, ModifierType.Increase);
						playerUnit.UnitStats.ApplyStatsModifier(_BattleStatsModel.EngineerLinkShield);
						playerUnit.UnitStats.ApplyStatsModifier(_BattleStatsModel.EngineerLinkRegen);
						playerUnit.UnitStats.ApplyStatsModifier(_BattleStatsModel.EngineerLinkReduction);
						_BattleStatsModel.EngineerLinkCount = linkCount;
					}
				}
			}
		}

		// 修行者
		if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkInsight))
		{
			// When ready, the unit with the most active buffs gets MonkInsight for 10 plus
			// MonkMarkDuration seconds. The ready time only moves forward when a target is found,
			// so the search repeats every frame until one exists.
			if (Time.time >= _BattleStatsModel.MonkMarkReadyTime)
			{
				var target = GetTargetBattleUnits(false).Where(p => p != null && p.IsAlive && p.UnitBuffs.ActiveBuffs.Count > 0)
					.OrderByDescending(p => p.UnitBuffs.ActiveBuffs.Count).FirstOrDefault();
				if (target != null)
				{
					_BattleStatsModel.MonkMarkReadyTime = Time.time + 10;
					this.GetSystem<BuffSystem>().AddBuff(GetPlayerUnit(), target, BuffDB.MonkInsight, null,
						10 + GetPlayerUnit().UnitStats.GetStatsValue(StatsType.MonkMarkDuration));
				}
			}
		}
		
		// Timers update before units, so a wave spawned this frame is updated in the same frame.
		UpdateAllBattleCountDownTimers(deltaTime);
		// 更新Unit状态
		foreach (var unit in _BattleStatsModel.PlayerUnits)
		{
			if (unit is { IsAlive: true })
			{
				UpdateBattleUnitStatus(unit, deltaTime);
				UpdateUnitAttack(unit, deltaTime);
				UpdateUnitSkillCoolDown(unit, deltaTime);
			}
		}

		foreach (var unit in _BattleStatsModel.EnemyUnits)
		{
			if (unit is { IsAlive: true })
			{
				UpdateBattleUnitStatus(unit, deltaTime);
				UpdateUnitAttack(unit, deltaTime);
				UpdateUnitSkillCoolDown(unit, deltaTime);
			}
		}

		if (_BattleStatsModel.DummyUnit != null && _BattleStatsModel.DummyUnit.IsAlive)
		{
			UpdateBattleUnitStatus(_BattleStatsModel.DummyUnit, deltaTime);
			UpdateUnitAttack(_BattleStatsModel.DummyUnit, deltaTime);
			UpdateUnitSkillCoolDown(_BattleStatsModel.DummyUnit, deltaTime);
		}

		UpdateSkillEffectInstance(deltaTime);
		// 技能冷却
		foreach (var instance in _PlayerModel.AutoCastSkillInstances.Values)
		{
			// Soul skill cooldowns tick at (1 + CoolDownAccelerate_Percent / 100) times real time,
			// e.g. 1.5x at 50.
			if (instance.SoulSkill.CurrentCooldown > 0)
			{
				instance.SoulSkill.CurrentCooldown -=
					deltaTime *
					(1 + GetPlayerUnit().UnitStats.GetStatsValue(StatsType.CoolDownAccelerate_Percent) * 0.01f);
			}
		}

		if (_BattleStatsModel.ClickSkill.CurrentCooldown > 0)
		{
			_BattleStatsModel.ClickSkill.CurrentCooldown -=
				deltaTime * (1 + GetPlayerUnit().UnitStats.GetStatsValue(StatsType.ClickFreq_Percent) * 0.01f);
			// Id -1 marks the click skill; the event value is the remaining cooldown divided by
			// the actual skill cooldown.
			this.SendEvent<SkillCooldownModifyEvent>(new SkillCooldownModifyEvent(-1,
				_BattleStatsModel.ClickSkill.CurrentCooldown / this.GetSystem<SkillSystem>()
					.GetActualSkillCD(_BattleStatsModel.ClickSkill)));
		}

		// Auto-click comes from either the support gem or the special effect and attacks the
		// player's current target; a null target is ignored by ClickAttack.
		if (_BattleStatsModel.ClickSkill.ContainsSupportGem(SupportGemDB.AutoClickSup) || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AutoCastClickAtk))
		{
			if (_BattleStatsModel.ClickSkill.CurrentCooldown <= 0)
			{
				ClickAttack(GetPlayerUnit().Target);
			}
		}
	}

	/// <summary>
	/// Runs once per second from the EverySecond timer and charges ten times the summed per-second
	/// rate. For example, a slot-0 HP rate of 0.5 plus a shared rate of 0.2 calls ChargePotion(7,
	/// 0).
	/// </summary>
	public void UpdatePotionsPerSec()
	{
		var potions = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots;
		for (int i = 0; i < potions.Length; i++)
		{
			// Empty slots and slots without an item are not charged.
			if (potions[i] != null && potions[i].Item != null)
			{
				// Only index 0 uses the HP regen stat; every other index uses the MP regen stat.
				var potionPerSec = i==0? _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionChargeRegenPerSec):  _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.MpPotionChargeRegenPerSec);
				potionPerSec += _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PotionChargeRegenPerSec);
				ChargePotion(potionPerSec * 10, i);
			}
		}
	}
}
