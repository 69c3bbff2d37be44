/*
 * Returns the HeroSaveData at the save index currently selected in PlayerModel, taken from the
 * GameCoreModel save data.
 */
using QFramework;

public class HeroSaveQuery : AbstractQuery<HeroSaveData>
{
    protected override HeroSaveData OnDo()
    {
        var saveIdx = this.GetModel<PlayerModel>().SelectSaveIdx;
        return this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[saveIdx];
    }
}
