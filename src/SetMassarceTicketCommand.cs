/*
 * Selects or clears the Massarce ticket from the main inventory. The inventory lock moves from the
 * old slot to the new one, and a MassarceTicketModifyEvent announces the change.
 */
using QFramework;

public class SetMassarceTicketCommand : AbstractCommand
{
    public int TicketIndex;
    public SetMassarceTicketCommand(int ticketIndex)
    {
        TicketIndex = ticketIndex;
    }

    protected override void OnExecute()
    {
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();

        // -1 clears the selection, unlocks the old slot and sends the event with a null ticket.
        if (TicketIndex == -1)
        {
            playerModel.MassarceModeInfo.MassarceTicket = null;
            int oldTicketIndex = playerModel.MassarceModeInfo.SelectedTicketIndex;
            playerModel.MassarceModeInfo.SelectedTicketIndex = -1;
            itemManageSystem.ModifyLockedSlotIndex(-1, oldTicketIndex
                , InventoryType.Inventory, InventoryType.Inventory);
            this.SendEvent<MassarceTicketModifyEvent>(new MassarceTicketModifyEvent(null));
            return;
        }
          
        // The previous index is passed so that its lock is released while the new slot is locked.
        int preTicketIndex = playerModel.MassarceModeInfo.SelectedTicketIndex;
        playerModel.MassarceModeInfo.SelectedTicketIndex = TicketIndex;
        itemManageSystem.ModifyLockedSlotIndex(TicketIndex, preTicketIndex, InventoryType.Inventory, InventoryType.Inventory);
        // The chosen slot must hold a MassarceTicket. The model stores a new ticket built from it,
        // while the event carries the slot's own ticket.
        MassarceTicket ticket = itemManageSystem.GetInventory(InventoryType.Inventory, 0).Slots[TicketIndex].Item as MassarceTicket;
        playerModel.MassarceModeInfo.MassarceTicket = new MassarceTicket(ticket);

        this.SendEvent<MassarceTicketModifyEvent>(new MassarceTicketModifyEvent(ticket));
    }
}
