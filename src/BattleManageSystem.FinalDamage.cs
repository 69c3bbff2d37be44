/*
 * Works out the final damage of one hit in two stages and writes it back into the Damage passed by
 * reference. CalculateFinalDamage multiplies many conditional bonuses into one factor, allDmgMore,
 * from support gems, player special effects, crits and other systems. It then calls
 * CalculateDmgReduction, which reduces the target's armor, multiplies in the target's element,
 * type, deflection and block reductions, and subtracts blocked damage. Finally the bonus factor
 * and extraDmgMultiplier are applied, and any execute damage is added on top. Some branches
 * consume shared battle state or roll at random, so calling these methods has side effects.
 */
using System;
using System.Linq;
using QFramework;
using UnityEngine;

public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// 计算伤害
    /// </summary>
    public void CalculateFinalDamage(BattleUnit caster, UnitStats casterStats, BattleUnit target, SkillInstance skill, ref Damage damage, float extraDmgMultiplier = 1.0f, bool scaledAsFire = false)
    {
        // Stays zero unless an execute condition below sets it, so adding it at the end is
        // harmless otherwise.
        var executeDamage = (SuperNumber)0;
        //计算All More 伤害
        var allDmgMore = 1.0f;
        //辅助：伏击
        if (skill.ContainsSupportGem(SupportGemDB.AmbushSup) && target.CurHp >= target.UnitStats.MaxHP)
        {
            // Needs CurHp at or above MaxHP, so this bonus only applies to a target at full
            // health.
            allDmgMore *= 1.4f;
        }

        //辅助：点燃无敌
        if (skill.ContainsSupportGem(SupportGemDB.NoIgniteSup) && target.UnitBuffs.HasBuff(BuffDB.Ignite))
        {
            allDmgMore *= 1.25f;
        }

        //辅助：刺骨 
        if (skill.ContainsSupportGem(SupportGemDB.FrostDmgSup))
        {
            // Frozen has priority and gives a flat 1.3; only a target without it gets the
            // per-layer freeze bonus.
            if (target.UnitBuffs.HasBuff(BuffDB.FrozenBuff))
            {
                allDmgMore *= 1.3f;
            }
            else if (target.UnitBuffs.HasBuff(BuffDB.FreezeBuff))
            {
                // Adds one percent per freeze layer, for example 12 layers give 1.12.
                allDmgMore *= 1 + 0.01f * target.UnitBuffs.GetBuffLayer(BuffDB.FreezeBuff);
            }
        }
        
        //辅助：强袭
        if (skill.ContainsSupportGem(SupportGemDB.AdvStrikeSup) && IsUnitControlled(target))
        {
            allDmgMore *= 1.25f;
        }

        //辅助：狩猎 
        if (skill.ContainsSupportGem(SupportGemDB.HuntingSup))
        {
            if (target.UnitType == BattleUnitType.EnhanceEnemy || target.UnitType == BattleUnitType.Boss)
            {
                allDmgMore *= 1.2f;
            }
        }

        //辅助：控制愤怒
        if (skill.ContainsSupportGem(SupportGemDB.ControlAngerSup) && caster.UnitBuffs.HasBuff(BuffDB.RageBuff) && caster.UnitBuffs.GetBuffLayer(BuffDB.RageBuff) < caster.UnitBuffs.GetBuffInstance(BuffDB.RageBuff).MaxLayer)
        {
            // Applies only while the rage buff exists and is below its MaxLayer; at full layers
            // there is no bonus.
            allDmgMore *= 1.4f;
        }

        //辅助：血腥创伤
        if (skill.ContainsSupportGem(SupportGemDB.LaceratedWoundSup) && target.UnitBuffs.HasBuff(BuffDB.BleedBuff))
        {
            allDmgMore *= 1.2f;
        }

        //辅助：终止
        if (skill.ContainsSupportGem(SupportGemDB.TerminateSup) && target.IsInjured())
        {
            allDmgMore *= 1.15f;
        }
    
        //法术碎片专属
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ManaIncPetDmg) && caster.UnitType == BattleUnitType.PlayerPet)
        {
            // Uses the player unit's mana, not the pet's: 350 mana floors 3.5 to 3, giving 1 + 3 *
            // 0.02 = 1.06.
            allDmgMore *= 1 + (GetPlayerUnit().CurMp / 100d).FloorToInt() * 0.02f;
        }

        //主角
        if (IsPlayerCharacterUnit(caster))
        {
            // Computed once up front because it both skips the crit-more/non-crit-less effect
            // below and triggers the special Thorns crit handling near the end of this block.
            var consumedThornGuard = skill.SkillID == SkillDB.Thorns && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardCritical);
            //怒气技能伤害增加
            if (skill.ConsumedRage && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageSkillDmg))
            {
                allDmgMore *= 1.5f;
            }
            
            //荆棘壁垒相关
            if (skill.SkillID == SkillDB.Thorns)
            {
                //根据格挡率增加伤害倍率
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardBlockScaling))
                {
                    // Scales with the caster's block percent, for example 30 gives 1.3.
                    allDmgMore *= 1 + casterStats.GetStatsValue(StatsType.BlockDmgReduction_Percent) * 0.01f;
                }

                //荆棘壁垒造成的伤害翻倍
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardTotalDamage)) allDmgMore *= 1.12f;

                //护盾额外伤害：特技:荆棘壁垒-乘算伤害25
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardShieldDamage))
                {
                    allDmgMore *= caster.CurShield > 0 ? 1.25f : 1;   
                }
            }
            
            //处决
            if ((skill.SkillType == SkillType.NormalAttack && target.UnitBuffs.HasBuff(BuffDB.FrozenBuff) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkKillFrozenIntant) && target.CurHp <= target.UnitStats.MaxHP * 0.4f)
                 || (skill.ContainsSupportGem(SupportGemDB.ExecuteSup) && target.CurHp < target.UnitStats.MaxHP * 0.15f && (target.UnitType == BattleUnitType.Enemy || target.UnitType == BattleUnitType.EnemySummon)))
            {
                // Execute damage equals the target's remaining HP plus shield. It is added after
                // all multipliers and reductions, so resistances cannot shrink it. It needs either
                // a frozen target at or under 40% HP hit by a normal attack with the frozen-kill
                // effect, or the execute gem against an enemy or enemy summon under 15% HP.
                executeDamage = target.CurHp + target.CurShield;
            }
            
            //毒序-点燃伤害增加5倍
            if (skill.SkillID == SkillDB.Ignite && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteHugeDmg) && this.GetUtility<Utility>().IsSuccessTrigger(10)) 
            {
                // Passes 10 to the same percent-based trigger roll used for the ignore-damage
                // chances, so this multiplier is random per hit.
                allDmgMore *= 3;
            }
            
            //暴击伤害+20%，非暴击伤害-30%
            if (!consumedThornGuard && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritMoreNonCritLess))
            {
                if (damage.IsCritical)
                {
                    allDmgMore *= 1.2f;
                }
                else
                {
                    // A non-critical hit is cut to 70% while this effect is active, unless Thorns
                    // is consuming the crit below.
                    allDmgMore *= 0.7f;
                }
            }

            //护甲提升雷伤增伤
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArmorThunderDmg) && damage.ElementDamageTypes.Contains(ElementDamageType.Thunder))
            {
                // Reuses the armor-to-defence-rate conversion that reduces a target's damage, here
                // applied to the caster's own armor and level as a bonus.
                allDmgMore *= 1 + CalculateCurrentDefenceRate(casterStats.GetStatsValue(StatsType.Armor), caster.Level);
            }
        
            //水晶武僧-誓约雷砍·霆- 下一次物理伤害增加50%
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathkeeperThunderInfusion) && _BattleStatsModel.OathkeeperThunderInfusionReady && damage.DamageTypes.Contains(DamageType.Physical))
            {
                allDmgMore *= 1.3f;
                // One-shot: the flag is cleared on the first physical hit that uses it, so later
                // hits get no bonus until something sets it again.
                _BattleStatsModel.OathkeeperThunderInfusionReady = false;
            }

            //年金-奉献 
            if (skill.SkillType == SkillType.ActiveSkill && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ManaCostDmg))
            {
                // A direct factor rather than a bonus: a mana cost percent of 120 gives 1.2, and
                // anything under 100 lowers damage.
                allDmgMore *= casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f;
            }

            //RPG-毒层数伤害
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonLayerAddDmg))
            {
                // Linear, ten percent per poison layer; 3 layers give 1.3.
                allDmgMore *= 1 + target.UnitBuffs.GetBuffLayer(BuffDB.PoisonBuff) * 0.1f;
            }
        
            //齿輪ホライズン-残心-随着技能冷却时间增多伤害增多
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChargeRelese) && skill.SkillType == SkillType.ActiveSkill)
            {
                // The interval is floored to whole units before being used as the exponent, for
                // example 3.7 becomes 3.
                var interval = Mathf.FloorToInt(this.GetSystem<SkillSystem>().GetAttackInterval(skill, GetAtkSpd(caster, skill.SkillType == SkillType.NormalAttack)));
                // Grows exponentially: an interval of 3 gives 1.2^3 = 1.728.
                allDmgMore *= Mathf.Pow(1.2f, interval);
            }
        
            //齿輪ホライズン-直吐蜜露 -点击攻击伤害随着毒层数增多
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickPoisonDmg) && skill.SkillType == SkillType.ClickAttack)
            {
                // Compounds five percent per poison layer; 4 layers give about 1.216.
                allDmgMore *= Mathf.Pow(1.05f, target.UnitBuffs.GetBuffLayer(BuffDB.PoisonBuff));
            }
        
            //齿輪ホライズン-星轮连动：根据当前蓝量提升普通攻击伤害
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkCurMpDmg) && skill.SkillType == SkillType.NormalAttack)
            {
                // Mana is rounded up and then divided by 10, giving one percent per full 10; 57
                // mana gives 5, so 1.05.
                allDmgMore *= 1 + caster.CurMp.CeilToInt() / 10 * 0.01f;
            }
            //神速：长矛伤害随着目标剩余血量提高
            if (damage.DamageTypes.Contains(DamageType.Physical) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DawnspikeHighHealthDamage) && this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(StatsConditionType.EquipSpear))
            {
                allDmgMore *= DawnspikeDamageMultiplier(target.CurHp, target.UnitStats.MaxHP);
            }
            //神速：弓伤害随着目标剩余血量提高
            if (skill.SkillType == SkillType.NormalAttack && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EchowoodLoneTargetDamage) && skill.EchowoodLoneTarget)
            {
                allDmgMore *= 1.4f;
            }
            //蛇红之触-毒伤害增加（50% * (毒层数 + 1))且用自己受到的普通攻击次数增加每次的伤害次数，伤害在最后一次生效
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonDmgEnh50PerStack) && skill.SkillID == SkillDB.Poison)
            {
                // The exponent counts the hit itself plus the poison layers, so 2 layers give
                // 1.5^3 = 3.375.
                allDmgMore *= Mathf.Pow(1.5f, 1 + target.UnitBuffs.GetBuffLayer(BuffDB.PoisonBuff));
            }
            //毒DEBUFF层数随着藤蔓增值，获得藤蔓时蔓延没有上限，且获得藤缠缠的时候对中毒目标附加20%额外减抗
            if (target.UnitBuffs.HasBuff(BuffDB.TwiningVines) && target.UnitBuffs.HasBuff(BuffDB.PoisonBuff) && skill.SkillID == SkillDB.Poison)
            {
                allDmgMore *= 1.2f;
            }
            //荆棘壁垒暴击：只计算暴击伤害倍率，之后不再视为暴击
            if (consumedThornGuard)
            {
                if (damage.IsCritical)
                {
                    allDmgMore *= casterStats.GetStatsValue(StatsType.CriticalDmg_Percent) * 0.01f;
                }
                // Thorns applies the crit multiplier itself and then clears IsCritical. This way
                // the general crit step below does not apply it a second time, and the reduction
                // step and the caller see a normal hit.
                damage.IsCritical = false;
            }
        }

        //计算暴击伤害
        if (damage.IsCritical)
        {
            // Crit damage is a percent multiplier, not an added bonus: 150 plus a bonus of 0 gives
            // 1.5.
            allDmgMore *= (casterStats.GetStatsValue(StatsType.CriticalDmg_Percent) + AsceticSkillEffect.CriticalDamageBonus(caster)) * 0.01f;
        }

        // 灵英：每有一个活着的兵灵，提升伤害
        if (IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorResonance))
        {
            allDmgMore *= BattleStatsModel.CultivatorResonanceDamageMultiplier(_BattleStatsModel.CultivatorActiveIllusionCount);
        }

        // Both class forms need the player to currently have a shield. The armor form takes
        // priority, so the two bonuses never stack.
        if (IsPlayerCharacterUnit(caster) && caster.CurShield > 0)
        {
            // 器匠-装甲形态：伤害提升25%；机匠-机械化系统：伤害提升15%
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerArmorForm))
            {
                allDmgMore *= 1.25f;
            }
            else if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EngineerMechOverclock))
            {
                allDmgMore *= 1.15f;
            }
            // Independent of the two forms above, but still only while shielded and against an
            // ignited target.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerFlameCore) && target.UnitBuffs.HasBuff(BuffDB.Ignite))
            {
                allDmgMore *= 1.4f;
            }
        }

        // 瘟疫使：施法者带有瘟疫类增益时伤害降低
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DiseaseDmgRed) && caster != null && caster.UnitBuffs.ActiveBuffs.Any(buff => this.GetSystem<BuffSystem>().IsPlagueBuff(buff.BuffSO.Config.BuffID)))
        {
            // Looks through every active buff on the caster and applies the single 0.8 penalty if
            // any one of them is a plague buff.
            allDmgMore *= 0.8f;
        }

        // The remaining factors come from other systems and are folded into the same product as
        // every bonus above.
        allDmgMore *= this.GetSystem<CareerTalentSystem>().TurretDamage(caster, target, skill);
        allDmgMore *= this.GetSystem<CareerTalentSystem>().FireBonus(caster, damage);
        allDmgMore *= HybridLegendaryEffects.Damage(caster, target, skill, this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID), damage);
        // Receives the damage after all bonuses but before any reduction or execute damage.
        this.GetSystem<CareerTalentSystem>().CaptureBase(caster, target, skill, damage.DamageValue * allDmgMore * extraDmgMultiplier, casterStats, scaledAsFire);
        // The reduction works on the raw DamageValue, and it also sets BlockPreventedDamage from
        // that unscaled value.
        CalculateDmgReduction(target, skill, ref damage, caster, casterStats);
        damage.DamageValue = damage.DamageValue * allDmgMore * extraDmgMultiplier; //计算完所有伤害加成乘起来才是最终伤害
        // Scales the recorded blocked amount by the same factors, so it stays in proportion to the
        // final damage.
        damage.BlockPreventedDamage *= allDmgMore * extraDmgMultiplier;
        // 处决伤害在所有倍率之后追加
        damage.DamageValue += executeDamage;

        if (IsPlayerCharacterUnit(caster))
        {
            // Both checks use the final value, after reduction and execute damage, and they are
            // independent, so a 150,000 hit unlocks both achievements.
            SuperNumber reachTargetValue = SuperNumber.FromInt(10000);
            SuperNumber reachTargetValue2 = SuperNumber.FromInt(100000);
            if (damage.DamageValue >= reachTargetValue)
            {
                SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_ATTACK_DAMAGE_10000);
            }

            if (damage.DamageValue >= reachTargetValue2)
            {
                SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_ATTACK_DAMAGE_100000);
            }
        }
    }
    
    /// <summary>
    /// 计算伤害减免
    /// </summary>
    /// <param name="caster">施法者：可为空，负责计算物理特攻</param>
    /// <param name="target">目标</param>
    /// <param name="skill">技能</param>
    /// <param name="damage">伤害信息</param>
    public void CalculateDmgReduction(BattleUnit target, SkillInstance skill, ref Damage damage, BattleUnit caster = null, UnitStats casterStats = null)
    {
        // GemIronwallUntil is compared with the game clock, and the target takes 70% damage until
        // that time passes.
        var finalDamageMulti = Time.time < target.GemIronwallUntil ? 0.7f : 1f;

        // Armor is first adjusted by the talent system. Each later armor reduction rounds back to
        // a whole number.
        var armor = this.GetSystem<CareerTalentSystem>().ArmorForHit(target.UnitStats.GetStatsValue(StatsType.Armor), caster, target, skill);
        //防御秩序：物理伤害时护甲降低30%
        if (SupportGemExpansion.Has(skill.OrderGemSource, SupportGemDB.DefenseOrderSup) && damage.DamageTypes.Contains(DamageType.Physical))
        {
            // Lowers the target's armor by 30% against physical damage when the skill's order gem
            // source includes the defense-order gem.
            armor = Mathf.RoundToInt(armor * 0.7f);
        }

        //腐蚀大师：减甲
        if (target.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy
            && target.UnitBuffs.HasBuff(BuffDB.PoisonBuff)
            && this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.PoisonCorrosion) is { } corrosionSkill)
        {
            var match = corrosionSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
            var reduce = (0.1f + 0.01f * corrosionSkill.RealLevel) * match;
            // The reduction is 10% plus 1% per level, times 1.1 with the research gem, capped at
            // 50%. At level 20 with research this is 0.33, so the target keeps 67% of its armor.
            armor = Mathf.RoundToInt(armor * (1f - Mathf.Min(0.5f, reduce)));
        }

        if (skill.SkillID == SkillDB.Thorns && caster != null)
        {
            // A caster with 40 armor-ignore percent leaves the target with 60% of its armor
            // against Thorns.
            armor = Mathf.RoundToInt(armor * (1f - caster.UnitStats.GetStatsValue(StatsType.ThornsIgnoreArmor_Percent) * 0.01f));
        }

        if (this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Projectile))
        {
            // Applies only to skills tagged as projectiles; 20 percent gives 0.8.
            finalDamageMulti *= 1f - target.UnitStats.GetStatsValue(StatsType.TakeLessProjectDmg_Percent) * 0.01f;
        }
        
        //主角
        if (IsPlayerCharacterUnit(target))
        {
            //特技:染色拉链-暴击双倍护甲效果
            //特技:与，屑-物理伤害仅受到25%
            if (damage.IsCritical && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ExtraArmorToCrit))
            {
                // Doubling happens after the earlier armor reductions, so it doubles the already
                // reduced value.
                armor *= 2; 
            }
            
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FewPhyDmg) && damage.DamageTypes.Contains(DamageType.Physical))
            {
                finalDamageMulti*=0.25f;
            }

            //特技:吾爱召唤兽-受到伤害减免(3% * 召唤数量)
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumDmgRed))
            {
                // Three percent less damage per summoned unit; 5 summons give 0.85.
                finalDamageMulti *= 1 - _BattleStatsModel.PlayerSummonedUnitAmount * 0.03f;
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LessHpMoreDmgRed))
            {
                // Damage shrinks with missing health: at half HP the factor is 1 - 0.5 * 0.3 =
                // 0.85.
                finalDamageMulti *= 1- ((target.UnitStats.MaxHP - target.CurHp)/target.UnitStats.MaxHP * 0.3f).ToFloat();
            }
        }

        // Subtracts the target's ignite reduction percent, for example 30 leaves 0.7.
        if (skill.SkillID == SkillDB.Ignite)
            finalDamageMulti *= (100 - target.UnitStats.GetStatsValue(StatsType.IgniteDmgReduction_Percent)) * 0.01f; 


        //混合伤害
        var casterIsPlayer = caster != null && IsPlayerCharacterUnit(caster);
        // The blended thunder-and-dark path needs a player caster with the conversion effect, no
        // all-to-chaos effect, and both elements on the hit.
        var hybridOathbreaker = casterIsPlayer
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerConversion)
            && !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AllDmgToChaos)
            && damage.ElementDamageTypes.Contains(ElementDamageType.Thunder)
            && damage.ElementDamageTypes.Contains(ElementDamageType.Dark);
        if (hybridOathbreaker)
        {
            var thunderMultiplier = GetElementDmpMultplier(ElementDamageType.Thunder, casterStats);
            var darkMultiplier = GetElementDmpMultplier(ElementDamageType.Dark, casterStats);
            var totalMultiplier = thunderMultiplier + darkMultiplier;
            // Takes the average of the two elements' reduction factors, weighted by the caster's
            // element multipliers. With weights 2 and 1 and factors 0.8 and 0.5 this gives (1.6 +
            // 0.5) / 3 = 0.7. A zero total weight gives 0.
            finalDamageMulti *= totalMultiplier > 0 ? (thunderMultiplier * GetElementRedMultiplier(ElementDamageType.Thunder, casterStats, target, true) + darkMultiplier * GetElementRedMultiplier(ElementDamageType.Dark, casterStats, target, true)) / totalMultiplier : 0;
        }

        //伤害类型存在调整（如减免超过100%，增减发生类型变化）的操作，需要支持处理
        foreach (var damageType in damage.ElementDamageTypes)
        {
            // Thunder and dark have already been blended above, so skipping them here keeps them
            // from counting twice.
            if (hybridOathbreaker && (damageType == ElementDamageType.Thunder || damageType == ElementDamageType.Dark))
            {
                continue;
            }

            var elementMultiplier = GetElementRedMultiplier(damageType, casterStats, target, casterIsPlayer);
            if (SupportGemExpansion.Has(skill.OrderGemSource, SupportGemDB.DefenseOrderSup) && elementMultiplier < 1f)
            {
                // Only reductions are softened, each by 30%: a factor of 0.6 becomes 1 - 0.4 * 0.7
                // = 0.72. Factors of 1 or more stay unchanged.
                elementMultiplier = 1f - (1f - elementMultiplier) * 0.7f;
            }
            finalDamageMulti *= elementMultiplier;
        }

        //减伤-格挡
        if (damage.IsDeflect)
        {
            // A deflected hit loses the target's deflection percent, for example 25 leaves 0.75.
            finalDamageMulti *= (100 - target.UnitStats.GetStatsValue(StatsType.DeflectionDmg_Percent)) * 0.01f;
        }

        if (casterIsPlayer && target.UnitBuffs.HasArmorBreak(null)
            && this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.SeizeOpening) is { } breakSkill)
        {
            var match = breakSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
            // Gives 5% plus 1% per skill level, times 1.1 with the research gem; level 5 gives
            // 1.10, or 1.11 with research.
            var bonus = 1f + (0.05f + 0.01f * breakSkill.RealLevel) * match;
            finalDamageMulti *= bonus;
        }

        //受伤提升为直接乘算 负数为减伤
        finalDamageMulti *= (1 + target.UnitStats.GetStatsValue(StatsType.DamageTaken_Percent) * 0.01f);
        

        //计算伤害类型减免 - 已包含物理特攻
        var isPhysical = damage.DamageTypes.Contains(DamageType.Physical);
        var isMagical = damage.DamageTypes.Contains(DamageType.Magical);
        var weakestDefense = casterIsPlayer && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.WeakestTargetDefense);
        var strongestDefense = IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.StrongestSelfDefense);
        // Only the physical multiplier uses this adjusted armor; the magical multiplier takes the
        // armor from before this step.
        var physicalArmor = BastionPhysicalArmor(armor, isPhysical, casterIsPlayer && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BastionHalfArmor));
        var physicalMultiplier = GetPhysicalDamageMultiplier(target, physicalArmor);
        var magicalMultiplier = GetMagicalDamageMultiplier(target, armor);

        // When either defense-selection effect is active, one multiplier is picked in place of
        // applying physical and magical separately. If both effects are active, the
        // weakest-defense rule wins.
        if ((isPhysical || isMagical) && (weakestDefense || strongestDefense))
        {
            var pickMax = !weakestDefense && strongestDefense;
            // The ignore chance is taken from the category whose multiplier was picked: physical
            // when it is the larger one under the weakest rule, or the smaller one under the
            // strongest rule.
            var bypassType = (pickMax ? physicalMultiplier <= magicalMultiplier : physicalMultiplier >= magicalMultiplier) ? StatsType.IgnorePhyDmg_Percent : StatsType.IgnoreMagDmg_Percent;
            if (this.GetUtility<Utility>().IsSuccessTrigger(target.UnitStats.GetStatsValue(bypassType)))
            {
                // A successful ignore roll zeroes the whole factor, including every reduction and
                // bonus gathered before it.
                finalDamageMulti = 0;
            }
            else
            {
                finalDamageMulti *= SelectUnifiedDamageMultiplier(physicalMultiplier, magicalMultiplier, pickMax);
            }
        }
        else
        {
            // With no selection effect, a hit tagged both physical and magical rolls two separate
            // ignore chances and multiplies both factors.
            if (isPhysical)
            {
                if (this.GetUtility<Utility>().IsSuccessTrigger(target.UnitStats.GetStatsValue(StatsType.IgnorePhyDmg_Percent)))
                {
                    finalDamageMulti = 0;
                }
                else
                {
                    finalDamageMulti *= physicalMultiplier;
                }
            }

            if (isMagical)
            {
                if (this.GetUtility<Utility>().IsSuccessTrigger(target.UnitStats.GetStatsValue(StatsType.IgnoreMagDmg_Percent)))
                {
                    finalDamageMulti = 0;
                }
                else
                {
                    finalDamageMulti *= magicalMultiplier;
                }
            }
        }

        // DamageValue is scaled by the full reduction product before blocking, so the block is
        // measured on the reduced damage.
        damage.DamageValue*=finalDamageMulti;
        // The block percent is limited to between 0 and 75 plus the extra block cap, so 90 with 5
        // extra becomes 80.
        ApplyScepterBlockMeasurement(ref damage, Mathf.Clamp(target.UnitStats.GetStatsValue(StatsType.BlockDmgReduction_Percent), 0, 75 + target.UnitStats.GetStatsValue(StatsType.ExtraMaxBlockRate_Percent)));
    }

    // 格挡：按减免比例记录被格挡的伤害，并从伤害中扣除
    public static void ApplyScepterBlockMeasurement(ref Damage damage, float reductionPercent)
    {
        // Blocked damage is recorded only for a blocked hit with positive damage. With 80 percent
        // on 1000 damage, 800 is prevented and 200 remains.
        damage.BlockPreventedDamage = damage.IsBlocked && damage.DamageValue > 0 ? damage.DamageValue * Mathf.Clamp01(reductionPercent * 0.01f) : 0;
        damage.DamageValue -= damage.BlockPreventedDamage;
    }

    /// <summary>
    /// Returns true only for a living Player-type caster hitting a unit on the opposite display
    /// side, excluding buff-effect skills, Thorns, ThunderJudgment and skills tagged Consistent.
    /// The null checks come first, so a null argument returns false before any member is read.
    /// </summary>
    public static bool IsScepterDirectHit(BattleUnit caster, BattleUnit target, SkillInstance skill, SkillConfigSO config)
    {
        return caster != null && caster.IsAlive && caster.UnitType == BattleUnitType.Player && target != null
            && target.BattlePosition.DisplayType != caster.BattlePosition.DisplayType && skill != null && config != null
            && skill.SkillType != SkillType.BuffEffect && skill.SkillID != SkillDB.Thorns && skill.SkillID != SkillDB.ThunderJudgment
            && !config.Tags.Contains(SkillTag.Consistent);
    }

    /// <summary>
    /// Armor's defence rate and the flat physical reduction multiply together: a rate of 0.4 and 10
    /// percent give 0.6 * 0.9 = 0.54.
    /// </summary>
    private float GetPhysicalDamageMultiplier(BattleUnit target, int armor)
    {
        var extraReduction = target.UnitStats.GetStatsValue(StatsType.PhysicalDmgReduction_Percent);
        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkImmovable) && target.UnitBuffs.GetBuffLayer(BuffDB.BulwarkWall) >= 5)
        {
            // Five or more BulwarkWall layers add a flat 15 points to the physical reduction.
            extraReduction += 15;
        }
        return (1f - CalculateCurrentDefenceRate(armor, target.Level)) * (100 - extraReduction) * 0.01f;
    }

    private float GetMagicalDamageMultiplier(BattleUnit target, int armor)
    {
        // Armor plays no part in magic reduction here, except through the effect below.
        float extraReduction = target.UnitStats.GetStatsValue(StatsType.MagicDmgReduction_Percent);
        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkSteelFaith))
        {
            // Turns part of the armor's defence rate into magic reduction: a rate of 0.4 adds 12
            // points.
            extraReduction += CalculateCurrentDefenceRate(armor, target.Level) * 30;
        }

        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkImmovable) && target.UnitBuffs.GetBuffLayer(BuffDB.BulwarkWall) >= 5)
        {
            extraReduction += 15;
        }
        // Reduction above 100 points makes the result negative.
        return 1f - extraReduction * 0.01f;
    }

    /// <summary>
    /// When the flag is true it returns the smaller factor, meaning more reduction; when false it
    /// returns the larger one.
    /// </summary>
    public static float SelectUnifiedDamageMultiplier(float physicalMultiplier, float magicalMultiplier, bool useHigherReduction)
    {
        return useHigherReduction ? Mathf.Min(physicalMultiplier, magicalMultiplier) : Mathf.Max(physicalMultiplier, magicalMultiplier);
    }

}
