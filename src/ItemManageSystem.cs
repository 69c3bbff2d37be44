using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Items of the selected hero: inventories, shared currencies, generating items from ItemDB, equipping gear and
/// the equipment-derived checks the battle asks for.
/// </summary>
public class ItemManageSystem : AbstractSystem
{
    private PlayerModel _PlayerModel;
    private GameCoreModel _GameCoreModel;

    protected override void OnInit()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
    }

    private HeroSaveData Hero => _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

    #region Currency

    /// <summary>
    /// Changes a shared currency; Experience goes to the hero's Level instead and may level it up.
    /// The two flags choose the UI feedback the screens give for the change.
    /// </summary>
    public void ModifySharedCurrency(SharedCurrencyType type, int amount, bool isShowTip = false, bool isRecord = false)
    {
        if (type == SharedCurrencyType.Experience)
        {
            Hero.HeroLevel.AddExp(amount);
            return;
        }
        var saveData = _GameCoreModel.GameSaveData;
        saveData.SharedCurrencyDict[type] = saveData.GetSharedCurrency(type) + amount;
    }

    #endregion

    #region Inventories and items

    /// <summary> Each type has one inventory; the index is kept for callers that pass a page. </summary>
    public Inventory GetInventory(InventoryType type, int idx = 0)
    {
        var saveData = _GameCoreModel.GameSaveData;
        switch (type)
        {
            case InventoryType.Repository: return saveData.Chest;
            case InventoryType.PetExpedition: return saveData.PetExpeditionInventory;
            case InventoryType.StoneRepository: return saveData.StoneRepository;
            case InventoryType.Equipment: return Hero.EquippedInventory;
            case InventoryType.SkillEquip: return Hero.SkillInventory;
            case InventoryType.Potion: return Hero.PotionInventory;
            case InventoryType.PetBattle: return Hero.PetDeployInventory;
            case InventoryType.Shop: return Hero.ShopItems;
            case InventoryType.PetShop: return Hero.PetShopEggs;
            case InventoryType.MergedEgg: return Hero.MergedEgg;
            default: return Hero.Inventory;
        }
    }

    public ItemConfigSO GetItemConfig(int itemId)
    {
        return this.GetModel<GameDBModel>().ItemDB.Items[itemId];
    }

    public Sprite GetItemDropSprite(Item item)
    {
        return GetItemConfig(item.ItemID).Icon;
    }

    /// <summary>
    /// Builds a new item of the kind its config says. level is gear's item level, a ticket's enemy level, and for a
    /// skill stone the hero level it is found at: the stone's level is the highest one that hero level may use
    /// (GetSkillStoneLevelRequirement).
    /// </summary>
    public Item GenerateItem(int itemId, int amount, int level)
    {
        ItemConfigSO config = GetItemConfig(itemId);
        Item item;
        switch (config)
        {
            case PotionConfigSO potionConfig:
                item = Potion.CopyFrom(BuildEquipment(new Equipment(), potionConfig, level), potionConfig);
                break;
            case EquipmentConfigSO equipmentConfig:
                item = equipmentConfig.EquipmentType == EquipmentType.Cloak
                    ? BuildEquipment(new Cloak(equipmentConfig), equipmentConfig, level)
                    : BuildEquipment(new Equipment(), equipmentConfig, level);
                break;
            case PetConfigSO petConfig:
                item = new Pet { UnitId = petConfig.UnitId };
                break;
            case SkillStoneConfigSO stoneConfig:
                int stoneLevel = Mathf.Max(0, level) / 10 + 1;
                item = new SkillStone { skill = new SkillInstance(stoneConfig.SkillID, stoneLevel, stoneConfig.SkillType, false), SkillStoneLevel = stoneLevel };
                break;
            default:
                switch (config.Type)
                {
                    case ItemType.Egg: item = new Egg(config); break;
                    case ItemType.SupportGem: item = new SupportGem(); break;
                    case ItemType.MassarceTicket: item = new MassarceTicket { EnemyLevel = level }; break;
                    case ItemType.CraftCurrency: item = new CraftMaterial(config); break;
                    default: item = new Item(); break;
                }
                break;
        }
        item.ItemID = config.ItemID;
        item.ItemName = config.ItemName;
        item.Price = config.Price;
        return item;
    }

    /// <summary>
    /// Gear of the level: its primary stats, and (quality + 1) different prefixes and suffixes drawn from its
    /// config's lists, each rolled within its range (RollStatsEntry).
    /// </summary>
    private Equipment BuildEquipment(Equipment equipment, EquipmentConfigSO config, int level)
    {
        equipment.EquipmentType = config.EquipmentType;
        equipment.Tier = config.Tier;
        equipment.ItemLevel = Mathf.Max(1, level);
        equipment.SetQuality(config.IsLegendary ? QualityType.Legend : QualityType.Normal);
        equipment.PrimaryStats = config.PrimaryStatsID >= 0 ? NewStatsEntry(config.PrimaryStatsID, equipment.ItemLevel, 0) : null;
        int affixCount = (int)equipment.Quality + 1;
        equipment.PrefixStats = DrawAffixes(config.PrefixStatsIDs, affixCount, equipment.ItemLevel);
        equipment.SuffixStats = DrawAffixes(config.SuffixStatsIDs, affixCount, equipment.ItemLevel);
        SyncEquipmentSkill(equipment, config);
        return equipment;
    }

    private List<StatsEntry> DrawAffixes(List<int> statsIds, int count, int level)
    {
        var ids = new List<int>(statsIds);
        var affixes = new List<StatsEntry>();
        while (affixes.Count < count && ids.Count > 0)
        {
            int id = ids[Random.Range(0, ids.Count)];
            ids.Remove(id);
            affixes.Add(NewStatsEntry(id, level, null));
        }
        return affixes;
    }

    private StatsEntry NewStatsEntry(int statsId, int level, float? roll)
    {
        var entry = new StatsEntry(this.GetSystem<TalentTreeSystem>().GetStatsModifierConfig(statsId));
        RollStatsEntry(entry, level, roll);
        return entry;
    }

    /// <summary>
    /// Sets each modifier of the entry from its StatsModifierDB row: StandardValue + roll x StandardDiffValue (roll in
    /// -1..1, random when null), grown by a tenth per level above 1. Polishing, refining and new gear roll this way.
    /// </summary>
    public void RollStatsEntry(StatsEntry entry, int level, float? roll)
    {
        var rows = this.GetSystem<TalentTreeSystem>().GetStatsModifierConfig(entry.StatsID).statsModifierConfig;
        for (int i = 0; i < entry.StatsModifiers.Count && i < rows.Count; i++)
        {
            float diff = (roll ?? Random.Range(-1f, 1f)) * rows[i].StandardDiffValue;
            entry.StatsModifiers[i].Value = (rows[i].StandardValue + diff) * (1 + 0.1f * (Mathf.Max(1, level) - 1));
        }
    }

    /// <summary> Gives the equipment the skill its config names (or none). </summary>
    public void SyncEquipmentSkill(Equipment equipment, EquipmentConfigSO config)
    {
        if (config.EquipmentSkillID < 0)
        {
            equipment.EquipmentSkill = null;
        }
        else if (equipment.EquipmentSkill == null || equipment.EquipmentSkill.SkillID != config.EquipmentSkillID)
        {
            equipment.EquipmentSkill = new SkillInstance(config.EquipmentSkillID, 1, SkillType.TrinketSkill, false);
        }
    }

    private static bool IsStackable(Item item) => item is CraftMaterial || item.GetType() == typeof(Item);

    /// <summary>
    /// Puts amount of the item into the inventory: currency items raise their shared currency, materials join a
    /// stack of the same id, anything else takes the first free slot. False when there is no room.
    /// </summary>
    public bool AddItem(Item item, int amount, InventoryType type)
    {
        if (item == null || amount <= 0) return false;
        ItemConfigSO config = GetItemConfig(item.ItemID);
        if (config.CurrencyType != SharedCurrencyType.None)
        {
            ModifySharedCurrency(config.CurrencyType, amount, true);
            return true;
        }
        InventorySlot slot = FindSlotFor(item, GetInventory(type));
        if (slot == null) return false;
        if (slot.Item == null) slot.SetItem(item, amount);
        else slot.Amount += amount;
        this.SendEvent(new InventorySlotModifyEvent(type, slot.SlotIdx));
        return true;
    }

    private static InventorySlot FindSlotFor(Item item, Inventory inventory)
    {
        if (IsStackable(item))
        {
            var stack = inventory.Slots.FirstOrDefault(s => s.Item != null && s.Item.ItemID == item.ItemID && s.IsAvaliable);
            if (stack != null) return stack;
        }
        return inventory.Slots.FirstOrDefault(s => s.Item == null && s.IsAvaliable && !s.IsLocked);
    }

    /// <summary> True when every reward (ids with amounts) fits into the inventory at once. </summary>
    public bool CanAddItems(int[] itemIds, int[] amounts, InventoryType type)
    {
        var inventory = GetInventory(type);
        int freeSlots = inventory.Slots.Count(s => s.Item == null && s.IsAvaliable && !s.IsLocked);
        for (int i = 0; i < itemIds.Length; i++)
        {
            ItemConfigSO config = GetItemConfig(itemIds[i]);
            if (config.CurrencyType != SharedCurrencyType.None) continue;
            bool stacks = config.Type == ItemType.CraftCurrency && inventory.Slots.Any(s => s.Item != null && s.Item.ItemID == itemIds[i]);
            if (!stacks) freeSlots--;
        }
        return freeSlots >= 0;
    }

    public void ConsumeItem(int slotIdx, InventoryType type, int amount)
    {
        InventorySlot slot = GetInventory(type).Slots[slotIdx];
        slot.SetItem(slot.Item, slot.Amount - amount);
        this.SendEvent(new InventorySlotModifyEvent(type, slotIdx));
    }

    /// <summary> The first slot holding this material, in the inventory and then the stone repository; null if none. </summary>
    public InventorySlot GetMaterialSlotIndex(int materialId)
    {
        foreach (var type in new[] { InventoryType.Inventory, InventoryType.StoneRepository })
        {
            var slot = GetInventory(type).Slots.FirstOrDefault(s => s.Item != null && s.Item.ItemID == materialId);
            if (slot != null) return slot;
        }
        return null;
    }

    /// <summary> Moves the lock from the old slot to the new one; -1 means no slot. </summary>
    public void ModifyLockedSlotIndex(int newIdx, int oldIdx, InventoryType newType, InventoryType oldType)
    {
        if (oldIdx >= 0) GetInventory(oldType).Slots[oldIdx].IsLocked = false;
        if (newIdx >= 0) GetInventory(newType).Slots[newIdx].IsLocked = true;
    }

    /// <summary> Refills the shop with gear of the hero's level (legendary gear is never offered). </summary>
    public void RefreshShop()
    {
        var ids = this.GetModel<GameDBModel>().ItemDB.Items
            .Where(c => c is EquipmentConfigSO equipment && !(c is PotionConfigSO) && !equipment.IsLegendary && equipment.EquipmentType != EquipmentType.Cloak)
            .Select(c => c.ItemID).ToList();
        FillInventory(InventoryType.Shop, () => ids[Random.Range(0, ids.Count)], ids.Count > 0);
    }

    /// <summary> Refills the egg shop with new eggs. </summary>
    public void RefreshEggs()
    {
        FillInventory(InventoryType.PetShop, () => ItemDB.Egg, true);
    }

    private void FillInventory(InventoryType type, System.Func<int> nextId, bool any)
    {
        foreach (var slot in GetInventory(type).Slots)
        {
            slot.SetItem(any ? GenerateItem(nextId(), 1, Hero.HeroLevel.CurLevel) : null, 1);
        }
        this.SendEvent(new InventorySlotModifyEvent(type, -1));
    }

    #endregion

    #region Equipment

    /// <summary>
    /// Wears the equipment in the slot. Taken from a bag slot, it swaps with what the slot held; its stats replace
    /// the slot's old stats, and the derived stats and special effects are recomputed (CalEffects, which sends
    /// PlayerStatsModifyEvent). A weapon or off-hand change sets the off-hand attack and redraws the hand slots.
    /// </summary>
    public void EquipItem(Equipment equipment, EquipmentSlot equipmentSlot)
    {
        if (equipmentSlot.Item != equipment)
        {
            var from = Hero.Inventory.Slots.FirstOrDefault(s => s.Item == equipment);
            Item old = equipmentSlot.Item;
            if (from != null) from.SetItem(old, old == null ? 0 : 1);
            else if (old != null) AddItem(old, 1, InventoryType.Inventory);
            equipmentSlot.SetItem(equipment, 1);
        }
        PlayerStats playerStats = _PlayerModel.PlayerStats;
        playerStats.RemoveEquipmentStats(equipmentSlot);
        if (equipmentSlot.IsAvaliable) playerStats.AddEquipmentStats(equipment, equipmentSlot);
        if (equipmentSlot.InventoryType == InventoryType.Equipment && equipmentSlot.EquipmentSlotType == EquipmentSlotType.Trinket)
        {
            _PlayerModel.Trinket = equipment;
        }
        this.GetSystem<BuffSystem>().CalEffects(playerStats);
        this.SendEvent(new InventorySlotModifyEvent(equipmentSlot.InventoryType, equipmentSlot.SlotIdx));
        if (equipmentSlot.InventoryType == InventoryType.Equipment
            && (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Weapon || equipmentSlot.EquipmentSlotType == EquipmentSlotType.Offhand))
        {
            // Two one-hand weapons give the off hand a base attack, kept (with its gems) while dual wielding lasts.
            _PlayerModel.OffHandSkillInstance = GetPlayerWeaponConditions().Contains(StatsConditionType.DualWield)
                ? _PlayerModel.OffHandSkillInstance ?? new SkillInstance(SkillDB.BaseAttack, 1, SkillType.NormalAttack, false) { IsOffHandAttack = true }
                : null;
            this.SendEvent(new BaseSkillModifyEvent(equipmentSlot.EquipmentSlotType == EquipmentSlotType.Weapon));
            if (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Weapon) this.SendEvent(new BaseSkillModifyEvent(false));
        }
    }

    private IEnumerable<EquipmentSlot> WornSlots()
    {
        return Hero.EquippedInventory.Slots.Concat(Hero.PotionInventory.Slots).OfType<EquipmentSlot>();
    }

    public void RemoveAllEquipStats()
    {
        foreach (var slot in WornSlots())
        {
            _PlayerModel.PlayerStats.RemoveEquipmentStats(slot);
        }
    }

    /// <summary> Every worn slot is usable; the trinket slot's item is the hero's trinket. </summary>
    public void UpdateEquipItem()
    {
        foreach (var slot in WornSlots())
        {
            slot.IsAvaliable = true;
        }
        _PlayerModel.Trinket = Hero.EquippedInventory.Slots[(int)EquipmentSlotType.Trinket].Item as Equipment;
    }

    /// <summary> Re-applies the stats of every worn item once, then recomputes special effects and transfers. </summary>
    public void AddAllEquipStats()
    {
        PlayerStats playerStats = _PlayerModel.PlayerStats;
        foreach (var slot in WornSlots())
        {
            playerStats.RemoveEquipmentStats(slot);
            if (slot.Item is Equipment equipment && slot.IsAvaliable)
            {
                playerStats.AddEquipmentStats(equipment, slot);
            }
        }
        this.GetSystem<BuffSystem>().CalEffects(playerStats);
    }

    /// <summary>
    /// Re-applies one transfer stat of the player: DodgeToDeflect_Percent turns dodge rate into deflection rate,
    /// MpAddShield_Percent max MP into max shield, ArmorToShield_Percent armor into max shield (percent of the source).
    /// </summary>
    public void CalTransferStats(StatsType statsType)
    {
        PlayerStats playerStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        float percent = playerStats.GetStatsValue(statsType) * 0.01f;
        StatsModifier modifier;
        switch (statsType)
        {
            case StatsType.DodgeToDeflect_Percent:
                modifier = new StatsModifier(StatsType.DeflectionRate_Percent, playerStats.GetStatsValue(StatsType.DodgeRate_Percent) * percent);
                break;
            case StatsType.MpAddShield_Percent:
                modifier = new StatsModifier(StatsType.MaxShield, playerStats.MaxMP.ToFloat() * percent);
                break;
            case StatsType.ArmorToShield_Percent:
                modifier = new StatsModifier(StatsType.MaxShield, playerStats.GetStatsValue(StatsType.Armor) * percent);
                break;
            default:
                return;
        }
        playerStats.CalTransferStats(statsType, modifier);
    }

    /// <summary> Talents may be changed outside a running (or paused) battle only. </summary>
    public bool CanAdjust()
    {
        return GameCore.GameState.Value != GameStates.Battle && GameCore.GameState.Value != GameStates.Pause;
    }

    private Equipment WornAt(EquipmentSlotType slotType)
    {
        var slot = Hero.EquippedInventory.Slots[(int)slotType];
        return slot.IsAvaliable ? slot.Item as Equipment : null;
    }

    public bool IsPlayerWearWeapon(EquipmentType type)
    {
        return WornAt(EquipmentSlotType.Weapon)?.EquipmentType == type || WornAt(EquipmentSlotType.Offhand)?.EquipmentType == type;
    }

    public bool HasNoChestArmor()
    {
        return WornAt(EquipmentSlotType.Chest) == null;
    }

    /// <summary> Fighting bare-handed (or with a flail) and without chest armour. </summary>
    public bool IsMartialMonkStyle()
    {
        var conditions = GetPlayerWeaponConditions();
        return conditions.Contains(StatsConditionType.NoChestArmor)
               && (conditions.Contains(StatsConditionType.NoWeapon) || conditions.Contains(StatsConditionType.EquipFlail));
    }

    /// <summary> The weapon conditions the worn weapon, off hand and chest meet. </summary>
    public HashSet<StatsConditionType> GetPlayerWeaponConditions()
    {
        var conditions = new HashSet<StatsConditionType>();
        Equipment weapon = WornAt(EquipmentSlotType.Weapon);
        Equipment offhand = WornAt(EquipmentSlotType.Offhand);
        bool twoHand = false;
        if (weapon == null)
        {
            conditions.Add(StatsConditionType.NoWeapon);
        }
        else
        {
            switch (weapon.EquipmentType)
            {
                case EquipmentType.Weapon_Sword: conditions.Add(StatsConditionType.EquipSword); break;
                case EquipmentType.Weapon_Spear: conditions.Add(StatsConditionType.EquipSpear); twoHand = true; break;
                case EquipmentType.Weapon_Stick: conditions.Add(StatsConditionType.EquipStick); break;
                case EquipmentType.Weapon_Bow: conditions.Add(StatsConditionType.EquipBow); twoHand = true; break;
                case EquipmentType.Weapon_Crossbow: conditions.Add(StatsConditionType.EquipCrossbow); break;
                case EquipmentType.Weapon_GiantCrossbow: conditions.Add(StatsConditionType.EquipCrossbow); twoHand = true; break;
                case EquipmentType.Weapon_GiantSword: conditions.Add(StatsConditionType.EquipGiantSword); twoHand = true; break;
                case EquipmentType.Weapon_Hammer: conditions.Add(StatsConditionType.EquipHammer); twoHand = true; break;
                case EquipmentType.Weapon_Staff: conditions.Add(StatsConditionType.EquipStaff); twoHand = true; break;
                case EquipmentType.Weapon_Wand: conditions.Add(StatsConditionType.EquipWand); break;
            }
            conditions.Add(twoHand ? StatsConditionType.EquipTwoHandWeapon : StatsConditionType.EquipSingleHandWeapon);
        }
        if (offhand != null)
        {
            if (offhand.EquipmentType == EquipmentType.Offhand_Shield)
            {
                conditions.Add(StatsConditionType.EquipShield);
                if (weapon != null) conditions.Add(twoHand ? StatsConditionType.EquipTHAndShield : StatsConditionType.EquipOneSHWeapon);
            }
            else if (offhand.EquipmentType <= EquipmentType.Weapon_Hammer && weapon != null)
            {
                conditions.Add(StatsConditionType.DualWield);
            }
        }
        if (HasNoChestArmor())
        {
            conditions.Add(StatsConditionType.NoChestArmor);
        }
        return conditions;
    }

    /// <summary> What all worn gear would sell for. </summary>
    public int GetEquippedSellValue()
    {
        return Hero.EquippedInventory.Slots.Where(s => s.Item != null).Sum(s => s.Item.Price);
    }

    /// <summary>
    /// Damage factor from worn gear value: per full 100 value +2% (alchemist) or +1%, value counted up to
    /// 2000 + capBonus. Same shape as BattleStatsModel.GildedDamageMultiplier.
    /// </summary>
    public static float EquipmentValueDamageMultiplier(int equippedValue, int capBonus, bool alchemist)
    {
        int counted = Mathf.Min(2000 + capBonus, equippedValue);
        return 1f + (counted / 100) * (alchemist ? 0.02f : 0.01f);
    }

    /// <summary> Sets the world difficulty the battles use. </summary>
    public void ModifyWorldDifficulty(Difficulty difficulty)
    {
        _PlayerModel.WorldDifficulty = difficulty;
    }

    #endregion

    #region Requirements and texts

    /// <summary> Each attribute the skill needs, 5 points per skill level. </summary>
    public SkillAttributeRequirement[] GetSkillStoneAttributeRequirements(SkillConfigSO skillConfig, int level)
    {
        return skillConfig.AttributeRequirements
            .Select(a => new SkillAttributeRequirement { AttributeType = a, RequiredValue = 5 * level })
            .ToArray();
    }

    public bool IsMeetAttributeRequirements(SkillAttributeRequirement[] requirements)
    {
        PlayerStats playerStats = _PlayerModel.PlayerStats;
        return requirements.All(r => playerStats.GetStatsValue(AttributeStats(r.AttributeType)) >= r.RequiredValue);
    }

    private static StatsType AttributeStats(AttributeType attributeType)
    {
        switch (attributeType)
        {
            case AttributeType.Strength: return StatsType.Strength;
            case AttributeType.Dexterity: return StatsType.Dexterity;
            case AttributeType.Intelligence: return StatsType.Intelligence;
            default: return StatsType.None;
        }
    }

    /// <summary> Met when nothing is required, one of the types is worn, or NoWeaponReq lifts the demand. </summary>
    public bool IsMeetEquipmentRequirements(EquipmentType[] requirements)
    {
        return requirements.Length == 0
               || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoWeaponReq)
               || requirements.Any(IsPlayerWearWeapon);
    }

    /// <summary> Hero level a skill stone of this level needs: 10 per level above the first. </summary>
    public int GetSkillStoneLevelRequirement(int level)
    {
        return (level - 1) * 10;
    }

    /// <summary> One line per modifier: localized stat name and signed value (percent for Multiply kinds). </summary>
    public string GetStatsEntryString(StatsEntry statsEntry, StatsPositionType positionType, Item item, bool isShowRange)
    {
        var lines = new List<string>();
        foreach (var modifier in statsEntry.StatsModifiers)
        {
            string name = new LocalizedString("AttributeTable", modifier.AttributeType.ToString()).GetLocalizedString();
            float value = modifier.ModifierType is ModifierType.Multiply or ModifierType.MultiplySeperate ? modifier.Value * 100 : modifier.Value;
            string suffix = modifier.ModifierType is ModifierType.Multiply or ModifierType.MultiplySeperate || modifier.AttributeType.ToString().Contains("Percent") ? "%" : "";
            lines.Add(name + " " + (value >= 0 ? "+" : "") + value.ToString("0.#") + suffix);
        }
        return string.Join("\n", lines);
    }

    #endregion
}
