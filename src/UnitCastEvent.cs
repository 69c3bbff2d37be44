/// <summary>
/// Event payload describing a cast: the caster BattleUnit, the target BattlePosition, the
/// SkillInstance used and an extra SuperNumber value. The constructor assigns all four fields.
/// </summary>
public struct UnitCastEvent
{
    public BattleUnit Caster;
    public BattlePosition TargetPosition;
    public SkillInstance SkillInstance;
    public SuperNumber ExtraValue;
    
    public UnitCastEvent(BattleUnit caster, BattlePosition  targetPosition, SkillInstance skillInstance, SuperNumber extraValue)
    {
        Caster = caster;
        TargetPosition = targetPosition;
        SkillInstance = skillInstance;
        ExtraValue = extraValue;
    }
}
