using System;
using System.Collections.Generic;

/// <summary> Base of everything an inventory slot can hold. </summary>
[Serializable]
public class Item
{
    public int ItemID;
    public string ItemName;
    public int Price;
    public bool IsChaos;
}

public interface IHasQuality
{
    QualityType GetQuality();
    void SetQuality(QualityType quality);
}

public interface IHasPrefix
{
    List<StatsEntry> GetPrefixStatsEntries();
}

public interface IHasSuffix
{
    List<StatsEntry> GetSuffixStatsEntries();
}
