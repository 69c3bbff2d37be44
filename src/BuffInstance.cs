/*
 * Runtime state of one applied buff: caster, level, layer count and a countdown seeded from the
 * BuffSO config. Game code ticks it with ReduceDuration and polls IsBuffNeedToRemove to drop
 * expired or layerless buffs. The duration methods all return early for permanent buffs, so a
 * permanent buff is removed only when its layers reach zero. Periodic buffs tick faster or slower
 * according to the caster's frequency stats.
 */
using QFramework;
using UnityEngine;

public abstract class BuffInstance 
{
    //施加Buff的单位
    public BattleUnit Caster;
    //技能等级
    public int BuffLevel;
    //层数上限
    public int MaxLayer;
    public BuffType BuffType;
    //附加技能（赋予Buff的技能）
    public SkillInstance AddBuffSkill;
    /// <summary>
    /// Aura effects skip the countdown and never expire by time.
    /// </summary>
    public bool IsAuraEffect;

    public BuffSO BuffSO { get; private set; }

    public int Layer { get; set; }  //层数

    public float TotalDuration { get; private set; }    //总持续时间

    public float CurrentDuration { get; private set; }   //剩余持续时间

    /// <summary>
    /// Level comes from the adding skill's RealLevel, or is 1 without a skill. A positive duration
    /// overrides the config's default; TotalDuration starts equal to the remaining time.
    /// </summary>
    public BuffInstance(BattleUnit caster, BuffSO buffSO, SkillInstance addBuffSkill = null, float duration = 0, int layer = 1)
    {
        Caster = caster;
        AddBuffSkill = addBuffSkill;
        this.BuffLevel = 1;
        if (addBuffSkill != null)
        {
            BuffLevel = addBuffSkill.RealLevel;
        }
        this.BuffSO = buffSO;

        this.Layer = layer;

        CurrentDuration = buffSO.Config.Duration;
        if (duration > 0)
        {
            CurrentDuration = duration;
        }

        this.TotalDuration = CurrentDuration;
    }

    public void AddLayer(int layerCnt)
    {
        // Clamped to MaxLayer and floored at 0: with Layer 2 and MaxLayer 3, adding 5 gives 3 and
        // adding -5 gives 0, which makes the buff removable.
        this.Layer = this.Layer + layerCnt > this.MaxLayer ? this.MaxLayer : this.Layer + layerCnt;
        if(this.Layer <= 0)
        {
            this.Layer = 0;
        }
    }

    public void AddDuration(float duration)
    {
        if(this.BuffSO.Config.IsPermanent)
        {
            return;
        }
        BuffRenewType buffRenewType = this.BuffSO.Config.RenewType;

        // RefreshDuration resets both timers to the new value, AddDuration stacks it onto both,
        // and any other renew type leaves the timers unchanged.
        switch(buffRenewType)
        {
            case BuffRenewType.RefreshDuration:
                this.TotalDuration = duration;
                this.CurrentDuration = duration;
                break;
            case BuffRenewType.AddDuration:
                this.TotalDuration += duration;
                this.CurrentDuration += duration;
                break;
        }
    }

    public void ExtendDuration(float duration)
    {
        // Unlike AddDuration, this always stacks whatever the renew type, and ignores zero or
        // negative amounts.
        if (this.BuffSO.Config.IsPermanent || duration <= 0)
        {
            return;
        }

        this.TotalDuration += duration;
        this.CurrentDuration += duration;
    }

    public void SetRemainingDuration(float duration)
    {
        if (!this.BuffSO.Config.IsPermanent)
        {
            // Clamped at 0, and the total is reset too, so the new remaining time counts as the
            // full duration.
            this.CurrentDuration = Mathf.Max(0, duration);
            this.TotalDuration = this.CurrentDuration;
        }
    }

    public void ReduceDuration(float deltaTime)
    {
        if(this.BuffSO.Config.IsPermanent || this.IsAuraEffect)
        {
            return;
        }

        float extraFreeqValue = GetExtraFreqValue();
        // Scaled time: with a multiplier of 1.5, a 1-second tick removes 1.5 seconds.
        deltaTime = deltaTime * extraFreeqValue;
        this.CurrentDuration -= deltaTime;
    }

    public bool IsBuffNeedToRemove()
    {
        // Layers at zero or below remove even permanent or aura buffs; otherwise only timed buffs
        // whose countdown has run out go.
        return (!this.BuffSO.Config.IsPermanent && !this.IsAuraEffect && 
            this.CurrentDuration <= 0) || !(this.Layer > 0);
    }

    public float GetExtraFreqValue()
    {
        // Only periodic buffs scale; any other type ticks at real speed.
        if (BuffType != BuffType.PeriodicEffectBuff)
        {
            return 1;
        }

        // Stats are percentages, and each bleed or poison stat adds only its excess over 100: a
        // consistent value of 100 with a bleed value of 150 gives 150, so 1.5. The caster must be
        // non-null here.
        float extraValue = Caster.UnitStats.GetStatsValue(StatsType.ConsistentFreq_Percent);

        if (this.BuffSO.Config.BuffID == BuffDB.BleedBuff)
        {
            extraValue += Caster.UnitStats.GetStatsValue(StatsType.BleedFreq_Percent) - 100;
        }

        if (this.BuffSO.Config.BuffID == BuffDB.PoisonBuff)
        {
            extraValue += Caster.UnitStats.GetStatsValue(StatsType.PoisonFreq_Percent) - 100;
        }

        extraValue *= 0.01f;

        return extraValue;
    }
}
