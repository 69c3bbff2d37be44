/*
 * Holds the game save, loaded through SaveUtils when the model initializes, and the local time the
 * session started.
 */
using QFramework;
using System;

public class GameCoreModel : AbstractModel
{
    public GameSaveData GameSaveData { get; set; }
    public DateTime GameEnterTime { get; set; }
    protected override void OnInit()
    {
        GameSaveData = this.GetUtility<SaveUtils>().LoadGame();
        GameEnterTime = DateTime.Now;
    }
}
