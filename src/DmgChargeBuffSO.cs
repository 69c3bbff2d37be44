/*
 * Asset data for a damage-charge buff; the instance sizes its pool as MaxDamagePool plus
 * ExtraDamagePoolPerLevel times the skill level.
 */
using UnityEngine;

/// <summary>
/// 条件触发类型 BUFF
/// </summary>
public class DmgChargeBuffSO: BuffSO
{
    public int MaxDamagePool;
    public int ExtraDamagePoolPerLevel;
    public bool IsDealToSelf;
    [SerializeReference] public BuffEffect Effect;
}
