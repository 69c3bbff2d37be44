/*
 * Polishes the item in the given slot with the selected craft material. It then pays the costs:
 * dust when a dust currency is selected, and one unit of the material. Next it updates the craft
 * selection, mission progress, guidance and achievement counts, and finally sends refresh events.
 * The order matters because the material and dust checks read CraftInfo after the item has been
 * consumed.
 */
using QFramework;
using UnityEngine;

public class PolishItemCommand : AbstractCommand
{
    public InventorySlot PolishItemInventorySlot;

    public PolishItemCommand(InventorySlot inventorySlot) {
        PolishItemInventorySlot = inventorySlot;
    }

    protected override void OnExecute()
    {
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        CraftSystem craftSystem = this.GetSystem<CraftSystem>();
        QuestSystem questSystem = this.GetSystem<QuestSystem>();

        InventoryType inventorySlotType = PolishItemInventorySlot.InventoryType;
        // The slot must hold an item, since its ItemID is read next.
        Item equipment = PolishItemInventorySlot.Item;
        ItemConfigSO config = itemManageSystem.GetItemConfig(equipment.ItemID);
        // For potions and eggs, a description is taken before polishing so that Crafted can
        // compare it with the result.
        string guidanceBefore = equipment is Potion || equipment is Egg ? GuidanceProgressStore.Describe(equipment) : null;

        //装备洗练
        craftSystem.PolishItem(equipment, config, playerModel.CraftInfo.CraftMaterialId);  

        // A dust ID of -1 means no dust is selected, so none is charged.
        if (playerModel.CraftInfo.CurrentDustCurrencyID != -1)
        {
            int dustConsumeAmount = craftSystem.GenerateDustConsumeAmount();
            itemManageSystem.ModifySharedCurrency(itemManageSystem.GetItemConfig(playerModel.CraftInfo.CurrentDustCurrencyID).CurrencyType,
                -dustConsumeAmount,true, true);
        }

        // Skill-stone upgrade materials are shared currencies laid out in the same order as their
        // item IDs: the Lv1 ID plus 2 maps to SkltupgMatLocator1 plus 2.
        if (playerModel.CraftInfo.CraftMaterialId >= ItemDB.SkillStoneUpgradeMaterialLv1 && playerModel.CraftInfo.CraftMaterialId <= ItemDB.SkillStoneUpgradeMaterialLv3)
        {
            //使用技能石装备升级石
            itemManageSystem.ModifySharedCurrency((SharedCurrencyType)((int)SharedCurrencyType.SkltupgMatLocator1 +
                playerModel.CraftInfo.CraftMaterialId - ItemDB.SkillStoneUpgradeMaterialLv1), -1, true, true);
        }
        else
        {    
            // One unit is taken from the selected material slot, which is read again afterwards to
            // see whether the stack ran out.
            itemManageSystem.ConsumeItem(playerModel.CraftInfo.CraftMaterialIndex 
                , playerModel.CraftInfo.craftMaterialInventoryType, 1);
            Item craftMaterial = itemManageSystem.GetInventory(playerModel.CraftInfo.craftMaterialInventoryType ,0)
            .Slots[playerModel.CraftInfo.CraftMaterialIndex].Item;
            //如果打孔材料物品为空，消耗所有对应材料
            if (craftMaterial == null)
            {
                // When the stack is used up, another slot holding the same material ID becomes the
                // craft material.
                InventorySlot materialSlot = itemManageSystem.GetMaterialSlotIndex(playerModel.CraftInfo.CraftMaterialId);
                craftSystem.SetCraftMaterial(materialSlot);
            }
        }

        // Dust is deselected once it can't be picked or can no longer pay for another polish.
        if (!craftSystem.CanPickDust() || !craftSystem.IsDustEnough(playerModel.CraftInfo.CurrentDustCurrencyID))
        {       
            craftSystem.SetDust(-1);
        }

        questSystem.TryCompleteMission(QuestType.PolishItem, -1);
        // Equipment-craft guidance counts any equipment except potions.
        if (equipment is Equipment && !(equipment is Potion))
        {
            GuidanceProgressStore.Complete(GuidanceTopic.EquipmentCraft);
        }

        GuidanceProgressStore.Crafted(equipment, guidanceBefore);
        SystemManager.instance.steamAchievement.IncreasePolishCnt();
        this.SendEvent<InventorySlotModifyEvent>(new InventorySlotModifyEvent(inventorySlotType, PolishItemInventorySlot.SlotIdx));
        // Right-click crafting skips the craft-panel refresh.
        if (!playerModel.IsRightClickCraft)
        {
            this.SendEvent<CraftItemModifyEvent>(new CraftItemModifyEvent(PolishItemInventorySlot.SlotIdx, CraftItemType.Item, InventoryType.Inventory));
        }
    }
}
