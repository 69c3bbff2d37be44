/*
 * Asks the battle manager to reset the caster's skill whose id is set in ResetSkillID; the target
 * and the skill instance are ignored.
 */
using QFramework;
using UnityEngine;

public class ResetSkillEffect : SkillEffect
{
    public int ResetSkillID;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        this.GetSystem<BattleManageSystem>().ResetUnitSkill(caster, ResetSkillID);
    }
}
