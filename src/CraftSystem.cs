using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

/// <summary>
/// The craft bench: polishing rerolls an item's affix values, refining raises the chosen affix to its best roll;
/// the selection lives in PlayerModel.CraftInfo.
/// </summary>
public class CraftSystem : AbstractSystem
{
    protected override void OnInit()
    {
    }

    private CraftInfo CraftInfo => this.GetModel<PlayerModel>().CraftInfo;

    private static List<StatsEntry> Affixes(Item item)
    {
        var entries = new List<StatsEntry>();
        if (item is IHasPrefix prefixItem) entries.AddRange(prefixItem.GetPrefixStatsEntries());
        if (item is IHasSuffix suffixItem) entries.AddRange(suffixItem.GetSuffixStatsEntries());
        return entries;
    }

    /// <summary> Polish and refine roll gear within its item level's ranges; other items count as level 1. </summary>
    private static int LevelOf(Item item) => (item as Equipment)?.ItemLevel ?? 1;

    /// <summary> Rolls every affix again within StandardValue ± StandardDiffValue of its config (ItemManageSystem.RollStatsEntry). </summary>
    public void PolishItem(Item item, ItemConfigSO config, int materialId)
    {
        foreach (var entry in Affixes(item).Where(e => e.StatsID >= 0))
        {
            this.GetSystem<ItemManageSystem>().RollStatsEntry(entry, LevelOf(item), null);
        }
    }

    /// <summary> Raises the affix picked by CraftInfo.StatsEntryIndex to its best roll, StandardValue + StandardDiffValue. </summary>
    public void RefineItem(Item item, int materialId)
    {
        var affixes = Affixes(item);
        int index = CraftInfo.StatsEntryIndex;
        if (index < 0 || index >= affixes.Count || affixes[index].StatsID < 0) return;
        this.GetSystem<ItemManageSystem>().RollStatsEntry(affixes[index], LevelOf(item), 1);
    }

    public bool CanCraftItemInMode(Item item, CraftMode craftMode)
    {
        return craftMode == CraftMode.Refine ? Affixes(item).Count > 0 : item is IHasPrefix || item is IHasSuffix;
    }

    private Item CraftedItem()
    {
        int slotIndex = CraftInfo.ItemSlotIndex;
        var slots = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Inventory).Slots;
        return slotIndex >= 0 && slotIndex < slots.Length ? slots[slotIndex].Item : null;
    }

    /// <summary> Dust a polish costs: the crafted gear's tier, at least 1. </summary>
    public int GenerateDustConsumeAmount()
    {
        return Mathf.Max(1, (CraftedItem() as Equipment)?.GetTier() ?? 1);
    }

    /// <summary> Dust can be added when the crafted item is gear. </summary>
    public bool CanPickDust()
    {
        return CraftedItem() is Equipment;
    }

    public bool IsDustEnough(int dustItemId)
    {
        if (dustItemId < 0) return false;
        var currency = this.GetSystem<ItemManageSystem>().GetItemConfig(dustItemId).CurrencyType;
        return this.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(currency) >= GenerateDustConsumeAmount();
    }

    public void SetDust(int dustItemId)
    {
        CraftInfo.CurrentDustCurrencyID = dustItemId;
    }

    /// <summary> Selects the material in the slot (null: none left). </summary>
    public void SetCraftMaterial(InventorySlot slot)
    {
        CraftInfo.CraftMaterialIndex = slot?.SlotIdx ?? -1;
        CraftInfo.CraftMaterialId = slot?.Item?.ItemID ?? -1;
        if (slot != null) CraftInfo.craftMaterialInventoryType = slot.InventoryType;
    }

    public void SetStatsEntryIndex(int index)
    {
        CraftInfo.StatsEntryIndex = index;
    }
}
