/*
 * Holds a damage pool for a periodic buff, scaled at creation to this instance's share of the
 * configured duration and paid out one slice per GetModifyValue call.
 */
using System;

/// <summary>
/// 周期性伤害 BUFF（PeriodicEffectBuff）
/// </summary>
public class PeriodicBuffInstance:BuffInstance
{
    public float TriggerInterval;
    private int _BuffModifyValue;
    public PeriodicBuffInstance(BattleUnit caster, BuffSO buffSO, SkillInstance addBuffSkill = null, float duration = 0, int layer = 1, int buffModifyValue = 0) : base(caster, buffSO, addBuffSkill, duration, layer)
    {
        BuffType = BuffType.PeriodicEffectBuff;
        // Except for ResidualPoison, the pool is scaled: 100 over a configured 10 s with 5 s here
        // gives 50. The 0.01 floor avoids dividing by zero.
        _BuffModifyValue = addBuffSkill != null && addBuffSkill.SkillID == SkillDB.ResidualPoison
            ? buffModifyValue
            : ClampPool((double)buffModifyValue * CurrentDuration / Math.Max(0.01, BuffSO.Config.Duration));
        TriggerInterval = ((PeriodicEffectBuffSO)buffSO).TriggerInterval;
    }

    public int GetModifyValue()
    {
        float maxDuration = CurrentDuration + TriggerInterval >= TriggerInterval
            ? CurrentDuration + TriggerInterval
            : TriggerInterval;

        // Each tick takes the pool's share of the remaining time plus one interval, rounded up and
        // capped at the pool left: pool 50, interval 1, CurrentDuration 4 gives ceil(50/5) = 10.
        int modifyValue = (int)Math.Min(_BuffModifyValue, ClampPool(Math.Ceiling((double)_BuffModifyValue * TriggerInterval / maxDuration)));
        _BuffModifyValue -= modifyValue;
        return modifyValue;
    }

    public void ChangeBuffModifyValue(double ValueToAdd)
    {
        _BuffModifyValue = ClampPool(_BuffModifyValue + ValueToAdd);
    }

    public static int ClampPool(double value)
    {
        if (double.IsNaN(value))
        {
            return 0;
        }

        return (int)Math.Max(0, Math.Min(int.MaxValue, Math.Round(value)));
    }

    public int GetLastModifyValue()
    {
        return _BuffModifyValue;
    }
}
