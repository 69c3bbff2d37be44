/// <summary>
/// Event payloads that carry a talent tree type and, for a node change, the talent id, both filled
/// in by their constructors.
/// </summary>
public struct TalentNodeModifyEvent
{
    public TalentTreeType TalentTreeType;
    public int TalentID;

    public TalentNodeModifyEvent(int talentID, TalentTreeType talentTreeType)
    {
        TalentID = talentID;
        TalentTreeType = talentTreeType;
    }
}

public struct TalentTreeSetEvent
{
    public TalentTreeType TalentTreeType;

    public TalentTreeSetEvent(TalentTreeType talentTreeType)
    {
        TalentTreeType = talentTreeType;
    }
}
