using System;
using System.Collections.Generic;

/// <summary> Wearable gear: a primary entry, prefixes, suffixes and a chaos entry, plus an optional skill. </summary>
[Serializable]
public class Equipment : Item, IHasQuality, IHasPrefix, IHasSuffix
{
    public EquipmentType EquipmentType;
    public QualityType Quality;
    public int Tier = 1;
    /// <summary> The level the gear was made at; its stat values grow with it. </summary>
    public int ItemLevel = 1;
    public StatsEntry PrimaryStats;
    public List<StatsEntry> PrefixStats = new List<StatsEntry>();
    public List<StatsEntry> SuffixStats = new List<StatsEntry>();
    public StatsEntry ChaosStats;
    public SkillInstance EquipmentSkill;

    public QualityType GetQuality() => Quality;
    public void SetQuality(QualityType quality) => Quality = quality;
    public int GetTier() => Tier;
    public List<StatsEntry> GetPrefixStatsEntries() => PrefixStats;
    public List<StatsEntry> GetSuffixStatsEntries() => SuffixStats;
}
