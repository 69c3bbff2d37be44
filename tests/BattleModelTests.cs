using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The battle system's jobs (issue 4), driven through BattleManageSystem frame by frame without the screen. </summary>
[Collection("GameCore")]
public class BattleModelTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "battle-model-tests-" + Guid.NewGuid().ToString("N"));

    public BattleModelTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = _dir;
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
        var manager = new GameObject("SystemManager").AddComponent<SystemManager>();
        manager.steamAchievement = manager.gameObject.AddComponent<SteamAchievement>();
        EngineLoop.Step();
        Game.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[0] = new HeroSaveData(PlayerSpec.Warrior, "Hero", false, new Dictionary<PlayerPartType, int>());
        Game.GetModel<PlayerModel>().SelectSaveIdx = 0;
        Game.SendCommand(new InitCharacterCommand());
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        GameCore.GameState.Value = GameStates.StartScreen;
        GameCore.ResetArchitecture();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    static IArchitecture Game => GameCore.Interface;
    static BattleManageSystem Battle => Game.GetSystem<BattleManageSystem>();
    static BattleStatsModel Stats => Game.GetModel<BattleStatsModel>();

    // What the battle screen does on opening: the stats command, the player's side, then the battle.
    static void StartBattle(ChallengeType challengeType)
    {
        Stats.ChallengeType = challengeType;
        Game.SendCommand(new InitBattleStatsCommand());
        Battle.InitPlayerUnits();
        Battle.InitBattle();
    }

    static void Run(float seconds, Action perFrame = null)
    {
        for (float t = 0; t < seconds; t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
            Battle.UpdateGameStatusPerFrame(Time.deltaTime);
            perFrame?.Invoke();
        }
    }

    static Damage Hit(int value) => new Damage(new HashSet<ElementDamageType>(), new[] { DamageType.Physical }, (SuperNumber)value, false);

    static BattleUnit[] Enemies => Stats.EnemyUnits.Where(u => u != null && u.IsAlive).ToArray();

    [Fact]
    public void HeroTakesItsSlotWithTheBattleStats()
    {
        StartBattle(ChallengeType.Story);
        var hero = Battle.GetPlayerUnit();
        Assert.Same(Stats.PlayerUnits[Game.SendQuery(new HeroSaveQuery()).DeployPositions[3]], hero);
        Assert.Same(Stats.PlayerBattleStats, hero.UnitStats);
        Assert.Equal(hero.UnitStats.MaxHP, hero.CurHp);
        Assert.NotNull(hero.BaseAttackSkills[0]);
    }

    [Fact]
    public void StoryClearsFiveWavesThenItsBossEndsTheBattle()
    {
        bool? won = null;
        Game.RegisterEvent<BattleProgressFullEvent>(e => Battle.SpawnBoss(Battle.GenerateBossId()));
        Game.RegisterEvent<BattleFinishedEvent>(e => won = e.IsSuccess);
        StartBattle(ChallengeType.Story);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        Assert.NotEmpty(Enemies);
        var hero = Battle.GetPlayerUnit();
        Run(60, () =>
        {
            if (won == null && Time.frameCount % 10 == 0 && hero.Target is { IsAlive: true })
                Battle.SettleUnitDamage(hero, hero.Target, hero.BaseAttackSkills[0], Hit(100000));
        });
        Assert.Equal(5, Stats.BattleProgress);
        Assert.True(won);
    }

    [Fact]
    public void WavesSpawnAtTheWaveLevelOnTheirTimer()
    {
        StartBattle(ChallengeType.Adventure);
        // Adventure enemies come at the hero's level.
        var level = Game.SendQuery(new HeroSaveQuery()).HeroLevel.CurLevel;
        Assert.All(Enemies, e => Assert.Equal(Battle.GenerateEnemyLevel(level, e.UnitType), e.Level));
        int first = Enemies.Length;
        Run(Game.SendQuery(new HeroSaveQuery()).AdventrueModeSaveInfo.WaveInterval + 0.5f);
        Assert.True(Enemies.Length > first);
    }

    [Fact]
    public void MassacreUsesTheChosenTicket()
    {
        Game.GetModel<PlayerModel>().MassarceModeInfo.MassarceTicket = new MassarceTicket { MonsterType = MonsterType.Undead, EnemyLevel = 7 };
        StartBattle(ChallengeType.LimitTimeKill);
        Assert.Equal(WaveDataDB.MassRush7, Stats.WaveDataConfig.WaveID);
        Assert.Equal(16, Enemies.Length);
        Assert.True(Stats.CountDownTimerDict.ContainsKey(CountDownType.StageCountDown));
    }

    [Fact]
    public void AttackProgressAdvancesAndRegenHeals()
    {
        StartBattle(ChallengeType.Story);
        var hero = Battle.GetPlayerUnit();
        var attacks = 0;
        Game.RegisterEvent<UnitCastSequenceEvent>(e => attacks++);
        Battle.SettleUnitDamage(Enemies[0], hero, Enemies[0].BaseAttackSkills[0], Hit(20));
        var hurt = hero.CurHp;
        Run(5);
        Assert.True(attacks > 0);
        Assert.True(hero.CurHp > hurt);
    }

    [Fact]
    public void KillingAnEnemyCountsItAndPaysExperience()
    {
        StartBattle(ChallengeType.Story);
        var hero = Battle.GetPlayerUnit();
        var target = Enemies[0];
        var level = Game.SendQuery(new HeroSaveQuery()).HeroLevel;
        int died = 0;
        Game.RegisterEvent<BattleUnitDieEvent>(e => died++);
        var before = (level.CurLevel, level.CurExp, Stats.KilledEnemyAmount);
        Battle.SettleUnitDamage(hero, target, hero.BaseAttackSkills[0], Hit(100000));
        Assert.False(target.IsAlive);
        Assert.Equal(1, died);
        Assert.Equal(before.KilledEnemyAmount + 1, Stats.KilledEnemyAmount);
        Assert.True(level.CurLevel > before.CurLevel || level.CurExp > before.CurExp);
        Assert.Null(Stats.EnemyUnits[target.BattlePosition.Position]);
    }

    [Fact]
    public void ClickingAnEnemyCastsTheClickSkill()
    {
        StartBattle(ChallengeType.Story);
        SkillInstance cast = null;
        Game.RegisterEvent<UnitCastEvent>(e => cast = e.SkillInstance);
        Game.SendCommand(new ClickAttackCommand(Enemies[0]));
        Assert.Equal(SkillType.ClickAttack, cast?.SkillType);
    }

    [Fact]
    public void DummyAndSummonsTakeTheirSlots()
    {
        StartBattle(ChallengeType.Story);
        var hero = Battle.GetPlayerUnit();
        var enemyInSlot0 = Stats.EnemyUnits[0];
        Battle.SpawnUnit(UnitDB.SummonDummy, 0, BattleUnitType.Dummy, 1);
        Assert.Equal(UnitDB.SummonDummy, Stats.DummyUnit.UnitId);
        Assert.Same(enemyInSlot0, Stats.EnemyUnits[0]);
        var slot = Battle.NRandomEmptyPosition(1)[0];
        Battle.SpawnUnit(UnitDB.SummonBasicTurret, slot, BattleUnitType.PlayerSummon, 1, 2f, hero, 0,
            new SkillInstance(SkillDB.SummonBasicTurret, 1, SkillType.ExtraSkill));
        Assert.True(Stats.PlayerUnits[slot].IsSummon);
        Run(3);
        Assert.Null(Stats.PlayerUnits[slot]);
    }

    [Fact]
    public void AKillPaysGold()
    {
        StartBattle(ChallengeType.Story);
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        var gold = save.GetSharedCurrency(SharedCurrencyType.Gold);
        Game.SendCommand(new KillEnemyCalculateCommand(Enemies[0]));
        Assert.True(save.GetSharedCurrency(SharedCurrencyType.Gold) > gold);
        Assert.Equal(save.GetSharedCurrency(SharedCurrencyType.Gold) - gold, Stats.GoldGainedThisBattle);
    }

    [Fact]
    public void SecretRealmRoundRunsOnTheChosenStone()
    {
        Game.SendCommand(new PickSecretRealmStoneCommand(SharedCurrencyType.SecretRealmStone2));
        StartBattle(ChallengeType.SecretRealm);
        Assert.Equal(WaveDataDB.SecretRealm1 + 1, Stats.WaveDataConfig.WaveID);
        Assert.Empty(Enemies);
        Game.SendCommand(new SelectSecretRealmChallengeCommand(SecretRealmChallengeType.Survive, new SecretRealmNegative(true, SkillDB.BaseAttack)));
        GameCore.GameState.Value = GameStates.Battle;
        Battle.InitSecretRealmEffect();
        Assert.NotEmpty(Enemies);
        Assert.True(Stats.CountDownTimerDict.ContainsKey(CountDownType.StageCountDown));
    }

    [Fact]
    public void PotionIsDrunkUnderTheHpThreshold()
    {
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        save.GameUnlockInfo.UnlockAutoUsePotions = true;
        var potionId = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c is PotionConfigSO p && p.BuffID == BuffDB.HpPotionBuff).ItemID;
        var potion = (Potion)Game.GetSystem<ItemManageSystem>().GenerateItem(potionId, 1, 1);
        potion.CurrentCharge = potion.MaxCharge;
        Game.SendQuery(new HeroSaveQuery()).PotionInventory.Slots[0].SetItem(potion, 1);
        StartBattle(ChallengeType.Story);
        var hero = Battle.GetPlayerUnit();
        int used = 0;
        Game.RegisterEvent<UsePotionEvent>(e => used++);
        Battle.SettleUnitDamage(Enemies[0], hero, Enemies[0].BaseAttackSkills[0], Hit(hero.UnitStats.MaxHP.ToIntClamped() * 9 / 10));
        Battle.TryAutoUsePotion(0);
        Assert.Equal(1, used);
        Assert.True(potion.CurrentCharge < potion.MaxCharge);
    }

    [Fact]
    public void AbyssRollsItsEffectsAndRunsAgainstTheClock()
    {
        bool? won = null;
        Game.RegisterEvent<BattleFinishedEvent>(e => won = e.IsSuccess);
        Stats.ChallengeType = ChallengeType.Abyss;
        Battle.InitAbyssEffect();
        Assert.Single(Stats.ActiveAbyssEffectTypes);
        StartBattle(ChallengeType.Abyss);
        Assert.NotEmpty(Enemies);
        Stats.CountDownTimerDict[CountDownType.StageCountDown].LifeTimer = BattleManageSystem.ABYSSTIMER - 1;
        Run(2);
        Assert.False(won);
    }

    [Fact]
    public void ArmorReducesPhysicalDamage()
    {
        StartBattle(ChallengeType.Story);
        var hero = Battle.GetPlayerUnit();
        var enemy = Enemies[0];
        SuperNumber Taken()
        {
            var damage = Hit(1000);
            Battle.CalculateDmgReduction(enemy, hero.BaseAttackSkills[0], ref damage, hero, hero.UnitStats);
            return damage.DamageValue;
        }
        enemy.UnitStats.SetStatsValue(StatsType.Armor, 0);
        var bare = Taken();
        enemy.UnitStats.SetStatsValue(StatsType.Armor, 500);
        Assert.True(Taken() < bare);
    }
}
