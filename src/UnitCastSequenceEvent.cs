/// <summary>
/// Event payload with a caster, a target position, a SkillInstance and a float DelayTime; like
/// UnitCastEvent, but with a delay in place of ExtraValue.
/// </summary>
public struct UnitCastSequenceEvent
{
    public BattleUnit Caster;
    public BattlePosition Target;
    public SkillInstance SkillInstance;
    public float DelayTime;
    
    public UnitCastSequenceEvent(BattleUnit caster, BattlePosition target, SkillInstance skillInstance, float delayTime)
    {
        Caster = caster;
        Target = target;
        SkillInstance = skillInstance;
        DelayTime = delayTime;
    }
}
