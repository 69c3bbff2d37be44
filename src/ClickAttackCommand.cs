/*
 * Dispatches a click on a battle unit: enemy and dummy display types go to
 * BattleManageSystem.ClickAttack, and every other display type goes to ClickPlayer.
 */
using QFramework;

/// <summary>
/// 点击攻击指令：按目标类型攻击敌方单位或点击玩家单位。
/// </summary>
public class ClickAttackCommand : AbstractCommand
{
    public BattleUnit Target;

    public ClickAttackCommand(BattleUnit target)
    {
        Target = target;
    }

    protected override void OnExecute()
    {
        // Target and its BattlePosition are dereferenced here, so both must be set.
        if (Target.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy ||
            Target.BattlePosition.DisplayType == BattleUnitDisplayType.Dummy)
        {
            this.GetSystem<BattleManageSystem>().ClickAttack(Target);
        }
        else
        {
            this.GetSystem<BattleManageSystem>().ClickPlayer(Target);
        }
    }
}
