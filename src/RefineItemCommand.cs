/*
 * Refines the item in the given slot with the selected craft material and consumes one unit of
 * that material. It keeps the chosen stat entry selected while the item can still be refined, then
 * refreshes both the slot and the craft panel.
 */
using QFramework;

public class RefineItemCommand : AbstractCommand
{
    public InventorySlot RefineItemInventorySlot;

    public RefineItemCommand(InventorySlot inventorySlot) {
        RefineItemInventorySlot = inventorySlot;
    }

    protected override void OnExecute()
    {
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        CraftSystem craftSystem = this.GetSystem<CraftSystem>();

        InventoryType inventorySlotType = RefineItemInventorySlot.InventoryType;
        Item equipment = RefineItemInventorySlot.Item;
        // For potions and eggs, a description is taken before refining so that Crafted can compare
        // it with the result.
        string guidanceBefore = equipment is Potion || equipment is Egg ? GuidanceProgressStore.Describe(equipment) : null;

        //装备炼化
        craftSystem.RefineItem(equipment, playerModel.CraftInfo.CraftMaterialId);

        // 消耗材料物品
        InventorySlot materialItem = itemManageSystem.GetMaterialSlotIndex(playerModel.CraftInfo.CraftMaterialId);
        itemManageSystem.ConsumeItem(materialItem.SlotIdx, materialItem.InventoryType, 1);

        // The stat entry is reapplied only while the item can still be refined.
        if (craftSystem.CanCraftItemInMode(equipment, CraftMode.Refine))
        {
            craftSystem.SetStatsEntryIndex(playerModel.CraftInfo.StatsEntryIndex);
        }

        SystemManager.instance.steamAchievement.IncreaseRefineCnt();
        GuidanceProgressStore.Crafted(equipment, guidanceBefore);
        this.SendEvent<InventorySlotModifyEvent>(new InventorySlotModifyEvent(inventorySlotType, RefineItemInventorySlot.SlotIdx));
        this.SendEvent<CraftItemModifyEvent>(new CraftItemModifyEvent(RefineItemInventorySlot.SlotIdx, CraftItemType.Item, InventoryType.Inventory));
    }
}
