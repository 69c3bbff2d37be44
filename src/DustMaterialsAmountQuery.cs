/*
 * Builds a twelve-entry array of shared currency amounts from the game save, where entry k holds
 * SharedCurrencyType value k+1.
 */
using QFramework;

public class DustMaterialsAmountQuery : AbstractQuery<int[]>
{
    protected override int[] OnDo()
    {
        var dusts = new int[12];

        var saveData = this.GetModel<GameCoreModel>().GameSaveData;
        
        for (var i = 0; i < 6; i++)
        {
            dusts[i] = saveData.GetSharedCurrency((SharedCurrencyType)(1 + i));
        }
        for (var i = 0; i < 6; i++)
        {
            // The second loop continues the same numbering: i = 2 stores type 9 in dusts[8].
            dusts[i + 6] = saveData.GetSharedCurrency((SharedCurrencyType)(1 + 6 + i));
        }

        return dusts;
    }
}
