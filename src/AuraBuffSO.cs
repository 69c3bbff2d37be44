/*
 * Names the buff an aura hands out and whether its caster receives it too.
 */
using QFramework;
using UnityEngine;

/// <summary>
/// 光环Buff，只在最开始生效一次
/// </summary>
public class AuraBuffSO : BuffSO
{
    public BuffSO AuraAddBuff;
    public bool IsIncludeSelf;
}
