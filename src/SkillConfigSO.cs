/*
 * Plain data asset with no behaviour of its own: every field is public and set in the inspector
 * under the Header groups, and other code reads it, for example SkillEffectPoolManager
 * instantiates and pools EffectPrefab. Lists and arrays start empty instead of null, so an asset
 * that never sets them can still be iterated.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One skill's data: cost, timing, tags, targeting and the effect prefab a cast plays.
/// </summary>
public class SkillConfigSO : ScriptableObject
{
    public int SkillID;
    public string SkillName;
    public Sprite SkillIcon;
    public List<SkillTag> Tags = new List<SkillTag>();
    public List<SkillTag> RequireAutoSkillTag = new List<SkillTag>();
    public EquipmentType[] EquipmentRequirements = new EquipmentType[0];
    public AttributeType[] AttributeRequirements = new AttributeType[0];
    public bool IsPassiveSkill;

    [Header("Cast")]
    public float CastTime = 1f;
    public float Cooldown;
    public int ExtraRepeatCastCount;
    public float RepeatDelayTime;

    [Header("Cost")]
    public float Cost;
    /// <summary>
    /// Starts at 1, while the other numbers in the cost group start at 0.
    /// </summary>
    public float CostIncPara = 1f;
    /// <summary>
    /// A new asset defaults to MP.
    /// </summary>
    public ResourceType CostResource = ResourceType.MP;
    public int SoulPointCost;

    [Header("Soul skill")]
    public ConditionCastType ConditionCastType;
    public bool IsNeedToInsertAutoSkill;
    public GenEnergyType GenEnergyType;
    public int GenEnergyValue;

    [Header("Targets")]
    public SkillTargetType TargetType;
    public TargetCountType TargetCountType;
    public int TargetCount;
    public bool NoNeedTarget;

    [Header("Effect")]
    public GameObject EffectPrefab;
    public bool IsNeedToInstantiateEffect;
    public bool IsProjectile;
    public int ExtraProjectileCnt;
}
