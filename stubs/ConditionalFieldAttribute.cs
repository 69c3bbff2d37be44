// Stand-in for the global ConditionalField inspector attribute ("Unity-Conditional-Field"): shows a field in the
// inspector only when another field holds the given value. Editor-only in effect; here it just records its arguments.
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class ConditionalFieldAttribute : PropertyAttribute
{
    public readonly string PropertyToCheck;
    public readonly object CompareValue;

    public ConditionalFieldAttribute(string propertyToCheck, object compareValue = null)
    {
        PropertyToCheck = propertyToCheck;
        CompareValue = compareValue;
    }
}
