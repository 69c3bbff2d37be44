/*
 * Int and big-number stats keep a base value plus a modifier list, and the modified value is
 * recomputed on every read through StatsModifierMath.Apply, so adding or removing a modifier takes
 * effect at once. The copy constructors build a new list, so later changes to one stat's modifiers
 * leave the other's list as it was.
 */
using System;
using System.Collections.Generic;

/// <summary> An int stat: (base + flat) * (1 + sum of Multiply) * product of (1 + MultiplySeperate). </summary>
[Serializable]
public class ModifiableInt
{
    public int BaseValue;
    public List<StatsModifier> Modifiers = new List<StatsModifier>();

    public ModifiableInt(int baseValue)
    {
        BaseValue = baseValue;
    }

    public ModifiableInt(ModifiableInt other)
    {
        BaseValue = other.BaseValue;
        Modifiers = new List<StatsModifier>(other.Modifiers);
    }

    public int ModifiedValue
    {
        get
        {
            double value = StatsModifierMath.Apply(BaseValue, Modifiers);
            // The value is clamped before the cast because a double outside the int range cannot
            // be held by an int. Math.Round sends midpoints to the even number, so 2.5 becomes 2.
            return value >= int.MaxValue ? int.MaxValue : value <= int.MinValue ? int.MinValue : (int)Math.Round(value);
        }
    }

    public void AddModifier(StatsModifier modifier) => Modifiers.Add(modifier);
    public void RemoveModifier(StatsModifier modifier) => Modifiers.Remove(modifier);
}

/// <summary> A big-number stat (MaxHP, MaxMP, MaxShield) with the same modifier rules. </summary>
[Serializable]
public class ModifiableSuperNum
{
    public SuperNumber BaseValue;
    public List<StatsModifier> Modifiers = new List<StatsModifier>();

    public ModifiableSuperNum(SuperNumber baseValue)
    {
        BaseValue = baseValue;
    }

    public ModifiableSuperNum(ModifiableSuperNum other)
    {
        BaseValue = other.BaseValue;
        Modifiers = new List<StatsModifier>(other.Modifiers);
    }

    public ModifiableSuperNum(ModifiableInt other)
    {
        BaseValue = other.BaseValue;
        Modifiers = new List<StatsModifier>(other.Modifiers);
    }

    /// <summary>
    /// Unlike the int stat, this value is neither clamped nor rounded.
    /// </summary>
    public SuperNumber ModifiedValue => new SuperNumber(StatsModifierMath.Apply(BaseValue.Value, Modifiers));

    public void AddModifier(StatsModifier modifier) => Modifiers.Add(modifier);
    public void RemoveModifier(StatsModifier modifier) => Modifiers.Remove(modifier);
}

static class StatsModifierMath
{
    public static double Apply(double baseValue, List<StatsModifier> modifiers)
    {
        // The sums are kept as floats. Both factors start at 1, so an empty list returns the base
        // value.
        float add = 0, multiply = 1, more = 1;
        foreach (var modifier in modifiers)
        {
            modifier.AddValue(ref add);
            modifier.AddMultiValue(ref multiply, ref more);
        }
        // Each factor is floored at zero, so a negative total gives 0 instead of flipping the
        // sign. For example, base 100, add 20 and factors 1.5 and 1.2 give 216.
        return (baseValue + add) * Math.Max(0, multiply) * Math.Max(0, more);
    }
}
