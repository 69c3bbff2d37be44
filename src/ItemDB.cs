/// <summary>
/// Item ids: index of each item in the shipped item database (Data/ItemDB.json). The skill-stone upgrade materials
/// Lv1..Lv3 are consecutive; ids the code never names (Lv2, dusts, plain gear, potions, pets) are left out.
/// </summary>
public static class ItemDB
{
    /// <summary>
    /// Each value is the item's position in ItemDatabaseSO.Items. GetItemConfig indexes that list
    /// directly, so a value that no longer matches the database returns the wrong config.
    /// </summary>
    public const int MagicStone = 0;
    public const int RefineStone = 1;
    public const int MysticalStone = 2;
    public const int LuckyStone = 3;
    public const int AscensionStone = 4;
    public const int CuttingStone = 5;
    public const int BlendingStone = 6;
    public const int ChaosStone = 7;
    public const int PerfectBlendStone = 8;
    public const int AdvanChaosStone = 9;
    public const int MirrorStone = 10;
    public const int LegancyStatsModifyStone = 11;
    /// <summary>
    /// The upgrade materials run Lv1 = 12, Lv2 = 13, Lv3 = 14. This means Lv1 + (level - 1) gives
    /// the id for a level from 1 to 3.
    /// </summary>
    public const int SkillStoneUpgradeMaterialLv1 = 12;
    public const int SkillStoneUpgradeMaterialLv3 = 14;
    public const int SupportGem = 15;
    /// <summary>
    /// RefreshEggs fills every egg-shop slot with this id.
    /// </summary>
    public const int Egg = 16;
    public const int MassarceTicket = 17;
    /// <summary>
    /// Each cloak line takes four consecutive ids, for example 18 to 21 for the Wanderer tiers, so
    /// the base id + (tier - 1) gives a tier's id.
    /// </summary>
    public const int WandererCloak = 18;
    public const int WandererCloakTier2 = 19;
    public const int WandererCloakTier3 = 20;
    public const int WandererCloakTier4 = 21;
    public const int ApprenticeCloak = 22;
    public const int ApprenticeCloakTier2 = 23;
    public const int ApprenticeCloakTier3 = 24;
    public const int ApprenticeCloakTier4 = 25;
    public const int AtkTrinket = 26;
    public const int ClickTrinket = 27;
    public const int SkillTrinket = 28;
    public const int MeasuredFate = 29;
    public const int WindtrailBloodDebt = 30;
    public const int WindtrailDesperateWind = 31;
    public const int WindtrailInsight = 32;
    public const int WindtrailRelentlessBlades = 33;
    public const int WindtrailShadowCounter = 34;
    public const int WindtrailSunpiercer = 35;
    public const int StarweaveElementalFission = 36;
    public const int StarweaveEternalField = 37;
    public const int StarweaveMachineResonance = 38;
    public const int StarweaveStarlitAegis = 39;
    public const int StarweaveTriadCrown = 40;
    public const int StarweaveTwinCast = 41;
}
