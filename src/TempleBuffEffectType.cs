/// <summary>
/// Follow-up a TempleBuffEffect runs.
/// </summary>
public enum TempleBuffEffectType
{
    InfusionShock,
    TransferStunLink,
    ShieldDescentEnd,
}
