/// <summary>
/// What the skill tooltip shows: the skill, whose stats it is read with and the pick requirements.
/// </summary>
public class SkillInstruction
{
    public SkillInstance SkillInstance;
    public PlayerStats OwnerStats;
    public bool IsPlayer = true;
    public bool IsSelectSkill;
    public int ReqSkillStoneLevel;
    public int ReqPlayerLevel;
}
