/*
 * Reads the stored amount of one shared currency, chosen at construction, straight from the
 * GameCoreModel save data. DustMaterialsAmountQuery reads the same source for twelve types at
 * once.
 */
using QFramework;

public class SharedCurrencyAmountQuery : AbstractQuery<int>
{
    public SharedCurrencyType SharedCurrencyType;
    public SharedCurrencyAmountQuery(SharedCurrencyType sharedCurrencyType)
    {
        SharedCurrencyType = sharedCurrencyType;
    }
    protected override int OnDo()
    {
        var saveData = this.GetModel<GameCoreModel>().GameSaveData;
        
        return saveData.GetSharedCurrency(SharedCurrencyType);
    }
}
