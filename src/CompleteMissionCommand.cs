/*
 * Pays out the hero's current story mission and then concludes it. A RewardClaimScope guards the
 * whole claim, so a nested call made while one is active returns at once. TryConcludeQuestRewards
 * must approve the full reward set before any item is made. Each reward is generated at the hero's
 * level, a few item types get fixed properties, and the items go to the main inventory.
 */
using QFramework;
using UnityEngine;

public class CompleteMissionCommand : AbstractCommand
{
    protected override void OnExecute()
    {
        if (QuestSystem.RewardClaimScope.IsActive)
        {
            return;
        }

        // Disposed when OnExecute returns, on every path below, which ends the claim.
        using var rewardClaimScope = new QuestSystem.RewardClaimScope();

        QuestSystem questSystem = this.GetSystem<QuestSystem>();
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        Mission mission = heroSaveData.CurrentMission;
        questSystem.RepairLearnTalentReward(mission);

        // MaxMission counts as no mission to claim.
        if (mission == null || mission.MissionEnum == MissionEnum.MaxMission || 
            !mission.IsMissionComplete) 
        {            
            return;
        }
        // If the rewards are rejected, nothing is granted and the mission stays open.
        if (!this.GetSystem<QuestSystem>().TryConcludeQuestRewards(mission.RewardItemIds.ToArray(), mission.RewardItemAmounts.ToArray(), InventoryType.Inventory))
        {
            return;
        }

        //生成每个奖励
        for (int i = 0; i < mission.RewardItemIds.Count;i++)
        {
            // RewardItemIds and RewardItemAmounts are read by the same index, so they must be the
            // same length; each item is made with quantity 1 and its amount is applied on add.
            Item rewardItem = itemManageSystem.GenerateItem(mission.RewardItemIds[i], 1, heroSaveData.HeroLevel.CurLevel); 
            if (this.SendQuery(new HeroSaveQuery()).CurrentMission.MissionEnum == MissionEnum.StoryStage14 
                && rewardItem.ItemID == ItemDB.SupportGem)
            {
                (rewardItem as SupportGem).SupportGemID = SupportGemDB.AutoClickSup;
            }

            // Reward eggs are given already fully hatched.
            if (rewardItem.ItemID == ItemDB.Egg)
            {
                (rewardItem as Egg).CurrentHatch = (rewardItem as Egg).HatchThreshold;
            }

            if (rewardItem.ItemID == ItemDB.MassarceTicket)
            {
                (rewardItem as MassarceTicket).EnemyLevel = 10;
            }

            itemManageSystem.AddItem(rewardItem,mission.RewardItemAmounts[i], InventoryType.Inventory);
        }

        // Concluded only after every reward has been added.
        questSystem.ConcludeMission();
    }
}
