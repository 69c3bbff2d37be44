// Selectors serialized on skill effects.

public enum TempleSkillEffectType
{
    /// <summary>
    /// Unity stores enum fields as their integer value, so inserting or reordering members changes
    /// what already saved assets select.
    /// </summary>
    ShieldBlast,
    JudgmentSplash,
    HolyPunishment,
    ConditionalStun,
    HolyExecution,
    HolyFlame,
    CreateBarrier,
    DetonateStuns,
    ExtendStun,
    RandomStun,
    HolyProtection,
}

public enum SacrificeNumType
{
    Random,
    All,
}

public enum LayerType
{
    All,
    Single,
    Multi,
}

public enum AdditionalCondition
{
    TargetHasBuff,
    CasterHasBuff,
    CasterInjured,
    TargetInjured,
    InSolo,
    SacrificeSummons,
}
