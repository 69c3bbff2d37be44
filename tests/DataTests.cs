/*
 * Checks the data layer through the commands, queries, events and systems the game sends. The
 * areas covered are saving and loading, character setup, stat arithmetic, worn gear, drops and
 * crafting, levels and talents, story, difficulty and ticket state, guild unlocks, quests and
 * missions. The helpers fetch the item and talent systems and the player's stats, put items in the
 * bag and return their slot, look up item ids by name, and find views even under inactive panels.
 * Results are read back from Hero, Stats or the models. A few tests run the engine loop, and two
 * clear the game and reload, or reboot, from the save to check persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectM.Database;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

/// <summary> The data layer's jobs, for the start's new hero, each sent as its callers send it. </summary>
public class DataTests : GameTest
{
    /// <summary>
    /// These are properties and not cached fields, so each use fetches the current system and still
    /// finds it after a clear and reboot.
    /// </summary>
    static ItemManageSystem Items => Game.GetSystem<ItemManageSystem>();
    static TalentTreeSystem Talents => Game.GetSystem<TalentTreeSystem>();
    static PlayerStats PlayerStats => Game.GetModel<PlayerModel>().PlayerStats;

    static int Put(Item item, int amount = 1)
    {
        // AddItem must succeed, and the returned index is the first slot holding this exact
        // instance, or -1 if no slot holds it.
        Assert.True(Items.AddItem(item, amount, InventoryType.Inventory));
        return Array.FindIndex(Hero.Inventory.Slots, s => s.Item == item);
    }

    /// <summary>
    /// Find returns null for an unknown name, so a misspelled name throws on .ItemID.
    /// </summary>
    static int ItemId(string name) => Game.GetModel<GameDBModel>().ItemDB.Items.Find(c => c.ItemName == name).ItemID;

    /// <summary>
    /// Only the first modifier row of the entry's config is read, and the tests use its
    /// StandardValue and StandardDiffValue.
    /// </summary>
    static StatsModifierConfig Row(StatsEntry entry) => Talents.GetStatsModifierConfig(entry.StatsID).statsModifierConfig[0];

    // A view of the open scene, also one under a closed panel.
    static T View<T>(Func<T, bool> which) where T : Component =>
        UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null)
            .SelectMany(t => t.GetComponentsInChildren<T>(true)).First(which);

    /// <summary>
    /// The gold and a cloak are saved, and after Clear() every value read back must come from the
    /// save.
    /// </summary>
    [Fact]
    public void SaveAndLoad()
    {
        Items.ModifySharedCurrency(SharedCurrencyType.Gold, 123);
        Put(Items.GenerateItem(ItemDB.WandererCloak, 1, 1));
        Game.SendCommand(new SaveGameCommand());

        Clear();
        var loaded = Game.GetModel<GameCoreModel>().GameSaveData;
        Assert.Equal(123, Game.SendQuery(new SharedCurrencyAmountQuery(SharedCurrencyType.Gold)));
        Assert.Equal("Hero", loaded.HeroSaveDatas[0].PlayerName);
        Assert.IsType<Cloak>(loaded.HeroSaveDatas[0].Inventory.Slots[0].Item);
        // Slot 0 of the equipped inventory must come back as an EquipmentSlot, so the slot type
        // survives loading and not only the item.
        Assert.IsType<EquipmentSlot>(loaded.HeroSaveDatas[0].EquippedInventory.Slots[0]);
        Game.SendCommand(new InitCharacterCommand());
        // Setting up the character again after the load leaves one active save.
        Assert.Equal(1, Game.SendQuery(new ActiveSaveCountQuery()));
    }

    [Fact]
    public void InitCharacterFillsPlayerModel()
    {
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        var sword = (Equipment)Items.GenerateItem(ItemDB.WindtrailBloodDebt, 1, 1);
        Hero.EquippedInventory.Slots[(int)EquipmentSlotType.Weapon].SetItem(sword, 1);
        save.GameUnlockInfo.UnlockedStoryChapter = 2;
        save.GameUnlockInfo.UnlockedStoryStage = 3;
        // The weapon and the story unlocks are set first, so InitCharacterCommand reads them into
        // PlayerModel and the story info.
        Game.SendCommand(new InitCharacterCommand());

        var player = Game.GetModel<PlayerModel>();
        Assert.Equal(PlayerSpec.Warrior, player.Spec);
        Assert.NotNull(player.TalentTree);
        Assert.Same(Hero.BaseMainHandSkill, player.MainHandSkillInstance);
        Assert.Equal(10 + 5, player.PlayerStats.GetStatsValue(StatsType.AttackPower));
        // The current story position starts at the unlocked chapter 2, stage 3.
        Assert.Equal(2, Stats.StoryModeInfo.CurrentStoryChapter);
        Assert.Equal(3, Stats.StoryModeInfo.CurrentStoryStage);
        // Setup stocks the shop with 21 items and the pet shop with 3 eggs.
        Assert.Equal(21, Hero.ShopItems.ItemCount);
        Assert.Equal(3, Hero.PetShopEggs.ItemCount);
        // The sword in the weapon slot shows up among the weapon conditions as EquipSword.
        Assert.Contains(StatsConditionType.EquipSword, Items.GetPlayerWeaponConditions());
    }

    [Fact]
    public void StatsFromAttributesModifiersAndEffects()
    {
        var stats = Game.GetSystem<InfoSystem>().GetPlayerStats();
        Assert.Equal(5, Game.SendQuery(new PlayerStatsQuery(StatsType.Strength)));
        // The new hero starts with 5 Strength and 60 max HP.
        Assert.Equal(60, stats.MaxHP.ToIntClamped());

        // This is a one-off entry with id 99 holding four modifiers of different kinds and the
        // conditions they name, plus the StrHp effect.
        var entry = new StatsEntry((StatsEntry)null) { StatsID = 99, SpecialEffect = SpecialEffectType.StrHp };
        entry.StatsModifiers.Add(new StatsModifier(StatsType.Strength, 10, ModifierType.Increase, StatsConditionType.None));
        entry.StatsModifiers.Add(new StatsModifier(StatsType.AttackPower, 0.5f, ModifierType.Multiply, StatsConditionType.ThisEquipment));
        entry.StatsModifiers.Add(new StatsModifier(StatsType.AttackPower, 0.5f, ModifierType.MultiplySeperate, StatsConditionType.None));
        entry.StatsModifiers.Add(new StatsModifier(StatsType.Armor, 7, ModifierType.Increase, StatsConditionType.Injured));
        stats.ApplyEffect(entry);
        // Strength goes from 5 to 15.
        Assert.Equal(15, stats.GetStatsValue(StatsType.Strength));
        // Of the two 0.5 multipliers, only one shows in the player's stats: attack goes from 10 to
        // 15.
        Assert.Equal(15, stats.GetStatsValue(StatsType.AttackPower));
        // The Injured armor bonus is stored under its condition in ConditionStatsDict.
        Assert.Single(stats.ConditionStatsDict[StatsConditionType.Injured]);
        Assert.Contains(SpecialEffectType.StrHp, stats.SpecialEffects);
        stats.CalAllSpecialEffects(true);
        // StrHp counts only after CalAllSpecialEffects runs: max HP becomes 50 plus 3 per Strength
        // point, so 50 + 45 = 95.
        Assert.Equal(50 + 3 * 15, stats.MaxHP.ToIntClamped());

        stats.RemoveEffect(entry);
        stats.CalAllSpecialEffects(true);
        Assert.Equal(5, stats.GetStatsValue(StatsType.Strength));
        Assert.Equal(10, stats.GetStatsValue(StatsType.AttackPower));
        Assert.Empty(stats.ConditionStatsDict[StatsConditionType.Injured]);
        // Removing the entry and recalculating brings every value back, including 60 max HP.
        Assert.Equal(60, stats.MaxHP.ToIntClamped());

        var unit = new UnitStats();
        var modifier = new StatsModifier(StatsType.MaxHP, 1, ModifierType.MultiplySeperate);
        unit.SetStatsValue(StatsType.MaxHP, (SuperNumber)100);
        unit.ApplyStatsModifier(modifier);
        // A MultiplySeperate value of 1 doubles the stat, 100 to 200, and removing the modifier
        // gives back 100.
        Assert.Equal(200, unit.MaxHP.ToIntClamped());
        unit.RemoveStatsModifier(modifier);
        Assert.Equal(100, unit.MaxHP.ToIntClamped());
    }

    [Fact]
    public void WornGearRecomputesStatsAndTheCharacterRows()
    {
        ReturnToCity();
        // The character panel is switched on directly and stepped once so its rows fill, and View
        // finds the row even though the panel started inactive.
        View<UIFunctionPanel>(p => p.PanelType == UIPanelType.Character).gameObject.SetActive(true);
        EngineLoop.Step();
        var row = View<StatsEntryView>(r => r.StatsType == StatsType.Strength);
        int maxHp = PlayerStats.MaxHP.ToIntClamped();
        Assert.Equal("5", row.AttributeValueText.text);

        // Gloves of +10 Strength: 2 HP a point.
        var gloves = (Equipment)Items.GenerateItem(ItemId("LeatherGloves"), 1, 1);
        var strength = new StatsEntry(Talents.GetStatsModifierConfig(34));
        strength.StatsModifiers[0].Value = 10;
        // With the prefixes cleared, the only affix left is the Strength suffix set to 10 just
        // above.
        gloves.PrefixStats.Clear();
        gloves.SuffixStats = new List<StatsEntry> { strength };
        Items.EquipItem(gloves, (EquipmentSlot)Hero.EquippedInventory.Slots[(int)EquipmentSlotType.Gloves]);
        // 10 Strength at 2 HP per point adds 20 max HP, and the row now shows 5 + 10.
        Assert.Equal(maxHp + 20, PlayerStats.MaxHP.ToIntClamped());
        Assert.Equal("15", row.AttributeValueText.text);
    }

    [Fact]
    public void TwoSwordsAttackWithBothHandsUntilAShieldAndAgainAfterAStart()
    {
        Wear(EquipmentSlotType.Weapon, "IronSword");
        Wear(EquipmentSlotType.Offhand, "IronSword");
        var offHandSlot = View<SkillSlotView>(v => v.ViewType == SkillViewType.OffHand).gameObject;
        // Two swords make the off-hand slot view active.
        Assert.True(offHandSlot.activeSelf);
        // The hero's base attacks by hand, and its hits: more hits than main-hand attacks.
        int[] attacks = new int[2];
        int hits = 0;
        Game.RegisterEvent<BattleUnitAttackProgressModifyEvent>(e =>
        {
            // Progress 0 marks the start of an attack, and the off-hand flag sorts main-hand
            // attacks into index 0 and off-hand attacks into index 1.
            if (e.BattleUnit == Player && e.Progress == 0 && e.SkillInstance?.SkillType == SkillType.NormalAttack) attacks[e.SkillInstance.IsOffHandAttack ? 1 : 0]++;
        });
        Game.RegisterEvent<TakeDamageEvent>(e => hits += e.Caster == Player ? 1 : 0);
        EngineLoop.RunFor(10);
        Assert.True(attacks[1] > 0 && hits > attacks[0]);

        Wear(EquipmentSlotType.Offhand, "WoodenShield");
        // A shield in the off hand hides the slot view and clears the second base attack.
        Assert.False(offHandSlot.activeSelf);
        Assert.Null(Player.BaseAttackSkills[1]);

        Wear(EquipmentSlotType.Offhand, "IronSword");
        // The second sword is worn again and saved, and after Clear() the game is booted from the
        // same folder.
        Game.SendCommand(new SaveGameCommand());
        Clear();
        GameStart.Boot(SaveFolder);
        EngineLoop.Step();
        // One step after the boot, the second base attack is an off-hand attack again.
        Assert.True(Player.BaseAttackSkills[1].IsOffHandAttack);
    }

    static void Wear(EquipmentSlotType slot, string name) =>
        Items.EquipItem((Equipment)Items.GenerateItem(ItemId(name), 1, 1), (EquipmentSlot)Hero.EquippedInventory.Slots[(int)slot]);

    [Fact]
    public void FullBagLeavesTheDropOnTheField()
    {
        // Every bag slot holds an egg, so there is no room left.
        foreach (var slot in Hero.Inventory.Slots) slot.SetItem(Items.GenerateItem(ItemDB.Egg, 1, 1), 1);
        var sword = Items.GenerateItem(ItemId("IronSword"), 1, 1);
        Game.SendEvent(new DropItemEvent(sword, new Vector3(3, 0, 0)));
        EngineLoop.RunFor(1);
        var drop = View<DropItemView>(d => d.ItemInstance == sword);

        EngineLoop.Click(drop.gameObject);
        EngineLoop.Step();
        // A click with a full bag leaves the drop view alive (Unity's bool check) and the sword
        // out of the bag.
        Assert.True(drop);
        Assert.DoesNotContain(Hero.Inventory.Slots, s => s.Item == sword);

        // Emptying slot 7 lets the next click pick the sword up.
        Hero.Inventory.Slots[7].SetItem(null, 0);
        EngineLoop.Click(drop.gameObject);
        EngineLoop.Step();
        Assert.False(drop);
        // The view is now destroyed, and the sword sits in the freed slot 7.
        Assert.Same(sword, Hero.Inventory.Slots[7].Item);
    }

    [Fact]
    public void DropsCarryTheirLevelAffixesAndSkillStones()
    {
        var drops = new List<Item>();
        Game.RegisterEvent<DropItemEvent>(e => drops.Add(e.DropItem));
        // Ten level-20 boss drops are made, and First() below fails the test if they held no gear
        // or no stone.
        for (int i = 0; i < 10; i++) Game.SendCommand(new DropItemCommand(Vector3.zero, BattleUnitType.Boss, 20));

        // Gear of level 20: values grow by a tenth a level (x 2.9); normal quality draws one prefix and one suffix.
        var gear = drops.OfType<Equipment>().First();
        var config = (EquipmentConfigSO)Items.GetItemConfig(gear.ItemID);
        Assert.Equal(20, gear.ItemLevel);
        // 2.9 = 1 + 19 × 0.1, with level 1 as the base, compared to three decimal places.
        Assert.Equal(Row(gear.PrimaryStats).StandardValue * 2.9f, gear.PrimaryStats.StatsModifiers[0].Value, 3);
        Assert.Contains(Assert.Single(gear.PrefixStats).StatsID, config.PrefixStatsIDs);
        Assert.Contains(Assert.Single(gear.SuffixStats).StatsID, config.SuffixStatsIDs);

        // A level-20 skill stone is of level 3, the highest a level-20 hero may use.
        var stone = drops.OfType<SkillStone>().First();
        Assert.Equal(((SkillStoneConfigSO)Items.GetItemConfig(stone.ItemID)).SkillID, stone.skill.SkillID);
        Assert.Equal(3, stone.skill.Level);
        // A level-3 stone needs hero level 20.
        Assert.Equal(20, Items.GetSkillStoneLevelRequirement(stone.skill.Level));

        // Polishing rolls the affixes again and pays a stone and dust; refining raises the chosen one to its best roll.
        var craft = Game.GetModel<PlayerModel>().CraftInfo;
        // The craft state is filled as the craft screen does it: the gear's slot, a slot of two
        // magic stones, then 3 Dust1 with its type chosen by id.
        craft.ItemSlotIndex = Put(gear);
        int stoneSlot = Put(Items.GenerateItem(ItemDB.MagicStone, 1, 1), 2);
        Game.GetSystem<CraftSystem>().SetCraftMaterial(Hero.Inventory.Slots[stoneSlot]);
        Items.ModifySharedCurrency(SharedCurrencyType.Dust1, 3);
        Game.GetSystem<CraftSystem>().SetDust(ItemId("Dust1"));
        float suffix = gear.SuffixStats[0].StatsModifiers[0].Value;
        Game.SendCommand(new PolishItemCommand(Hero.Inventory.Slots[craft.ItemSlotIndex]));
        Assert.NotEqual(suffix, gear.SuffixStats[0].StatsModifiers[0].Value);
        // Polishing costs one magic stone (2 to 1) and one dust (3 to 2).
        Assert.Equal(1, Hero.Inventory.Slots[stoneSlot].Amount);
        Assert.Equal(2, Game.SendQuery(new SharedCurrencyAmountQuery(SharedCurrencyType.Dust1)));

        // The gear has one prefix and one suffix, so index 1 picks the suffix, which is read back
        // as SuffixStats[0].
        craft.StatsEntryIndex = 1;
        Game.SendCommand(new RefineItemCommand(Hero.Inventory.Slots[craft.ItemSlotIndex]));
        var best = Row(gear.SuffixStats[0]);
        // The best roll is StandardValue + StandardDiffValue, scaled by the same 2.9 for level 20.
        Assert.Equal((best.StandardValue + best.StandardDiffValue) * 2.9f, gear.SuffixStats[0].StatsModifiers[0].Value, 3);
        // Refining used up the last magic stone and emptied its slot.
        Assert.Null(Hero.Inventory.Slots[stoneSlot].Item);
    }

    [Fact]
    public void LevelUpsGiveTheCommonTreeItsPoints()
    {
        ReturnToCity();
        var levelUps = new List<DeployUnitType>();
        Game.RegisterEvent<LevelUpEvent>(e => levelUps.Add(e.DeployUnitType));
        var formula = new PlayerExpFormula();
        // The exp for levels 1, 2 and 3 plus one more point reaches level 4 with 1 exp left over.
        Game.SendCommand(new AddExpCommand(formula.CalculateExpForLevel(1) + formula.CalculateExpForLevel(2) + formula.CalculateExpForLevel(3) + 1));
        Assert.Equal(4, Game.SendQuery(new PlayerLevelQuery()));
        Assert.Equal(1, Hero.HeroLevel.CurExp);
        // One LevelUpEvent arrives per level gained, each for the player.
        Assert.Equal(new[] { DeployUnitType.Player, DeployUnitType.Player, DeployUnitType.Player }, levelUps);
        // Each of the three levels gave the common tree one point.
        Assert.Equal(3, Talents.GetSelectedPresetTree().TotalPoints);

        // The talent screen's working tree is read from the saved one; learning a node spends a point.
        Talents.RevertTalentTree(TalentTreeType.common);
        Talents.LearnTalent(10, TalentTreeType.common);
        // Learning node 10 spends one point and unlocks the node.
        Assert.Equal(1, Game.GetModel<PlayerModel>().TalentTree.TotalPointsUsed);
        Assert.True(Game.GetModel<PlayerModel>().TalentTree.IsNodeUnlocked(10));

        // The pet formula asks 500 exp for level 2.
        Assert.Equal(500, new PetExpFormula().CalculateExpForLevel(2));
        var starLevel = new Level(new StarMapExpFormula());
        starLevel.AddExp(3);
        // A new star-map level given 3 exp reads level 4.
        Assert.Equal(4, starLevel.CurLevel);
    }

    [Fact]
    public void StoryProgress()
    {
        var events = new List<string>();
        Game.RegisterEvent<ChapterModifyEvent>(e => events.Add("chapter" + e.Chapter));
        Game.RegisterEvent<StageModifyEvent>(e => events.Add("stage" + e.Stage));
        // The stage is set first, then the chapter: the chapter change resets the stage to 0, so
        // the events arrive as stage4, stage0, chapter3.
        Game.SendCommand(new SetStoryStageCommand(4));
        Game.SendCommand(new SetStoryChapterCommand(3));
        Assert.Equal(3, Stats.StoryModeInfo.CurrentStoryChapter);
        Assert.Equal(0, Stats.StoryModeInfo.CurrentStoryStage);
        Assert.Equal(new[] { "stage4", "stage0", "chapter3" }, events);
    }

    [Fact]
    public void DifficultyAndTicket()
    {
        Game.SendCommand(new PickDifficultyCommand(Difficulty.Hard));
        // The picked difficulty is stored both on the hero and as the world difficulty.
        Assert.Equal(Difficulty.Hard, Hero.SelectedDifficulty);
        Assert.Equal(Difficulty.Hard, Game.GetModel<PlayerModel>().WorldDifficulty);

        // GenerateItem's third argument becomes the ticket's EnemyLevel, here 12 and 20.
        var ticket = (MassarceTicket)Items.GenerateItem(ItemDB.MassarceTicket, 1, 12);
        int first = Put(ticket);
        int second = Put(Items.GenerateItem(ItemDB.MassarceTicket, 1, 20));
        var player = Game.GetModel<PlayerModel>();
        Game.SendCommand(new SetMassarceTicketCommand(first));
        Assert.Equal(12, player.MassarceModeInfo.MassarceTicket.EnemyLevel);
        // The model keeps its own ticket instance and not the bag's, and the bag slot is locked.
        Assert.NotSame(ticket, player.MassarceModeInfo.MassarceTicket);
        Assert.True(Hero.Inventory.Slots[first].IsLocked);
        Game.SendCommand(new SetMassarceTicketCommand(second));
        // Choosing another ticket unlocks the first slot and locks the new one.
        Assert.False(Hero.Inventory.Slots[first].IsLocked);
        Assert.True(Hero.Inventory.Slots[second].IsLocked);
        // An index of -1 clears the ticket and unlocks its slot.
        Game.SendCommand(new SetMassarceTicketCommand(-1));
        Assert.Null(player.MassarceModeInfo.MassarceTicket);
        Assert.False(Hero.Inventory.Slots[second].IsLocked);
    }

    [Fact]
    public void RealmRewardTextNamesTheCareerLevelOnce()
    {
        // The locale is set to English so the reward string is compared in English.
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        Assert.Equal("Unlocks Career level 1\nFirst career points: 4",
            Talents.GetSecretRealmTalentRewardsString(SharedCurrencyType.SecretRealmStone1));
    }

    [Fact]
    public void GuildEntries()
    {
        var unlocked = new List<GuildEntryUnlockType>();
        Game.RegisterEvent<GuildEntryUnlockEvent>(e => unlocked.Add(e.Type));
        // Every GuildEntryUnlockType is sent in turn.
        foreach (GuildEntryUnlockType type in Enum.GetValues(typeof(GuildEntryUnlockType)))
        {
            Game.SendCommand(new GuildEntryUnlockCommand(type));
        }
        var info = Game.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo;
        Assert.True(info.UnlockItemFilter && info.UnlockPetExpedition && info.UnlockStarMap && info.UnlockAutoUsePotions);
        // The four flags are set, and four unlock events arrive.
        Assert.Equal(4, unlocked.Count);
        // The star map also gains node 2004 in its unlocked list.
        Assert.Contains(2004, Game.GetModel<GameCoreModel>().GameSaveData.StarMap.UnlockedNodeIDs);
    }

    [Fact]
    public void QuestPaysOnlyWhenComplete()
    {
        var quest = new Quest { QuestType = QuestType.CompleteAdventure, RequiredProgress = 1, QualityType = QualityType.Epic,
            RewardItems = new[] { Items.GenerateItem(ItemDB.MagicStone, 1, 1) }, RewardItemAmounts = new[] { 3 } };
        Hero.TrackQuests[0] = quest;
        // At zero progress the command changes nothing, and the quest stays tracked.
        Game.SendCommand(new CompleteQuestCommand(0));
        Assert.Same(quest, Hero.TrackQuests[0]);
        Game.GetSystem<QuestSystem>().UpdateQuestProgress(QuestType.CompleteAdventure);
        // After one update the quest is complete: its slot is cleared and 3 magic stones arrive as
        // craft materials.
        Game.SendCommand(new CompleteQuestCommand(0));
        Assert.Null(Hero.TrackQuests[0]);
        Assert.Equal(3, Game.SendQuery(new CraftMaterialsQuery())[ItemDB.MagicStone]);
    }

    [Fact]
    public void NewHeroMissionCompletesAndPaysOnce()
    {
        // Story stage 1-4: four won story battles; the rewards CompleteMissionCommand makes ready.
        Mission mission = Hero.CurrentMission;
        Assert.Equal(MissionEnum.StoryStage14, mission.MissionEnum);
        Assert.Equal(QuestType.CompleteStory, mission.QuestType);
        Assert.Equal(4, mission.RequiredProgress);
        Assert.Equal(new[] { ItemDB.SupportGem, ItemDB.Egg, ItemDB.MassarceTicket }, mission.RewardItemIds);
        // Three wins out of the four needed, so the command leaves the mission in place and pays
        // nothing.
        for (int i = 0; i < 3; i++) Game.SendEvent(new BattleFinishedEvent(true));
        Game.SendCommand(new CompleteMissionCommand());
        Assert.Same(mission, Hero.CurrentMission);
        Assert.Equal(0, Hero.Inventory.ItemCount);

        Game.SendEvent(new BattleFinishedEvent(true));
        Assert.True(mission.IsMissionComplete);
        Game.SendCommand(new CompleteMissionCommand());
        // The fourth win completes the mission, and sending the command twice pays only once: the
        // bag holds exactly 3 items and the mission has moved on to MaxMission.
        Game.SendCommand(new CompleteMissionCommand());
        Assert.Equal(MissionEnum.MaxMission, Hero.CurrentMission.MissionEnum);
        Assert.Equal(3, Hero.Inventory.ItemCount);
        Assert.Equal(SupportGemDB.AutoClickSup, Hero.Inventory.Slots.Select(s => s.Item).OfType<SupportGem>().Single().SupportGemID);
        var egg = Hero.Inventory.Slots.Select(s => s.Item).OfType<Egg>().Single();
        // The egg arrives ready to hatch, with CurrentHatch equal to HatchThreshold.
        Assert.Equal(egg.HatchThreshold, egg.CurrentHatch);
        Assert.Equal(10, Hero.Inventory.Slots.Select(s => s.Item).OfType<MassarceTicket>().Single().EnemyLevel);
    }

    [Fact]
    public void Queries()
    {
        Items.ModifySharedCurrency(SharedCurrencyType.Dust3, 7);
        // Dust3 sits at index 2 of the dust amounts.
        Assert.Equal(7, Game.SendQuery(new DustMaterialsAmountQuery())[2]);
        // Deploy slot 4 holds the player, while slot 2 holds nobody.
        Assert.Equal(DeployUnitType.Player, Game.SendQuery(new DeployUnitTypeQuery(4)));
        Assert.Equal(DeployUnitType.None, Game.SendQuery(new DeployUnitTypeQuery(2)));
    }
}
