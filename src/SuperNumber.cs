/*
 * A wrapper around one double that forwards arithmetic and comparisons to it. Implicit conversions
 * from int, long, float and double let plain numbers mix into expressions. Conversions back to int
 * clamp rather than wrap, ToFloat does not clamp, and ToString prints whole numbers only.
 */
using System;

/// <summary>
/// Large number for HP, damage and gold-like values; held as a double so it grows past the int range.
/// </summary>
[Serializable]
public struct SuperNumber : IEquatable<SuperNumber>
{
    public double Value;

    public SuperNumber(double value)
    {
        Value = value;
    }

    public static SuperNumber FromInt(int value) => new SuperNumber(value);
    public static SuperNumber FromDouble(double value) => new SuperNumber(value);

    public SuperNumber Pow(double exponent) => new SuperNumber(Math.Pow(Value, exponent));
    public SuperNumber Abs() => new SuperNumber(Math.Abs(Value));

    public float ToFloat() => (float)Value;
    public double ToDouble() => Value;
    public int FloorToInt() => ClampToInt(Math.Floor(Value));
    public int CeilToInt() => ClampToInt(Math.Ceiling(Value));
    /// <summary> Rounds and clamps into the int range. </summary>
    public int ToIntClamped() => ClampToInt(Math.Round(Value));

    /// <summary>
    /// Values at or beyond the int limits are pinned to those limits. For example, 3e10 gives
    /// int.MaxValue and -3e10 gives int.MinValue.
    /// </summary>
    static int ClampToInt(double v) => v >= int.MaxValue ? int.MaxValue : v <= int.MinValue ? int.MinValue : (int)v;

    public static implicit operator SuperNumber(int value) => new SuperNumber(value);
    /// <summary>
    /// Longs above 2^53 can lose precision in the conversion to double.
    /// </summary>
    public static implicit operator SuperNumber(long value) => new SuperNumber(value);
    public static implicit operator SuperNumber(float value) => new SuperNumber(value);
    public static implicit operator SuperNumber(double value) => new SuperNumber(value);

    public static SuperNumber operator +(SuperNumber a, SuperNumber b) => new SuperNumber(a.Value + b.Value);
    public static SuperNumber operator -(SuperNumber a, SuperNumber b) => new SuperNumber(a.Value - b.Value);
    public static SuperNumber operator -(SuperNumber a) => new SuperNumber(-a.Value);
    public static SuperNumber operator *(SuperNumber a, SuperNumber b) => new SuperNumber(a.Value * b.Value);
    /// <summary>
    /// Follows double rules: 5 / 0 gives positive infinity, which FloorToInt and the other int
    /// conversions then clamp to int.MaxValue.
    /// </summary>
    public static SuperNumber operator /(SuperNumber a, SuperNumber b) => new SuperNumber(a.Value / b.Value);
    public static bool operator >(SuperNumber a, SuperNumber b) => a.Value > b.Value;
    public static bool operator <(SuperNumber a, SuperNumber b) => a.Value < b.Value;
    public static bool operator >=(SuperNumber a, SuperNumber b) => a.Value >= b.Value;
    public static bool operator <=(SuperNumber a, SuperNumber b) => a.Value <= b.Value;
    /// <summary>
    /// Compares the exact doubles, so two results that differ only by rounding error count as
    /// unequal.
    /// </summary>
    public static bool operator ==(SuperNumber a, SuperNumber b) => a.Value == b.Value;
    public static bool operator !=(SuperNumber a, SuperNumber b) => a.Value != b.Value;

    public bool Equals(SuperNumber other) => Value == other.Value;
    public override bool Equals(object obj) => obj is SuperNumber other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    /// <summary>
    /// Math.Round defaults to rounding half to even, so 2.5 prints as 2 and 3.5 as 4; fractions are
    /// never shown.
    /// </summary>
    public override string ToString() => Math.Round(Value).ToString("0");
}
