/*
 * Defines the serializable data a save holds: filter rules, unlock flags, settings, expedition
 * rewards, the whole-game GameSaveData with fifty HeroSaveData slots, transmog keys, and cloak,
 * material and egg items. Constructors set the starting state of a new game or item. Fields marked
 * OptionalField may be absent from older serialized data without breaking deserialization. Most of
 * the logic sits in Cloak, where experience is capped per challenge mode, spent by Upgrade to
 * raise level and tier, and unlocks stat picks and equipment devouring at set levels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using Random = UnityEngine.Random;

[Serializable]
public struct FilterRule
{
    public bool Enabled;
    public RuleItemType ItemType;
    public int Quality;
    public int Tier;
    /// <summary>
    /// OptionalField lets data serialized before these fields existed still load, leaving them at
    /// their type defaults.
    /// </summary>
    [OptionalField]
    public int[] AffixFilterIds;
    [OptionalField]
    public FilterRuleCategory Category;
    [OptionalField]
    public int SubType;

    /// <summary>
    /// Structs here have no field initializers, so only rules built through this constructor get
    /// the two-slot affix array. default(FilterRule) leaves AffixFilterIds null.
    /// </summary>
    public FilterRule(RuleItemType itemType)
    {
        Enabled = true;
        ItemType = itemType;
        Quality = 0;
        Tier = 0;
        AffixFilterIds = new int[] { -1, -1};
        Category = FilterRuleCategory.Weapon;
        SubType = 0;
    }
}

[Serializable]
public struct GameUnlockInfo
{
    public int UnlockedStoryChapter;
    public int UnlockedStoryStage;
    public int UnlockedExtraRepositoryCount;
    public bool UnlockItemFilter;
    public bool UnlockPetExpedition;
    public bool UnlockStarMap;
    public bool UnlockAutoUsePotions;

    /// <summary>
    /// Every parameter has a default, so a save built with new GameUnlockInfo() starts with nothing
    /// unlocked and zero chapters, stages and extra slots.
    /// </summary>
    public GameUnlockInfo(int unlockedStoryChapter = 0, int unlockedStoryStage = 0, int unlockedExtraRepositoryCount = 0, bool unlockItemFilter = false, 
        bool unlockPetExpedition = false, bool unlockStarMap = false, bool unlockAutoUsePotions = false)
    {
        UnlockedStoryChapter = unlockedStoryChapter;
        UnlockedStoryStage = unlockedStoryStage;
        UnlockedExtraRepositoryCount = unlockedExtraRepositoryCount;
        UnlockItemFilter = unlockItemFilter;
        UnlockPetExpedition = unlockPetExpedition;
        UnlockStarMap = unlockStarMap;
        UnlockAutoUsePotions = unlockAutoUsePotions;
    }
    
}

[Serializable]
public struct GameSettings
{
    public int MusicVolume;
    public int SfxVolume;
    public bool IsCameraShakeDisabled;
    public int SelectedLocale;
    public bool IsHideHealNum;
    public bool IsHideNorAtkNum;
    public bool IsHideCritNum;
    public SuperNumberShowType SuperNumberShowType;
    public bool IsBlockVFX;
    public bool IsHideTier;
    public bool ShowNiceStatsTip;
    

    public GameSettings(int musicVolume, int sfxVolume, bool isCameraShakeDisabled, int selectedLocale, bool isHideHealNum, bool isHideNorAtkNum, bool isHideCritNum)
    {
        this.MusicVolume = musicVolume;
        this.SfxVolume = sfxVolume;
        this.IsCameraShakeDisabled = isCameraShakeDisabled;
        this.SelectedLocale = selectedLocale;
        this.IsHideHealNum = isHideHealNum;
        this.IsHideNorAtkNum = isHideNorAtkNum;
        this.IsHideCritNum = isHideCritNum;
        this.SuperNumberShowType = SuperNumberShowType.English;
        this.IsBlockVFX = false;
        this.IsHideTier = false;
        this.ShowNiceStatsTip = false;
    }
}

[Serializable]
public struct PetExpeditionReward
{
    public Item Item;
    public int Amount;
    public PetExpeditionReward(Item item, int amount)
    {
        Item = item;
        Amount = amount;
    }
}

[Serializable]
public class GameSaveData
{
    public string version;
    public HeroSaveData[] HeroSaveDatas;
    public Inventory Chest; //仓库
    public Inventory PetExpeditionInventory;
    public List<PetExpeditionReward> PetExpeditionRewards;
    public GameUnlockInfo GameUnlockInfo;
    public Dictionary<EquipmentType, List<int>> UnlockedLegengGuideItemTypeIdsDict;
    public bool MissionCompleted;
    public bool[] IsTutorialUsed;
    [OptionalField]
    public GuidanceProgress Guidance;
    public Dictionary<SharedCurrencyType, int> SharedCurrencyDict;
    public GameSettings Settings;
    public StarMapTree StarMap;
    public DateTime LastSaveTime;
    public int UnlockedPetExpeditionSlotAmount;

    // 离线时间分钟数 (存档时使用)
    public int OfflineMinutes;
    
    // 宠物探险活跃状态
    [OptionalField]
    public bool IsPetExpeditionActive;

    // 宠物探险最后奖励结算时间
    [OptionalField]
    public DateTime PetExpeditionLastRewardTime;

    // 矿石仓库
    public Inventory StoneRepository;

    // 宝石仓库
    [OptionalField]
    public Inventory GemRepository;

    // 已解锁外观
    public Dictionary<EquipmentType, HashSet<EquipTransmogInfo>> UnlockedTransmogDict;
    
    
    /// <summary>
    /// Builds the state of a brand-new save. HeroSaveDatas gets 50 null slots, and GemRepository,
    /// Guidance, LastSaveTime and UnlockedPetExpeditionSlotAmount stay at their type defaults.
    /// </summary>
    public GameSaveData()
    {
        version = Application.version;
        Settings = new GameSettings(30, 100, false, 0, false, false, false);
        HeroSaveDatas = new HeroSaveData[50];
        Chest = new Inventory(640, InventoryType.Repository);
        PetExpeditionInventory = new Inventory(5, InventoryType.PetExpedition);
        PetExpeditionRewards = new List<PetExpeditionReward>();
        GameUnlockInfo = new GameUnlockInfo();
        UnlockedLegengGuideItemTypeIdsDict = new Dictionary<EquipmentType, List<int>>();
        // Casts every integer from HeadWear to Lure inclusive, so any value in that numeric range
        // gets an empty list, whether or not the enum names it.
        for (int i = (int)EquipmentType.HeadWear; i <= (int)EquipmentType.Lure; i++)
        {
            UnlockedLegengGuideItemTypeIdsDict[(EquipmentType)i] = new List<int>();
        }
        IsTutorialUsed = new bool[14];
        SharedCurrencyDict = new Dictionary<SharedCurrencyType, int>{{SharedCurrencyType.Gold, 0}};
        StarMap = new StarMapTree(0);
        MissionCompleted = false;
        OfflineMinutes = 0;
        IsPetExpeditionActive = false;
        // new DateTime() is the default DateTime value, the same as an unassigned field.
        PetExpeditionLastRewardTime = new DateTime();
        StoneRepository = new Inventory(24, InventoryType.StoneRepository);
        UnlockedTransmogDict = new Dictionary<EquipmentType, HashSet<EquipTransmogInfo>>();
        // Starts at None rather than HeadWear, so this dictionary also covers None and any values
        // before HeadWear. Every type gets an ItemID -1 entry, and types numbered after SoulArmor
        // get a second one with ItemID -2.
        for (int i = (int)EquipmentType.None; i <= (int)EquipmentType.Lure; i++)
        {
            UnlockedTransmogDict[(EquipmentType)i] = new HashSet<EquipTransmogInfo>{new EquipTransmogInfo {ItemID = -1, IsEnhance = false}};
            if(i > (int)EquipmentType.SoulArmor)
                UnlockedTransmogDict[(EquipmentType)i].Add(new EquipTransmogInfo {ItemID = -2, IsEnhance = false});
        }
    }

    /// <summary>
    /// Reading an unknown currency inserts it with 0, so this getter changes the dictionary and
    /// later reads will see the key.
    /// </summary>
    public int GetSharedCurrency(SharedCurrencyType type)
    {
        if (!SharedCurrencyDict.ContainsKey(type))
        {
            SharedCurrencyDict.Add(type, 0);
        }
        return SharedCurrencyDict[type];
    }
}

[Serializable]
public struct EquipTransmogInfo
{
    public int ItemID;
    public bool IsEnhance;

    /// <summary>
    /// Value equality on both fields makes separately built entries with the same ItemID and
    /// IsEnhance count as one in a HashSet. Adding another -1 entry to a set that already holds one
    /// changes nothing.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (!(obj is EquipTransmogInfo other))
        {
            return false;
        }
        return ItemID == other.ItemID && IsEnhance == other.IsEnhance;
    }

    public override int GetHashCode()
    {
        // Int32.GetHashCode returns the value itself, so the hash is ItemID XOR 0 or 1. For
        // example, (5, true) and (4, false) both hash to 4. That only shares a bucket, since
        // Equals still tells them apart.
        int enhanceValue = IsEnhance ? 1 : 0;
        return ItemID.GetHashCode() ^ enhanceValue.GetHashCode();
    }
}

[Serializable]
public class HeroSaveData
{
    //********** Player ***********
    public PlayerSpec Career;
    public TalentTree TalentTree;

    public Inventory EquippedInventory;
    public Inventory Inventory;
    public int[] SkillCastSequence; // 玩家技能施放序列
    public SkillInstance BaseMainHandSkill; // 职业基础攻击技能实例
    public SkillInstance BaseClickSkill; // 职业基础点击技能实例
    public Inventory SkillInventory; // 技能栏
    public CareerTalentTree LevelOneCareerTalentTree; // 一职树
    public List<SkillInstance> ActiveSoulSkills; // 回响技能生效列表
    public Level HeroLevel;
    public Inventory PotionInventory; // 药剂栏
    public Inventory PetDeployInventory; // 伙伴上场列表
    public int[] DeployPositions; // 伙伴跟随位置
    public Quest[] TrackQuests; // 追踪任务
    public IdleOptionInfo IdleOptionInfo; // 挂机设置参数
    public Difficulty SelectedDifficulty; // 选择挂机怪物的难度
    public Inventory ShopItems; // 商店商品
    
    [OptionalField]
    public List<BuybackEntry> BuybackItems; // 已出售物品
    
    public Quest[] AvailableQuests; // 可获得的任务
    public Mission CurrentMission; // 当前挑战任务
    public bool[] UnlockedChallengeTypes; // 已解锁挑战玩法
    public bool[] UnlockedFunctionTypes; // 已解锁的功能
    public int UnlockedAbyssFloor; // 已解锁深渊楼层
    public int SelectedAbyssFloor; // 挑战的深渊楼层
    public bool[] UnlockedDifficultyLevels; // 已解锁秘境难度等级
    public int UnlockedMaxSecretRealmLevel; // 已解锁最大秘境等级
    public CareerTalentTree LevelTwoCareerTalentTree; // 二职树
    public int AcquiredSoulPoints; // 获取的回响点
    public Dictionary<int, BossDiffGrad> BossMaxLevel; // Boss最大秘境等级,0为虚空降临
    public AdventrueModeSaveInfo AdventrueModeSaveInfo; // 冒险模式存档
    public int ExtraTalentPoints; // 额外天赋点
    public Inventory PetShopEggs; // 蛋商店盘口
    public Inventory MergedEgg; // 融合蛋盘口
    public string PlayerName; // 玩家昵称
    public bool IsSeason; // 赛季模式
    public Dictionary<PlayerPartType, int> PlayerPartDict; // 玩家形象
    public int UnlockedExtraInventoryCount; // 解锁的额外背包栏数量
    public List<PresetTalent> PresetTalents; // 预设天赋树
    public int SelectPresetTreeIndex; // 使用的预设天赋树下标
    public int UnlockedDemonAbyssFloor; // 已解锁恶魔深渊楼层
    public int SelectedDemonAbyssFloor; // 挑战的恶魔深渊楼层
    public Dictionary<EquipmentSlotType, EquipTransmogInfo> EquipTransmogDict; // 模板选择 
    
    /// <summary>
    /// Sets up a fresh hero for the given class. The career is stored and also used to build the
    /// first preset talent tree.
    /// </summary>
    public HeroSaveData(PlayerSpec career, string playerName, bool isSeason, Dictionary<PlayerPartType, int> playerPartDict)
    {
        Career = career;
        EquippedInventory = new Inventory(13, InventoryType.Equipment);
        Inventory = new Inventory(250, InventoryType.Inventory);
        SkillCastSequence = new[] { -1, -1, -1, -1, -1, -1};
        SkillInventory = new Inventory(10, InventoryType.SkillEquip);
        BaseMainHandSkill = new SkillInstance(SkillDB.BaseAttack, 1, SkillType.NormalAttack, false);
        BaseMainHandSkill.SetSupportGemInventoryIdx(true);
        BaseClickSkill = new SkillInstance(SkillDB.ClickAttack, 1, SkillType.ClickAttack, false);
        LevelOneCareerTalentTree = new CareerTalentTree();
        ActiveSoulSkills = new List<SkillInstance>();
        HeroLevel = new Level(new PlayerExpFormula());
        PotionInventory = new Inventory(2, InventoryType.Potion);
        PetDeployInventory = new Inventory(3, InventoryType.PetBattle);
        // Holds three leading -1 entries and a final 4, one more entry than the three pet deploy
        // slots.
        DeployPositions = new[] {-1, -1, -1, 4};
        TrackQuests = new Quest[3];
        IdleOptionInfo = new IdleOptionInfo
        {
            ItemOperationType = ItemOperationType.None,
            FilterRules = new List<FilterRule>(),
            ShowAdvancedFilter = false,
            ItemFilterRules = new List<ItemFilterRule>(),
            StoneLevelFilters = new int[3],
            StoneTypeFilters = new bool[3],
            MaterialFilters = new bool[12],
            ApplyFilterRules = false,
            HPUseThrehold = 30,
            MPUseThrehold = 30
        }; 
        // The filter arrays are filled after the initializer runs: stone levels at 0, and all
        // three stone types and all twelve material filters set to true.
        Array.Fill(IdleOptionInfo.StoneLevelFilters, 0);
        Array.Fill(IdleOptionInfo.StoneTypeFilters, true);
        Array.Fill(IdleOptionInfo.MaterialFilters, true);

        SelectedDifficulty = Difficulty.Easy;
        ShopItems = new Inventory(21, InventoryType.Shop);
        AvailableQuests = new Quest[3];
        CurrentMission = Mission.Of(MissionEnum.StoryStage14);
        // Only the first challenge type, the last of nine function types and the first two of five
        // difficulty levels start unlocked.
        UnlockedChallengeTypes = new bool[7];
        UnlockedChallengeTypes[0] = true;
        UnlockedFunctionTypes = new bool[9];
        UnlockedFunctionTypes[8] = true;
        UnlockedAbyssFloor = 1;
        SelectedAbyssFloor = 1;
        UnlockedDifficultyLevels = new bool[5]{true, true, false, false, false};
        LevelTwoCareerTalentTree = new CareerTalentTree();
        BossMaxLevel = new Dictionary<int, BossDiffGrad>();
        AdventrueModeSaveInfo = new AdventrueModeSaveInfo
        {
            AdventureMonsterAmount = AdventureMonsterAmountType.Few,
            WaveInterval = 10f,
            IsSpawnImmediate = false,
            AdventureMonsterLevel = AdventureMonsterLevelType.Normal
        };
        ExtraTalentPoints = 0;
        PetShopEggs = new Inventory(3, InventoryType.PetShop);
        MergedEgg = new Inventory(1, InventoryType.MergedEgg);
        PlayerName = playerName;
        IsSeason = isSeason;
        // Copies the caller's dictionary, so later changes to either one do not affect the other.
        PlayerPartDict = new Dictionary<PlayerPartType, int>(playerPartDict);
        UnlockedExtraInventoryCount = 0;
        PresetTalents = new List<PresetTalent>{new PresetTalent
        {
            // The localized name is resolved once here and stored as a plain string. It follows
            // the locale active at creation, not later changes.
            TreeName = new UnityEngine.Localization.LocalizedString { TableReference = "GameInfoTable", TableEntryReference = "UnknownTree" }.GetLocalizedString(),
            TalentTree = new TalentTree(career)
        }};
        SelectPresetTreeIndex = 0;
        UnlockedDemonAbyssFloor = 1;
        SelectedDemonAbyssFloor = 1;
        EquipTransmogDict = new Dictionary<EquipmentSlotType, EquipTransmogInfo>();
        // Keys slots 0 to 11 by casting integers, so EquipmentSlotType values above 11 get no
        // default entry.
        for (int i = 0; i < 12; i++)
        {
            EquipTransmogDict[(EquipmentSlotType)i] = new EquipTransmogInfo { ItemID = -1, IsEnhance = false };
        }
    }
}

[Serializable]
public class Cloak : Equipment
{
    public int Exp;
    public int Level;
    public List<StatsEntry> StatsToSelect;
    /// <summary>
    /// Cost to go from level n to n+1 sits at index n-1. Exp counts only progress inside the
    /// current level, because Upgrade subtracts each cost. Levels 1–2 cost 2,000,000 in total,
    /// levels 1–5 cost 43,000,000, and all seven cost 163,000,000.
    /// </summary>
    private int[] RequiredExp = {500000, 1500000, 4000000, 12000000, 25000000, 40000000, 80000000};
    public Cloak(EquipmentConfigSO equipmentConfig)
    {
        Exp = 0;
        Level = 1;
        ItemID = equipmentConfig.ItemID;
        ItemName = equipmentConfig.ItemName;
        EquipmentType = equipmentConfig.EquipmentType;
        SetQuality(QualityType.Normal);
        StatsToSelect = new List<StatsEntry>();
    }

    /// <summary>
    /// Adds a fifth of the raw amount, rounded, so 1000 becomes 200. Exp is capped at the cost of
    /// every level the mode may still reach from the current one, so it can hold more than one
    /// level's worth.
    /// </summary>
    public void AddExp(int addedExp, ChallengeType challengeType)
    {
        if (addedExp <= 0) return;
        int totalExp = 0;
        addedExp = Mathf.RoundToInt(addedExp * 0.2f);
        // Demonic Abyss covers every level up to 7 and adds 800,000,000 on top. At level 1 the cap
        // is 163,000,000 + 800,000,000 = 963,000,000, which is below int.MaxValue.
        if (challengeType == ChallengeType.DemonicAbyss)
        {
            for (int i = Level; i < 8; i++)
            {
                totalExp += RequiredExp[i - 1];
            }
            totalExp += 800000000;
            if (Exp < totalExp)
            {
                // Adding as long keeps Exp + addedExp from overflowing before Math.Min. The result
                // fits an int because totalExp does.
                Exp = (int)Math.Min((long)Exp + addedExp, totalExp);
            }
        }
        else if (challengeType == ChallengeType.Abyss)
        {
            // Abyss experience stops at level 6. At level 1 its cap is the cost of levels 1 to 5,
            // which is 43,000,000.
            if (Level >= 6) return;
            for (int i = Level; i < 6; i++)
            {
                totalExp += RequiredExp[i - 1];
            }
            if (Exp < totalExp)
            {
                Exp = (int)Math.Min((long)Exp + addedExp, totalExp);
            }
        }
        else
        {
            // Any other mode feeds only levels 1 and 2. At level 1 its cap is 2,000,000, the same
            // threshold GetExpSource uses.
            if (Level >= 3) return;
            for (int i = Level; i < 3; i++)
            {
                totalExp += RequiredExp[i - 1];
            }
            if (Exp < totalExp)
            {
                Exp = (int)Math.Min((long)Exp + addedExp, totalExp);
            }
        }
    }

    /// <summary>
    /// Up to level 6, a stat can be picked when the level cost is met or choices are already
    /// waiting. At level 7 it also needs a free suffix slot below maxSuffixCount.
    /// </summary>
    public bool CanGetNewStats(int maxSuffixCount)
    {
        if (Level <= 6)
        {
            return Exp >= GetRequiredExp() || StatsToSelect.Count != 0;
        }
        return Exp >= GetRequiredExp() && SuffixStats.Count < maxSuffixCount;
    }
    
    /// <summary>
    /// Devouring opens only at level 6 or higher, with the level cost met, two prefixes and at
    /// least three suffixes.
    /// </summary>
    public bool CanDevourEquipment()
    {
        return Level >= 6 && Exp >= GetRequiredExp() && PrefixStats.Count == 2 && SuffixStats.Count >= 3;
    }

    public int GetMaxSuffixCount()
    {
        // A suffix with the EatLegendItem effect raises the suffix cap from 4 to 5, which adds a
        // second devour slot.
        return SuffixStats.Exists((s => (s.SpecialEffect == SpecialEffectType.EatLegendItem)))? 5 : 4;
    }

    public bool CanDevourEquipment(int index)
    {
        // The index counts devour slots after the first three suffixes, and may point one past the
        // current count so it can append. With 3 suffixes and a cap of 5, index 0 passes, while
        // index 1 fails until a fourth suffix exists.
        return CanDevourEquipment() && index >= 0 && index < GetMaxSuffixCount() - 3 && index <= SuffixStats.Count - 3;
    }

    public void DevourEquipment(int devourIndex, StatsEntry statsEntry)
    {
        if (!CanDevourEquipment(devourIndex) || statsEntry == null) return;
        // Shifts to the real suffix position. An occupied slot is overwritten, and the next free
        // one is appended.
        devourIndex += 3;
        if (devourIndex < SuffixStats.Count)
        {
            SuffixStats[devourIndex] = new StatsEntry(statsEntry);
        }
        else
        {
            SuffixStats.Add(new StatsEntry(statsEntry));
        }
    }
    public int GetRequiredExp()
    {
        // Valid only while Level is 1 to 7.
        return RequiredExp[Level - 1];
    }

    public bool AddNewStats(int statsIndex)
    {
        // The last condition groups as PrefixStats.Count >= 2 && SuffixStats.Count >= 3, since &&
        // binds tighter than ||. It rejects only when both are full. Exp is checked here but not
        // spent.
        if (statsIndex < 0 || statsIndex >= StatsToSelect.Count || Exp < GetRequiredExp() || PrefixStats.Count >= 2 && SuffixStats.Count >= 3)
            return false;
            //添加前缀
        if (GetPrefixStatsEntries().Count < 2)
        {
            // Fills the two prefix slots first, then suffixes.
            GetPrefixStatsEntries().Add(StatsToSelect[statsIndex]);
        }
        else
        {
            GetSuffixStatsEntries().Add(StatsToSelect[statsIndex]);
        }
        // Clearing drops the other offered choices, so the next pick needs a new list.
        StatsToSelect.Clear();
        return true;
    }

    public void Upgrade()
    {
        // Spends the current level's cost before raising the level and makes no Exp check of its
        // own. At level 7 the level stays, but RequiredExp[6] is still deducted on every call.
        Exp -= GetRequiredExp();
        if (Level < 7)
        {
            Level++;
        }
        // Item id and quality change on reaching level 3 (Rare), 6 (Epic) and 7 (Legend). The
        // Legend check keeps repeated level-7 upgrades from advancing the id again.
        if (Level == 3)
        {
            ItemID = GetNextStageId(ItemID);
            SetQuality(QualityType.Rare);
        }
        if (Level == 6)
        {
            ItemID = GetNextStageId(ItemID);
            SetQuality(QualityType.Epic);
        }
        if (Level == 7 && GetQuality() != QualityType.Legend)
        {
            ItemID = GetNextStageId(ItemID);
            SetQuality(QualityType.Legend);
        }
    }

    /// <summary>
    /// The two named cloak lines map tier by tier through ItemDB. Any other id advances to id + 1.
    /// </summary>
    private static int GetNextStageId(int id)
    {
        if (id == ItemDB.WandererCloak)
        {
            return ItemDB.WandererCloakTier2;
        }
        if (id == ItemDB.WandererCloakTier2)
        {
            return ItemDB.WandererCloakTier3;
        }
        if (id == ItemDB.WandererCloakTier3)
        {
            return ItemDB.WandererCloakTier4;
        }
        if (id == ItemDB.ApprenticeCloak)
        {
            return ItemDB.ApprenticeCloakTier2;
        }
        if (id == ItemDB.ApprenticeCloakTier2)
        {
            return ItemDB.ApprenticeCloakTier3;
        }
        if (id == ItemDB.ApprenticeCloakTier3)
        {
            return ItemDB.ApprenticeCloakTier4;
        }
        return id + 1;
    }

    public string GetExpSource()
    {
        // Rebuilds lifetime experience by adding the cost of every level already passed. Level 3
        // with Exp 100,000 gives 500,000 + 1,500,000 + 100,000 = 2,100,000, which returns
        // FromAbyssAndDemonAbyss.
        int totalExp = Exp;
        for (int i = 1; i < Level; i++)
        {
            totalExp += RequiredExp[i - 1];
        }
        // These thresholds equal the level-1 caps in AddExp: 2,000,000 for other modes and
        // 43,000,000 for Abyss.
        if (totalExp < 2000000)
        {
            return "FromAnyMode";
        }
        if (totalExp < 43000000)
        {
            return "FromAbyssAndDemonAbyss";
        }
        return "FromDemonAbyss";
    }
    
}

[Serializable]
public class CraftMaterial : Item
{
    public CraftMaterial(ItemConfigSO itemConfig)
    {
        ItemID = itemConfig.ItemID;
        ItemName = itemConfig.ItemName;
        // Price is fixed at 1, not read from the config.
        Price = 1;
    }
}

[Serializable]
public class Egg : Item, IHasQuality, IHasPrefix, IHasSuffix
{
    //********** Equipment ***********
    public List<StatsEntry> EggPrefixStats;
    public List<StatsEntry> EggSuffixStats;
    public PetProperty[] PetProperties;
    public int[] PetStatsGrowthLevels;
    public int HatchThreshold; // 孵化条件
    public int CurrentHatch;
    public QualityType EggQuality;
    [OptionalField]
    public int[] MergedParentPetIds; // 融合蛋父宠物 ID 片段
    [OptionalField]
    public PetMergeMaterialSelection[] MergeMaterialSelections; // 融合蛋当前材料选择结果
    [OptionalField]
    public bool HasMergedPassiveBuff; // 融合蛋是否随机到珍兽被动
    [OptionalField]
    public int MergedPassiveBuffID; // 融合蛋随机到的珍兽被动 ID

    public Egg(ItemConfigSO itemConfig)
    {
        ItemID = itemConfig.ItemID;
        ItemName = itemConfig.ItemName;
        Price = 1;
        // Unity's integer Random.Range excludes the maximum, so the hatch threshold falls between
        // 50 and 99.
        HatchThreshold = Random.Range(50, 100);
        CurrentHatch = 0;
        PetStatsGrowthLevels = new int[6];
        EggQuality = QualityType.Normal;
        EggPrefixStats = new List<StatsEntry>();
        EggSuffixStats = new List<StatsEntry>();
        // Eggs built here get empty merge arrays and a passive id of -1. Data deserialized without
        // these OptionalField members leaves the arrays null and the id 0.
        MergedParentPetIds = Array.Empty<int>();
        MergeMaterialSelections = Array.Empty<PetMergeMaterialSelection>();
        HasMergedPassiveBuff = false;
        MergedPassiveBuffID = -1;
    }
    /// <summary>
    /// The quality and stat interfaces are served from the egg's own fields, and the lists are
    /// returned themselves, so callers edit them in place.
    /// </summary>
    public QualityType GetQuality()
    {
        return EggQuality;
    }

    public void SetQuality(QualityType quality)
    {
        EggQuality = quality;
    }

    public List<StatsEntry> GetPrefixStatsEntries()
    {
        return EggPrefixStats;
    }
    public List<StatsEntry> GetSuffixStatsEntries()
    {
        return EggSuffixStats;
    }
}
