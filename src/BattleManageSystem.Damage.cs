/*
 * Computes how much one hit deals and handles several battle rolls. CalculateDamage changes a
 * SuperNumber passed by reference in three steps: percent bonuses are added into one total,
 * element and special-effect factors are multiplied together, and both are then applied with the
 * caster's all-damage percent. Player-only special effects are read from _PlayerModel, while crit
 * progress and the element cycle index persist in _BattleStatsModel between calls.
 * GetElementRedMultiplier and the static helpers are separate per-target or per-condition
 * calculations, and CalculateDamage does not call them.
 */
#region Imports

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QFramework;

#endregion

public partial class BattleManageSystem :AbstractSystem
{
    /// <summary>
    /// 计算伤害的方法
    /// </summary>
    /// <param name="casterStats">释放者属性</param>
    /// <param name="skill">技能</param>
    /// <param name="elementalTypes">元素类型</param>
    /// <param name="damage">伤害</param>
    /// <param name="isPlayerUnit">是否是玩家</param>
    /// <param name="damageTypes">伤害类型</param>
    public void CalculateDamage(UnitStats casterStats, SkillInstance skill, HashSet<ElementDamageType> elementalTypes, ref SuperNumber damage, bool isPlayerUnit, DamageType[] damageTypes)
    {
        // Percent total where 100 means unchanged. Bonuses are added rather than multiplied, so
        // BaseAtkDmg 130 and PhysicalDmg 120 give 100+30+20=150, not 156.
        int _DamageMultiple = 100;
        // Multiplicative factor for element and special effects. Any zero placed here makes the
        // final damage zero.
        float _ElementDamageMultiple = 1;
        // 基础攻击增效 = 主动技能类型
        if (skill.SkillType == SkillType.NormalAttack)
        {
            // Stats read with "- 100" hold a full percent where 100 means no bonus. Stats added
            // without it are used as a pure bonus, where 0 adds nothing.
            _DamageMultiple += casterStats.GetStatsValue(StatsType.BaseAtkDmg_Percent) - 100;
        }

        // 点击攻击增效 = 主动技能中存在点击技能投射物标签或支援宝石中存在点击技能投射物标签
        SkillConfigSO skillConfig = this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID);

