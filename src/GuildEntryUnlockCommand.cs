/*
 * Unlocks one guild feature in the save data and then announces it with a GuildEntryUnlockEvent.
 */
using QFramework;

public class GuildEntryUnlockCommand : AbstractCommand
{
    public GuildEntryUnlockType Type;

    public GuildEntryUnlockCommand(GuildEntryUnlockType type)
    {
        Type = type;
    }

    protected override void OnExecute()
    {
        GameCoreModel gameCoreModel = this.GetModel<GameCoreModel>();

        // Each case sets one save flag; a type with no case sets nothing, but the event is still
        // sent.
        switch (Type)
        {
            case GuildEntryUnlockType.ItemFilter:
                gameCoreModel.GameSaveData.GameUnlockInfo.UnlockItemFilter = true;
                break;
            case GuildEntryUnlockType.PetExpedition:
                gameCoreModel.GameSaveData.GameUnlockInfo.UnlockPetExpedition = true;
                break;
            // The star map also has its tree unlocked and becomes the active talent tree.
            case GuildEntryUnlockType.StarMap:
                gameCoreModel.GameSaveData.GameUnlockInfo.UnlockStarMap = true;
                this.GetModel<PlayerModel>().StarMapTree.UnlockStarMap();
                this.GetSystem<TalentTreeSystem>().SetTalentTree(TalentTreeType.StarMap);
                break;
            case GuildEntryUnlockType.AutoUsePotion:
                gameCoreModel.GameSaveData.GameUnlockInfo.UnlockAutoUsePotions = true;
                break;
        }

        this.SendEvent<GuildEntryUnlockEvent>(new GuildEntryUnlockEvent(Type));
    }
}
