/*
 * Sets the current story stage on the battle-stats model and sends a StageModifyEvent.
 */
using QFramework;

public class SetStoryStageCommand : AbstractCommand
{
    public int Stage;

    public SetStoryStageCommand(int stage)
    {
        Stage = stage;
    }

    protected override void OnExecute()
    {
        this.GetModel<BattleStatsModel>().StoryModeInfo.CurrentStoryStage = Stage;
        this.SendEvent<StageModifyEvent>(new StageModifyEvent(Stage));
    }
}
