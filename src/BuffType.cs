/// <summary>
/// Kind of a buff; must agree with the BuffSO subclass of the asset.
/// </summary>
public enum BuffType
{
    PeriodicEffectBuff,
    StatsBuff,
    EventTriggerBuff,
    AuraBuff,
    DmgChargeBuff,
}

/// <summary>
/// What applying a buff again does to its duration.
/// </summary>
public enum BuffRenewType
{
    RefreshDuration,
    AddDuration,
}

/// <summary>
/// What happens when a buff's duration runs out: None removes it, ReduceLayer takes one layer and
/// restarts the duration.
/// </summary>
public enum BuffEndType
{
    None,
    ReduceLayer,
}
