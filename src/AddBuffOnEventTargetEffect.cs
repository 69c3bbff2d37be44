/*
 * When the roll on TriggerChance succeeds, adds buff BuffID to a living target, crediting the
 * triggering buff's caster and its adding skill.
 */
using UnityEngine;
using QFramework;

[System.Serializable]
public class AddBuffOnEventTargetEffect : BuffEffect
{
    public int BuffID;
    public int TriggerChance = 100;

    public override void ApplyEffect(BattleUnit target, BuffInstance buffInstance)
    {
        if (target == null || !target.IsAlive || 
            !this.GetUtility<Utility>().IsSuccessTrigger(TriggerChance))
        {
            return;
        }
        this.GetSystem<BuffSystem>().AddBuff(buffInstance.Caster,target,
            BuffID, buffInstance.AddBuffSkill);
    }
}
