/// <summary>
/// Four named talent tree kinds as a plain enum, with no logic.
/// </summary>
public enum TalentTreeType
{
    common,
    LevelOneCareer,
    LevelTwoCareer,
    StarMap,
}
