/*
 * Rolls a trigger chance against GenGoldThrehold and, if the roll succeeds, adds gold to the
 * shared currency pool, scaled by the skill's level.
 */
using QFramework;
using UnityEngine;

public class GenGoldEffect : SkillEffect
{
    public int BaseGoldAmount;
    public int GoldAmountPerLevel;
    public int GenGoldThrehold;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        if (this.GetUtility<Utility>().IsSuccessTrigger(GenGoldThrehold))
        {
            int goldAmount = GetGenAmount(skillInstance);
            this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, goldAmount);
        }
    }

    /// <summary>
    /// The amount grows linearly with level. For example, with BaseGoldAmount 5, GoldAmountPerLevel
    /// 2 and RealLevel 3, the result is 5 + 2·3 = 11.
    /// </summary>
    public int GetGenAmount(SkillInstance skillInstance)
    {
        return BaseGoldAmount + GoldAmountPerLevel * skillInstance.RealLevel;
    }
}
