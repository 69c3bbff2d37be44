/// <summary> Which inventory a slot belongs to (ItemManageSystem.GetInventory). </summary>
public enum InventoryType
{
    Inventory,
    Repository,
    PetExpedition,
    StoneRepository,
    Equipment,
    SkillEquip,
    Potion,
    PetBattle,
    Shop,
    PetShop,
    MergedEgg,
}

/// <summary>
/// Weapons first (martial ones up to Weapon_Hammer, weapons with the weapon bonus up to Weapon_Staff), then off hands,
/// then armour after SoulArmor; HeadWear..Lure is the legend-guide range.
/// </summary>
public enum EquipmentType
{
    None,
    HeadWear,
    Weapon_Sword,
    Weapon_Spear,
    Weapon_Stick,
    Weapon_Bow,
    Weapon_Crossbow,
    Weapon_GiantCrossbow,
    Weapon_GiantSword,
    Weapon_Hammer,
    Weapon_Staff,
    Weapon_Wand,
    Offhand_Magic,
    Offhand_Quiver,
    Offhand_Shield,
    SoulArmor,
    Helmet,
    Chest,
    Gloves,
    Cloak,
    Ring,
    Lure,
}

/// <summary> The value is also the slot index in the 13-slot equipped inventory (slot 12 is the second ring). </summary>
public enum EquipmentSlotType
{
    Weapon,
    Offhand,
    Helmet,
    Gloves,
    Chest,
    Legs,
    Boots,
    Belt,
    Cloak,
    Necklace,
    Trinket,
    Ring,
}

public enum QualityType
{
    Normal,
    Rare,
    Epic,
    Legend,
}

/// <summary>
/// Values 1..12 are the crafting dusts (DustMaterialsAmountQuery), SecretRealmStone1 is 14 (the secret realm's waves
/// count from it); the skill-stone and realm-stone runs are consecutive.
/// </summary>
public enum SharedCurrencyType
{
    None,
    Dust1,
    Dust2,
    Dust3,
    Dust4,
    Dust5,
    Dust6,
    Dust7,
    Dust8,
    Dust9,
    Dust10,
    Dust11,
    Dust12,
    Gold,
    SecretRealmStone1,
    SecretRealmStone2,
    SecretRealmStone3,
    SecretRealmStone4,
    SecretRealmStone5,
    Experience,
    SkltupgMatLocator1,
    SkltupgMatLocator2,
    SkltupgMatLocator3,
    GoblinKingZombieTicket,
    AbyssTicket,
}

public enum ItemType
{
    Equipment,
    CraftCurrency,
    Potion,
    Egg,
    Pet,
    SkillStone,
    SupportGem,
    MassarceTicket,
}

public enum CraftItemType
{
    Item,
}

public enum CraftMode
{
    Polish,
    Refine,
}
