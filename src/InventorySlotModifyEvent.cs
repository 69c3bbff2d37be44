/// <summary>
/// Constructor order is slot before inventory, unlike the fields. inventoryIdx defaults to 0 and
/// isSetSlot to false.
/// </summary>
public struct InventorySlotModifyEvent
{
    /// <summary>
    /// 物品欄類型
    /// </summary>
    public InventoryType InventoryType;
    /// <summary>
    /// 物品欄編號
    /// </summary>
    public int InventoryIdx;
    /// <summary>
    /// 插槽編號
    /// </summary>
    public int SlotIdx;
    /// <summary>
    /// 是否設置插槽
    /// </summary>
    public bool IsSetSlot;

    /// <summary>
    /// 物品欄修改事件構造函數
    /// </summary>
    /// <param name="inventoryType">物品欄類型</param>
    /// <param name="slotIdx">插槽編號</param>
    /// <param name="inventoryIdx">物品欄編號</param>
    /// <param name="isSetSlot">是否設置插槽</param>
    public InventorySlotModifyEvent(InventoryType inventoryType, int slotIdx, int inventoryIdx = 0, bool isSetSlot = false)
    {
        InventoryType = inventoryType;
        SlotIdx = slotIdx;
        InventoryIdx = inventoryIdx;
        IsSetSlot = isSetSlot;
    }
}
