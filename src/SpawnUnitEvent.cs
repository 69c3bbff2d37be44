/// <summary>
/// Event payload with a single BattlePosition, BattleUnitPosition, which the constructor sets.
/// </summary>
public struct SpawnUnitEvent
{
    public BattlePosition BattleUnitPosition;
    
    public SpawnUnitEvent(BattlePosition battleUnitPosition)
    {
        this.BattleUnitPosition = battleUnitPosition;
    }
}
