/*
 * One stat change that callers fold into running totals. AddValue adds Increase and Add modifiers
 * into one sum, and AddMultiValue adds Multiply modifiers into a second sum while compounding
 * MultiplySeperate modifiers into a third. Every contribution is Value times Layer.
 */
using System;

/// <summary>
/// One change to one stat. Identity matters: stats remove exactly the instance they applied.
/// The effect is Value times Layer.
/// </summary>
[Serializable]
public class StatsModifier
{
    public StatsType AttributeType;
    public ModifierType ModifierType;
    public StatsConditionType StatsConditionType;
    public float Value;
    /// <summary>
    /// Starts at 1 for the attribute constructor; the copy constructor carries the source's layer
    /// over, and the buff constructor takes the layer it is given.
    /// </summary>
    public int Layer = 1;

    public StatsModifier(StatsType attributeType, float value, ModifierType modifierType = ModifierType.Increase,
        StatsConditionType statsConditionType = StatsConditionType.None)
    {
        AttributeType = attributeType;
        Value = value;
        ModifierType = modifierType;
        StatsConditionType = statsConditionType;
    }

    public StatsModifier(StatsModifier other)
    {
        AttributeType = other.AttributeType;
        Value = other.Value;
        ModifierType = other.ModifierType;
        StatsConditionType = other.StatsConditionType;
        Layer = other.Layer;
    }

    public StatsModifier(BuffStatsConfig config, int level, int layer)
    {
        AttributeType = config.AttributeType;
        ModifierType = config.ModifierType;
        StatsConditionType = config.StatsConditionType;
        // Level scales Value but layers do not; they are applied later as the multiplier. Example:
        // base 5, 2 per level, level 3 gives Value 11.
        Value = config.BaseValue + config.AddValuePerLevel * level;
        Layer = layer;
    }

    public void AddValue(ref float add)
    {
        if (ModifierType == ModifierType.Increase || ModifierType == ModifierType.Add)
            add += Value * Layer;
    }

    /// <summary>
    /// Example: more starts at 1; separate modifiers of 0.1 at 3 layers and 0.2 at 1 layer give 1.3
    /// × 1.2 = 1.56. Two Multiply modifiers with the same values would only raise multiply by 0.5.
    /// </summary>
    public void AddMultiValue(ref float multiply, ref float more)
    {
        if (ModifierType == ModifierType.Multiply)
            multiply += Value * Layer;
        else if (ModifierType == ModifierType.MultiplySeperate)
            more *= 1 + Value * Layer;
    }
}
