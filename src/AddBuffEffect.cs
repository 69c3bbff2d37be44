using QFramework;

/// <summary>
/// Puts Buff on the target (or on the caster with IsEffectCaster) with AddBuffProb percent chance.
/// Duration and value grow with the skill's real level.
/// </summary>
[System.Serializable]
public class AddBuffEffect : SkillEffect
{
    public BuffSO Buff;
    public float AddBuffDuration;
    public float AddBuffDurationPerLevel;
    public int BuffModifyValue;
    public int BuffModifyValuePerLevel;
    public int AddBuffProb = 100;
    public int layer = 1;
    public bool IsEffectCaster;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleUnit target = IsEffectCaster ? caster : targetDisplay?.GetUnitInstance();
        if (target == null || !target.IsAlive)
            return;
        if (!this.GetUtility<Utility>().IsSuccessTrigger(AddBuffProb))
            return;
        this.GetSystem<BuffSystem>().AddBuff(caster, target, Buff.Config.BuffID, skillInstance,
            GetLevelDuration(skillInstance.RealLevel), layer, GetBuffModifyValue(skillInstance.RealLevel));
    }

    public int GetBuffModifyValue(int level)
    {
        return BuffModifyValue + BuffModifyValuePerLevel * level;
    }

    public float GetLevelDuration(int level)
    {
        return AddBuffDuration + AddBuffDurationPerLevel * level;
    }
}
