/*
 * Asset data for a stat buff: per-stat modifier settings and how a refresh merges them.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 属性效果 BUFF（StatsEffectBuff）
/// </summary>
[System.Serializable]
public struct BuffStatsConfig
{
    public StatsType AttributeType;
    public float BaseValue;
    public float AddValuePerLevel;
    public ModifierType ModifierType;
    public float ModifyValueMultiplier;
    public StatsConditionType StatsConditionType { get => conditionType; set => conditionType = value; }

    private StatsConditionType conditionType;
}

public class StatBuffSO : BuffSO
{
    /// <summary>
    /// Each entry becomes one StatsModifier. In RefreshBuff, StatsBuffAddType Accumulate adds the
    /// new values, while Replace overwrites them and hands over the caster.
    /// </summary>
    public List<BuffStatsConfig> StatModifierConfigs;
    /// <summary>
    /// 叠加属性能力的方式
    /// </summary>
    public StatsBuffAddType StatsBuffAddType;
}
