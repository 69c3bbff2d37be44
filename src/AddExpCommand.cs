/*
 * Adds AddExp to the shared Experience currency through ItemManageSystem, then sends a
 * PlayerResourceModifyEvent tagged EXP so listeners can refresh.
 */
using QFramework;

public class AddExpCommand : AbstractCommand
{
    public int AddExp;

    public AddExpCommand(int addExp)
    {
        AddExp = addExp;
    }

    protected override void OnExecute()
    {
        this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Experience, AddExp, true, true);
        this.SendEvent(new PlayerResourceModifyEvent(ResourceType.EXP));
    }
}
