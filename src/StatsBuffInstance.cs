/*
 * Builds one StatsModifier per config on the asset, at this instance's BuffLevel and layer, for
 * UnitBuffs to push into the owner's stats.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 属性效果 BUFF（StatsEffectBuff）
/// </summary>
public class StatsBuffInstance : BuffInstance
{
    public List<StatsModifier> StatsModifiers;

    public StatsBuffInstance(BattleUnit caster, StatBuffSO buffSO, SkillInstance addBuffSkill = null, float duration = 0, int layer = 1) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        BuffType = BuffType.StatsBuff;
        StatsModifiers = new List<StatsModifier>();
        foreach (BuffStatsConfig statsConfig in buffSO.StatModifierConfigs)
        {
            // Modifiers keep the config list's order, because RefreshBuff pairs old and new
            // modifiers by index.
            StatsModifiers.Add(new StatsModifier(statsConfig,BuffLevel,layer));
        }
    }
}
