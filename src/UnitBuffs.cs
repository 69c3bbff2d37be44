/*
 * Keeps one unit's active buffs and turns each into its effect: stat buffs push StatsModifiers
 * into Owner.UnitStats, periodic buffs get a timer entry, and event buffs are filed by trigger
 * type for TriggerEvent. AddBuff and RemoveBuff keep ActiveBuffs, these side tables and the
 * remove-trigger lists in step. RefreshBuff reworks an already active buff, merging layers,
 * values, source and duration. A change to max HP, MP or shield also moves the matching current
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
/// <summary>
/// 管理玩家Buff的类
/// </summary>
[Serializable]
public class UnitBuffs
{
    public BattleUnit Owner;
    public List<BuffInstance> ActiveBuffs;
    
    /// <summary>
    /// AddBuff files an instance once under each type in its Config.BuffRemoveTriggerTypes;
    /// RemoveBuff takes it out again, while RemoveBuffInstance alone leaves it.
    /// </summary>
    public Dictionary<EventBuffTriggerType, List<BuffInstance>> EventTriggerRemoveBuffs; 
    /// <summary>
    /// Set to 0 when a periodic buff is applied and dropped when its effect is removed; keyed by
    /// instance, so separate instances keep separate timers.
    /// </summary>
    public Dictionary<BuffInstance, float> PeriodicBuffTimers; // 周期效果Buff及其计时器
    /// <summary>
    /// Keyed by asset, so a cooldown blocks every instance of that BuffSO; CanAddBuff checks only
    /// whether a key exists, not the stored seconds.
    /// </summary>
    public Dictionary<BuffSO, float> BuffCooldowns; // 用于跟踪buff 的冷却时间
    private Dictionary<EventBuffTriggerType, List<EventTriggerBuffInstance>> _EventTriggerBuffs; //需要触发的Buff

    public UnitBuffs(BattleUnit owner)
    {
        Owner = owner; 
        ActiveBuffs = new List<BuffInstance>();
        PeriodicBuffTimers = new Dictionary<BuffInstance, float>();
        BuffCooldowns = new Dictionary<BuffSO, float>();
        _EventTriggerBuffs = new Dictionary<EventBuffTriggerType, List<EventTriggerBuffInstance>>();
        EventTriggerRemoveBuffs = new Dictionary<EventBuffTriggerType, List<BuffInstance>>();
    }
    
    public BuffInstance GetBuffInstance(int buffId)
    {
        // Returns the first matching active buff, or null; with two instances of one id, the
        // earlier-added one wins.
        return ActiveBuffs.FirstOrDefault(b => b.BuffSO.Config.BuffID == buffId);
    }

    public bool CanAddBuff(BuffSO buff)
    {
        // Only a key's presence matters; StartBuffCoolDown never adds one for a cooldown of zero
        // or less.
        if (BuffCooldowns.ContainsKey(buff))
        {
            return false;
        }
        return true;
    }

    public void RefreshBuff(BuffInstance buff, float duration = 0, int layer = 1, int buffmodifiedValue = 0,BuffInstance newBuffInstance = null)
    {
        //Buff是光环，且新Buff不是光环，重置层数
        bool refreshAuraBuff = buff.IsAuraEffect && newBuffInstance != null && !newBuffInstance.IsAuraEffect;
        
        // An aura-sourced buff refreshed by a non-aura instance drops to 0 layers first, so 3 aura
        // layers refreshed with layer 1 become AddLayer(1) from 0, not from 3.
        if (refreshAuraBuff)
        {
            buff.Layer = 0;
        }

        buff.AddLayer(layer);
        
        if (buff.BuffType == BuffType.StatsBuff)
        { 
            StatsBuffInstance statsBuff = (StatsBuffInstance)buff;
            for(int i = 0;i<statsBuff.StatsModifiers.Count;i++)
            {
                StatsModifier statsModifier = statsBuff.StatsModifiers[i];
                // The maximum is read before the old modifier comes off, so only the net change
                // counts. Max HP 1000 with +200 (1200) refreshed to +300 gives 1300 and raises
                // current HP by 100; reading after removal would see 1000 and add 300.
                SuperNumber? prevMax = statsModifier.AttributeType is StatsType.MaxHP or StatsType.MaxMP or StatsType.MaxShield ? Owner.UnitStats.GetResourceStatsValue(statsModifier.AttributeType) : null;
                
                // Taken straight off UnitStats rather than through RemoveStatModifier, so the
                // current value is not clamped to the briefly lowered maximum.
                Owner.UnitStats.RemoveStatsModifier(statsModifier);
                statsModifier.Layer = buff.Layer;
                
                //数值叠加
                if (((StatBuffSO)statsBuff.BuffSO).StatsBuffAddType == StatsBuffAddType.Accumulate
                    && newBuffInstance != null)
                {
                    // Adds the new instance's modifier at the same index, so both instances must
                    // come from the same config list in the same order.
                    statsModifier.Value += ((StatsBuffInstance)newBuffInstance).StatsModifiers[i].Value;
                }
                //数值替换
                else if (((StatBuffSO)statsBuff.BuffSO).StatsBuffAddType == StatsBuffAddType.Replace
                    || refreshAuraBuff)
                {
                    if(newBuffInstance is StatsBuffInstance statsBuffInstance)
                        statsModifier.Value = statsBuffInstance.StatsModifiers[i].Value;
                }

                ApplyStatModifier(statsModifier, prevMax);
            }
        }
        // Caster, skill and level move over only on an aura reset, a Replace-type stat buff or the
        // ArtificerFireStorm id; an Accumulate buff keeps its first caster.
        if (newBuffInstance != null
            &&(refreshAuraBuff || (refreshAuraBuff || buff.BuffSO is StatBuffSO { StatsBuffAddType: StatsBuffAddType.Replace } ||
                                   buff.BuffSO.Config.BuffID == BuffDB.ArtificerFireStorm)))
        {
            //替换来源信息（攻击力和施法者）
            buff.Caster = newBuffInstance.Caster;
            buff.AddBuffSkill = newBuffInstance.AddBuffSkill;
            buff.BuffLevel = newBuffInstance.BuffLevel;
            
        }

        if (newBuffInstance !=null)
        {
            buff.IsAuraEffect = newBuffInstance.IsAuraEffect;
        }
        
        // An aura reset replaces the remaining time with the new instance's CurrentDuration;
        // otherwise the duration argument goes to AddDuration.
        if(refreshAuraBuff)
            buff.SetRemainingDuration(newBuffInstance!.CurrentDuration);
        else
            buff.AddDuration(duration);
        
        // The periodic pool grows by buffmodifiedValue through ClampPool, staying between 0 and
        // int.MaxValue.
        if(buff.BuffType == BuffType.PeriodicEffectBuff)
            ((PeriodicBuffInstance)buff).ChangeBuffModifyValue(buffmodifiedValue);
    }

    /// <summary>
    /// 开始BUFF冷却
    /// </summary>
    public void StartBuffCoolDown(BuffSO buff)
    {

        if (buff.Config.BuffCoolDown > 0)
        {
            BuffCooldowns[buff] = buff.Config.BuffCoolDown;
        }

    }
    
    /// <summary>
    /// Appends without checking cooldown or an existing instance of the same id, so callers that
    /// want stacking look the buff up and use RefreshBuff instead.
    /// </summary>
    public void AddBuff(BuffInstance newBuffInstance)
    {
        ActiveBuffs.Add(newBuffInstance);
        ApplyBuff(newBuffInstance);
        foreach (var trigger in newBuffInstance.BuffSO.Config.BuffRemoveTriggerTypes)
        {
            if (EventTriggerRemoveBuffs.TryGetValue(trigger, out var buffs))
            {
                buffs.Add(newBuffInstance);
            }
            else
            {
                EventTriggerRemoveBuffs[trigger] = new List<BuffInstance>() { newBuffInstance };
            }
        }
    }
    
    void RemoveBuffInstance(BuffInstance buffInstance)
    {
        ActiveBuffs.Remove(buffInstance);
        RemoveBuffEffect(buffInstance);
    }
    public BuffInstance RemoveBuff(int buffId)
    {
        // Only the first instance with this id is removed; that instance is returned, or null if
        // none was active.
        var buffInstance = ActiveBuffs.Find(b => b.BuffSO.Config.BuffID == buffId);
        if (buffInstance == null)
        {
            return null;
        }
        RemoveBuffInstance(buffInstance);
        for (int i = 0; i < buffInstance.BuffSO.Config.BuffRemoveTriggerTypes.Count; i++)
        {
            if (EventTriggerRemoveBuffs.TryGetValue(buffInstance.BuffSO.Config.BuffRemoveTriggerTypes[i], out var buffs))
            {
                buffs.Remove(buffInstance);
            }
        }
        return buffInstance;
    }
    void ApplyBuff(BuffInstance buffInstance)
    {
        // BuffType, set by each subclass constructor, picks the side table; a DmgChargeBuff
        // matches no branch and lives only in ActiveBuffs.
        if (buffInstance.BuffType == BuffType.PeriodicEffectBuff)
        {
            // 为周期效果Buff添加计时器
            PeriodicBuffTimers[buffInstance] = 0;
        }
        else if (buffInstance.BuffType == BuffType.StatsBuff)
        {
            foreach (var statsModifier in ((StatsBuffInstance)buffInstance).StatsModifiers)
            {
                statsModifier.Layer = buffInstance.Layer;
                ApplyStatModifier(statsModifier);
            }
        }
        else if (buffInstance.BuffType == BuffType.EventTriggerBuff)
        {
            RegisterEventTrigger((EventTriggerBuffInstance)buffInstance);
        }
    }
    
    /// <summary>
    /// 卸载Buff效果类型
    /// </summary>
    void RemoveBuffEffect(BuffInstance buffInstance)
    {
        PeriodicBuffTimers.Remove(buffInstance);
        if (buffInstance.BuffType == BuffType.StatsBuff )
        {
            foreach (var statsModifier in ((StatsBuffInstance)buffInstance).StatsModifiers)
            {
                RemoveStatModifier(statsModifier);
            }
        }
        else if (buffInstance.BuffType == BuffType.EventTriggerBuff)
        {
            UnregisterEventTrigger((EventTriggerBuffInstance)buffInstance);
        }
    }

    void ApplyStatModifier(StatsModifier modifier, SuperNumber? previousMaximum = null)
    { 
        if (modifier.AttributeType is StatsType.MaxHP or StatsType.MaxMP or StatsType.MaxShield)
        {
            var preAttributeValue = previousMaximum ?? Owner.UnitStats.GetResourceStatsValue(modifier.AttributeType);
            Owner.UnitStats.ApplyStatsModifier(modifier);

            if (modifier.AttributeType == StatsType.MaxHP)
            {
                ModifyAttributeValue(ref Owner.CurHp,Owner.UnitStats.MaxHP,preAttributeValue);
            }
            if (modifier.AttributeType == StatsType.MaxMP)
            {
                ModifyAttributeValue(ref Owner.CurMp,Owner.UnitStats.MaxMP,preAttributeValue);
            }
            if (modifier.AttributeType == StatsType.MaxShield)
            {
                ModifyAttributeValue(ref Owner.CurShield,Owner.UnitStats.MaxShield,preAttributeValue);
            }
        }
        else
            Owner.UnitStats.ApplyStatsModifier(modifier);
    }

    void RemoveStatModifier(StatsModifier modifier)
    {   
        if (modifier.AttributeType is StatsType.MaxHP or StatsType.MaxMP or StatsType.MaxShield)
        {
            SuperNumber preAttributeValue = Owner.UnitStats.GetResourceStatsValue(modifier.AttributeType);
            Owner.UnitStats.RemoveStatsModifier(modifier);
            if (modifier.AttributeType == StatsType.MaxHP)
            {
                ModifyAttributeValue(ref Owner.CurHp,Owner.UnitStats.MaxHP,preAttributeValue);
            }
            if (modifier.AttributeType == StatsType.MaxMP)
            {
                ModifyAttributeValue(ref Owner.CurMp,Owner.UnitStats.MaxMP,preAttributeValue);
            }
            if (modifier.AttributeType == StatsType.MaxShield)
            {
                ModifyAttributeValue(ref Owner.CurShield,Owner.UnitStats.MaxShield,preAttributeValue);
            }
        }
        else
            Owner.UnitStats.RemoveStatsModifier(modifier);
    }
    
    /// <summary>
    /// Lowering the maximum only clamps the current value down: 1000 to 800 with current 900 gives
    /// 800, and 500 stays 500. Raising it adds the gain: 1000 to 1200 with 500 gives 700.
    /// </summary>
    private void ModifyAttributeValue(ref SuperNumber attributeValue, SuperNumber curAttributeValue,SuperNumber preAttributeValue)
    { 
        if (curAttributeValue <= preAttributeValue)
        {
            if(curAttributeValue < attributeValue)
                attributeValue = curAttributeValue;
        }
        else
        {
            attributeValue = attributeValue+curAttributeValue-preAttributeValue;
        }
    }

    /// <summary>
    /// 注册事件触发的Buff
    /// </summary>
    void RegisterEventTrigger(EventTriggerBuffInstance buff)
    {
        if (!_EventTriggerBuffs.ContainsKey(buff.TriggerType))
        {
            _EventTriggerBuffs[buff.TriggerType] = new List<EventTriggerBuffInstance>();
        }
        _EventTriggerBuffs[buff.TriggerType].Add(buff);
    }
    /// <summary>
    /// 触发事件对应的Buff
    /// </summary>
    public void TriggerEvent(EventBuffTriggerType eventType,BattleUnit target)
    {
        if (_EventTriggerBuffs.TryGetValue(eventType, out List<EventTriggerBuffInstance> buffs))
        {
            // 执行事件触发的Buff
            foreach (var buff in buffs)
            {
                // IsDealToSelf sends the effect to Owner; otherwise it goes to the target the
                // caller passed in.
                if (((EventTriggerBuffSO)buff.BuffSO).IsDealToSelf)
                {
                    ((EventTriggerBuffSO)buff.BuffSO).Effect.ApplyEffect(Owner, buff);
                }
                else
                {
                    ((EventTriggerBuffSO)buff.BuffSO).Effect.ApplyEffect(target, buff);
                }
            }
        }
    }

    void UnregisterEventTrigger(EventTriggerBuffInstance buff)
    {
        if (_EventTriggerBuffs.TryGetValue(buff.TriggerType, out List<EventTriggerBuffInstance> buffs))
        {
            buffs.Remove(buff);
        }
    }
    
    public bool HasBuff(int buffId)
    {
        for (int i = 0; i < ActiveBuffs.Count; i++)
        {
            if (ActiveBuffs[i].BuffSO.Config.BuffID == buffId)
            {
                return true;
            }
        }
        return false;
    }
    
    public bool HasArmorBreak(BattleUnit caster = null)
    {
        // With a non-null caster, the matching armor-break buff must also have been cast by that
        // same unit.
        return ActiveBuffs.Any(buff =>
            BuffSystem.IsArmorBreak(buff.BuffSO.Config.BuffID) && (caster == null || buff.Caster == caster));
    }

    public int GetConditionLayer(int buffId)
    {
        // For ArmorBreak the result is at least 1 whenever any armor-break buff is active, so 0
        // layers of id 3 alongside another accepted id returns 1.
        if (buffId == BuffDB.ArmorBreak && HasArmorBreak())
            return Mathf.Max(1, GetBuffLayer(buffId));

        return GetBuffLayer(buffId);
    }
    
    public int GetBuffLayer(int buffId)
    {
        for (int i = 0; i < ActiveBuffs.Count; i++)
        {
            if (ActiveBuffs[i].BuffSO.Config.BuffID == buffId)
            {
                return ActiveBuffs[i].Layer;
            }
        }
        return 0;
    }
}
