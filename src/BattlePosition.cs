/// <summary>
/// A slot on the field: which side (player, enemy or the dummy) and the index on that side.
/// </summary>
public struct BattlePosition
{
    public BattleUnitDisplayType DisplayType;
    public int Position;

    public BattlePosition(BattleUnitDisplayType displayType, int position)
    {
        DisplayType = displayType;
        Position = position;
    }

    public static bool operator ==(BattlePosition a, BattlePosition b)
    {
        return a.DisplayType == b.DisplayType && a.Position == b.Position;
    }

    public static bool operator !=(BattlePosition a, BattlePosition b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is BattlePosition other && this == other;
    }

    public override int GetHashCode()
    {
        return (int)DisplayType * 100 + Position;
    }
}
