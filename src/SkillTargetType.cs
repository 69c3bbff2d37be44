/// <summary>
/// Where a skill's targets are centred: on the chosen enemy, or on the caster.
/// </summary>
public enum SkillTargetType
{
    Enemy,
    Self,
}
