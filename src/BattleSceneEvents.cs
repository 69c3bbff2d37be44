// Events the battle sends to the battle screen (BattleManager).

public struct SpawnTimerBarFinishEvent
{
}

public struct AutoFarmToggleEvent
{
}

public struct SecretRealmSelectedEvent
{
}

public struct EnemySpawnTimerBarProgressModifyEvent
{
    // Seconds elapsed on the spawn timer; the bar's maxValue is the wave interval.
    public float Progress;
    public float TimeLeft;

    public EnemySpawnTimerBarProgressModifyEvent(float progress, float timeLeft)
    {
        Progress = progress;
        TimeLeft = timeLeft;
    }
}

public struct ProjectileTargetModifyEvent
{
    public ProjectileView ProjectileView;
    public BattleUnit TargetBattleUnit;

    public ProjectileTargetModifyEvent(ProjectileView projectileView, BattleUnit targetBattleUnit)
    {
        ProjectileView = projectileView;
        TargetBattleUnit = targetBattleUnit;
    }
}

public struct BattleUnitResourceModifyEvent
{
    public BattleUnit BattleUnit;
    public ResourceType ResourceType;

    public BattleUnitResourceModifyEvent(BattleUnit battleUnit, ResourceType resourceType)
    {
        BattleUnit = battleUnit;
        ResourceType = resourceType;
    }
}
