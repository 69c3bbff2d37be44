using System.Collections.Generic;
using UnityEngine;

/// <summary> Static data of one item id (ItemDatabaseSO.Items is indexed by ItemID). </summary>
public class ItemConfigSO : ScriptableObject
{
    public int ItemID;
    public string ItemName;
    public ItemType Type;
    public int Price;
    /// <summary> For dusts and other currency items: the shared currency they stand for. </summary>
    public SharedCurrencyType CurrencyType;
    public Sprite Icon;
}

public class EquipmentConfigSO : ItemConfigSO
{
    public EquipmentType EquipmentType;
    public bool IsLegendary;
    public int Tier = 1;
    /// <summary> StatsModifierDB id of the primary stats (-1 = none). </summary>
    public int PrimaryStatsID = -1;
    /// <summary> SkillDB id of the skill the gear carries (-1 = none). </summary>
    public int EquipmentSkillID = -1;
    /// <summary> StatsModifierDB ids the generated gear's prefixes and suffixes are drawn from. </summary>
    public List<int> PrefixStatsIDs = new List<int>();
    public List<int> SuffixStatsIDs = new List<int>();
}

public class PotionConfigSO : EquipmentConfigSO
{
    public int BuffID;
    public int MaxCharge;
    public int ConsumeThreshold;
    public int ChargeRecovery;
    public int ResourceRecovery;
}

/// <summary> Every item config, indexed by ItemID (Addressables key "ItemDB"). </summary>
[CreateAssetMenu(fileName = "ItemDatabase", menuName = "ProjectRichDB/ItemDatabase")]
public class ItemDatabaseSO : ScriptableObject
{
    public List<ItemConfigSO> Items = new List<ItemConfigSO>();
}

public class PetConfigSO : ItemConfigSO
{
    /// <summary> UnitDB id the pet fights as. </summary>
    public int UnitId;
}

public class SkillStoneConfigSO : ItemConfigSO
{
    public int SkillID;
    /// <summary> ActiveSkill, or SoulSkill for soul stones. </summary>
    public SkillType SkillType = SkillType.ActiveSkill;
}
