using QFramework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One shown inventory slot. The mouse-over slot is kept in DragDisplay while no pick is open; a click on an unpicked
/// support gem opens the pick view for it.
/// </summary>
public class InventorySlotView : MonoBehaviour, IController
{
    public InventoryType InventoryType;
    public int SlotIdx;
    public Image ItemImage;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public InventorySlot GetInventorySlotInfo(InventorySlotView slotView)
    {
        return this.GetSystem<ItemManageSystem>().GetInventory(slotView.InventoryType).Slots[slotView.SlotIdx];
    }

    public void ShowItem()
    {
        ItemImage.enabled = GetInventorySlotInfo(this).Item != null;
    }

    public void PointerEnter()
    {
        DragDisplay.instance.MouseData.InventorySlotViewMouseOver = this;
    }

    public void PointerExit()
    {
        if (!DragDisplay.instance.MouseData.IsPickingSkill && DragDisplay.instance.MouseData.InventorySlotViewMouseOver == this)
            DragDisplay.instance.MouseData.InventorySlotViewMouseOver = null;
    }

    public void OnClick()
    {
        if (GetInventorySlotInfo(this).Item is not SupportGem { SupportGemID: -1 } gem) return;
        var mouseData = DragDisplay.instance.MouseData;
        mouseData.SupportGemToPick = gem;
        mouseData.IsPickingSkill = true;
        mouseData.InventorySlotViewMouseOver = this;
        SupportGemView.Instance.ShowPickView();
    }
}
