// Enums of the battle model. Orders that the code relies on are noted.

// Player side first; Enemy through Boss are the enemy side (ranges in SpawnUnit and
// DealWithUnitHpResource), the training dummy comes last.
public enum BattleUnitType
{
    Player,
    PlayerPet,
    PlayerSummon,
    Enemy,
    EnhanceEnemy,
    EnemySummon,
    Boss,
    Dummy,
}

public enum BattleUnitDisplayType
{
    Player,
    Enemy,
    Dummy,
}

// Story is the zero value: a boss kill ends a default (story) battle as a win.
public enum ChallengeType
{
    Story,
    Adventure,
    LimitTimeKill,
    Abyss,
    DemonicAbyss,
    SecretRealm,
    BossChanllenge,
}

public enum SecretRealmChallengeType
{
    None,
    Survive,
    Challenge,
    Massacre,
    Elite,
    Hunt,
}

public enum BattleEndOperation
{
    None,
    AutoNext,
    AutoRepeat,
}

// Exactly five, in the order of the abyss effect slots on the battle screen.
public enum AbyssEffectType
{
    StickyBuff,
    PlagueBuff,
    Thunder,
    StrongBuff,
    FuryBuff,
}

public enum MonsterType
{
    Human,
    Spirit,
    Cultivator,
    Demon,
    FairyLand,
    Candy,
    Undead,
    Robot,
    Animal,
    Forest,
    Cave,
    Volcano,
    IceLand,
    Desert,
    TreasureBay,
}

public enum TargetCountType
{
    Single,
    All,
    Multi,
    FirstInEveryRow,
    BackInEveryRow,
    IgniteTarget,
    KylinTarget,
    AllExceptSelf,
    Around,
    FrontFourWay,
    MultiExceptTarget,
    Random,
    Player,
    SeismicPitTarget,
    Boss,
    Pet,
    BleedTarget,
    PoisonTarget,
}

public enum PickTargetType
{
    FrontFirst,
    BackFirst,
    Random,
}

public enum ElementDamageType
{
    Fire,
    Ice,
    Thunder,
    Dark,
    Chaos,
}

public enum DamageType
{
    Physical,
    Magical,
}

// Used as bit flags: a hit may sweep, splash and explode at once.
[System.Flags]
public enum ExtraAttackType
{
    None = 0,
    Sweep = 1,
    Splash = 2,
    Explode = 4,
    Reform = 8,
}

public enum AttackProgressType
{
    Cast,
    BaseAttack,
    SubBaseAttack,
}

public enum MonkForm
{
    None,
    Tiger,
    Snake,
    Crane,
}

// Cast to int and clamped to 0..2 when the next difficulty is unlocked.
public enum BossDiffGrad
{
    BossDiffGradFirst,
    BossDiffGradSecond,
    BossDiffGradThird,
}

// The kind of environment effect an EnvironmentEffectEvent carries; src names no values.
public enum EnvironmentEffectType
{
}
