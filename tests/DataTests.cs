using System;
using System.Collections.Generic;
using System.IO;
using ProjectM.Database;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The data layer's jobs (issue 3), each sent through the architecture as its callers send it. </summary>
[Collection("GameCore")]
public class DataTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "data-tests-" + Guid.NewGuid().ToString("N"));

    public DataTests()
    {
        Application.persistentDataPath = _dir;
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
        if (SystemManager.instance == null)
        {
            var manager = new GameObject("SystemManager").AddComponent<SystemManager>();
            manager.steamAchievement = manager.gameObject.AddComponent<SteamAchievement>();
        }
    }

    public void Dispose()
    {
        GameCore.ResetArchitecture();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    static IArchitecture Game => GameCore.Interface;
    static HeroSaveData Hero => Game.SendQuery(new HeroSaveQuery());
    static ItemManageSystem Items => Game.GetSystem<ItemManageSystem>();

    /// <summary> What the start does: a hero in empty slot 0, selected, then loaded. </summary>
    static void StartHero()
    {
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        save.HeroSaveDatas[0] ??= new HeroSaveData(PlayerSpec.Warrior, "Hero", false, new Dictionary<PlayerPartType, int>());
        Game.GetModel<PlayerModel>().SelectSaveIdx = 0;
        Game.SendCommand(new InitCharacterCommand());
    }

    static int Put(Item item, int amount = 1)
    {
        Assert.True(Items.AddItem(item, amount, InventoryType.Inventory));
        return Array.FindIndex(Hero.Inventory.Slots, s => s.Item == item);
    }

    [Fact]
    public void SaveAndLoad()
    {
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        Assert.Equal(50, save.HeroSaveDatas.Length);
        Assert.All(save.HeroSaveDatas, Assert.Null);
        StartHero();
        Items.ModifySharedCurrency(SharedCurrencyType.Gold, 123);
        Put(Items.GenerateItem(ItemDB.WandererCloak, 1, 1));
        Game.SendCommand(new SaveGameCommand());

        GameCore.ResetArchitecture();
        var loaded = Game.GetModel<GameCoreModel>().GameSaveData;
        Assert.Equal(123, Game.SendQuery(new SharedCurrencyAmountQuery(SharedCurrencyType.Gold)));
        Assert.Equal("Hero", loaded.HeroSaveDatas[0].PlayerName);
        Assert.IsType<Cloak>(loaded.HeroSaveDatas[0].Inventory.Slots[0].Item);
        Assert.IsType<EquipmentSlot>(loaded.HeroSaveDatas[0].EquippedInventory.Slots[0]);
        Game.SendCommand(new InitCharacterCommand());
        Assert.Equal(1, Game.SendQuery(new ActiveSaveCountQuery()));
    }

    [Fact]
    public void InitCharacterFillsPlayerModel()
    {
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        save.HeroSaveDatas[0] = new HeroSaveData(PlayerSpec.Warrior, "Hero", false, new Dictionary<PlayerPartType, int>());
        var sword = (Equipment)Items.GenerateItem(GeneratedId(EquipmentType.Weapon_Sword), 1, 1);
        save.HeroSaveDatas[0].EquippedInventory.Slots[(int)EquipmentSlotType.Weapon].SetItem(sword, 1);
        save.GameUnlockInfo.UnlockedStoryChapter = 2;
        save.GameUnlockInfo.UnlockedStoryStage = 3;
        StartHero();

        var player = Game.GetModel<PlayerModel>();
        Assert.Equal(PlayerSpec.Warrior, player.Spec);
        Assert.NotNull(player.TalentTree);
        Assert.Same(Hero.BaseMainHandSkill, player.MainHandSkillInstance);
        Assert.Equal(10 + 5, player.PlayerStats.GetStatsValue(StatsType.AttackPower));
        Assert.Equal(2, Game.GetModel<BattleStatsModel>().StoryModeInfo.CurrentStoryChapter);
        Assert.Equal(3, Game.GetModel<BattleStatsModel>().StoryModeInfo.CurrentStoryStage);
        Assert.Equal(21, Hero.ShopItems.ItemCount);
        Assert.Equal(3, Hero.PetShopEggs.ItemCount);
        Assert.Contains(StatsConditionType.EquipSword, Items.GetPlayerWeaponConditions());
    }

    static int GeneratedId(EquipmentType type) =>
        Game.GetModel<GameDBModel>().ItemDB.Items.Find(c => c is EquipmentConfigSO e && e.EquipmentType == type && !e.IsLegendary).ItemID;

    [Fact]
    public void StatsFromAttributesModifiersAndEffects()
    {
        StartHero();
        var stats = Game.GetSystem<InfoSystem>().GetPlayerStats();
        Assert.Equal(5, Game.SendQuery(new PlayerStatsQuery(StatsType.Strength)));
        Assert.Equal(60, stats.MaxHP.ToIntClamped());

        var entry = new StatsEntry((StatsEntry)null) { StatsID = 99, SpecialEffect = SpecialEffectType.StrHp };
        entry.StatsModifiers.Add(new StatsModifier(StatsType.Strength, 10, ModifierType.Increase, StatsConditionType.None));
        entry.StatsModifiers.Add(new StatsModifier(StatsType.AttackPower, 0.5f, ModifierType.Multiply, StatsConditionType.ThisEquipment));
        entry.StatsModifiers.Add(new StatsModifier(StatsType.AttackPower, 0.5f, ModifierType.MultiplySeperate, StatsConditionType.None));
        entry.StatsModifiers.Add(new StatsModifier(StatsType.Armor, 7, ModifierType.Increase, StatsConditionType.Injured));
        stats.ApplyEffect(entry);
        Assert.Equal(15, stats.GetStatsValue(StatsType.Strength));
        Assert.Equal(15, stats.GetStatsValue(StatsType.AttackPower));
        Assert.Single(stats.ConditionStatsDict[StatsConditionType.Injured]);
        Assert.Contains(SpecialEffectType.StrHp, stats.SpecialEffects);
        stats.CalAllSpecialEffects(true);
        Assert.Equal(50 + 3 * 15, stats.MaxHP.ToIntClamped());

        stats.RemoveEffect(entry);
        stats.CalAllSpecialEffects(true);
        Assert.Equal(5, stats.GetStatsValue(StatsType.Strength));
        Assert.Equal(10, stats.GetStatsValue(StatsType.AttackPower));
        Assert.Empty(stats.ConditionStatsDict[StatsConditionType.Injured]);
        Assert.Equal(60, stats.MaxHP.ToIntClamped());

        var unit = new UnitStats();
        var modifier = new StatsModifier(StatsType.MaxHP, 1, ModifierType.MultiplySeperate);
        unit.SetStatsValue(StatsType.MaxHP, (SuperNumber)100);
        unit.ApplyStatsModifier(modifier);
        Assert.Equal(200, unit.MaxHP.ToIntClamped());
        unit.RemoveStatsModifier(modifier);
        Assert.Equal(100, unit.MaxHP.ToIntClamped());
    }

    [Fact]
    public void ExperienceLevelsUp()
    {
        StartHero();
        var levelUps = new List<DeployUnitType>();
        Game.RegisterEvent<LevelUpEvent>(e => levelUps.Add(e.DeployUnitType));
        int need = new PlayerExpFormula().CalculateExpForLevel(1);
        Game.SendCommand(new AddExpCommand(need + 1));
        Assert.Equal(2, Game.SendQuery(new PlayerLevelQuery()));
        Assert.Equal(1, Hero.HeroLevel.CurExp);
        Assert.Equal(new[] { DeployUnitType.Player }, levelUps);
        Assert.Equal(500, new PetExpFormula().CalculateExpForLevel(2));
        var starLevel = new Level(new StarMapExpFormula());
        starLevel.AddExp(3);
        Assert.Equal(4, starLevel.CurLevel);
    }

    [Fact]
    public void StoryProgress()
    {
        StartHero();
        var events = new List<string>();
        Game.RegisterEvent<ChapterModifyEvent>(e => events.Add("chapter" + e.Chapter));
        Game.RegisterEvent<StageModifyEvent>(e => events.Add("stage" + e.Stage));
        Game.SendCommand(new SetStoryStageCommand(4));
        Game.SendCommand(new SetStoryChapterCommand(3));
        var story = Game.GetModel<BattleStatsModel>().StoryModeInfo;
        Assert.Equal(3, story.CurrentStoryChapter);
        Assert.Equal(0, story.CurrentStoryStage);
        Assert.Equal(new[] { "stage4", "stage0", "chapter3" }, events);
    }

    [Fact]
    public void DifficultyTicketAndRealmStone()
    {
        StartHero();
        Game.SendCommand(new PickDifficultyCommand(Difficulty.Hard));
        Assert.Equal(Difficulty.Hard, Hero.SelectedDifficulty);
        Assert.Equal(Difficulty.Hard, Game.GetModel<PlayerModel>().WorldDifficulty);

        var ticket = (MassarceTicket)Items.GenerateItem(ItemDB.MassarceTicket, 1, 12);
        int first = Put(ticket);
        int second = Put(Items.GenerateItem(ItemDB.MassarceTicket, 1, 20));
        var player = Game.GetModel<PlayerModel>();
        Game.SendCommand(new SetMassarceTicketCommand(first));
        Assert.Equal(12, player.MassarceModeInfo.MassarceTicket.EnemyLevel);
        Assert.NotSame(ticket, player.MassarceModeInfo.MassarceTicket);
        Assert.True(Hero.Inventory.Slots[first].IsLocked);
        Game.SendCommand(new SetMassarceTicketCommand(second));
        Assert.False(Hero.Inventory.Slots[first].IsLocked);
        Assert.True(Hero.Inventory.Slots[second].IsLocked);
        Game.SendCommand(new SetMassarceTicketCommand(-1));
        Assert.Null(player.MassarceModeInfo.MassarceTicket);
        Assert.False(Hero.Inventory.Slots[second].IsLocked);

        Game.SendCommand(new PickSecretRealmStoneCommand(SharedCurrencyType.SecretRealmStone2));
        Assert.Equal(SharedCurrencyType.SecretRealmStone2, Game.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType);
    }

    [Fact]
    public void GuildEntries()
    {
        StartHero();
        var unlocked = new List<GuildEntryUnlockType>();
        Game.RegisterEvent<GuildEntryUnlockEvent>(e => unlocked.Add(e.Type));
        foreach (GuildEntryUnlockType type in Enum.GetValues(typeof(GuildEntryUnlockType)))
        {
            Game.SendCommand(new GuildEntryUnlockCommand(type));
        }
        var info = Game.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo;
        Assert.True(info.UnlockItemFilter && info.UnlockPetExpedition && info.UnlockStarMap && info.UnlockAutoUsePotions);
        Assert.Equal(4, unlocked.Count);
        Assert.Contains(2004, Game.GetModel<GameCoreModel>().GameSaveData.StarMap.UnlockedNodeIDs);
    }

    [Fact]
    public void QuestsAndMissionsPayOnlyWhenComplete()
    {
        StartHero();
        var quest = new Quest { QuestType = QuestType.CompleteAdventure, RequiredProgress = 1, QualityType = QualityType.Epic,
            RewardItems = new[] { Items.GenerateItem(ItemDB.MagicStone, 1, 1) }, RewardItemAmounts = new[] { 3 } };
        Hero.TrackQuests[0] = quest;
        Game.SendCommand(new CompleteQuestCommand(0));
        Assert.Same(quest, Hero.TrackQuests[0]);
        Game.GetSystem<QuestSystem>().UpdateQuestProgress(QuestType.CompleteAdventure);
        Game.SendCommand(new CompleteQuestCommand(0));
        Assert.Null(Hero.TrackQuests[0]);
        Assert.Equal(3, Game.SendQuery(new CraftMaterialsQuery())[ItemDB.MagicStone]);

        Hero.CurrentMission = new Mission { MissionEnum = MissionEnum.StoryStage14, QuestType = QuestType.PolishItem,
            RewardItemIds = new List<int> { ItemDB.SupportGem }, RewardItemAmounts = new List<int> { 1 } };
        Game.SendCommand(new CompleteMissionCommand());
        Assert.Equal(MissionEnum.StoryStage14, Hero.CurrentMission.MissionEnum);
        Game.GetSystem<QuestSystem>().TryCompleteMission(QuestType.PolishItem, -1);
        Game.SendCommand(new CompleteMissionCommand());
        Assert.Equal(MissionEnum.MaxMission, Hero.CurrentMission.MissionEnum);
        var gem = Array.Find(Hero.Inventory.Slots, s => s.Item is SupportGem).Item as SupportGem;
        Assert.Equal(SupportGemDB.AutoClickSup, gem.SupportGemID);
    }

    [Fact]
    public void CraftingChangesItemsAndPays()
    {
        StartHero();
        var egg = (Egg)Items.GenerateItem(ItemDB.Egg, 1, 1);
        egg.EggPrefixStats.Add(new StatsEntry(Game.GetSystem<TalentTreeSystem>().GetStatsModifierConfig(5)));
        egg.EggPrefixStats[0].StatsModifiers[0].Value = 1;
        int eggSlot = Put(egg);
        int stoneSlot = Put(Items.GenerateItem(ItemDB.MagicStone, 1, 1), 2);
        var craft = Game.GetModel<PlayerModel>().CraftInfo;
        craft.ItemSlotIndex = eggSlot;
        Game.GetSystem<CraftSystem>().SetCraftMaterial(Hero.Inventory.Slots[stoneSlot]);
        Game.SendCommand(new PolishItemCommand(Hero.Inventory.Slots[eggSlot]));
        Assert.Equal(20, egg.EggPrefixStats[0].StatsModifiers[0].Value);
        Assert.Equal(1, Hero.Inventory.Slots[stoneSlot].Amount);

        egg.EggPrefixStats[0].StatsModifiers[0].Value = 1;
        craft.StatsEntryIndex = 0;
        Game.SendCommand(new RefineItemCommand(Hero.Inventory.Slots[eggSlot]));
        Assert.Equal(20, egg.EggPrefixStats[0].StatsModifiers[0].Value);
        Assert.Null(Hero.Inventory.Slots[stoneSlot].Item);

        var sword = (Equipment)Items.GenerateItem(GeneratedId(EquipmentType.Weapon_Sword), 1, 1);
        sword.PrefixStats.Add(new StatsEntry(Game.GetSystem<TalentTreeSystem>().GetStatsModifierConfig(6)));
        sword.PrefixStats[0].StatsModifiers[0].Value = 1;
        craft.ItemSlotIndex = Put(sword);
        stoneSlot = Put(Items.GenerateItem(ItemDB.MagicStone, 1, 1));
        Game.GetSystem<CraftSystem>().SetCraftMaterial(Hero.Inventory.Slots[stoneSlot]);
        int dustId = Game.GetModel<GameDBModel>().ItemDB.Items.Find(c => c.CurrencyType == SharedCurrencyType.Dust1).ItemID;
        Items.ModifySharedCurrency(SharedCurrencyType.Dust1, 3);
        Game.GetSystem<CraftSystem>().SetDust(dustId);
        Game.SendCommand(new PolishItemCommand(Hero.Inventory.Slots[craft.ItemSlotIndex]));
        Assert.Equal(5, sword.PrefixStats[0].StatsModifiers[0].Value);
        Assert.Equal(2, Game.SendQuery(new SharedCurrencyAmountQuery(SharedCurrencyType.Dust1)));
        Assert.Equal(dustId, craft.CurrentDustCurrencyID);

        Game.SendCommand(new HatchEggCommand(eggSlot));
        var pet = Array.Find(Hero.Inventory.Slots, s => s.Item is Pet)?.Item as Pet;
        Assert.NotNull(pet);
        Assert.DoesNotContain(Hero.Inventory.Slots, s => s.Item is Egg);
    }

    [Fact]
    public void Queries()
    {
        StartHero();
        Items.ModifySharedCurrency(SharedCurrencyType.Dust3, 7);
        Assert.Equal(7, Game.SendQuery(new DustMaterialsAmountQuery())[2]);
        Assert.Equal(1, Game.SendQuery(new ActiveSaveCountQuery()));
        Assert.Equal(DeployUnitType.Player, Game.SendQuery(new DeployUnitTypeQuery(4)));
        Assert.Equal(DeployUnitType.None, Game.SendQuery(new DeployUnitTypeQuery(2)));
        Assert.Same(Game.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[0], Hero);
        Assert.Equal(1, Game.SendQuery(new PlayerLevelQuery()));
    }
}
