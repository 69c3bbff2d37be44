/// <summary>
/// Event payload holding one BattlePosition, TargetPosition, which the constructor sets.
/// </summary>
public struct PickTargetEvent
{
    public BattlePosition TargetPosition;
    public PickTargetEvent(BattlePosition targetPosition)
    {
        TargetPosition = targetPosition;
    }
}
