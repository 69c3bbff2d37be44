/// <summary>
/// Event payload holding the BattleUnit it applies to, which the constructor sets.
/// </summary>
public struct RemoveBattleUnitEvent
{
    public BattleUnit BattleUnit;
    
    public RemoveBattleUnitEvent(BattleUnit battleUnit)
    {
        BattleUnit = battleUnit;
    }
}
