using System;
using System.Collections.Generic;

/// <summary>
/// The hero's idle and auto-battle settings, saved with the hero.
/// </summary>
[Serializable]
public class IdleOptionInfo
{
    public ItemOperationType ItemOperationType;
    public List<FilterRule> FilterRules;
    public bool ShowAdvancedFilter;
    public List<ItemFilterRule> ItemFilterRules;
    public int[] StoneLevelFilters;
    public bool[] StoneTypeFilters;
    public bool[] MaterialFilters;
    public bool ApplyFilterRules;
    public bool AutoCollectRewards;
    public bool IsCastSkillWithoutTarget;
    public PickTargetType PlayerPickTargetType;
    public int HPUseThrehold;
    public int MPUseThrehold;
    public bool UseHPPotionWithHPBuff;
    public bool UseMPPotionWithMPBuff;
    public AutoUsePotionType HpPotionAutoUseType;
    public AutoUsePotionType MpPotionAutoUseType;
    public BattleEndOperation BattleEndOperation;
    public BattleEndOperation AbyssBattleEndOperation;
    public BattleEndOperation BossBattleEndOperation;
    public BattleEndOperation DemonAbyssBattleEndOperation;
}

public enum ItemOperationType
{
    None,
}

[Serializable]
public class ItemFilterRule
{
}

public enum AutoUsePotionType
{
    LowThreshold,
    CanUse,
    KeepPotionInCharge,
}

/// <summary>
/// Adventure mode settings: spawn interval, immediate respawn on a clear, monster amount and level.
/// </summary>
[Serializable]
public class AdventrueModeSaveInfo
{
    public float WaveInterval;
    public bool IsSpawnImmediate;
    public AdventureMonsterAmountType AdventureMonsterAmount;
    public AdventureMonsterLevelType AdventureMonsterLevel;
}

public enum AdventureMonsterAmountType
{
    Few,
    Normal,
    Many,
}

public enum AdventureMonsterLevelType
{
    Normal,
    Low,
    VeryLow,
    Lowest,
}

/// <summary>
/// The secret realm run in progress: the stone used, the round's challenge and the negative effects.
/// </summary>
public class SecretRealmModeInfo
{
    public SharedCurrencyType SecretRealmStoneType;
    public SecretRealmChallengeType ChallengeType;
    public List<SecretRealmNegative> NegativeEffects;
    public int HuntAmount;
    public int Round;
}
