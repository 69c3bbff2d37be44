/*
 * Claims the rewards of one tracked quest by its index in TrackQuests. A RewardClaimScope blocks
 * nested claims, and the index is bounds-checked. The quest must exist and be completed, and
 * TryConcludeQuestRewards must approve the set. The quest's items are then added, its slot is
 * cleared and achievement progress is updated. A QuestTrackModifyEvent tells listeners which slot
 * changed.
 */
using QFramework;

public class CompleteQuestCommand : AbstractCommand
{
    public int QuestIndex;

    public CompleteQuestCommand(int questIndex)
    {
        QuestIndex = questIndex;
    }

    protected override void OnExecute()
    {
        if (QuestSystem.RewardClaimScope.IsActive)
        {
            return;
        }

        using var rewardClaimScope = new QuestSystem.RewardClaimScope();

        Quest[] quests = this.SendQuery(new HeroSaveQuery()).TrackQuests;
        // An index out of range or a missing list ends the claim without effect.
        if (quests == null || QuestIndex < 0 || QuestIndex >= quests.Length)
        {
            return;
        }

        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        Quest quest = quests[QuestIndex];
        if (quest == null || !quest.IsCompleted)
        {
            return;
        }

        QuestSystem questSystem = this.GetSystem<QuestSystem>();
        // The approval check takes item IDs, so the IDs are copied out of the reward items into an
        // array in the same order as RewardItemAmounts.
        int[] rewardItemIds = new int[quest.RewardItems.Length];
        for (int i = 0; i < quest.RewardItems.Length; i++)
        {
            rewardItemIds[i] = quest.RewardItems[i].ItemID;
        }

        if (!questSystem.TryConcludeQuestRewards(rewardItemIds, quest.RewardItemAmounts, InventoryType.Inventory))
        {
            return;
        }

        //发放完成任务的奖励
        for (int i = 0; i < quest.RewardItems.Length;i++)
        {
            // The quest's own item objects are added, not newly generated ones.
            itemManageSystem.AddItem(quest.RewardItems[i], quest.RewardItemAmounts[i], InventoryType.Inventory);
        }

        // Clearing the slot is what stops the same quest from being claimed twice.
        quests[QuestIndex] = null;

        SystemManager.instance.steamAchievement.IncreaseQuestCnt();
        // Only Epic and Legend quests unlock achievements; each claim counts towards the quest
        // count.
        if (quest.QualityType == QualityType.Epic)
        {
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_BOUNTY_BOARD_1_EPIC);
        }

        if (quest.QualityType == QualityType.Legend)
        {
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_BOUNTY_BOARD_1_LEGENDARY);
        }

        this.SendEvent<QuestTrackModifyEvent>(new QuestTrackModifyEvent(QuestIndex));
    }
}
