using System;
using System.Collections.Generic;

/// <summary>
/// A group of modifiers from one source (a talent node, an item affix, a difficulty). StatsID -1 marks an empty entry.
/// </summary>
[Serializable]
public class StatsEntry
{
    public int StatsID = -1;
    public List<StatsModifier> StatsModifiers = new List<StatsModifier>();
    public SpecialEffectType SpecialEffect;

    public StatsEntry(StatsModifierConfigSO config)
    {
        StatsID = config.StatsModifierID;
        SpecialEffect = config.SpecialEffect;
        foreach (var row in config.statsModifierConfig)
        {
            StatsModifiers.Add(new StatsModifier(row.AttributeType, row.StandardValue, row.ModifierType, row.StatsConditionType));
        }
    }

    /// <summary> Deep copy (new modifier instances); a null source gives an empty entry. </summary>
    public StatsEntry(StatsEntry other)
    {
        if (other == null) return;
        StatsID = other.StatsID;
        SpecialEffect = other.SpecialEffect;
        foreach (var modifier in other.StatsModifiers)
        {
            StatsModifiers.Add(new StatsModifier(modifier));
        }
    }
}
