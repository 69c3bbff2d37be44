/*
 * Writes the GameCoreModel's save data to storage through SaveUtils.
 */
using QFramework;

public class SaveGameCommand : AbstractCommand
{
    protected override void OnExecute()
    {
        this.GetUtility<SaveUtils>().SaveGame(this.GetModel<GameCoreModel>().GameSaveData);
    }
}
