/*
 * Carries one hit's outcome between combat steps: its value, the amount a block stopped, element
 * and damage types, and critical, blocked and deflected flags. Null type arguments become empty
 * collections so readers need no null checks, and the copy constructor builds new collections so a
 * copied hit can change without altering its source.
 */
using System.Collections.Generic;

/// <summary>
/// One hit: its value, element and damage types, and how it landed (critical, blocked, deflected).
/// </summary>
public class Damage
{
    public SuperNumber DamageValue;
    public SuperNumber BlockPreventedDamage;
    public HashSet<ElementDamageType> ElementDamageTypes;
    public DamageType[] DamageTypes;
    public bool IsCritical;
    public bool IsBlocked;
    public bool IsDeflect;

    public Damage(HashSet<ElementDamageType> elementDamageType, DamageType[] damageTypes, SuperNumber value, bool isCritical,
        bool isBlocked = false, bool isDeflect = false)
    {
        ElementDamageTypes = elementDamageType ?? new HashSet<ElementDamageType>();
        DamageTypes = damageTypes ?? new DamageType[0];
        DamageValue = value;
        IsCritical = isCritical;
        IsBlocked = isBlocked;
        IsDeflect = isDeflect;
    }

    // A plain hit: not critical, not blocked, not deflected.
    public Damage(HashSet<ElementDamageType> elementDamageType, DamageType[] damageTypes, SuperNumber value, bool isTrueDamage, bool isRageDependent)
        : this(elementDamageType, damageTypes, value, false)
    {
    }

    public Damage(Damage damage)
    {
        DamageValue = damage.DamageValue;
        // The other constructors leave BlockPreventedDamage at its default; here it is carried
        // over.
        BlockPreventedDamage = damage.BlockPreventedDamage;
        ElementDamageTypes = new HashSet<ElementDamageType>(damage.ElementDamageTypes);
        // Clone copies the array; with enum elements the copy shares nothing with the source.
        DamageTypes = (DamageType[])damage.DamageTypes.Clone();
        IsCritical = damage.IsCritical;
        IsBlocked = damage.IsBlocked;
        IsDeflect = damage.IsDeflect;
    }
}
