using System;
using QFramework;

/// <summary> Tracked quests and the hero's story mission: progress, completion and reward room. </summary>
public class QuestSystem : AbstractSystem
{
    /// <summary> Marks a reward claim in progress so a nested claim is refused. </summary>
    public class RewardClaimScope : IDisposable
    {
        public static bool IsActive { get; private set; }

        public RewardClaimScope()
        {
            IsActive = true;
        }

        public void Dispose()
        {
            IsActive = false;
        }
    }

    protected override void OnInit()
    {
    }

    private HeroSaveData Hero => this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[this.GetModel<PlayerModel>().SelectSaveIdx];

    /// <summary> Advances the current mission when the event matches it (value -1 means any). </summary>
    public void TryCompleteMission(QuestType questType, int value = -1)
    {
        Mission mission = Hero.CurrentMission;
        if (mission == null || mission.IsMissionComplete || mission.MissionEnum == MissionEnum.MaxMission
            || mission.QuestType != questType || (value != -1 && value < mission.RequiredValue))
        {
            return;
        }
        mission.Progress++;
        mission.IsMissionComplete = mission.Progress >= mission.RequiredProgress;
    }

    /// <summary> Counts the event on every tracked quest of that type. </summary>
    public void UpdateQuestProgress(QuestType questType, int value = -1)
    {
        foreach (Quest quest in Hero.TrackQuests)
        {
            if (quest == null || quest.IsCompleted || quest.QuestType != questType) continue;
            quest.Progress++;
            quest.IsCompleted = quest.Progress >= quest.RequiredProgress;
        }
    }

    /// <summary> A learn-talent mission counts as done when the hero has already spent a talent point. </summary>
    public void RepairLearnTalentReward(Mission mission)
    {
        if (mission != null && !mission.IsMissionComplete && mission.QuestType == QuestType.LearnTalent
            && this.GetModel<PlayerModel>().TalentTree?.TotalPointsUsed > 0)
        {
            mission.Progress = mission.RequiredProgress;
            mission.IsMissionComplete = true;
        }
    }

    /// <summary> True when all the rewards fit into the inventory. </summary>
    public bool TryConcludeQuestRewards(int[] itemIds, int[] amounts, InventoryType inventoryType)
    {
        return this.GetSystem<ItemManageSystem>().CanAddItems(itemIds, amounts, inventoryType);
    }

    /// <summary> Closes the claimed mission and moves on to the next one. </summary>
    public void ConcludeMission()
    {
        Hero.CurrentMission = Mission.Of(Hero.CurrentMission.MissionEnum + 1);
        this.GetModel<GameCoreModel>().GameSaveData.MissionCompleted = Hero.CurrentMission.MissionEnum == MissionEnum.MaxMission;
    }

    public void UnlockChallenge(ChallengeType challengeType)
    {
        Hero.UnlockedChallengeTypes[(int)challengeType] = true;
    }
}
