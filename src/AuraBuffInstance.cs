/*
 * A BuffInstance whose BuffType is always AuraBuff, so checks on BuffType can single it out.
 */
using QFramework;
using UnityEngine;

public class AuraBuffInstance : BuffInstance
{
    public AuraBuffInstance(BattleUnit caster, BuffSO buffSO, SkillInstance addBuffSkill = null,float duration = 0, int layer = 1) :
        base(caster, buffSO, addBuffSkill, duration, layer)
    {
        BuffType = BuffType.AuraBuff;
    }
}
