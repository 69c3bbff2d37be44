/// <summary>
/// 事件触发 BUFF（EventTriggerBuff)
/// </summary>
public class EventTriggerBuffInstance:BuffInstance
{
    /// <summary>
    /// Copies the asset's trigger type at creation, so UnitBuffs can file the instance under that
    /// event and fire its effect from TriggerEvent.
    /// </summary>
    public EventBuffTriggerType TriggerType;

    public EventTriggerBuffInstance(BattleUnit caster, EventTriggerBuffSO buffSO, SkillInstance addBuffSkill = null, float duration = 0, int layer = 1) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        TriggerType = buffSO.EventTriggerType;
        BuffType = BuffType.EventTriggerBuff;
    }
}
