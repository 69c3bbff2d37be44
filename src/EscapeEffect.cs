/*
 * Takes a living caster out of the battle through the battle manager; if the caster is already
 * dead, the cast does nothing.
 */
using QFramework;
using UnityEngine;

public class EscapeEffect : SkillEffect
{
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDiaplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        if (!caster.IsAlive)
            return;

        this.GetSystem<BattleManageSystem>().RemoveUnit(caster);
    }
}
