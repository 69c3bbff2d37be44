/*
 * Runs the core battle flow for the player side, the terrain, the secret-realm mode and the enemy
 * slots. Most state lives in the shared _BattleStatsModel, _PlayerModel and _GameCoreModel.
 * InitPlayerUnits builds the hero and pet units from the selected hero save, then wires skills,
 * legendary effects and soul-skill buffs. Condition-stat modifiers are tracked in
 * _PlayerModel.AddedConditionStats, so each condition is applied at most once until it is removed
 * again. Countdown timers in CountDownTimerDict drive the repeating effects, the survive-mode
 * waves and the round end. Secret-realm rewards are computed against the stored best level before
 * that level is raised.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine.TextCore.Text;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;
using DG.Tweening;

#region 战斗核心玩法系统类
public partial class BattleManageSystem:AbstractSystem{
    #region 投射物类
    /// <summary>
    /// Retargets a projectile to another unit on the same side as its current target; the player
    /// side is used when the target's display type is Player. It asks for one random active
    /// position other than the current one and reports the change through an event rather than
    /// editing the projectile itself.
    /// </summary>
    public void SwitchTargetUnit(ProjectileView projectileView, BattlePosition targetBattlePosition){
        BattleUnit[] targetBattleUnits = GetTargetBattleUnits(targetBattlePosition.DisplayType == BattleUnitDisplayType.Player);
        int[] switchedTargetIndexes = GetNRandomActivePositionsExcludeTarget(1, targetBattleUnits, targetBattlePosition);
        // When no other active position exists, the result is empty, nothing is sent and the
        // projectile keeps its original target.
        if (switchedTargetIndexes.Length > 0) {
            this.SendEvent<ProjectileTargetModifyEvent>(new ProjectileTargetModifyEvent(projectileView, targetBattleUnits[switchedTargetIndexes[0]]));
        }       
    }
    #endregion
    #region 地形类
    /// <summary>
    /// Scans the terrain instances stored at this position index and matches on their config
    /// SkillID. It stops at the first hit and returns false for an empty list. The list for the
    /// position is indexed directly, so it is expected to exist.
    /// </summary>
    bool IsBattlePositionContainsTerrainType(BattlePosition battlePosition, int TerrainId) {
        for (int i = 0; i < _BattleStatsModel.TerrainEffectInstances[battlePosition.Position].Count; i++) {
            if (_BattleStatsModel.TerrainEffectInstances[battlePosition.Position][i].TerrianConfig.SkillID == TerrainId) {
                return true; 
            }
        }
        return false;
    }
    /// <summary>
    /// Uses the same SkillID filter as the check above but gathers every match, keeping list order.
    /// It returns an empty array, never null, when nothing matches.
    /// </summary>
    TerrainInstance[] GetTerrainInstancesOfType(BattlePosition battlePosition, int TerrainId) {
        List<TerrainInstance> terrainInstances = new List<TerrainInstance>();
        for (int i = 0; i < _BattleStatsModel.TerrainEffectInstances[battlePosition.Position].Count; i++) {
            if (_BattleStatsModel.TerrainEffectInstances[battlePosition.Position][i].TerrianConfig.SkillID == TerrainId) {
                terrainInstances.Add(_BattleStatsModel.TerrainEffectInstances[battlePosition.Position][i]);
            }
        }
        return terrainInstances.ToArray(); 
    }
    #endregion
    #region 秘境

    /// <summary>
    /// Casts each negative effect flagged IsEffectPlayer on the player, at the player's own
    /// position, as a fresh SkillInstance built from its effect id. Effects without the flag are
    /// not cast here. Survive mode then installs its timers, and a first wave is spawned in every
    /// mode.
    /// </summary>
    public void InitSecretRealmEffect(){
        SkillSystem kSkills = this.GetSystem<SkillSystem>();
        for (int i = 0; i < _BattleStatsModel.SecretRealmModeInfo.NegativeEffects.Count; i++) {
            SecretRealmNegative effect = _BattleStatsModel.SecretRealmModeInfo.NegativeEffects[i];
            if (effect.IsEffectPlayer) {
                CastSkill(GetPlayerUnit(), GetPlayerUnit().BattlePosition,
                    new SkillInstance(_BattleStatsModel.SecretRealmModeInfo.NegativeEffects[i].SecretRealmNagetiveEffectId));
            }
        }
        if (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Survive) {
            // In survive mode a 60 s one-shot timer ends the round. A 3 s repeating timer
            // spawns enemy waves.
            _BattleStatsModel.CountDownTimerDict[CountDownType.StageCountDown] = new CountDownTimer(false, 60, () => {SecretRealmRoundEnd(); },(left, total) =>{ this.SendEvent<CountDownModifyEvent>(new CountDownModifyEvent(left, total - left)); });
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpawnEnemy] = new CountDownTimer(true, 3f, () =>{ SpawnEnemyWave(); },(left, total) =>{ this.SendEvent<EnemySpawnTimerBarProgressModifyEvent>(new EnemySpawnTimerBarProgressModifyEvent(left, total - left)); });
        }
        // This wave is spawned straight away, so the first enemies do not wait for the first 3 s
        // spawn tick in survive mode.
        SpawnEnemyWave();   
    }

    #endregion
    #region 玩家角色效果（卡槽/被动/词条/技能）相关
    /// <summary>
    /// The order of steps matters here. The DPS session starts first, then shield modifiers go into
    /// PlayerBattleStats before the hero BattleUnit is built from those stats. GetPlayerUnit is
    /// only called after the hero is placed. Condition stats, legendary effects, the spawn event,
    /// the potion refill and the soul-skill buffs all follow. The soul-skill buffs need the hero's
    /// skills and stats already in place.
    /// </summary>
    public void InitPlayerUnits() {
        _PlayerModel.DPSStatisticsManager.StartNewSession();
        this.SendEvent<StartSessionEvent>(new StartSessionEvent());

        HeroSaveData heroCardSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        int[] unitDeployPositions = heroCardSaveData.DeployPositions;
        InventorySlot[] inventorySlots = heroCardSaveData.PetDeployInventory.Slots;
        // Deploy slot 3 holds the hero's position. Slots 0 to 2 hold pet positions, each paired
        // with the pet inventory slot of the same index.
        int heroIndex = unitDeployPositions[3];

        Level heroLevel = heroCardSaveData.HeroLevel;
        // The two shield modifiers are checked independently, so both can be applied. They must be
        // in PlayerBattleStats before the BattleUnit below is constructed from it.
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerMech)) {
            _BattleStatsModel.PlayerBattleStats.ApplyStatsModifier(new StatsModifier(StatsType.MaxShield, 0.25f, ModifierType.MultiplySeperate));
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerArmorForm)) {
            _BattleStatsModel.PlayerBattleStats.ApplyStatsModifier(new StatsModifier(StatsType.MaxShield, 1, ModifierType.MultiplySeperate));
        }
        // The hero gets id -1 and type Player, and it sits at the deploy position taken from slot
        // 3.
        _BattleStatsModel.PlayerUnits[heroIndex] = new BattleUnit(-1, BattleUnitType.Player, heroIndex, _BattleStatsModel.PlayerBattleStats, heroLevel.CurLevel, heroCardSaveData.IdleOptionInfo.PlayerPickTargetType);
        for (int i = 0; i < 3; i++) {
            // A deploy position of -1 marks an empty slot. A pet spawns only when its slot is
            // deployed and its inventory slot is available, and the inventory index is passed
            // along with it.
            if (unitDeployPositions[i] != -1 && inventorySlots[i].IsAvaliable) {
                Pet pet = (inventorySlots[i].Item as Pet);
                SpawnPetUnit(pet, unitDeployPositions[i], i);
            }
        }
        SkillSystem kSkills = this.GetSystem<SkillSystem>();

        // The main-hand attack is always set. The off-hand attack is set only when an off-hand
        // instance exists with a SkillID other than -1, and it is then flagged IsOffHandAttack.
        GetPlayerUnit().BaseAttackSkills[0] = kSkills.GetMainHandSkillInstance();
        if (kSkills.GetOffHandSkillInstance() != null && kSkills.GetOffHandSkillInstance().SkillID != -1) {
            GetPlayerUnit().BaseAttackSkills[1] = kSkills.GetOffHandSkillInstance();
            GetPlayerUnit().BaseAttackSkills[1].IsOffHandAttack = true;
        }
        // This runs after the hero unit exists, because it compares the unit's current HP against
        // its MaxHP.
        InitPlayerBattleConditionStats();
        if (this.GetSystem<CareerTalentSystem>().Has(2219)) {
            kSkills.RefreshEquippedSkillStoneLevels(_BattleStatsModel.PlayerBattleStats);
        }
        // The click skill starts with zero cooldown, so it can be used as soon as the battle
        // begins.
        _BattleStatsModel.ClickSkill = kSkills.GetClickSkillInstance();
        _BattleStatsModel.ClickSkill.CurrentCooldown = 0;
        // A null entry in the cast sequence leaves that active-skill slot null, and no cooldown
        // event is sent for it.
        for (int i = 0; i < kSkills.GetCastSkillSequenceLength(); i++) {
            GetPlayerUnit().ActiveSkills[i] = kSkills.GetSkillInstanceFromSequence(i);
            if (GetPlayerUnit().ActiveSkills[i] != null){
                // With DoubleCastCharge the cooldown starts one full actual cooldown below zero;
                // for example, an actual cooldown of 8 gives -8. The UI event reports 0 in both
                // cases.
                GetPlayerUnit().ActiveSkills[i].CurrentCooldown = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DoubleCastCharge) ? -kSkills.GetActualSkillCD(GetPlayerUnit().ActiveSkills[i], GetPlayerUnit().UnitStats) : 0; // ready to cast
                this.SendEvent<SkillCooldownModifyEvent>(new SkillCooldownModifyEvent(i, 0));
            }       
        }

        // 部分秘法历史武器在战斗开始就触发的效果
        InitPlayerLegendaryEffects();

        // This is sent only after the base attacks, active skills and legendary buffs are
        // attached, so listeners see a fully set-up hero.
        this.SendEvent<SpawnUnitEvent>(new SpawnUnitEvent(GetPlayerUnit().BattlePosition));
        // full potion charge
        FullPotionCharge();


        // 灵魂技能在战斗中的效果
        for (int i = 0; i < heroCardSaveData.ActiveSoulSkills.Count; i++) {
            // For each active soul skill, the config is looked up by id. A BuffEffect config gets
            // the buff matching its SkillID; BuffEffect skills whose id is not listed get no buff.
            // The energy-on-injury check below is separate and runs for any config type.
            SkillInstance skillInfo = heroCardSaveData.ActiveSoulSkills[i];
            SkillConfigSO skillConfig = kSkills.GetSkillConfig(skillInfo.SkillID);
            if (skillConfig.ConditionCastType == ConditionCastType.BuffEffect) {
                BuffSystem kBuffSystem = this.GetSystem<BuffSystem>();
                // This buff is added without the skill instance, unlike every other branch, which
                // passes skillInfo along.
                if (skillConfig.SkillID == SkillDB.LifeFireSrike) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.LifeFire);
                }
                if (skillConfig.SkillID == SkillDB.FlameSkin) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.FlameSkin, skillInfo);
                }
                if (skillConfig.SkillID == SkillDB.FranticRage) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.FranticRageLifeReduce, skillInfo);
                }
                if (skillConfig.SkillID == SkillDB.FirePower) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.FirePowerTrigger, skillInfo);
                }
                if (skillConfig.SkillID == SkillDB.IcePower) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IcePowerTrigger, skillInfo);
                }
                if (skillConfig.SkillID == SkillDB.ThunderPower) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ThunderPowerTrigger, skillInfo);
                }
                if (skillConfig.SkillID == SkillDB.AbsorbArmor) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.AbsorbArmorTrigger, skillInfo);
                }
                if (skillConfig.SkillID == SkillDB.Pneumatics) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PneumaticsTrigger, skillInfo);
                }
                if (skillConfig.SkillID == SkillDB.BountyHunter) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BountyHunterTrigger, skillInfo);
                }
                if (skillConfig.SkillID == SkillDB.Shadow) {
                    kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ShadowTrigger, skillInfo);
                }
            }
            // Each Injure-type soul skill writes to the same dictionary key, so only one 1 s
            // repeating timer remains however many there are. Every tick adds 1 energy, but only
            // while the hero is injured.
            if (skillConfig.GenEnergyType == GenEnergyType.Injure) {
                _BattleStatsModel.CountDownTimerDict[CountDownType.InjuredGenEnergy] = new CountDownTimer(true, 1, () => {
                    if (GetPlayerUnit().IsInjured()) {
                        UpdateAutoCastSkillEnergyPool(GenEnergyType.Injure, 1f);
                    }
                });
            }
        }


    }
    /// <summary>
    /// Adds one or more trigger buffs, from the player to the player, for each special effect the
    /// player's stats carry. ElementRing adds three buffs and PhyMagIncOther adds two. SpreadIgnite
    /// and InspirePet install repeating timers, and InspirePet also fires once straight away. This
    /// must run after the hero unit exists.
    /// </summary>
    public void InitPlayerLegendaryEffects(){
        BuffSystem kBuffSystem = this.GetSystem<BuffSystem>();
        //  点燃胸甲效果
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteChest)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(),BuffDB.IgniteChest);
        }
        // 点燃头盔效果
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteHelmet)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(),BuffDB.IgniteHelmet);
        }
        // 火蔓延
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SpreadIgnite)) {
            // The spread-ignite update repeats every 2 s for the whole battle.
            _BattleStatsModel.CountDownTimerDict[CountDownType.SpreadIgnite] = new CountDownTimer(true, 2, () => { UpdateSpreadIgniteEffect(); });
        }
        // 施法累积攻速
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CastSumAtkSpd)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CastSumAtkSpdTrigger);
        }
        // 雷分裂
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SecondaryThunder)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.SecondaryThunderTrigger);
        }
        // 暴击恢复蓝量
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritManaRegen)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CritManaRegenTrigger);
        }
        // 冰冻触发恢复蓝量
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IceRegen)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IceRegenTrigger);
        }
        // 爆炸强化
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExplodeIgnite)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ExplodeIgniteTrigger);
        }
        // 元素戒指
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ElementRing)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ElemRingFireTrigger);
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ElemRingIceTrigger);
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ElemRingThunderTrigger);
        }
        // 雷电击眩晕
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThunderStun)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ThunderStunTrigger);
        }
        // 暴击伤敌
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritWeak)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CritWeakTrigger);
        }
        // 暴击阴影化
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExtraDark)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ExtraDarkTrigger);
        }
        // 物魔互增
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PhyMagIncOther)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PhyIncMagTrigger);
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.MagIncPhyTrigger);
        }
        // 魔力激增免疫
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockMagicSurge)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BlockMagicSurgeTrigger);
        }
        // 免疫护盾
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockArmor)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BlockArmorTrigger);
        }
        // 火焰伤增荆棘增
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FireDmgIncThorns)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.FireDmgIncThornsTrigger);
        }
        // 免疫施法速度
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockCastSpd)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BlockCastSpdTrigger);
        }
        // 全体单位加速光环
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllUnitSpdUpAura)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.AllUnitSpdUpAura);
        }
        // 地形护甲
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TerrainArmor)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.TerrainArmorTrigger);
        }
        // 普攻冻
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkFreeze)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BaseAtkFreezeTrigger);
        }
        // 流血减速增攻速
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BleedAttackSpeed)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BleedAttackSpeedTrigger);
        }
        // 地形命中减闪避
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TerrainHitLessDodge)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.TerrainHitLessDodgeTrigger);
        }
        // 穿透眩晕
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PenetrateStun)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PenetrateStunTrigger);
        }
        // 毒伤穿透
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonPen)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.PoisonPenTrigger);
        }
        // 技能暗影化
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllSkillDark)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.AllSkillDarkTrigger);
        }
        // 灼烧转换
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteFreezeThunder)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IgniteFreezeThunderTrigger);
        }
        // 激励宠物攻击
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InspirePet)) {
            // The pet is inspired once now, then every 10 s; InspirePetEnhance halves that to
            // every 5 s.
            InspirePet();
            float inspirePetCD = 10;
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InspirePetEnhance)) {
                inspirePetCD = 10f/2;
            }
            _BattleStatsModel.CountDownTimerDict[CountDownType.InspirePet] = new CountDownTimer(true, inspirePetCD, () => { InspirePet(); });
        }
        // 雷电施加冻结
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThunderApplyFreeze)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.ThunderApplyFreezeTrigger);
        }
        // 技能红闪
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SkillRedDodge)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.SkillRedDodgeTrigger);
        }
        // 暴击回血
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritRegenMaxHp)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CritRegenMaxHpTrigger);
        }
        // 暴击雷电效果
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritThunder)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CritThunderTrigger);
        }
        // 受技能回血
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TakeSkillRegenHp)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.TakeSkillRegenHPTrigger);
        }
        // 受技能-AP
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TakeSkillReduceAP)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.TakeSkillReduceAPTrigger);
        }
        // hp回复恢复mp
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HpRengeEnTenS)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.HpRengeEnTenSTrigger);
        }
        // 释放技能冰冻
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CastFreezeSelf)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.CastFreezeSelfTrigger);
        }
        // 普攻+AP
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkIncAp)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.BaseAtkIncApTrigger);
        }
        // 点燃时+点燃更高
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteIncIgnite)) {
            kBuffSystem.AddBuff(GetPlayerUnit(), GetPlayerUnit(), BuffDB.IgniteIncIgniteTrigger);
        }
    }
    /// <summary>
    /// Does nothing when no pet is alive. With InspirePetEnhance, every alive pet gets the buff.
    /// Otherwise one pet is picked at random, since Random.Range with int bounds excludes the upper
    /// bound and so yields an index from 0 to Count-1.
    /// </summary>
    public void InspirePet() {
        BuffSystem BuffSystem = this.GetSystem<BuffSystem>();
        List<BattleUnit> alivePetUnits = GetAlivePetUnits();
        if (alivePetUnits.Count == 0) {
            return;
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InspirePetEnhance)) {
            for (int i = 0; i < alivePetUnits.Count; i++) {
                BuffSystem.AddBuff(GetPlayerUnit(), alivePetUnits[i], BuffDB.InspirePet);
            }
        }else {
            BuffSystem.AddBuff(GetPlayerUnit(), alivePetUnits[UnityEngine.Random.Range(0, alivePetUnits.Count)], BuffDB.InspirePet);
        }
    }
    public void InitPlayerBattleConditionStats() {
        BattleUnit playerBattleUnit = GetPlayerUnit();
        // The Healthy condition needs HP at or above 80% of MaxHP; for example, MaxHP 1000 with
        // CurHp 800 qualifies, and 799 does not.
        if (playerBattleUnit.CurHp >= playerBattleUnit.UnitStats.MaxHP*0.8f) {
            AddConditionStats(StatsConditionType.Healthy, ref playerBattleUnit.UnitStats);
        }
        // Exactly one of FullHealth or NonFullHealth is added.
        AddConditionStats(playerBattleUnit.CurHp >= playerBattleUnit.UnitStats.MaxHP ? StatsConditionType.FullHealth : StatsConditionType.NonFullHealth, ref playerBattleUnit.UnitStats);
        if (playerBattleUnit.CurHp <= GetInjuredThrehold(playerBattleUnit)) {
            AddConditionStats(StatsConditionType.Injured, ref playerBattleUnit.UnitStats);
        }
        // The shield and MP checks read PlayerBattleStats, while the HP checks above read the
        // unit's own stats. LowMP is never added here.
        if (_BattleStatsModel.PlayerBattleStats.MaxShield > 0) {
            AddConditionStats(StatsConditionType.ShieldActive, ref GetPlayerUnit().UnitStats);
        }else {
            AddConditionStats(StatsConditionType.ShieldInactive, ref GetPlayerUnit().UnitStats);
        }
        if (_BattleStatsModel.PlayerBattleStats.MaxMP > 0) {
            AddConditionStats(StatsConditionType.HighMP, ref GetPlayerUnit().UnitStats);
        }
    }
    // this method  will change related player stats
    public void AddConditionStats(StatsConditionType conditionType, ref UnitStats playerUnitStats, bool isNeedFilter = true) {
        // With filtering on, each condition type is recorded once in AddedConditionStats and later
        // calls for it return early, so modifiers never stack. The type is recorded even when no
        // modifiers exist for it. With filtering off, nothing is recorded and no special-effect
        // refresh follows, so RemoveConditionStats cannot undo that application.
        if (isNeedFilter) {
            if (_PlayerModel.AddedConditionStats.Contains(conditionType)) {
                return;
            }
            _PlayerModel.AddedConditionStats.Add(conditionType);
        }
        // Modifiers come from the passed stats' own ConditionStatsDict when they are PlayerStats.
        // Otherwise they come from the model's PlayerStats, but they are still applied to the
        // passed stats.
        PlayerStats oringalPlayerStats = (playerUnitStats as PlayerStats == null) ? _PlayerModel.PlayerStats : (playerUnitStats as PlayerStats);
        if (oringalPlayerStats.ConditionStatsDict.TryGetValue(conditionType,out List<StatsModifier> statsModifiers)) {
            for (int i = 0; i < statsModifiers.Count; i++) {
                playerUnitStats.ApplyStatsModifier(statsModifiers[i]);
            }
            if (isNeedFilter) {
                RefreshConditionSpecialEffects(playerUnitStats, conditionType);
            }
        }
    }
    // add on player's battle unit stats
    public void AddConditionStats(StatsConditionType conditionType) {
        // Applies the condition to _PlayerModel.PlayerStats through a local reference, with
        // filtering on.
        UnitStats playerUnitStats = _PlayerModel.PlayerStats;
        AddConditionStats(conditionType, ref playerUnitStats);
    }
    // this method  will change related player stats
    public void RemoveConditionStats(StatsConditionType conditionType, ref UnitStats playerUnitStats) {
        // Acts only on conditions recorded by a filtered add. The record is dropped first, then
        // each matching modifier is removed, and special effects are refreshed whenever the
        // condition has an entry in the dictionary.
        if (!_PlayerModel.AddedConditionStats.Contains(conditionType)) {
            return;
        }
        _PlayerModel.AddedConditionStats.Remove(conditionType);
        PlayerStats oringalPlayerStats = (playerUnitStats as PlayerStats == null) ? _PlayerModel.PlayerStats : (playerUnitStats as PlayerStats);
        if (oringalPlayerStats.ConditionStatsDict.TryGetValue(conditionType, out List<StatsModifier> statsModifiers)) {
            for (int i = 0; i < statsModifiers.Count; i++) {
                playerUnitStats.RemoveStatsModifier(statsModifiers[i]);
            }
            RefreshConditionSpecialEffects(playerUnitStats, conditionType);
        }
    }
    // remove on player's battle unit stats
    public void RemoveConditionStats(StatsConditionType conditionType) {
        // Removes the condition from _PlayerModel.PlayerStats through a local reference.
        UnitStats playerUnitStats = _PlayerModel.PlayerStats;
        RemoveConditionStats(conditionType, ref playerUnitStats);
    }
    /// <summary>
    /// Refreshes only when the stats are PlayerStats and the condition has at least one modifier.
    /// All special effects are recalculated, with the NoWeapon condition passed in as a flag, and
    /// then the armor-to-shield transfer stat is recalculated.
    /// </summary>
    void RefreshConditionSpecialEffects(UnitStats unitStats, StatsConditionType conditionType) {
        PlayerStats playerStats = unitStats as PlayerStats;
        if (playerStats != null && playerStats.ConditionStatsDict.TryGetValue(conditionType, out List<StatsModifier> statsModifiers) && statsModifiers.Count > 0) {
            // calculate weapon stats which may affect other specs
            playerStats.CalAllSpecialEffects(_PlayerModel.AddedConditionStats.Contains(StatsConditionType.NoWeapon));
            // arc加减盾
            this.GetSystem<ItemManageSystem>().CalTransferStats(StatsType.ArmorToShield_Percent);
        }
    }

    /// <summary>
    /// Removes ten condition types from the InfoSystem's player stats. Types that were never
    /// recorded hit the early return in RemoveConditionStats and change nothing.
    /// </summary>
    public void DeInitPlayerBattleConditionStats() {
        UnitStats playerUnitStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        RemoveConditionStats(StatsConditionType.Healthy, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.Injured, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.FullHealth, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.NonFullHealth, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.ShieldActive, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.ShieldInactive, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.LowMP, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.HighMP, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.Solo, ref playerUnitStats);
        RemoveConditionStats(StatsConditionType.Surrounded, ref playerUnitStats);
    }

    #endregion

    #region 战场单位模块
    /// <summary>
    /// 敌人栏位是否已满
    /// </summary>
    public bool IsEnemyFull() {
        // Compares the CurrentEnemyAmount counter with 16 rather than scanning the enemy slots.
        return _BattleStatsModel.CurrentEnemyAmount == 16;
    }
    /// <summary>
    /// 获取随机一个存活的敌人，没有存活的敌人时返回null
    /// </summary>
    public BattleUnit GetRandomAliveEnemy() {
        // Skips null slots and dead units, then picks uniformly among the units that remain.
        List<BattleUnit> battleUnits = new List<BattleUnit>();
        BattleUnit[] battleUnitArray = GetTargetBattleUnits(false);
        for (int i = 0; i < battleUnitArray.Length; i++) {
            if (battleUnitArray[i] != null && battleUnitArray[i].IsAlive) {
                battleUnits.Add(battleUnitArray[i]);
            }
        }
        return battleUnits.Count > 0 ? battleUnits[UnityEngine.Random.Range(0, battleUnits.Count)] : null;
    }
    /// <summary>
    /// 获取随机的敌人排布序列
    /// </summary>
    public BattlePosition GetRandomEnemySlotPosition() {
        // Any index within EnemyUnits can come back, whether that slot is occupied or not.
        return new BattlePosition(BattleUnitDisplayType.Enemy, UnityEngine.Random.Range(0, _BattleStatsModel.EnemyUnits.Length));
    }
    #endregion

    #region 模拟世界工具
    /// <summary>
    /// 秘境永久奖励方法执行
    /// </summary>
    public void ConcludeSecretRealmTalentRewards() {
        // Rewards are computed before UnlockedMaxSecretRealmLevel is raised. Doing it the other
        // way round would make the reward loop start at the new level and grant nothing.
        // Afterwards one stone of the used type is spent.
        HeroSaveData heroCardSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        GetSecretRealmRewardsInfo(_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType,
            out int unlockedCareerSpecLevel, out int levelOneCareerTalentPoints, out int levelTwoCareerTalentPoints);
        TalentTreeSystem talentTreeSystem = this.GetSystem<TalentTreeSystem>();
        if (levelOneCareerTalentPoints > 0) {
            talentTreeSystem.AddTalentPoints(levelOneCareerTalentPoints, TalentTreeType.LevelOneCareer);            
        }
        if (levelTwoCareerTalentPoints > 0) {
            talentTreeSystem.AddTalentPoints(levelTwoCareerTalentPoints, TalentTreeType.LevelTwoCareer);
        }
        int maxPreviouseLevel = heroCardSaveData.UnlockedMaxSecretRealmLevel;
        // The level equals the stone's enum offset from SecretRealmStone1 plus one; for example,
        // SecretRealmStone1 gives level 1.
        int nowFinishedLevel = (int)this.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType - (int)SharedCurrencyType.SecretRealmStone1 + 1;
        // The stored best level only ever rises. Replaying a lower level leaves it unchanged.
        heroCardSaveData.UnlockedMaxSecretRealmLevel = nowFinishedLevel > maxPreviouseLevel ? nowFinishedLevel : maxPreviouseLevel;
        // The spec level serves only to decide whether the unlock event is sent.
        if (unlockedCareerSpecLevel > 0 || levelOneCareerTalentPoints > 0 || levelTwoCareerTalentPoints > 0) {
            this.SendEvent<UnlockPlayerSpecEvent>();
        }
        this.GetSystem<ItemManageSystem>().ModifySharedCurrency(_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType, -1, true);
    }
    /// <summary>
    /// Grants rewards for each level index from the stored best up to the used level minus one.
    /// Index 0 gives 4 level-one points and spec 1, indexes 1 and 2 give 2 level-one points each,
    /// index 3 gives 2 level-two points and spec 2, index 4 gives 2 level-two points, and higher
    /// indexes give nothing. For example, a stored best of 0 with level 4 used gives 8 level-one
    /// points, 2 level-two points and spec level 2. A level at or below the best yields all zeros.
    /// </summary>
    public void GetSecretRealmRewardsInfo(SharedCurrencyType secretRealmStoneType, out int unlockedCareerSpecLevel, out int levelOneCareerTalentPoints, out int levelTwoCareerTalentPoints) {
        unlockedCareerSpecLevel = 0;
        levelOneCareerTalentPoints = 0;
        levelTwoCareerTalentPoints = 0;
        int secretRealmLevelUsed = (int)secretRealmStoneType - (int)SharedCurrencyType.SecretRealmStone1 + 1;
        int historyUnlockedMaxSecretRealmLevel = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedMaxSecretRealmLevel;
        for (int i = historyUnlockedMaxSecretRealmLevel; i < secretRealmLevelUsed; i++) {
            switch (i) {
                case 0:
                    levelOneCareerTalentPoints += 2 + 2;
                    unlockedCareerSpecLevel = 1;
                    break;
                case 1:
                    levelOneCareerTalentPoints += 2;
                    break;
                case 2:
                    levelOneCareerTalentPoints += 2;
                    break;
                case 3:
                    levelTwoCareerTalentPoints += 2;
                    unlockedCareerSpecLevel = 2;
                    break;
                case 4:
                    levelTwoCareerTalentPoints += 2;
                    break;
                default:
                    break;
            }
        }
    }
    #endregion

    /// <summary>
    /// Called by the survive-mode stage timer. Each call advances the round, and once Round reaches
    /// 4 or more the battle ends with a success flag. Rounds before that only send the round-end
    /// event.
    /// </summary>
    void SecretRealmRoundEnd() {
        _BattleStatsModel.SecretRealmModeInfo.Round++;
        if (_BattleStatsModel.SecretRealmModeInfo.Round >= 4) {
            this.SendEvent<BattleFinishedEvent>(new BattleFinishedEvent(true));
        }else {
            this.SendEvent<SecretRealmRoundEndEvent>();
        }
    }
}
#endregion
