/*
 * Hatches the egg in main-inventory slot SlotIndex into a pet item and marks the egg-hatching
 * guidance as done.
 */
using UnityEngine;
using QFramework;

public class HatchEggCommand : AbstractCommand
{
    public int SlotIndex;

    public HatchEggCommand(int slotIndx)
    {
        SlotIndex = slotIndx;
    }

    protected override void OnExecute()
    {
        PetSystem petSystem = this.GetSystem<PetSystem>();
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();

        // The slot must hold an Egg, because its data decides the pet ID and initial state.
        Egg egg = itemManageSystem.GetInventory(InventoryType.Inventory, 0).Slots[SlotIndex].Item as Egg;
        int petID =  petSystem.GeneratePetId(egg);

        // The pet starts at level 1 and is set up from the egg before the egg is consumed.
        Pet pet = itemManageSystem.GenerateItem(petID, 1, 1) as Pet;
        petSystem.InitPet(pet, egg);

       // One egg is removed before the pet is added, so a stack of one frees its slot first.
       itemManageSystem.ConsumeItem(SlotIndex, InventoryType.Inventory, 1);

       itemManageSystem.AddItem(pet, 1, InventoryType.Inventory);
        GuidanceProgressStore.Complete(GuidanceTopic.EggHatch);
        }
}
