/*
 * xUnit tests that run the game's battle system through its commands, events and stats, then check
 * the outcome after moving the engine loop forward by set amounts of simulated time. A test
 * changes the state the GameTest base hands it (Player, Enemies, Stats, Hero, Battle), sometimes
 * enters another challenge with EnterBattle, and advances with EngineLoop.Step or RunFor. Outcomes
 * that arrive as events are caught by handlers registered with Game.RegisterEvent before the
 * action that raises them, and these handlers write into local counters or a nullable won value.
 * HeroHitsHard hooks every engine frame to end a fight quickly, and its stop condition keeps it
 * away from the battle that auto-repeat or auto-next starts next. Being in the GameCore collection
 * keeps these tests from running in parallel with one another.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The battle system's jobs in the battles the start runs: the story battle, or another challenge entered from it. </summary>
[Collection("GameCore")]
public class BattleModelTests : GameTest
{
    /// <summary>
    /// A physical hit of the given size with no element damage types, its int value cast to
    /// SuperNumber.
    /// </summary>
    static Damage Hit(int value) => new Damage(new HashSet<ElementDamageType>(), new[] { DamageType.Physical }, (SuperNumber)value, false);

    [Fact]
    public void HeroTakesItsSlotWithTheBattleStats()
    {
        // Assert.Same compares references: the grid slot named by Hero.DeployPositions[3] holds
        // the very Player object, and its UnitStats is the same object as Stats.PlayerBattleStats,
        // so a change to one shows in the other.
        Assert.Same(Stats.PlayerUnits[Hero.DeployPositions[3]], Player);
        Assert.Same(Stats.PlayerBattleStats, Player.UnitStats);
        Assert.Equal(Player.UnitStats.MaxHP, Player.CurHp);
        Assert.NotNull(Player.BaseAttackSkills[0]);
    }

    [Fact]
    public void DeployedPetTakesItsSlotAfterALoad()
    {
        // The pet is obtained the way play gets one: an egg is added to the inventory and hatched
        // by command, then the pet, found by item type, is moved to the first deploy slot.
        var items = Game.GetSystem<ItemManageSystem>();
        Assert.True(items.AddItem(items.GenerateItem(ItemDB.Egg, 1, 1), 1, InventoryType.Inventory));
        Game.SendCommand(new HatchEggCommand(System.Array.FindIndex(Hero.Inventory.Slots, s => s.Item is Egg)));
        var slot = System.Array.FindIndex(Hero.Inventory.Slots, s => s.Item is Pet);
        Hero.PetDeployInventory.Slots[0].SetItem(Hero.Inventory.Slots[slot].Item, 1);
        // The inventory slot is emptied so the pet is held only in the deploy slot.
        Hero.Inventory.Slots[slot].SetItem(null, 0);
        // Entry 0 of DeployPositions puts the first deployed pet on grid cell 1, which the
        // assertions read, as entry 3 gave the hero's cell in the first test.
        Hero.DeployPositions[0] = 1;
        ReturnToCity();

        // The game is cleared and booted again from SaveFolder, so the checks below test the
        // deployment after a restart, not just the live state.
        Clear();
        GameStart.Boot(SaveFolder);
        EngineLoop.Step();
        Assert.Equal(BattleUnitType.PlayerPet, Stats.PlayerUnits[1].UnitType);
        Assert.True(Stats.PlayerUnits[1].IsAlive);
    }

    [Fact]
    public void WavesSpawnAtTheWaveLevelOnTheirTimer()
    {
        EnterBattle(ChallengeType.Adventure);
        // Adventure enemies come at the hero's level.
        Assert.All(Enemies, e => Assert.Equal(Battle.GenerateEnemyLevel(Hero.HeroLevel.CurLevel, e.UnitType), e.Level));
        // The first wave is removed, or it would kill the new hero before the next one is due.
        Battle.RemoveAllEnemy();
        // Half a second past WaveInterval: with an interval of 5 s the loop runs 5.5 s, so the
        // wave timer has run out by the check.
        EngineLoop.RunFor(Hero.AdventrueModeSaveInfo.WaveInterval + 0.5f);
        Assert.NotEmpty(Enemies);
        Assert.All(Enemies, e => Assert.Equal(Battle.GenerateEnemyLevel(Hero.HeroLevel.CurLevel, e.UnitType), e.Level));
    }

    [Fact]
    public void MassacreUsesTheChosenTicket()
    {
        // The ticket is set before EnterBattle, as the wave and the enemy count checked below
        // follow from it when the battle starts: Undead at level 7 gives the MassRush7 wave with
        // 16 enemies.
        Game.GetModel<PlayerModel>().MassarceModeInfo.MassarceTicket = new MassarceTicket { MonsterType = MonsterType.Undead, EnemyLevel = 7 };
        EnterBattle(ChallengeType.LimitTimeKill);
        Assert.Equal(WaveDataDB.MassRush7, Stats.WaveDataConfig.WaveID);
        Assert.Equal(16, Enemies.Length);
        Assert.True(Stats.CountDownTimerDict.ContainsKey(CountDownType.StageCountDown));
    }

    [Fact]
    public void AttackProgressAdvancesAndRegenHeals()
    {
        var hero = Player;
        int attacks = 0;
        // Only casts by the hero are counted, so enemy attacks in the same time do not add to
        // attacks.
        Game.RegisterEvent<UnitCastSequenceEvent>(e => attacks += e.Caster == hero ? 1 : 0);
        // A 20-point blow leaves the hero below full health, so the regeneration measured later
        // has room to show.
        Battle.SettleUnitDamage(Enemies[0], hero, Enemies[0].BaseAttackSkills[0], Hit(20));
        // One attack a cast time at the hero's attack speed (1 s at 100%): two in 2.5 s.
        float interval = Game.GetSystem<SkillSystem>().GetAttackInterval(hero.BaseAttackSkills[0], hero.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));
        EngineLoop.RunFor(2.5f);
        // The (int) cast floors: a 1 s interval gives 2 attacks in 2.5 s, a 0.8 s interval gives
        // 3.
        Assert.Equal((int)(2.5f / interval), attacks);
        // Regeneration is watched with the field cleared, where no enemy blow hides it: a tenth of
        // HPRegenPerSec_TenTimes a second.
        ClearWaves();
        var hurt = hero.CurHp;
        EngineLoop.RunFor(3);
        // Example: with HPRegenPerSec_TenTimes at 50 the hero gains 5 a second, so CurHp must rise
        // by 15 over the 3 seconds.
        Assert.Equal(hurt + 3 * hero.UnitStats.GetStatsValue(StatsType.HPRegenPerSec_TenTimes) / 10, hero.CurHp);
    }

    [Fact]
    public void KillingAnEnemyCountsItAndPaysExperienceAndGold()
    {
        var target = Enemies[0];
        var level = Hero.HeroLevel;
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        int died = 0;
        Game.RegisterEvent<BattleUnitDieEvent>(e => died++);
        // Level, experience, kill count and gold are saved before the blow, and every check below
        // compares against this snapshot.
        var before = (level.CurLevel, level.CurExp, Stats.KilledEnemyAmount, Gold: save.GetSharedCurrency(SharedCurrencyType.Gold));
        Battle.SettleUnitDamage(Player, target, Player.BaseAttackSkills[0], Hit(100000));
        Assert.False(target.IsAlive);
        Assert.Equal(1, died);
        Assert.Equal(before.KilledEnemyAmount + 1, Stats.KilledEnemyAmount);
        // The dead enemy's grid slot is already empty when SettleUnitDamage returns.
        Assert.Null(Stats.EnemyUnits[target.BattlePosition.Position]);
        // A plain enemy pays 20 experience and 2 gold a level (the new hero gains 100% of both).
        Assert.Equal(BattleUnitType.Enemy, target.UnitType);
        // CurLevel is in the compared pair, so the reward must not level the hero up; a level 5
        // enemy, for example, pays 100 experience and 10 gold.
        Assert.Equal((before.CurLevel, before.CurExp + 20 * target.Level), (level.CurLevel, level.CurExp));
        Assert.Equal(before.Gold + 2 * target.Level, save.GetSharedCurrency(SharedCurrencyType.Gold));
        Assert.Equal(2 * target.Level, Stats.GoldGainedThisBattle);
    }

    [Fact]
    public void DummyAndSummonsTakeTheirSlots()
    {
        var enemyInSlot0 = Stats.EnemyUnits[0];
        // The dummy is asked for at position 0, yet it is held in Stats.DummyUnit and the enemy
        // already in slot 0 stays there.
        Battle.SpawnUnit(UnitDB.SummonDummy, 0, BattleUnitType.Dummy, 1);
        Assert.Equal(UnitDB.SummonDummy, Stats.DummyUnit.UnitId);
        Assert.Same(enemyInSlot0, Stats.EnemyUnits[0]);
        // NRandomEmptyPosition(1) picks one free cell at random, so nothing here depends on which
        // cell the summon gets.
        var slot = Battle.NRandomEmptyPosition(1)[0];
        Battle.SpawnUnit(UnitDB.SummonBasicTurret, slot, BattleUnitType.PlayerSummon, 1, 2f, Player, 0,
            new SkillInstance(SkillDB.SummonBasicTurret, 1, SkillType.ExtraSkill));
        Assert.True(Stats.PlayerUnits[slot].IsSummon);
        // Every other cell of the player's 3 by 3 grid lies around the hero in its middle.
        var around = Battle.GetBattlePositionsByTargetCountType(Player.BattlePosition, Game.GetSystem<SkillSystem>().GetSkillConfig(SkillDB.BaseAttack), Player.BaseAttackSkills[0], 0, TargetCountType.Around);
        // Of the eight cells around the hero, Assert.Single expects only the summon's cell to come
        // back.
        Assert.Equal(Stats.PlayerUnits[slot].BattlePosition, Assert.Single(around));
        EngineLoop.RunFor(3);
        Assert.Null(Stats.PlayerUnits[slot]);
    }

    [Fact]
    public void SecretRealmRoundRunsOnTheChosenStone()
    {
        // The stone is picked by command before EnterBattle, and the wave checked next is the one
        // after SecretRealm1.
        Game.SendCommand(new PickSecretRealmStoneCommand(SharedCurrencyType.SecretRealmStone2));
        EnterBattle(ChallengeType.SecretRealm);
        Assert.Equal(WaveDataDB.SecretRealm1 + 1, Stats.WaveDataConfig.WaveID);
        // A secret realm round waits in PrepareBattle with no enemies until a challenge type is
        // chosen; the selection command then starts the fight and its stage countdown.
        Assert.Equal(GameStates.PrepareBattle, GameCore.GameState.Value);
        Assert.Empty(Enemies);
        Game.SendCommand(new SelectSecretRealmChallengeCommand(SecretRealmChallengeType.Survive, new SecretRealmNegative(true, SkillDB.BaseAttack)));
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        Assert.NotEmpty(Enemies);
        Assert.True(Stats.CountDownTimerDict.ContainsKey(CountDownType.StageCountDown));

        // In an Elite round a boss that falls last ends that one round.
        Stats.SecretRealmModeInfo.ChallengeType = SecretRealmChallengeType.Elite;
        // The waves are cleared so the boss is the only enemy Assert.Single can find.
        ClearWaves();
        Manager.GenerateBoss();
        // Half a second beyond STORYWAVEINTERVAL lets the boss spawn come due before Enemies is
        // read.
        EngineLoop.RunFor(BattleManager.STORYWAVEINTERVAL + 0.5f);
        var boss = Assert.Single(Enemies);
        // Armor takes under 90% of a physical hit by the formula tested below, so ten times the
        // boss's maximum HP still leaves more than its full HP after that cut.
        Battle.SettleUnitDamage(Player, boss, Player.BaseAttackSkills[0], new Damage(new HashSet<ElementDamageType>(), new[] { DamageType.Physical }, boss.UnitStats.MaxHP * 10, false));
        Assert.Equal(1, Stats.SecretRealmModeInfo.Round);
    }

    [Fact]
    public void PotionIsDrunkUnderTheHpThreshold()
    {
        Game.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo.UnlockAutoUsePotions = true;
        // The potion is found through its config, the first PotionConfigSO whose BuffID is
        // HpPotionBuff, rather than by a fixed item ID.
        var potionId = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c is PotionConfigSO p && p.BuffID == BuffDB.HpPotionBuff).ItemID;
        var potion = (Potion)Game.GetSystem<ItemManageSystem>().GenerateItem(potionId, 1, 1);
        // Filled to MaxCharge so a drink has a charge to spend, and the later drop below MaxCharge
        // shows one was spent.
        potion.CurrentCharge = potion.MaxCharge;
        Hero.PotionInventory.Slots[0].SetItem(potion, 1);
        int used = 0;
        Game.RegisterEvent<UsePotionEvent>(e => used++);
        // Nine tenths of MaxHP in integer math, 900 of 1000 or 904 of 1005, is dealt before any
        // reduction; the test expects what remains to be under the potion threshold.
        Battle.SettleUnitDamage(Enemies[0], Player, Enemies[0].BaseAttackSkills[0], Hit(Player.UnitStats.MaxHP.ToIntClamped() * 9 / 10));
        Assert.Equal(1, used);
        Assert.True(potion.CurrentCharge < potion.MaxCharge);
    }

    [Fact]
    public void AbyssRollsItsEffectsAndRunsAgainstTheClock()
    {
        // Nullable so null means no BattleFinishedEvent yet; xUnit's Assert.True and Assert.False
        // on a bool? fail on null too, so they also check that the battle ended.
        bool? won = null;
        Game.RegisterEvent<BattleFinishedEvent>(e => won = e.IsSuccess);
        EnterBattle(ChallengeType.Abyss);
        Assert.Single(Stats.ActiveAbyssEffectTypes);
        Assert.NotEmpty(Enemies);
        // The stage countdown is moved to one second short of ABYSSTIMER, so 2 seconds of running
        // carry it past the limit and the battle ends as a loss.
        Stats.CountDownTimerDict[CountDownType.StageCountDown].LifeTimer = BattleManageSystem.ABYSSTIMER - 1;
        EngineLoop.RunFor(2);
        Assert.False(won);
    }

    [Fact]
    public void ArmorReducesPhysicalDamage()
    {
        var enemy = Enemies[0];
        // A local function because each call needs a fresh Hit(1000): the reduction changes the
        // damage in place through ref.
        SuperNumber Taken()
        {
            var damage = Hit(1000);
            Battle.CalculateDmgReduction(enemy, Player.BaseAttackSkills[0], ref damage, Player, Player.UnitStats);
            return damage.DamageValue;
        }
        // The armor-0 result, not the raw 1000, is the baseline the armored hit is compared to.
        enemy.UnitStats.SetStatsValue(StatsType.Armor, 0);
        var bare = Taken().ToFloat();
        enemy.UnitStats.SetStatsValue(StatsType.Armor, 500);
        // Armor takes away 0.9 * armor / (armor + 15 * level) of a physical hit.
        Assert.Equal(bare * (1 - 0.9f * 500 / (500 + 15 * enemy.Level)), Taken().ToFloat(), 3);
    }

    // Heavy blows from the hero on every enemy each tenth frame, and a hero kept at full health, end any fight in seconds.
    static void HeroHitsHard(System.Func<bool> stop)
    {
        // The handler is added to EngineLoop.Frame for the rest of the test; stop is checked
        // first, so once the battle has finished it does nothing and the enemies of any battle
        // started afterwards stay alive for the checks.
        var hero = Player;
        // A MaxHP of 1e15, restored to full every frame, keeps the hero standing through the
        // fight.
        hero.UnitStats.MaxHP = (SuperNumber)1e15;
        EngineLoop.Frame += () =>
        {
            if (stop()) return;
            hero.CurHp = hero.UnitStats.MaxHP;
            // Blows land only on every tenth frame by Time.frameCount, each ten times the enemy's
            // maximum HP, which leaves more than its full HP even after the armor cut.
            if (Time.frameCount % 10 == 0)
                foreach (var enemy in Enemies)
                    Battle.SettleUnitDamage(hero, enemy, hero.BaseAttackSkills[0],
                        new Damage(new HashSet<ElementDamageType>(), new[] { DamageType.Physical }, enemy.UnitStats.MaxHP * 10, false));
        };
    }

    [Fact]
    public void BossChallengeBringsTheChosenBossAtItsDifficultyAndChargesTheTicketOnAWin()
    {
        bool? won = null;
        Game.RegisterEvent<BattleFinishedEvent>(e => won = e.IsSuccess);
        var ticket = SharedCurrencyType.GoblinKingZombieTicket;
        // Two tickets are granted so that one is left after the win charges one, which the final
        // query for 1 checks.
        Game.GetSystem<ItemManageSystem>().ModifySharedCurrency(ticket, 2);
        Stats.BossModeInfo = new BossModeInfo(UnitDB.GoblinKingZombie, BossDiffGrad.BossDiffGradSecond, 1, ticket);
        EnterBattle(ChallengeType.BossChanllenge);
        Assert.Empty(Enemies);
        EngineLoop.RunFor(BattleManager.STORYWAVEINTERVAL + 0.5f);
        var boss = Assert.Single(Enemies);
        Assert.Equal((UnitDB.GoblinKingZombie, BattleUnitType.Boss), (boss.UnitId, boss.UnitType));
        Assert.Equal(Battle.GenerateEnemyLevel(60 + 20, BattleUnitType.Boss), boss.Level);
        Battle.SettleUnitDamage(Player, boss, Player.BaseAttackSkills[0], Hit(100000000));
        Assert.True(won);
        Assert.Equal(1, Game.SendQuery(new SharedCurrencyAmountQuery(ticket)));
        Assert.Equal(BossDiffGrad.BossDiffGradThird, Hero.BossMaxLevel[UnitDB.GoblinKingZombie]);
    }

    [Fact]
    public void DemonicAbyssSpawnsOnItsFloorAndItsBossUnlocksTheNextFloorWhichAutoNextTakes()
    {
        bool? won = null;
        Game.RegisterEvent<BattleFinishedEvent>(e => won = e.IsSuccess);
        // Unlocked and selected floors are both set to 2, so the win on floor 2 is what unlocks
        // floor 3.
        Hero.UnlockedDemonAbyssFloor = Hero.SelectedDemonAbyssFloor = 2;
        EnterBattle(ChallengeType.DemonicAbyss);
        Assert.Contains(Stats.WaveDataConfig.WaveID, WaveDataDB.AbyssWaves);
        Assert.NotEmpty(Enemies);
        Assert.All(Enemies, e => Assert.True(e.UnitBuffs.HasBuff(BuffDB.DemonGas)));
        // Example: with WaveEnemyLevel 10 a plain enemy is at level 246 and an EnhanceEnemy at
        // 247.
        Assert.All(Enemies, e => Assert.Equal(Stats.WaveDataConfig.WaveEnemyLevel + 230 + 2 * 3
            + (e.UnitType == BattleUnitType.EnhanceEnemy ? 1 : 0), e.Level));
        Battle.ModifyAutoNextStage(true);
        HeroHitsHard(() => won != null);
        // At most 60 one-second runs, stopping in the second the finish event arrives, well before
        // the 3 s auto-next wait checked next.
        for (int i = 0; i < 60 && won == null; i++) EngineLoop.RunFor(1);
        Assert.True(won);
        Assert.Equal(3, Hero.UnlockedDemonAbyssFloor);
        // Auto-next takes the unlocked floor by itself.
        EngineLoop.RunFor(3.5f);
        Assert.Equal(3, Hero.SelectedDemonAbyssFloor);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }

    [Fact]
    public void NextStageAfterAWonStoryStageOpensTheNextChapter()
    {
        bool? won = null;
        Game.RegisterEvent<BattleFinishedEvent>(e => won = e.IsSuccess);
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        // Stage 4 is unlocked and selected before entering; winning it moves the unlocked progress
        // to chapter 1, stage 0.
        save.GameUnlockInfo.UnlockedStoryStage = 4;
        Game.SendCommand(new SetStoryStageCommand(4));
        EnterBattle(ChallengeType.Story);
        HeroHitsHard(() => won != null);
        // Thirty seconds of HeroHitsHard are taken as enough to clear the stage; the won check
        // fails if they were not.
        EngineLoop.RunFor(30);
        Assert.True(won);
        Assert.Equal((1, 0), (save.GameUnlockInfo.UnlockedStoryChapter, save.GameUnlockInfo.UnlockedStoryStage));
        // EnterNextStage is followed by two engine steps, which the checks below rely on to finish
        // the move to the next stage.
        Manager.EnterNextStage();
        EngineLoop.Step();
        EngineLoop.Step();
        Assert.Equal((1, 0), (Stats.StoryModeInfo.CurrentStoryChapter, Stats.StoryModeInfo.CurrentStoryStage));
        Assert.Equal(WaveDataDB.StoryWaves[5], Stats.WaveDataConfig.WaveID);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }

    [Fact]
    public void ChosenAutoOperationRunsByItselfWhenTheBattleEnds()
    {
        EnterBattle(ChallengeType.Adventure);
        Battle.ModifyAutoRepeatStage(true);
        Assert.Equal(BattleEndOperation.AutoRepeat, Hero.IdleOptionInfo.BattleEndOperation);
        // The hero falls: the battle is lost, and three seconds later it is fought again.
        Battle.SettleUnitDamage(Enemies[0], Player, Enemies[0].BaseAttackSkills[0], Hit(100000000));
        Assert.Equal(GameStates.BattleEnd, GameCore.GameState.Value);
        // 3.5 s gives half a second beyond the three-second delay before the repeat starts.
        EngineLoop.RunFor(3.5f);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        Assert.True(Player.IsAlive);
        Assert.NotEmpty(Enemies);

        // AutoRepeat and AutoNext share one BattleEndOperation value, so this call replaces the
        // earlier choice.
        Battle.ModifyAutoNextStage(true);
        Assert.Equal(BattleEndOperation.AutoNext, Hero.IdleOptionInfo.BattleEndOperation);
        bool? won = null;
        // Registered only now, so the battle lost above cannot set won.
        Game.RegisterEvent<BattleFinishedEvent>(e => won = e.IsSuccess);
        HeroHitsHard(() => won != null);
        // Up to 90 one-second runs, stopping in the second the battle ends, so the state is still
        // BattleEnd before the three-second delay runs out.
        for (int i = 0; i < 90 && won == null; i++) EngineLoop.RunFor(1);
        Assert.True(won);
        Assert.Equal(GameStates.BattleEnd, GameCore.GameState.Value);
        // Three seconds after the win the next battle is on.
        EngineLoop.RunFor(3.5f);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        Assert.True(Player.IsAlive);
        Assert.NotEmpty(Enemies);
    }
}
