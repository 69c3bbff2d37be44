/// <summary>
/// How a soul skill works while active.
/// </summary>
public enum ConditionCastType
{
    None,
    ApplyStats,
    BuffEffect,
    OverKillEnemy,
    KillEnemyWhenInjured,
}
