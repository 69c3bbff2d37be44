/// <summary>
/// Attribute pick on a talent node. Fits in two bits (share code) and doubles as the stats-modifier id of the pick.
/// </summary>
public enum AttributeType
{
    None,
    Strength,
    Dexterity,
    Intelligence,
}