        // 目前策划里时候与点击技能联系的体现
        if (skillConfig.Tags.Contains(SkillTag.Click)
            || (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickEffectProj)
                && skillConfig.IsProjectile  && !skillConfig.Tags.Contains(SkillTag.Click)))
        {
            // A flat amount is added to the base damage before any multiplier, so every later
            // percent also scales it.
            damage += casterStats.GetStatsValue(StatsType.ExtraClickAtk);
            // Counts as a click hit if the skill has the Click tag, or if the player's
            // ClickEffectProj effect is present and the skill is a projectile. That second check
            // reads the player's effects even when the caster is not the player.
            _DamageMultiple += casterStats.GetStatsValue(StatsType.ClickDmg_Percent) - 100;
            if (isPlayerUnit && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DarkClick))
            {
                // Adds to the click bonus only for the player's own hits while the player has
                // DarkClick.
                _DamageMultiple += casterStats.GetStatsValue(StatsType.DarkEffectEnhance_Percent);
            }
        }

        // 主动技能增效 = 主动技能
        if (skill.SkillType == SkillType.ActiveSkill)
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.CastAtkDmg_Percent) - 100;
        }

        //  饰品技能增效 = 饰品技能
        if (skill.SkillType == SkillType.TrinketSkill)
        {
            // Like the other enhance stats below, this is added as-is because it is a pure bonus,
            // not a full percent.
            _DamageMultiple += casterStats.GetStatsValue(StatsType.TrinketEffectEnhance_Percent);
        }

        // 物理伤害增效 = 技能伤害类型为物理
        if (damageTypes.Contains(DamageType.Physical))
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.PhysicalDmg_Percent) - 100;
        }

        // 法术伤害增效 = 技能伤害类型为法术
        if (damageTypes.Contains(DamageType.Magical))
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.MagicDmg_Percent) - 100;
        }

        // 范围伤害增效 = 技能中存在范围标签
        if (skillConfig.Tags.Contains(SkillTag.AreaOfEffect))
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.RangeDmg_Percent) - 100;
        }

        //持续伤害增效 = 技能中存在持续标签
        if (skillConfig.Tags.Contains(SkillTag.Consistent))
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.ConsistentEnhance_Percent);
        }

        // 投射物伤害增效 = 技能中存在投射物标签
        if (skillConfig.Tags.Contains(SkillTag.Projectile))
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.ProjectileDmg_Percent) - 100;
        }

        // 地形伤害增效 = 技能中存在地形标签
        if (skillConfig.Tags.Contains(SkillTag.Terrian))
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.TerrainDmg_Percent) - 100;
        }

        // 火增效 = 技能为火能量
        if (skill.SkillID == SkillDB.FirePower)
        {
            // The three energy bonuses match exact skill IDs, not tags, so each applies to one
            // specific skill.
            _DamageMultiple += casterStats.GetStatsValue(StatsType.FireEffectEnhance_Percent);
        }

        // 冰增效 = 技能为冰能量
        if (skill.SkillID == SkillDB.IcePower)
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.IceEffectEnhance_Percent);
        }

        // 雷增效 = 技能为雷能量
        if (skill.SkillID == SkillDB.ThunderPower)
        {
            _DamageMultiple += casterStats.GetStatsValue(StatsType.ThunderEffectEnhance_Percent);
        }

        // This support gem raises the factor by 1.3, but only for hits with no Fire, Ice, Thunder
        // or Chaos. Dark or elementless hits keep the 1.3. Any of those four sets the factor to 0,
        // and no later multiplication can bring it back.
        if (skill.ContainsSupportGem(SupportGemDB.BushidoSup))
        {
            _ElementDamageMultiple *= 1.3f;
            if (elementalTypes.Contains(ElementDamageType.Fire) || elementalTypes.Contains(ElementDamageType.Ice)
                                                               || elementalTypes.Contains(ElementDamageType.Thunder)
                                                               || elementalTypes.Contains(ElementDamageType.Chaos))
            {
                _ElementDamageMultiple = 0;
            }
        }

        #region PlayerRelated

        if (isPlayerUnit)
        {
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoEquipSkillDmg))
            {
                // Gives +15% per unequipped skill slot, so 2 empty slots give ×1.3.
                _ElementDamageMultiple *= 1 + 0.15f * this.GetSystem<SkillSystem>().GetUnEquipedSkillSlotCount();
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjectileSpdDmg) && skillConfig.Tags.Contains(SkillTag.Projectile))
            {
                // Uses the player's own stats instead of casterStats. A speed of 150% becomes 1.5,
                // and the clamp keeps it between 0.01 and 100.
                float _SpeedMultiple = Mathf.Clamp(_PlayerModel.PlayerStats.GetStatsValue(StatsType.ProjectileSpeed_Percent) / 100f, 0.01f, 100);
                if (skill.ContainsSupportGem(SupportGemDB.StrongProjectileSup)) _SpeedMultiple *= 0.8f;
                if (skill.ContainsSupportGem(SupportGemDB.SharpProjectileSup)) _SpeedMultiple *= 1.3f; 
                // Rewards distance from normal speed in either direction. 1.5 gives ×1.5 and 0.6
                // gives ×1.4. The gem factors are applied first, so StrongProjectileSup can move a
                // fast projectile closer to 1 and lower the bonus.
                _ElementDamageMultiple *= 1 + Mathf.Abs(_SpeedMultiple - 1);
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SpartanSoul))
            {
                // Gives +3% per current enemy, so 10 enemies give ×1.3.
                _ElementDamageMultiple *= 1 + _BattleStatsModel.CurrentEnemyAmount * 0.03f;
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LowestStatsDmg))
            {
                int _MinValue = Mathf.Min(casterStats.GetStatsValue(StatsType.Strength), casterStats.GetStatsValue(StatsType.Dexterity), casterStats.GetStatsValue(StatsType.Intelligence));
                // Integer division happens first, so only full tens count. A lowest stat of 57
                // gives 57/10=5, which is ×1.05. Negative values lower the factor.
                _ElementDamageMultiple *= 1 + _MinValue / 10 * 0.01f;
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NonConsistLowDmg) && !skillConfig.Tags.Contains(SkillTag.Consistent))
            {
                _ElementDamageMultiple *= 0.7f;
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BastAtkRandom) && skill.SkillType == SkillType.NormalAttack)
            {
                // Random.Range with floats includes both ends, so a normal attack is scaled by
                // anywhere from 0.01 to 2.5.
                _ElementDamageMultiple *= UnityEngine.Random.Range(0.01f, 2.5f);
            }
        }

        #endregion

        #region ElementEffect

        // Conversion applies only to a player hit carrying both Thunder and Dark. AllDmgToChaos
        // takes precedence and switches it off.
        bool IsOathbreakerConversionActive = isPlayerUnit
                                             && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerConversion)
                                             && !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos)
                                             && elementalTypes.Contains(ElementDamageType.Thunder)
                                             && elementalTypes.Contains(ElementDamageType.Dark);
        bool IsFireToIceActive = isPlayerUnit && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FireToIce);

        // Stops the hit at once with zero damage when FireToIce meets Fire, or AllDmgToChaos meets
        // a hit without Chaos. It returns before the final multiplication, so none of the earlier
        // bonuses matter.
        if (isPlayerUnit && BlocksOutgoingElements(
                elementalTypes.Contains(ElementDamageType.Fire),
                elementalTypes.Contains(ElementDamageType.Chaos)))
        {
            damage = (SuperNumber)0;
            return;
        }

        // && binds before ||. Conversion already requires isPlayerUnit, so this branch runs only
        // for player hits. The branch order sets priority: Oathbreaker first, then AllDmgToChaos,
        // then FireToIce.
        if (isPlayerUnit && IsContainsSpecialEffect() || IsOathbreakerConversionActive)
        {
            if (IsOathbreakerConversionActive)
            {
                foreach (ElementDamageType _ElementDamageType in elementalTypes)
                {
                    if (_ElementDamageType != ElementDamageType.Thunder
                        && _ElementDamageType != ElementDamageType.Dark)
                    {
                        // Every element except Thunder and Dark keeps its own factor. When
                        // FireToIce is also active, Ice takes the Fire bonus added on top: Ice 1.2
                        // and Fire 1.5 give 1.7, with a floor of 0.
                        _ElementDamageMultiple *= IsFireToIceActive && _ElementDamageType == ElementDamageType.Ice
                            ? Mathf.Max(0, GetElementDmpMultplier(_ElementDamageType, casterStats)
                                           + GetElementDmpMultplier(ElementDamageType.Fire, casterStats) - 1)
                            : GetElementDmpMultplier(_ElementDamageType, casterStats);
                    }
                }

                // Thunder and Dark are averaged instead of multiplied. Thunder 1.4 and Dark 1.2
                // give 1.3 rather than 1.68.
                _ElementDamageMultiple *= 0.5f * GetElementDmpMultplier(ElementDamageType.Thunder, casterStats)
                                          + 0.5f * GetElementDmpMultplier(ElementDamageType.Dark, casterStats);
            }
            else if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos))
            {
                if (!elementalTypes.Contains(ElementDamageType.Chaos))
                {
                    damage *= 0;
                }
                else
                {
                
                    // Every element's bonus counts here, whether or not the hit carries it.
                    var _ElementTypes = new[]
                    {
                        ElementDamageType.Fire,
                        ElementDamageType.Ice,
                        ElementDamageType.Thunder,
                        ElementDamageType.Dark,
                        ElementDamageType.Chaos
                    };

                    float _ChaosEnhance = 1f;
                    foreach (var _ElementDamageType in _ElementTypes)
                    {
                        // Adds each element's bonus to the Chaos factor. Fire 1.2, Ice 1.1,
                        // Thunder 1, Dark 1 and Chaos 1.3 give 1+0.2+0.1+0+0+0.3=1.6. This single
                        // factor replaces the per-element product.
                        _ChaosEnhance += GetElementDmpMultplier(_ElementDamageType, casterStats) - 1f;
                    }

                    // Large negative bonuses could push the sum below zero, so it is floored at 0
                    // and cannot flip the damage sign.
                    _ElementDamageMultiple *= Mathf.Max(0, _ChaosEnhance);
                }
            }
            else if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FireToIce))
            {
                if (elementalTypes.Contains(ElementDamageType.Fire))
                {
                    damage *= 0;
                }
                else
                {
                    foreach (ElementDamageType _ElementDamageType in elementalTypes)
                    {
                        if (_ElementDamageType == ElementDamageType.Ice)
                        {
                            // Ice takes its own bonus plus the Fire bonus, the same merge used
                            // under Oathbreaker above.
                            _ElementDamageMultiple *= Mathf.Max(0, GetElementDmpMultplier(_ElementDamageType, casterStats)
                                                                   + GetElementDmpMultplier(ElementDamageType.Fire, casterStats) - 1);
                        }
                        else
                        {
                            _ElementDamageMultiple *= GetElementDmpMultplier(_ElementDamageType, casterStats);
                        }
                    }
                }
            }
        }
        else
        {
            // The default path multiplies one factor per element. Fire 1.2 and Ice 1.1 give 1.32,
            // and an empty set leaves 1.
            foreach (ElementDamageType _ElementDamageType in elementalTypes)
            {
                _ElementDamageMultiple *= GetElementDmpMultplier(_ElementDamageType, casterStats);
            }
        }

        #endregion
        
        // All three parts are combined into one factor. A total of 150, AllDamage 110 and an
        // element factor of 1.32 give 1.5×1.1×1.32≈2.18.
        damage *= (SuperNumber)(_DamageMultiple * 0.01f * casterStats.GetStatsValue(StatsType.AllDamage_Percent) * 0.01f * _ElementDamageMultiple);
    }

    /// <summary>
    /// True when the player has either conversion effect that changes the element path in
    /// CalculateDamage.
    /// </summary>
    public bool IsContainsSpecialEffect()
    {
        return _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos)
               || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FireToIce);
    }

    /// <summary>
    /// Decides the early zero-damage return in CalculateDamage. The caller checks isPlayerUnit
    /// first, because only the player's effects are read here.
    /// </summary>
    internal bool BlocksOutgoingElements(bool hasFire, bool hasChaos)
    {
        return hasFire && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FireToIce)
               || !hasChaos && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos);
    }

    /// <summary>
    /// 稳定暴击
    /// </summary>
    public bool RollSteadyCritical(float criticalRate)
    {
        // Progress is stored in _BattleStatsModel, so it carries between hits and calls.
        return AdvanceSteadyCritical(ref _BattleStatsModel.SteadyCriticalProgress, criticalRate);
    }

    /// <summary>
    /// Deterministic critical: the rate is added each call, and a critical fires when the running
    /// total reaches 100. With rate 30 the totals go 30, 60, 90, then 120, which fires and leaves
    /// 20. Negative rates count as 0. One call fires at most once, so a rate of 250 fires every
    /// call while the surplus keeps growing.
    /// </summary>
    public static bool AdvanceSteadyCritical(ref float progress, float criticalRate)
    {
        progress += Mathf.Max(0, criticalRate);

        if (progress < 100)
        {
            return false;
        }

        progress -= 100;
        return true;
    }
    
    /// <summary>
    /// 根据元素循环计算最终元素
    /// </summary>
    public HashSet<ElementDamageType> ApplyElementCycle(HashSet<ElementDamageType> elementTypes)
    {
        // The index stays in _BattleStatsModel, so the next call moves on to the next element.
        return CycleElementDamageTypes(elementTypes, ref _BattleStatsModel.ElementCycleIndex);
    }

    /// <summary>
    /// Replaces every Fire, Ice, Thunder or Dark in the hit with exactly one element taken in turn.
    /// Chaos and other types are kept. Index 2 turns {Fire, Ice, Chaos} into {Chaos, Thunder} and
    /// moves the index to 3, which wraps to 0 after Dark.
    /// </summary>
    public static HashSet<ElementDamageType> CycleElementDamageTypes(HashSet<ElementDamageType> elementTypes, ref int cycleIndex)
    {
        var elementalTypes = new[]
        {
            ElementDamageType.Fire,
            ElementDamageType.Ice,
            ElementDamageType.Thunder,
            ElementDamageType.Dark
        };
        // Works on a copy, so the caller's set is left unchanged.
        HashSet<ElementDamageType> _CycledElementTypes = new HashSet<ElementDamageType>(elementTypes);
        if (!elementalTypes.Any(_CycledElementTypes.Contains))
        {
            // A hit with none of the four elements is returned unchanged and does not advance the
            // cycle.
            return _CycledElementTypes;
        }

        for (int i = 0; i < elementalTypes.Length; i++)
        {
            _CycledElementTypes.Remove(elementalTypes[i]);
        }

        _CycledElementTypes.Add(elementalTypes[cycleIndex % elementalTypes.Length]);
        cycleIndex = (cycleIndex + 1) % elementalTypes.Length;
        return _CycledElementTypes;
    }

    /// <summary>
    /// 计算元素伤害提高的方法（保留元素循环，获取对应对应元素的提高）
    /// </summary>
    public float GetElementDmpMultplier(ElementDamageType elementType, UnitStats casterStats)
    {
        // Converts a percent stat into a multiplier, so 120 becomes 1.2. Any other element type
        // gives a neutral 1.
        switch (elementType)
        {
            case ElementDamageType.Fire:
                return casterStats.GetStatsValue(StatsType.FireDmg_Percent) * 0.01f;
            case ElementDamageType.Ice:
                return casterStats.GetStatsValue(StatsType.IceDmg_Percent) * 0.01f;
            case ElementDamageType.Thunder:
                return casterStats.GetStatsValue(StatsType.ThunderDmg_Percent) * 0.01f;
            case ElementDamageType.Dark:
                return casterStats.GetStatsValue(StatsType.DarkDmg_Percent) * 0.01f;
            case ElementDamageType.Chaos:
                return casterStats.GetStatsValue(StatsType.ChaosDmg_Percent) * 0.01f;
            default:
                return 1;
        }
    }
    
    /// <summary>
    /// 计算元素减伤的方法
    /// </summary>
    public float GetElementRedMultiplier(ElementDamageType elementType, UnitStats casterStats, BattleUnit target, bool isPlayerCaster = false)
    {
        switch (elementType)
        {
            case ElementDamageType.Fire:
            {
                // The target's resistance is capped at 75 plus its extra-max stat, and that cap is
                // itself kept between 0 and 90. The -100000 lower bound leaves negative resistance
                // almost unlimited.
                int _Reduction = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.FireDmgReduction_Percent), -100000,
                    Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxFireDmgReduction_Percent), 0, 90));
                // Penetration is applied only to positive resistance and only when casterStats is
                // given. With resist 80 and cap 75, penetration 20 gives 55, so the hit deals
                // ×0.45.
                if (_Reduction > 0 && casterStats != null)
                {
                    _Reduction = Mathf.Clamp(_Reduction - GetElementPenetration(casterStats, StatsType.IgnoreFireDmgReduction_Percent, StatsType.FireResist_Percent, isPlayerCaster), 0, 90);
                }
                // Negative resistance raises damage: -30 gives ×1.3.
                return 1 - _Reduction * 0.01f;
            }
            case ElementDamageType.Ice:
            {
                int _Reduction = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.IceDmgReduction_Percent), -100000,
                    Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxIceDmgReduction_Percent), 0, 90));
                if (_Reduction > 0 && casterStats != null)
                {
                    _Reduction = Mathf.Clamp(_Reduction - GetElementPenetration(casterStats, StatsType.IgnoreIceDmgReduction_Percent, StatsType.IceResist_Percent, isPlayerCaster), 0, 90);
                }
                return 1 - _Reduction * 0.01f;
            }
            case ElementDamageType.Thunder:
            {
                int _Reduction = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.ThunderDmgReduction_Percent), -100000,
                    Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxThunderDmgReduction_Percent), 0, 90));
                if (_Reduction > 0 && casterStats != null)
                {
                    _Reduction = Mathf.Clamp(_Reduction - GetElementPenetration(casterStats, StatsType.IgnoreThunderDmgReduction_Percent, StatsType.ThunderResist_Percent, isPlayerCaster), 0, 90);
                }
                return 1 - _Reduction * 0.01f;
            }
            case ElementDamageType.Dark:
            {
                int _Reduction = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.DarkDmgReduction_Percent), -100000,
                    Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxDarkDmgReduction_Percent), 0, 90));
                if (_Reduction > 0 && casterStats != null)
                {
                    _Reduction = Mathf.Clamp(_Reduction - GetElementPenetration(casterStats, StatsType.IgnoreDarkDmgReduction_Percent, StatsType.DarkResist_Percent, isPlayerCaster), 0, 90);
                }
                return 1 - _Reduction * 0.01f;
            }
            case ElementDamageType.Chaos:
            {
                int _Reduction = Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.ChaosDmgReduction_Percent), -100000,
                    Mathf.Clamp(75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxChaosDmgReduction_Percent), 0, 90));
                if (_Reduction > 0 && casterStats != null)
                {
                    // Chaos uses only the caster's ignore stat and gets no bonus from excess
                    // resistance.
                    _Reduction = Mathf.Clamp(_Reduction - casterStats.GetStatsValue(StatsType.IgnoreChaosDmgReduction_Percent), 0, 90);
                }
                return 1 - _Reduction * 0.01f;
            }
            default:
                return 1;
        }
    }

    /// <summary>
    /// Total penetration is the caster's ignore stat plus, for a player with
    /// ExcessResistPenetration, any of their own matching resistance above 100.
    /// </summary>
    private int GetElementPenetration(UnitStats casterStats, StatsType penetrationType, StatsType resistanceType, bool isPlayerCaster)
    {
        int _Penetration = casterStats.GetStatsValue(penetrationType);
        if (isPlayerCaster && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExcessResistPenetration))
        {
            _Penetration += GetExcessResistancePenetration(casterStats.GetStatsValue(resistanceType));
        }

        return _Penetration;
    }

    public static int GetExcessResistancePenetration(int resistance)
    {
        // Only the part above 100 counts: resistance 130 gives 30, and anything at 100 or below
        // gives 0.
        return Mathf.Max(0, resistance - 100);
    }

    public static bool NightglassBypassesShield(bool critical, bool projectile, bool hasLegend)
    {
        // Bypasses the shield only when the hit is critical, is a projectile and the legend is
        // held.
        return critical && projectile && hasLegend;
    }

    public static int BastionPhysicalArmor(int armor, bool physical, bool hasLegend)
    {
        if (!physical || !hasLegend)
        {
            return armor;
        }

        // Mathf.RoundToInt rounds .5 to the even number, so armor 5 becomes 2 and armor 7 becomes
        // 4.
        return Mathf.RoundToInt(armor * 0.5f);
    }

    public static float DawnspikeDamageMultiplier(SuperNumber currentHp, SuperNumber maxHp)
    {
        // Returns neutral 1 when maxHp is zero or below, which also avoids dividing by zero.
        if (maxHp <= 0)
        {
            return 1f;
        }

        // The bonus scales from ×1 at zero hp to ×1.5 at full hp, so half hp gives ×1.25. Hp above
        // max is clamped, so the bonus stays at ×1.5.
        return 1f + 0.5f * Mathf.Clamp01((currentHp / maxHp).ToFloat());
    }

    public static bool CanTriggerMeasuredFate(SkillType skillType)
    {
        // Only click, normal and active skills can trigger this, so trinket skills never do.
        return skillType == SkillType.ClickAttack
               || skillType == SkillType.NormalAttack
               || skillType == SkillType.ActiveSkill;
    }
}
