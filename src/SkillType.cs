/// <summary>
/// How a skill instance is being used. Base attacks are NormalAttack.
/// </summary>
public enum SkillType
{
    None,
    NormalAttack,
    ClickAttack,
    ActiveSkill,
    SoulSkill,
    TrinketSkill,
    ExtraSkill,
    BuffEffect,
    Terrain,
}
