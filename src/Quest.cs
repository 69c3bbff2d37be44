using System;
using System.Collections.Generic;

/// <summary> A bounty-board quest: count QuestType events until RequiredProgress, then claim the reward items. </summary>
[Serializable]
public class Quest
{
    public QuestType QuestType;
    public QualityType QualityType;
    public int Progress;
    public int RequiredProgress = 1;
    public bool IsCompleted;
    public Item[] RewardItems = new Item[0];
    public int[] RewardItemAmounts = new int[0];
}

/// <summary>
/// The hero's current story mission. Done once Progress reaches RequiredProgress for QuestType events whose value
/// is at least RequiredValue.
/// </summary>
[Serializable]
public class Mission
{
    public MissionEnum MissionEnum;
    public QuestType QuestType;
    public int RequiredValue = -1;
    public int Progress;
    public int RequiredProgress = 1;
    public bool IsMissionComplete;
    public List<int> RewardItemIds = new List<int>();
    public List<int> RewardItemAmounts = new List<int>();
}
