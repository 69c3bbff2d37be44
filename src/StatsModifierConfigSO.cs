/*
 * Data for stat modifiers. Each config pairs a condition, a stat, a modifier kind and two values.
 * An asset groups several configs under an id, name and description key, together with a special
 * effect, faith types and an icon.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class StatsModifierConfig
{
    public StatsConditionType StatsConditionType;
    public StatsType AttributeType;
    public ModifierType ModifierType;
    public float StandardValue;
    public float StandardDiffValue;
}

[System.Serializable]
public class StatsModifierConfigSO : ScriptableObject
{
    public int StatsModifierID;
    public string StatsModifierName;
    public string DescriptionKey;
    /// <summary>
    /// Holds one modifier asset's entries; a modifier can change several stats at once.
    /// </summary>
    public List<StatsModifierConfig> statsModifierConfig;
    public SpecialEffectType SpecialEffect;
    public List<FaithType> FaithTypes;
    public Sprite Icon;
}
