/*
 * Sets the current story chapter, resets its stage to 0 and sends a ChapterModifyEvent.
 */
using QFramework;

public class SetStoryChapterCommand : AbstractCommand
{
    public int Chapter;

    public SetStoryChapterCommand(int chapter)
    {
        Chapter = chapter;
    }

    protected override void OnExecute()
    {
        this.GetModel<BattleStatsModel>().StoryModeInfo.CurrentStoryChapter = Chapter;
        // The nested command sends its StageModifyEvent before the ChapterModifyEvent below.
        this.SendCommand(new SetStoryStageCommand(0));
        this.SendEvent<ChapterModifyEvent>(new ChapterModifyEvent(Chapter));
    }
}
