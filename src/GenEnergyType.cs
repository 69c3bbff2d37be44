/// <summary>
/// The battle event that fills a soul skill's auto-cast energy.
/// </summary>
public enum GenEnergyType
{
    None,
    Stun,
    FrozenTarget,
    ThunderTarget,
    Dark,
    BleedTarget,
    ArmorBreakTarget,
    PoisonTarget,
    Thorns,
    Critical,
    Block,
    IgniteDamage,
    PotionUse,
    Injure,
}
