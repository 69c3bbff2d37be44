/*
 * Event buff asset data: the event type that fires it, and an effect that TriggerEvent applies to
 * the owner if IsDealToSelf, else to the target.
 */
using UnityEngine;

/// <summary>
/// 事件触发 BUFF（EventTriggerBuff)
/// </summary>
public class EventTriggerBuffSO : BuffSO
{
    public EventBuffTriggerType EventTriggerType;
    public bool IsDealToSelf;
    [SerializeReference] public BuffEffect Effect;
}
