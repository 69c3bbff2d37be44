/*
 * Sets the hero's difficulty in the save data, applies it to the world through ItemManageSystem,
 * then sends the choice to listeners as a PickDifficultyEvent.
 */
using QFramework;

public struct PickDifficultyEvent
{
    public Difficulty SelectDifficulty;

    public PickDifficultyEvent(Difficulty difficulty)
    {
        SelectDifficulty = difficulty;
    }
}

public class PickDifficultyCommand : AbstractCommand
{
    public Difficulty SelectDifficulty;

    public PickDifficultyCommand(Difficulty difficulty)
    {
        SelectDifficulty = difficulty;
    }

    protected override void OnExecute()
    {
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        heroSaveData.SelectedDifficulty = SelectDifficulty;
        this.GetSystem<ItemManageSystem>().ModifyWorldDifficulty(SelectDifficulty);
        this.SendEvent(new PickDifficultyEvent(SelectDifficulty));
    }
}
