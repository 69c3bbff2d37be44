/*
 * Asset data for a periodic buff; each instance copies TriggerInterval as its tick length.
 */
using UnityEngine;

/// <summary>
/// 周期性伤害 BUFF（PeriodicEffectBuff）
/// </summary>
public class PeriodicEffectBuffSO : BuffSO
{
    public float TriggerInterval;
    public bool IsDealToOwnersTarget;
    [SerializeReference] public BuffEffect Effect;
}
