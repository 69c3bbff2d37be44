/*
 * Makes a living target attack the caster. For a player character target, the battle manager
 * instead picks the player's target from the caster's position.
 */
using QFramework;
using UnityEngine;

[System.Serializable]
public class TauntEffect : SkillEffect
{
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleUnit targetUnit = targetDisplay.GetUnitInstance();
        if (targetUnit == null || !targetUnit.IsAlive)
            return;

        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
        // Player characters are retargeted through the battle manager, and the early return keeps
        // their Target field from being assigned directly.
        if (battleManageSystem.IsPlayerCharacterUnit(targetUnit))
        {
            battleManageSystem.PickPlayerTarget(caster.BattlePosition);
            return;
        }

        targetUnit.Target = caster;
    }
}
