/// <summary>
/// Event payload carrying one float, Progress, which the constructor sets.
/// </summary>
public struct BattleProgressModifyEvent
{
    public float Progress;

    public BattleProgressModifyEvent(float progress)
    {
        Progress = progress;
    }
}
