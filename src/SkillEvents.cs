// Events SkillSystem sends when the skill bar, soul skills or skill locks change.

public struct SetSkillSequenceEvent
{
    public int Position;

    /// <summary>
    /// These events are structs, so each listener gets its own copy and changing a field in one
    /// listener does not reach another.
    /// </summary>
    public SetSkillSequenceEvent(int position)
    {
        Position = position;
    }
}

/// <summary>
/// Unlike the other events here, it carries a skill id rather than an index, together with the new
/// active state.
/// </summary>
public struct ModifySoulSkillActiviable
{
    public int ActiveSoulSkillID;
    public bool IsActive;

    public ModifySoulSkillActiviable(int activeSoulSkillID, bool isActive)
    {
        ActiveSoulSkillID = activeSoulSkillID;
        IsActive = isActive;
    }
}

public struct SetSoulAutoCastSkillEvent
{
    public int SoulSkillIndex;

    public SetSoulAutoCastSkillEvent(int soulSkillIndex)
    {
        SoulSkillIndex = soulSkillIndex;
    }
}

public struct ModifySkillLockEvent
{
    public int InvIndex;

    public ModifySkillLockEvent(int invIndex)
    {
        InvIndex = invIndex;
    }
}
