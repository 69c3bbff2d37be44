/// <summary> How the hero holds its weapons; each name is also the hero Animator's layer name. </summary>
public enum WeaponWearType
{
    Spear,
    GiantCrossbow,
    Crossbow,
    DualCrossbow,
    Bow,
    TwoHand,
    Staff,
    Wand,
    OneHand,
    DuelWear,
}
