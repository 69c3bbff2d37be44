/// <summary>
/// Event payload naming a caster BattleUnit and a target BattlePosition; the constructor sets both.
/// </summary>
public struct MeasuredFateCriticalEvent
{
    public BattleUnit Caster;
    public BattlePosition TargetPosition;

    public MeasuredFateCriticalEvent(BattleUnit caster, BattlePosition targetPosition)
    {
        Caster = caster;
        TargetPosition = targetPosition;
    }
}
