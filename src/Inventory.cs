using System;

/// <summary> A fixed number of slots of one InventoryType. Equipment and potion inventories hold EquipmentSlots. </summary>
[Serializable]
public class Inventory
{
    public InventoryType InventoryType;
    public InventorySlot[] Slots;

    public Inventory(int size, InventoryType inventoryType)
    {
        InventoryType = inventoryType;
        Slots = new InventorySlot[size];
        for (int i = 0; i < size; i++)
        {
            Slots[i] = inventoryType == InventoryType.Equipment || inventoryType == InventoryType.Potion
                ? new EquipmentSlot(i, inventoryType, inventoryType == InventoryType.Equipment ? (EquipmentSlotType)Math.Min(i, (int)EquipmentSlotType.Ring) : default)
                : new InventorySlot(i, inventoryType);
        }
    }

    /// <summary> Number of slots holding an item. </summary>
    public int ItemCount
    {
        get
        {
            int count = 0;
            foreach (var slot in Slots)
            {
                if (slot.Item != null) count++;
            }
            return count;
        }
    }
}

[Serializable]
public class InventorySlot
{
    public Item Item;
    public int Amount;
    public InventoryType InventoryType;
    public int SlotIdx;
    /// <summary> False while the slot is unusable (e.g. a pet slot not yet unlocked). </summary>
    public bool IsAvaliable = true;
    /// <summary> Locked slots keep their item in place (e.g. the selected massacre ticket). </summary>
    public bool IsLocked;

    public InventorySlot(int slotIdx, InventoryType inventoryType)
    {
        SlotIdx = slotIdx;
        InventoryType = inventoryType;
    }

    public void SetItem(Item item, int amount)
    {
        Item = amount > 0 ? item : null;
        Amount = Item == null ? 0 : amount;
    }
}

[Serializable]
public class EquipmentSlot : InventorySlot
{
    public EquipmentSlotType EquipmentSlotType;

    public EquipmentSlot(int slotIdx, InventoryType inventoryType, EquipmentSlotType equipmentSlotType) : base(slotIdx, inventoryType)
    {
        EquipmentSlotType = equipmentSlotType;
    }
}
