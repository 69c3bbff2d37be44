using System;
using System.Collections.Generic;
using UnityEngine;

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

    /// <summary> A fresh copy of the chain's mission from MissionDB; past the chain's last mission, MaxMission. </summary>
    public static Mission Of(MissionEnum missionEnum)
    {
        Mission data = Resources.Load<MissionDatabaseSO>("MissionDB").Missions.Find(m => m.MissionEnum == missionEnum);
        return data == null ? new Mission { MissionEnum = MissionEnum.MaxMission } : new Mission
        {
            MissionEnum = missionEnum,
            QuestType = data.QuestType,
            RequiredValue = data.RequiredValue,
            RequiredProgress = data.RequiredProgress,
            RewardItemIds = new List<int>(data.RewardItemIds),
            RewardItemAmounts = new List<int>(data.RewardItemAmounts),
        };
    }
}

/// <summary> The story mission chain, in MissionEnum order: each mission's requirement and rewards (Resources "MissionDB"). </summary>
public class MissionDatabaseSO : ScriptableObject
{
    public List<Mission> Missions = new List<Mission>();
}
