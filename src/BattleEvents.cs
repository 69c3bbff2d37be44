/*
 * Event payloads of the battle, each built by a constructor that copies every argument into the
 * field of the same name. The structs with no fields carry no data, so a listener learns only that
 * the moment came. Reference-typed fields such as units, skill instances and sets are shared with
 * the sender, not copied.
 */
using System.Collections.Generic;
using UnityEngine;

// Events the battle system sends.

public struct BattleFinishedEvent
{
    /// <summary>
    /// A default-constructed event also reads false, so only the constructor can report success.
    /// </summary>
    public bool IsSuccess;

    public BattleFinishedEvent(bool isSuccess)
    {
        IsSuccess = isSuccess;
    }
}

public struct BattleUnitDieEvent
{
    public BattleUnit BattleUnit;

    public BattleUnitDieEvent(BattleUnit battleUnit)
    {
        BattleUnit = battleUnit;
    }
}

public struct KillEvent
{
    public BattleUnit Caster;
    public BattleUnit Target;
    public SuperNumber OverKillDamage;
    /// <summary>
    /// A set, so each element type appears at most once; the listener holds the sender's own set,
    /// and a change to it is seen by the sender.
    /// </summary>
    public HashSet<ElementDamageType> ElementDamageTypes;
    public SkillInstance KillSkill;

    public KillEvent(BattleUnit caster, BattleUnit target, SuperNumber overKillDamage, HashSet<ElementDamageType> elementDamageTypes, SkillInstance killSkill)
    {
        Caster = caster;
        Target = target;
        OverKillDamage = overKillDamage;
        ElementDamageTypes = elementDamageTypes;
        KillSkill = killSkill;
    }
}

public struct TakeDamageEvent
{
    public BattleUnit Caster;
    public BattleUnit Target;
    public Damage Damage;

    public TakeDamageEvent(BattleUnit caster, BattleUnit target, Damage damage)
    {
        Caster = caster;
        Target = target;
        Damage = damage;
    }
}

public struct BattleUnitHealEvent
{
    public BattleUnit BattleUnit;
    public SuperNumber HealAmount;

    public BattleUnitHealEvent(BattleUnit battleUnit, SuperNumber healAmount)
    {
        BattleUnit = battleUnit;
        HealAmount = healAmount;
    }
}

public struct DodgeEvent
{
    public BattleUnit Caster;
    public BattleUnit Target;
    public SkillInstance SkillInstance;

    public DodgeEvent(BattleUnit caster, BattleUnit target, SkillInstance skillInstance)
    {
        Caster = caster;
        Target = target;
        SkillInstance = skillInstance;
    }
}

public struct DropItemEvent
{
    public Item DropItem;
    /// <summary>
    /// A Vector3 scene position, unlike the BattlePosition values of the projectile and terrain
    /// events; DropItemCommand fills it with the position it was given for the fallen unit.
    /// </summary>
    public Vector3 BattleUnitPosition;

    public DropItemEvent(Item dropItem, Vector3 battleUnitPosition)
    {
        DropItem = dropItem;
        BattleUnitPosition = battleUnitPosition;
    }
}

/// <summary>
/// Progress is the time elapsed, TimeLeft the time still to run.
/// </summary>
public struct CountDownModifyEvent
{
    public float Progress;
    public float TimeLeft;

    public CountDownModifyEvent(float progress, float timeLeft)
    {
        Progress = progress;
        TimeLeft = timeLeft;
    }
}

public struct BattleUnitAttackProgressModifyEvent
{
    /// <summary>
    /// Says which of a unit's timed actions this is: a cast, a base attack or a sub base attack;
    /// Progress and RemainTime belong to that action, and SkillInstance is the skill it concerns.
    /// </summary>
    public AttackProgressType AttackProgressType;
    public BattleUnit BattleUnit;
    public float Progress;
    public float RemainTime;
    public SkillInstance SkillInstance;

    public BattleUnitAttackProgressModifyEvent(AttackProgressType attackProgressType, BattleUnit battleUnit, float progress, float remainTime, SkillInstance skillInstance)
    {
        AttackProgressType = attackProgressType;
        BattleUnit = battleUnit;
        Progress = progress;
        RemainTime = remainTime;
        SkillInstance = skillInstance;
    }
}

public struct GenerateProjectileEvent
{
    /// <summary>
    /// Both ends are BattlePosition values, not scene coordinates.
    /// </summary>
    public BattlePosition CasterPosition;
    public BattlePosition TargetPosition;
    public SkillInstance SkillInstance;
    public SkillConfigSO SkillConfig;

    public GenerateProjectileEvent(BattlePosition casterPosition, BattlePosition targetPosition, SkillInstance skillInstance, SkillConfigSO skillConfig)
    {
        CasterPosition = casterPosition;
        TargetPosition = targetPosition;
        SkillInstance = skillInstance;
        SkillConfig = skillConfig;
    }
}

public struct GenerateTerrainEffectEvent
{
    public BattleUnit Caster;
    public BattlePosition TerrainPosition;
    public TerrainInstance TerrainInstance;

    public GenerateTerrainEffectEvent(BattleUnit caster, BattlePosition terrainPosition, TerrainInstance terrainInstance)
    {
        Caster = caster;
        TerrainPosition = terrainPosition;
        TerrainInstance = terrainInstance;
    }
}

public struct UsePotionEvent
{
    /// <summary>
    /// An index into the potion slots, not an item ID.
    /// </summary>
    public int PotionSlotIndex;

    public UsePotionEvent(int potionSlotIndex)
    {
        PotionSlotIndex = potionSlotIndex;
    }
}

public struct BattleProgressFullEvent
{
}

public struct SecretRealmRoundEndEvent
{
}

public struct ResetBattleEvent
{
}

public struct StartSessionEvent
{
}

/// <summary>
/// The hero's main-hand or off-hand base attack skill changed.
/// </summary>
public struct BaseSkillModifyEvent
{
    /// <summary>
    /// False names the off-hand, so one event type serves both hands.
    /// </summary>
    public bool IsMainHand;

    public BaseSkillModifyEvent(bool isMainHand)
    {
        IsMainHand = isMainHand;
    }
}
