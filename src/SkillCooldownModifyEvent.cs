/// <summary>
/// Event payload pairing a skill index with a float named CurrentCooldownPercent; the constructor
/// sets both.
/// </summary>
public struct SkillCooldownModifyEvent
{
    public int SkillIdx;
    public float CurrentCooldownPercent;

    public SkillCooldownModifyEvent(int skillIdx, float currentCooldownPercent)
    {
        SkillIdx = skillIdx;
        CurrentCooldownPercent = currentCooldownPercent;
    }
}
