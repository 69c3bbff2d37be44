/// <summary>
/// Event payload holding one BattlePosition, BattleUnitPosition, which the constructor sets.
/// </summary>
public struct ReviveUnitEvent
{
    public BattlePosition BattleUnitPosition;
    
    public ReviveUnitEvent(BattlePosition battleUnitPosition)
    {
        this.BattleUnitPosition = battleUnitPosition;
    }
}
