using System;

/// <summary> A skill stone: carries the skill it teaches. </summary>
[Serializable]
public class SkillStone : Item
{
    public SkillInstance skill;
    public int SkillStoneLevel = 1;
}
