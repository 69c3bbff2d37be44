using System;
using System.Collections.Generic;

/// <summary> A hatched pet: the unit it fights as, its level and skills, and the passive buffs it carries. </summary>
[Serializable]
public class Pet : Item
{
    public int UnitId;
    public Level Level = new Level(new PetExpFormula());
    public QualityType Quality;
    public SkillInstance[] BaseAttackSkills = new SkillInstance[0];
    public SkillInstance[] CastSkills = new SkillInstance[0];
    public PetProperty[] PetProperties = new PetProperty[0];
    public int[] PetStatsGrowthLevels = new int[6];
    public List<int> PassiveBuffIds = new List<int>();

    public IEnumerable<int> GetPassiveBuffIds() => PassiveBuffIds;
}
