/*
 * Totals the craft stones the player holds across the main inventory and the stone repository, and
 * returns a map from item ID to summed amount. The dictionary starts with twelve stone IDs at
 * zero, so each of them appears in the result even when none is owned. Item IDs outside that set
 * are never added.
 */
using System.Collections.Generic;
using QFramework;

public class CraftMaterialsQuery : AbstractQuery<Dictionary<int, int>>
{
    protected override Dictionary<int, int> OnDo()
    {
        var itemManager = this.GetSystem<ItemManageSystem>();
        var inventory = itemManager.GetInventory(InventoryType.Inventory);
        var inventorySlots = inventory.Slots;

        var stones = new Dictionary<int, int>
        {
            { ItemDB.MagicStone, 0 },
            { ItemDB.RefineStone, 0 },
            { ItemDB.MysticalStone, 0 },
            { ItemDB.LuckyStone, 0 },
            { ItemDB.AscensionStone, 0 },

            { ItemDB.CuttingStone, 0 },
            { ItemDB.BlendingStone, 0 },
            { ItemDB.ChaosStone, 0 },
            { ItemDB.PerfectBlendStone, 0 },
            { ItemDB.AdvanChaosStone, 0 },
            { ItemDB.MirrorStone,0 },
            { ItemDB.LegancyStatsModifyStone, 0 }
        };

        for (int i = 0; i < inventorySlots.Length; i++)
        {
            var item = inventorySlots[i].Item;
            if(item == null) continue;
            var itemConfig = itemManager.GetItemConfig(item.ItemID);
            // A slot counts only if its item config type is CraftCurrency and its ID is one of the
            // seeded keys. For example, 3 MagicStone in the inventory plus 5 in the repository
            // give 8.
            if(itemConfig.Type != ItemType.CraftCurrency) continue;
            if (stones.ContainsKey(item.ItemID)) stones[item.ItemID] += inventorySlots[i].Amount;
        }

        // The inventory variable is reused for the stone repository, and the same filter applies.
        inventory = itemManager.GetInventory(InventoryType.StoneRepository);
        for (int i = 0; i < inventory.Slots.Length; i++)
        {
            var item = inventory.Slots[i].Item;
            if(item == null) continue;
            var itemConfig = itemManager.GetItemConfig(item.ItemID);
            if (itemConfig.Type != ItemType.CraftCurrency) continue;
            if (stones.ContainsKey(item.ItemID)) stones[item.ItemID] += inventory.Slots[i].Amount;
        }

        return stones;
    }
}
