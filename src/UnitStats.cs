/*
 * Holds a unit's stats in two dictionaries of modifiable values: SuperNumber resources (MaxHP,
 * MaxMP, MaxShield) in ResourceDict and int stats in StatsDict. Constructors start from the
 * InitializeStats defaults, copy another UnitStats, or overwrite the defaults with a
 * UnitStatsConfig. Lookups create a zero entry on first access, so reading a stat can add keys.
 * Modifiers and StatsEntry effects are routed to the right dictionary by stat type, and the
 * resource getter applies the SwapLifeAndShield swap and a floor of 1 on life.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UnitStats
{
    /// <summary>
    /// Only the resource getter honours this: setters and modifiers still target the named stat, so
    /// MaxHP = x writes MaxHP even when swapped.
    /// </summary>
    protected bool SwapLifeAndShield; //法术体

    /// <summary>
    /// Reads go through GetResourceStatsValue with its swap and floor; writes set the base value of
    /// the named resource directly.
    /// </summary>
    public SuperNumber MaxHP
    {
        get { return GetResourceStatsValue(StatsType.MaxHP); }
        set { SetStatsValue(StatsType.MaxHP, value); }
    }

    public SuperNumber MaxMP
    {
        get { return GetResourceStatsValue(StatsType.MaxMP); }
        set { SetStatsValue(StatsType.MaxMP, value); }
    }
    
    /// <summary>
    /// Int stat: reads return the modified value, and writes set BaseValue.
    /// </summary>
    public int AttackPower
    {
        get { return GetStatsValue(StatsType.AttackPower); }
        set { SetStatsValue(StatsType.AttackPower, value); }
    }
    
    public SuperNumber MaxShield
    {
        get { return GetResourceStatsValue(StatsType.MaxShield); }
        set { SetStatsValue(StatsType.MaxShield, value); }
    }
    
    #region 数据容器

    /// <summary>
    /// Resource stats live here; the code below rebuilds this dictionary when it is null instead of
    /// failing.
    /// </summary>
    private Dictionary<StatsType, ModifiableSuperNum>
        ResourceDict = new Dictionary<StatsType, ModifiableSuperNum>();

    private Dictionary<StatsType, ModifiableInt> StatsDict = new Dictionary<StatsType, ModifiableInt>();

    #endregion

    public UnitStats()
    {
        InitializeStats();
    }

    /// <summary>
    /// Each entry gets a new Modifiable object built from the source's. If the source has no
    /// ResourceDict, the three resources are built from its StatsDict through GetStat, which adds
    /// zero entries to the source when they are missing; because this runs before StatsDict is
    /// copied, those entries are copied too.
    /// </summary>
    public UnitStats(UnitStats unitStats)
    {
        SwapLifeAndShield = unitStats.SwapLifeAndShield;

        ResourceDict = new Dictionary<StatsType, ModifiableSuperNum>();
        if (unitStats.ResourceDict != null)
        {
            foreach (var kvp in unitStats.ResourceDict)
            {
                ResourceDict.Add(kvp.Key, new ModifiableSuperNum(kvp.Value));
            }
        }
        else
        {
            ResourceDict.Add(StatsType.MaxHP, new ModifiableSuperNum(unitStats.GetStat(StatsType.MaxHP)));
            ResourceDict.Add(StatsType.MaxMP, new ModifiableSuperNum(unitStats.GetStat(StatsType.MaxMP)));
            ResourceDict.Add(StatsType.MaxShield, new ModifiableSuperNum(unitStats.GetStat(StatsType.MaxShield)));
        }

        StatsDict = new Dictionary<StatsType, ModifiableInt>();
        // Unlike ResourceDict, the source's StatsDict is used here without a null check.
        foreach (var kvp in unitStats.StatsDict)
        {
            StatsDict.Add(kvp.Key, new ModifiableInt(kvp.Value));
        }
    }

    /// <summary>
    /// Defaults are set first, then every listed stat's base is overwritten by the config even when
    /// it is 0: a config with CriticalRate_Percent 0 replaces the default 5. Stats the config does
    /// not list, such as PoisonRate_Percent, keep their defaults.
    /// </summary>
    public UnitStats(UnitStatsConfig config)
    {
        InitializeStats();
        // Config ints are cast to SuperNumber for the three resource stats.
        GetResourceStat(StatsType.MaxHP).BaseValue = (SuperNumber)config.MaxHP;
        GetResourceStat(StatsType.MaxMP).BaseValue = (SuperNumber)config.MaxMP;
        GetResourceStat(StatsType.MaxShield).BaseValue = (SuperNumber)config.MaxShield;
        // The config's per-second regen values are stored unchanged in the _TenTimes stats.
        GetStat(StatsType.HPRegenPerSec_TenTimes).BaseValue = config.HPRegenPerSec;
        GetStat(StatsType.MPRegenPerSec_TenTimes).BaseValue = config.MPRegenPerSec;
        GetStat(StatsType.AttackPower).BaseValue = config.AttackPower;
        GetStat(StatsType.MagicDmg_Percent).BaseValue = config.MagicDmg_Percent;
        GetStat(StatsType.Armor).BaseValue = config.Armor;
        GetStat(StatsType.DodgeValue).BaseValue = config.DodgeValue;
        GetStat(StatsType.BlockRate_Percent).BaseValue = config.BlockRate_Percent;
        GetStat(StatsType.PhysicalDmg_Percent).BaseValue = config.PhysicalDmg_Percent;
        GetStat(StatsType.StunResist_Percent).BaseValue = config.StunResist_Percent;
        GetStat(StatsType.ControlTimeReduction_Percent).BaseValue = config.ControlTimeReduction_Percent;
        GetStat(StatsType.BlockDmgReduction_Percent).BaseValue = config.BlockDmgReduction_Percent;
        GetStat(StatsType.AttackSpeed_Percent).BaseValue = config.AttackSpeed_Percent;
        GetStat(StatsType.CastSpeed_Percent).BaseValue = config.CastSpeed_Percent;
        GetStat(StatsType.Accuracy).BaseValue = config.Accuracy;
        GetStat(StatsType.CriticalRate_Percent).BaseValue = config.CriticalRate_Percent;
        GetStat(StatsType.CriticalDmg_Percent).BaseValue = config.CriticalDmg_Percent;
        GetStat(StatsType.ThunderDmg_Percent).BaseValue = config.TunderDmg_Percent;
        GetStat(StatsType.ThunderRate_Percent).BaseValue = config.ThunderRate_Percent;
        GetStat(StatsType.ThunderResist_Percent).BaseValue = config.ThunderResist_Percent;
        GetStat(StatsType.ThunderDmgReduction_Percent).BaseValue = config.ThunderDmgReduction_Percent;
        GetStat(StatsType.FireDmg_Percent).BaseValue = config.FireDmg_Percent;
        GetStat(StatsType.FireRate_Percent).BaseValue = config.FireRate_Percent;
        GetStat(StatsType.FireResist_Percent).BaseValue = config.FireResist_Percent;
        GetStat(StatsType.FireDmgReduction_Percent).BaseValue = config.FireDmgReduction_Percent;
        GetStat(StatsType.IceDmg_Percent).BaseValue = config.IceDmg_Percent;
        GetStat(StatsType.IceRate_Percent).BaseValue = config.IceRate_Percent;
        GetStat(StatsType.IceResist_Percent).BaseValue = config.IceResist_Percent;
        GetStat(StatsType.IceDmgReduction_Percent).BaseValue = config.IceDmgReduction_Percent;
        GetStat(StatsType.DarkDmg_Percent).BaseValue = config.DarkDmg_Percent;
        GetStat(StatsType.DarkRate_Percent).BaseValue = config.DarkRate_Percent;
        GetStat(StatsType.DarkResist_Percent).BaseValue = config.DarkResist_Percent;
        GetStat(StatsType.DarkDmgReduction_Percent).BaseValue = config.DarkDmgReduction_Percent;
        GetStat(StatsType.ChaosDmg_Percent).BaseValue = config.ChaosDmg_Percent;
        GetStat(StatsType.ChaosDmgReduction_Percent).BaseValue = config.ChaosDmgReduction_Percent;
        GetStat(StatsType.Thorns).BaseValue = config.Thorns;
    }

    /// <summary>
    /// Base values for the int stats whose default is not 0; every other stat, resources included,
    /// starts at 0 on first lookup.
    /// </summary>
    private void InitializeStats()
    {
        SetStat(StatsType.MagicDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.PhysicalDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.AttackSpeed_Percent, new ModifiableInt(100));
        SetStat(StatsType.CastSpeed_Percent, new ModifiableInt(100));
        SetStat(StatsType.CriticalRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.CriticalDmg_Percent, new ModifiableInt(150));
        SetStat(StatsType.ThunderRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.FireRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.IceRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.DarkRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.PoisonRate_Percent, new ModifiableInt(5));
        SetStat(StatsType.ThunderDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.FireDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.IceDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.DarkDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.ChaosDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.BaseAtkDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.CastAtkDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.BlockDmgReduction_Percent, new ModifiableInt(30));
        SetStat(StatsType.ChaosDmgMultOnShield_Percent, new ModifiableInt(200));
        SetStat(StatsType.DeflectionDmg_Percent, new ModifiableInt(35));
        SetStat(StatsType.ConsistentFreq_Percent, new ModifiableInt(100));
        SetStat(StatsType.ProjectileSpeed_Percent, new ModifiableInt(100));
        SetStat(StatsType.ProjectileDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.ProjectileRange_Percent, new ModifiableInt(100));
        SetStat(StatsType.RangeDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.AreaEffectRange_Percent, new ModifiableInt(100));
        SetStat(StatsType.ExplodeDmg_Percent, new ModifiableInt(5));
        SetStat(StatsType.SplashDmg_Percent, new ModifiableInt(20));
        SetStat(StatsType.SweepDmg_Percent, new ModifiableInt(50));
        SetStat(StatsType.BounceDmg_Percent, new ModifiableInt(30));
        SetStat(StatsType.PenetrateDmg_Percent, new ModifiableInt(40));
        SetStat(StatsType.ClickDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.PoisonDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.BleedDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.BleedFreq_Percent, new ModifiableInt(100));
        SetStat(StatsType.BleedDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.PoisonDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.PoisonFreq_Percent, new ModifiableInt(100));
        SetStat(StatsType.SummonDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.BuffLastTime_Percent, new ModifiableInt(100));
        SetStat(StatsType.ArmorBreakBuffDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.PotionDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.HpPotionDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.MpPotionDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.ConsistentDuration_Percent, new ModifiableInt(100));
        SetStat(StatsType.ManaCost_Percent, new ModifiableInt(100));
        SetStat(StatsType.MPRegenPerSec_TenTimes, new ModifiableInt(1));
        SetStat(StatsType.ProjectileDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.TerrainDmg_Percent, new ModifiableInt(100));
        SetStat(StatsType.AllDamage_Percent, new ModifiableInt(100));
        SetStat(StatsType.ExtraIgniteDmg, new ModifiableInt(10));
        SetStat(StatsType.HpRegenEnhance_Percent, new ModifiableInt(100));
        SetStat(StatsType.MpRegenEnhance_Percent, new ModifiableInt(100));
        SetStat(StatsType.ShieldRegenEnhance_Percent, new ModifiableInt(100));
        SetStat(StatsType.TrinketCost_Percent, new ModifiableInt(100));
        SetStat(StatsType.SummonSoulPointsCost_Percent, new ModifiableInt(100));
    }

    /// <summary>
    /// Returns the modified value; an unknown type is first added with value 0.
    /// </summary>
    public int GetStatsValue(StatsType type)
    {
        return GetStat(type).ModifiedValue;
    }

    /// <summary>
    /// Example with SwapLifeAndShield set: asking for MaxHP reads the MaxShield resource, and if
    /// that is 0 or less the result is 1. The floor applies whenever either the requested or the
    /// read type is MaxHP, so a swapped MaxShield read also never drops below 1; MaxMP and an
    /// unswapped MaxShield can.
    /// </summary>
    public SuperNumber GetResourceStatsValue(StatsType type)
    {
        StatsType statType = type;
        if (SwapLifeAndShield)
        {
            if (type == StatsType.MaxHP)
            {
                statType = StatsType.MaxShield;
            }
            else if (type == StatsType.MaxShield)
            {
                statType = StatsType.MaxHP;
            }
        }

        var atrValue = GetResourceStat(statType).ModifiedValue;
        if ((type == StatsType.MaxHP || statType == StatsType.MaxHP) && atrValue <= 0)
        {
            return (SuperNumber)1;
        }
        return atrValue;
    }

    /// <summary>
    /// The overload chosen decides the dictionary: an int goes to StatsDict and a SuperNumber to
    /// ResourceDict, so an int written for MaxHP is not what MaxHP reads.
    /// </summary>
    public void SetStatsValue(StatsType type, int value)
    {
        GetStat(type).BaseValue = value;
    }

    public void SetStatsValue(StatsType type, SuperNumber value)
    {
        GetResourceStat(type).BaseValue = value;
    }

    /// <summary>
    /// Creates and stores a zero stat for a missing type, so callers always get a stored object
    /// they can modify.
    /// </summary>
    public ModifiableInt GetStat(StatsType type)
    {
        if (!StatsDict.ContainsKey(type))
        {
            StatsDict[type] = new ModifiableInt(0);
            return StatsDict[type];
        }
        else
        {
            return StatsDict[type];
        }
    }

    /// <summary>
    /// When ResourceDict is null it is recreated, and only the requested type is carried over from
    /// StatsDict; later requests for other resource types find a non-null dictionary and start at
    /// 0.
    /// </summary>
    public ModifiableSuperNum GetResourceStat(StatsType type)
    {
        if (ResourceDict == null)
        {
            ResourceDict = new Dictionary<StatsType, ModifiableSuperNum>();
            if (StatsDict.ContainsKey(type))
            {
                ResourceDict.Add(type, new ModifiableSuperNum(StatsDict[type]));
            }
        }

        if (!ResourceDict.ContainsKey(type))
        {
            ResourceDict[type] = new ModifiableSuperNum((SuperNumber)0);
            return ResourceDict[type];
        }
        else
        {
            return ResourceDict[type];
        }
    }

    /// <summary>
    /// Replaces the whole stat object, so modifiers added to the previous object no longer count.
    /// </summary>
    public void SetStat(StatsType type, ModifiableInt modifiable)
    {
        StatsDict[type] = modifiable;
    }

    /// <summary>
    /// The three resource types go to ResourceDict and every other type goes to StatsDict; null
    /// modifiers are ignored.
    /// </summary>
    public void ApplyStatsModifier(StatsModifier statsModifier)
    {
        if (statsModifier == null) return;
        if (statsModifier.AttributeType == StatsType.MaxHP ||
            statsModifier.AttributeType == StatsType.MaxMP ||
            statsModifier.AttributeType == StatsType.MaxShield)
        {
            GetResourceStat(statsModifier.AttributeType).AddModifier(statsModifier);
        }
        else
        {
            GetStat(statsModifier.AttributeType).AddModifier(statsModifier);
        }
    }

    /// <summary>
    /// Routes the same way as ApplyStatsModifier, so the modifier is removed from the object it was
    /// added to.
    /// </summary>
    public void RemoveStatsModifier(StatsModifier statsModifier)
    {
        if (statsModifier == null) return;
        if (statsModifier.AttributeType == StatsType.MaxHP ||
            statsModifier.AttributeType == StatsType.MaxMP ||
            statsModifier.AttributeType == StatsType.MaxShield)
        {
            GetResourceStat(statsModifier.AttributeType).RemoveModifier(statsModifier);
        }
        else
        {
            GetStat(statsModifier.AttributeType).RemoveModifier(statsModifier);
        }
    }

    /// <summary>
    /// Effects that are null or have StatsID -1 are skipped; otherwise each modifier is applied in
    /// list order.
    /// </summary>
    public void ApplyEffect(StatsEntry effect)
    {
        if (effect == null || effect.StatsID == -1) return;
        for (int i = 0; i < effect.StatsModifiers.Count; i++)
        {
            ApplyStatsModifier(effect.StatsModifiers[i]);
        }
    }

    /// <summary>
    /// Reverse of ApplyEffect; pass the same entry so the same modifiers are removed.
    /// </summary>
    public void RemoveEffect(StatsEntry effect)
    {
        if (effect == null || effect.StatsID == -1) return;
        for (int i = 0; i < effect.StatsModifiers.Count; i++)
        {
            RemoveStatsModifier(effect.StatsModifiers[i]);
        }
    }
}
