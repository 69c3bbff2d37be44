/*
 * Settles one hit of a Damage value from a caster onto a target unit, from early cancellation
 * through shield and HP loss to on-hit, on-kill and steal effects. The single method first drops
 * the hit for a dead target, blocked outgoing elements, a monk invulnerability window or a Greater
 * Hit Aegis proc. It then moves a share to a pet, fires take-damage events, handles crits,
 * reflection and blocks, takes damage from shield before HP, and runs follow-up effects. It calls
 * itself for pet redirection and Thunder Judgment counters, and casts further skills. Cooldowns,
 * layers and stored scepter damage live in the battle stats model, and most bonuses are gated on
 * the player's special effects.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;

public partial class BattleManageSystem : QFramework.AbstractSystem {
    /// <summary>
    /// Settles one hit. casterStats lets a caller supply the stats used for crit poison, poison
    /// shield regen, kill rewards and life or mana steal; when null it falls back to
    /// caster.UnitStats. damage.DamageValue is changed in place (scepter bonus, the 1-point floor,
    /// the pet share), and rawDamageAmount then carries the value that reaches shield and HP.
    /// </summary>
    public void SettleUnitDamage(BattleUnit caster, BattleUnit target, SkillInstance skill, Damage damage, UnitStats casterStats = null) 
	{
        // A null or already dead target ends settlement at once, before any event, cooldown or
        // terrain effect.
        if (target == null || !target.IsAlive)
        {
            return;
        }

        // BlocksOutgoingElements gets two flags, whether the hit carries Fire and whether it
        // carries Chaos. When it returns true for a player-character caster, the whole hit is
        // dropped.
        if (IsPlayerCharacterUnit(caster) && BlocksOutgoingElements(damage.ElementDamageTypes.Contains(ElementDamageType.Fire),
                damage.ElementDamageTypes.Contains(ElementDamageType.Chaos)))
        {
            return;
        }

        // A player-character target ignores the hit while the current time is strictly before
        // MonkFormInvulnerableUntil. At the exact end time the hit lands.
        if (IsPlayerCharacterUnit(target) && UnityEngine.Time.time < _BattleStatsModel.MonkFormInvulnerableUntil)
        {
            return;
        }

        // Recursive calls pass casterStats on. The pet redirection forwards the caller's value,
        // and the Thunder Judgment counter passes the defender's stats because the defender
        // becomes that hit's caster.
        casterStats ??= caster.UnitStats;

        // Cached once and reused for every buff event, AddBuff, RemoveBuff and charge calculation
        // below.
        BuffSystem _BuffSystem = this.GetSystem<BuffSystem>();

        // 实际伤害技能ID
        var skillCfg = this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID);
        // Computed once. It gates the scepter bonus here and the overkill storage after HP is
        // deducted.
        bool directScepterHit = IsScepterDirectHit(caster, target, skill, skillCfg);
        // Only a positive hit gets the value returned by ConsumeScepterDamage. The two flags say
        // whether the player owns the Azure reprisal and Violet overkill effects, whose damage is
        // stored at the block step and after a kill.
        if (directScepterHit && damage.DamageValue > 0)
        {
            damage.DamageValue += _BattleStatsModel.ConsumeScepterDamage(
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AzureScepterReprisal),
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.VioletScepterOverkill));
        }
        
        // 先处理特殊情况再进行技能消耗伤害

        // 处理是否闪电引雷
        if (damage.ElementDamageTypes.Contains(ElementDamageType.Thunder))
        {
            // Thunder damage from any skill other than the lightning rod sends one
            // TerrainTriggerEvent per lightning-rod terrain at the target's position. A hit whose
            // skill ID is the rod itself never triggers rod terrain. This runs before the damage
            // floor and the aegis check, so it also happens for hits that are later discarded.
            if (skill.SkillID != SkillDB.DeployLightningRod)
            {
                // 闪电伤害
                if (IsBattlePositionContainsTerrainType(target.BattlePosition, SkillDB.DeployLightningRod))
                {
                    // 获取地形对象，触发地形效果
                    TerrainInstance[] instantTerrain = GetTerrainInstancesOfType(target.BattlePosition, SkillDB.DeployLightningRod);

                    // One event per terrain instance, so two rods on the same position trigger
                    // twice.
                    for (int i = 0; i < instantTerrain.Length; i++)
                    {
                        this.SendEvent<TerrainTriggerEvent>(new TerrainTriggerEvent
                        (
                            target.BattlePosition,
                            instantTerrain[i]
                        ));
                    }
                }
            }
        }

        // 当伤害为共鸣时，结束地裂地形
        if (skill.SkillID == SkillDB.Resonance)
        {
            // 获取地形对象，触发地形效果
            TerrainInstance[] instantTerrain = GetTerrainInstancesOfType(target.BattlePosition, SkillDB.SeismicPit);
            // Every SeismicPit terrain at the target's position is ended on a Resonance hit. This
            // happens before the zero-damage floor, so even a Resonance hit of 0 clears the pits.
            foreach (TerrainInstance terrain in instantTerrain)
            {
                terrain.EndTerrain();
            }
        }

        // isDamage keeps whether the incoming value was positive before the floor. A value of 0 or
        // below is raised to 1, so the hit still flows through, while isDamage false is passed to
        // Defend and blocks ShieldAbsorbed later. Example: DamageValue 0 gives isDamage false and
        // DamageValue 1.
        bool isDamage = damage.DamageValue > 0;
        if (!isDamage)
        {
            damage.DamageValue = 1;
        }

        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.GreaterHitAegis))
        {
            // IsGreaterHitAegisTrigger gets the floored damage, the target's MaxHP, whether the
            // skill has the Consistent tag, the current time and the ready time. On true the whole
            // hit is discarded.
            if (IsGreaterHitAegisTrigger(damage.DamageValue, target.UnitStats.MaxHP,
                    this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Consistent),
                    UnityEngine.Time.time, _BattleStatsModel.GreaterHitAegisReadyTime))
            {
                // Starts an 8-second cooldown from now. The lightning-rod and Resonance terrain
                // effects above have already run for this hit.
                _BattleStatsModel.GreaterHitAegisReadyTime = UnityEngine.Time.time + 8f;
                return;
            }
        }


        // Manual (non-auto-release) Thorns from a player-character caster adds one Thorns point to
        // the auto-cast energy pool. Auto-released Thorns does not.
        if (IsPlayerCharacterUnit(caster) && skill.SkillID == SkillDB.Thorns && !skill.IsAutoRelease)
        {
            UpdateAutoCastSkillEnergyPool(GenEnergyType.Thorns, 1);
        }

        if (IsPlayerCharacterUnit(target))
        {
            // Pet redirection. If the player redirects a share and a pet is alive, that share is
            // settled on one random pet and removed from the player's hit. Example: 1000 damage
            // with 30% gives 300 to the pet and leaves 700 for the player.
            if (_PlayerModel.PlayerStats.GetStatsValue(StatsType.PetTakeDmgInstead_Percent) > 0)
            {
                List<BattleUnit> petUnits = GetAlivePetUnits();

                if (petUnits.Count > 0)
                {
                    // A separate Damage built from the incoming one, so scaling the pet's share
                    // does not change the value the player is left with until the subtraction
                    // below.
                    var realTakeDmg = new Damage(damage);
                    realTakeDmg.DamageValue *= _PlayerModel.PlayerStats.GetStatsValue(StatsType.PetTakeDmgInstead_Percent) * 0.01f;


                    // A share of 1 or less is not redirected, and the player takes the whole hit.
                    // Random.Range with ints excludes the upper bound, so the pet index stays
                    // within 0 to Count minus 1.
                    if (realTakeDmg.DamageValue > 1)
                    {
                        // Full recursive settlement against the pet, using the same caster, skill
                        // and stats, so the pet's share goes through every step of this method.
                        SettleUnitDamage(caster, petUnits[UnityEngine.Random.Range(0, petUnits.Count)], skill, realTakeDmg, casterStats);
                        damage.DamageValue -= realTakeDmg.DamageValue;
                    }
                }
            }

            // The dodge buff is added on every hit the player character reaches this point with,
            // whether or not part of it went to a pet.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RogueBootsDodgeDark))
            {
                _BuffSystem.AddBuff(target, target, BuffDB.RogueBootsDodgeDarkDodge);
            }
        }
        
        // TakeDamageEvent carries damage after the scepter bonus, the floor and the pet share, but
        // before the block guard, Defend, shield and HP steps.
        this.SendEvent<TakeDamageEvent>(new TakeDamageEvent(caster, target, damage));
        // Runs before shield or HP are touched, so the target's resources still hold their values
        // from before the hit.
        HybridLegendaryEffects.AfterHit(caster, target, skill, this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID), damage);

        // Reset shield timer for any damage dealt
        bool shouldResetShieldTimer = true;
        // With NonStopShield, a player-character target has an IsSuccessTrigger(20, 0, 100) roll
        // to keep its shield timer running. Every other hit resets the target's shield timer.
        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NonStopShield)
            && this.GetUtility<Utility>().IsSuccessTrigger(20, 0, 100))
        {
            shouldResetShieldTimer = false;
        }
        if (shouldResetShieldTimer)
        {
            target.ResetShieldTimer();
        }

        // rawDamageAmount is the working value for shield and HP from here on. damage.DamageValue
        // stays unreduced and is what pierce damage and the DPS record use.
        var rawDamageAmount = damage.DamageValue;

        // Block Guard is used up by the first positive hit on the player character and cuts it by
        // 5%. Example: 200 becomes 190.
        if (rawDamageAmount > 0 && IsPlayerCharacterUnit(target) && target.UnitBuffs.HasBuff(BuffDB.DuelistBlockGuard))
        {
            rawDamageAmount *= 0.95f;
            _BuffSystem.RemoveBuff(target, BuffDB.DuelistBlockGuard);
        }

        // Defend can change rawDamageAmount through ref. Its two returned values are applied after
        // HP deduction as HP regen (Item1) and shield regen (Item2).
        var resultTP = this.GetSystem<CareerTalentSystem>().Defend(caster, target, skill, ref rawDamageAmount, damage.DamageTypes.Contains(DamageType.Physical), isDamage);

        // 判断伤害前单位是否带有护盾
        var curHpAddShield = target.CurHp + target.CurShield;

        // 暴击附带的效果
        bool crit = damage.IsCritical;

        // 暴击
        bool triggerCriticalChanneling =
            IsPlayerCharacterUnit(caster) && skill.SkillID == SkillDB.Thorns &&
            _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardCritical);
        if (crit && !triggerCriticalChanneling)
        {
            // Fired from the caster's side with the skill type, so buffs can filter crits by
            // attack kind.
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.Critical, skill.SkillType);

            if (IsPlayerCharacterUnit(caster))
            {

                if (!skill.IsAutoRelease)
                {
                    // As with Thorns, only manual casts feed the crit energy pool.
                    UpdateAutoCastSkillEnergyPool(GenEnergyType.Critical, 1);

                }
            }

            if (skill.ContainsSupportGem(SupportGemDB.AddKeenEyeSup))
            {
                _BuffSystem.AddBuff(caster, caster, BuffDB.KeenEyeBuff);
            }


            // Read from casterStats, so a caller-supplied stats object decides the chance rather
            // than caster.UnitStats.
            int critPoisonRate = casterStats.GetStatsValue(StatsType.CritPoisonChance_Percent);
            if (critPoisonRate > 0)
            {
                // 判断是否触发中毒
                if (this.GetUtility<Utility>().IsSuccessTrigger(critPoisonRate, 0, 100))
                {
                    _BuffSystem.AddBuff(caster, target, BuffDB.PoisonBuff);
                }
            }
        }
        // 反伤 只有普通攻击才能反伤
        if (skill.SkillType == SkillType.NormalAttack)
        {
            // Reflection runs only for basic attacks. The reflected Thorns is cast as an
            // ExtraSkill, so it never passes this SkillType.NormalAttack check again and cannot bounce
            // forever.
            var thorns = target.UnitStats.GetStatsValue(StatsType.Thorns);
            // The reflected Thorns amount is passed to CastSkill, and the new instance keeps the
            // original hit's IsAutoRelease flag.
            if (thorns > 0)
            {
                CastSkill(target, caster.BattlePosition, new SkillInstance(SkillDB.Thorns, 1, SkillType.ExtraSkill, skill.IsAutoRelease), thorns);
            }
            // Fired from the defender's side for every normal attack it takes, whether or not any
            // Thorns was reflected.
            _BuffSystem.TriggerBuffEvent(target, caster, EventBuffTriggerType.TakeNormalAtk);
        }
        // Active skills fire their own take-hit event. ExtraSkill and ClickAttack hits fire
        // neither event.
        if (skill.SkillType == SkillType.ActiveSkill)
        {
            _BuffSystem.TriggerBuffEvent(target, caster, EventBuffTriggerType.TakeActiveSkillAtk);
        }

        // 进行格挡时的处理
        if (damage.IsBlocked)
        {
            // Block handling runs for any blocking unit. The player-only effects come first, then
            // stat-based regen that applies to every unit.
            this.GetSystem<CareerTalentSystem>().Block(caster, target);

            if (IsPlayerCharacterUnit(target))
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistPrecisionBlock))
                {
                    // Opens a 3-second precision window from now. A second block only moves the
                    // end time forward.
                    _BattleStatsModel.DuelistPrecisionBlockUntil = UnityEngine.Time.time + 3f;
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistBlockGuard))
                {
                    _BuffSystem.AddBuff(target, target, BuffDB.DuelistBlockGuard);
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterBlockMomentum) ||
                    _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterBlockFocus))
                {
                    // Layers grow only with a spear equipped, by one per block. The cap is 3 with
                    // Momentum and 1 with Focus alone. Example: Focus only goes 0 to 1 and stays
                    // at 1. ConsumeFighterPursuitMultiplier reads these layers at the Pursuit
                    // strike.
                    if (this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(StatsConditionType.EquipSpear))
                    {
                        var maxLayer = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterBlockMomentum) ? 3 : 1;
                        _BattleStatsModel.FighterBlockMomentumLayers = UnityEngine.Mathf.Min(maxLayer, _BattleStatsModel.FighterBlockMomentumLayers + 1);
                    }
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistBlockCounter) ||
                    _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.GladiatorBlockCounter))
                {
                    // 格挡反击会砍中被格挡的攻击者。
                    if (caster != null && caster.IsAlive && _BattleStatsModel.TryDuelistBlockCounter(UnityEngine.Time.time))
                    {
                        // TryDuelistBlockCounter has just gated this on time. The counter is a
                        // copy of the main-hand instance aimed at the attacker, marked
                        // GladiatorBlockCounter when that effect is owned. Without a main-hand
                        // instance nothing is cast.
                        var mainHandInstance = this.GetSystem<SkillSystem>().GetMainHandSkillInstance();
                        if (mainHandInstance != null)
                        {
                            CastSkill(target, caster.BattlePosition, new SkillInstance(mainHandInstance)
                            {
                                GladiatorBlockCounter =
                                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.GladiatorBlockCounter)
                            });
                        }
                    }
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AzureScepterReprisal))
                {
                    // Stores the damage the block prevented. A later direct scepter hit gets it
                    // back through ConsumeScepterDamage.
                    _BattleStatsModel.StoreScepterBlockDamage(damage.BlockPreventedDamage);
                }

                // Each player-character block adds one Block point to the energy pool, whatever
                // the effects owned.
                UpdateAutoCastSkillEnergyPool(GenEnergyType.Block, 1);
            }

            // 格挡回血回盾回蓝
            if (target.UnitStats.GetStatsValue(StatsType.BlockHpRegen) != 0)
            {
                // Regen stats are checked against 0 rather than above 0, so a negative stat value
                // is still passed to UnitRegen.
                UnitRegen(target, target.UnitStats.GetStatsValue(StatsType.BlockHpRegen), ResourceType.HP);
            }
            if (target.UnitStats.GetStatsValue(StatsType.BlockShieldRegen) != 0)
            {
                UnitRegen(target, target.UnitStats.GetStatsValue(StatsType.BlockShieldRegen), ResourceType.Shield);
            }
            if (target.UnitStats.GetStatsValue(StatsType.BlockMpRegen) != 0)
            {
                UnitRegen(target, target.UnitStats.GetStatsValue(StatsType.BlockMpRegen), ResourceType.MP);
            }

            if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkWall))
            {
                _BuffSystem.AddBuff(target, target, BuffDB.BulwarkWall);
            }

            if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkBlockShield) &&
                UnityEngine.Time.time >= _BattleStatsModel.BulwarkBlockShieldReadyTime)
            {
                // Ready one second later. At most one 5%-of-max-shield refill per second, however
                // many blocks land.
                _BattleStatsModel.BulwarkBlockShieldReadyTime = UnityEngine.Time.time + 1f;
                UnitRegen(target, target.UnitStats.MaxShield * 0.05f, ResourceType.Shield);
            }

            var thunderJudgment = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.ThunderJudgment);
            if (thunderJudgment != null && IsPlayerCharacterUnit(target) && caster.IsAlive && damage.BlockPreventedDamage > 0)
            {
                // Counter damage is prevented damage times (0.3 + 0.02 × level), times 1.1 with
                // the Research gem. Example: 100 prevented at level 5 with Research gives 100 ×
                // 0.4 × 1.1 = 44.
                var researchBonus = thunderJudgment.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                var judgmentDamage = damage.BlockPreventedDamage * (0.3f + 0.02f * thunderJudgment.RealLevel) * researchBonus;
                var counter = new Damage(
                    new HashSet<ElementDamageType> { ElementDamageType.Thunder },
                    new[] { DamageType.Magical },
                    judgmentDamage,
                    false,
                    false,
                    false);
                // Built as an auto-released ExtraSkill, so the counter fails every NormalAttack
                // and ActiveSkill check when it is settled.
                var counterSkill = new SkillInstance(SkillDB.ThunderJudgment, thunderJudgment.RealLevel, SkillType.ExtraSkill, true);
                // The original caster is reduced as the defender before the recursive call, which
                // settles the counter with attacker and defender swapped.
                CalculateDmgReduction(caster, counterSkill, ref counter, target, target.UnitStats);
                SettleUnitDamage(target, caster, counterSkill, counter, target.UnitStats);
            }
        }

        // 如果击中活力获取的怒气
        if (target.UnitStats.GetStatsValue(StatsType.HitRageLayer) != 0)
        {
            // Any unit with HitRageLayer gains that many Rage stacks on every hit that reaches
            // here, blocked or not.
            _BuffSystem.AddBuff(target, target, BuffDB.RageBuff, null, 0, target.UnitStats.GetStatsValue(StatsType.HitRageLayer));
        }

        // Damage charging can change rawDamageAmount through ref after Defend and the block steps,
        // and before the shield split.
        _BuffSystem.CalculateDmgCharge(target, ref rawDamageAmount, caster);

        // Apply shield damage penetration
        var shieldPenetrateDamageAmount = NightglassBypassesShield(damage.IsCritical,
            skillCfg.IsProjectile || skillCfg.Tags.Contains(SkillTag.Projectile),
            IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NightglassCriticalShieldBypass))
            ? rawDamageAmount
            : rawDamageAmount * caster.UnitStats.GetStatsValue(StatsType.ShieldPenetrate_Percent) * 0.01;
        // The penetrating part skips the shield and is added back after it.
        // NightglassBypassesShield makes all of it penetrate; otherwise the caster.UnitStats
        // percent applies. Example: 200 damage at 25% gives 50 penetrating and 150 against the
        // shield.
        rawDamageAmount -= shieldPenetrateDamageAmount;

        // 护盾伤害承担处理
        SuperNumber trueDamage = 0;
        // The test is >= 0, so a target with zero shield still goes through this step. Then
        // tempDamage is 0 and the whole remainder goes on to HP.
        if (target.CurShield >= 0)
        {
            var curDamage = rawDamageAmount;
            var curShield = target.CurShield;

            var tempDamage = curShield;
            // Chaos scales damage against the shield and shrinks the shield's capacity by the same
            // factor. Example: shield 100 at 200% with 150 damage gives curDamage 300 and
            // tempDamage 50. If the shield breaks, 150 - 50 = 100 goes on to HP.
            if (damage.ElementDamageTypes.Contains(ElementDamageType.Chaos))
            {
                curDamage = caster.UnitStats.GetStatsValue(StatsType.ChaosDmgMultOnShield_Percent) * 0.01 * curDamage;
                tempDamage /= caster.UnitStats.GetStatsValue(StatsType.ChaosDmgMultOnShield_Percent) * 0.01;
            }

            DealResourceModifyValueToUnit(target, ResourceType.Shield, -curDamage, caster);
            // Shield loss is read back after the change, so trueDamage is what was really removed,
            // not what was asked for.
            trueDamage = (curShield - target.CurShield);

            // A shield that survives takes all of the non-penetrating damage. Otherwise only what
            // the shield could hold, in pre-multiplier units, is subtracted. Example without
            // Chaos: shield 100 and damage 150 leaves 50.
            if (target.CurShield > 0)
            {
                rawDamageAmount = 0;
            }
            else
            {
                rawDamageAmount -= tempDamage;
            }
        }

        // The penetrating part rejoins here, so it goes to HP next to whatever got through the
        // shield.
        rawDamageAmount += shieldPenetrateDamageAmount;

        // Ironclad takes priority, so a player with both heavy-hit buffers only gets Ironclad's.
        if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IroncladHeavyBuffer))
        {
            rawDamageAmount = ApplyIroncladHeavyHitBuffer(rawDamageAmount, target.UnitStats.MaxHP);
        }
        else if (IsPlayerCharacterUnit(target) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BulwarkHeavyBuffer))
        {
            rawDamageAmount = ApplyBulwarkHeavyHitBuffer(rawDamageAmount, target.UnitStats.MaxHP);
        }

        // Element and damage-type events are not exclusive: a hit with several tags fires each
        // matching event, in the order Fire, Ice, Thunder, Physical, Magical.
        if (damage.ElementDamageTypes.Contains(ElementDamageType.Fire))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.FireDamage);
        }
        if (damage.ElementDamageTypes.Contains(ElementDamageType.Ice))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.IceDamage);
        }
        if (damage.ElementDamageTypes.Contains(ElementDamageType.Thunder))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.ThunderDamage);
        }
        if (damage.DamageTypes.Contains(DamageType.Physical))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.PhysicsDmg);
        }
        if (damage.DamageTypes.Contains(DamageType.Magical))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.MagicalDmg);
        }
        if (skill.SkillID == SkillDB.Bleed)
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.BleedDamage);

            if (IsPlayerCharacterUnit(caster))
            {
                var gemBloodDrink = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.BloodDrink);
                if (gemBloodDrink != null)
                {
                    var researchBonus = gemBloodDrink.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;

                    // Blood Drink heals from the post-shield amount: rawDamageAmount × (0.02 +
                    // 0.002 × level), times 1.1 with Research. Example: 500 at level 10 heals 20,
                    // or 22 with Research.
                    UnitRegen(caster, rawDamageAmount * (0.02f + 0.002f * gemBloodDrink.RealLevel) * researchBonus, ResourceType.HP);
                }

            }
        }
        // Skills tagged Terrian fire the terrain-damage event, and with the Terrain Poison soul
        // skill they can poison a living target.
        if (this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Terrian))
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.TerrainDamage);

            if (IsPlayerCharacterUnit(caster) && target.IsAlive)
            {
                var gemTerrainPoison = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.TerrainPoison);
                if (gemTerrainPoison != null)
                {
                    var researchBonus = gemTerrainPoison.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;

                    // 判断是否触发中毒
                    if (this.GetUtility<Utility>().IsSuccessTrigger(UnityEngine.Mathf.Min(50, UnityEngine.Mathf.RoundToInt((10f + gemTerrainPoison.RealLevel) * researchBonus)), 0, 100))
                    {
                        _BuffSystem.AddBuff(caster, target, BuffDB.PoisonBuff, addBuffSkill: skill);
                    }
                }
            }

        }
        if (skill.SkillID == SkillDB.Poison)
        {
            // UnitRegen is called for any Poison caster, even when PoisonRegenShield is 0. The
            // mana and AP effects below need a player-character caster.
            UnitRegen(caster, casterStats.GetStatsValue(StatsType.PoisonRegenShield), ResourceType.Shield);
            if (IsPlayerCharacterUnit(caster))
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonRegenMana))
                {
                    UnitRegen(caster, caster.UnitStats.MaxMP * 0.03f, ResourceType.MP);
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonRedAP))
                {
                    _BuffSystem.AddBuff(caster, target, BuffDB.PoisonRedAP);
                }
            }
        }
        if (skill.SkillID == SkillDB.Ignite)
        {
            _BuffSystem.TriggerBuffEvent(caster, target, EventBuffTriggerType.IgniteDamage);
        }

        // Fired from the target's side before HP is deducted, for every hit that gets this far.
        _BuffSystem.TriggerBuffEvent(target, caster, EventBuffTriggerType.TakeDamage);

        // 溢出伤害
        var overKillDamage = rawDamageAmount - target.CurHp;

        // 是否触发 通电恢复
        var electricRecovery = skill.ContainsSupportGem(SupportGemDB.ElectricRecoverySup) && target.UnitBuffs.HasBuff(BuffDB.ThunderBuff);

        // 是否触发 收割回血
        var reapSkill = skill.ContainsSupportGem(SupportGemDB.ReapSup) && target.UnitBuffs.HasBuff(BuffDB.BleedBuff);


        // ---- 扣除血量 ----
        DealResourceModifyValueToUnit(target, ResourceType.HP, -rawDamageAmount, caster);

        // overKillDamage is HP damage minus the HP held before the deduction. Example: 300 against
        // 120 HP gives 180. It is stored for Violet Scepter only when a direct scepter hit has
        // just killed the target.
        if (directScepterHit && !target.IsAlive && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.VioletScepterOverkill))
        {
            _BattleStatsModel.StoreScepterOverkillDamage(overKillDamage);
        }

        // 受击后后触发伤害后恢复内容
        var afterHitDamage = curHpAddShield - target.CurHp - target.CurShield;
        // Defend's regen comes after afterHitDamage was computed, so it does not shrink the figure
        // that the on-hit effects below use.
        if (resultTP.Item1 > 0)
        {
            UnitRegen(target, resultTP.Item1, ResourceType.HP);
        }
        if (resultTP.Item2 > 0)
        {
            UnitRegen(target, resultTP.Item2, ResourceType.Shield);
        }

        // Only for a positive original hit on a surviving target. trueDamage is the shield really
        // lost, not the damage sent at it.
        if (isDamage && trueDamage > 0 && target.IsAlive)
        {
            this.GetSystem<CareerTalentSystem>().ShieldAbsorbed(target, caster, skill, trueDamage);
        }

        // ---- 终局效果：附带处理 ----
        if (!target.IsAlive)
        {
            // Reached only for a target that was alive at entry, so it runs on the hit that leaves
            // it dead.
            this.GetSystem<CareerTalentSystem>().EnemyDestroyedTurret(target, caster);
        }

        // ---- 巨型炮台：溅射相邻单位 ----
        if (afterHitDamage > 0 && caster.IsEngineerGiantTurret && skill.SkillType == SkillType.NormalAttack
            && target.BattlePosition.Position < 16)
        {
            // Positions below 16 are read as 4 per row: row = position / 4, column = position % 4.
            // Units at Manhattan distance 1 take half of afterHitDamage. Example: a hit at 5
            // splashes 1, 4, 6 and 9. Positions 3 and 4 are 4 apart, so rows never wrap.
            int hitPosition = target.BattlePosition.Position;
            foreach (var other in GetTargetBattleUnits(false))
            {
                if (other == null || !other.IsAlive || other == target
                    || other.BattlePosition.Position >= 16)
                {
                    continue;
                }

                int otherPosition = other.BattlePosition.Position;
                if (UnityEngine.Mathf.Abs(otherPosition / 4 - hitPosition / 4)
                    + UnityEngine.Mathf.Abs(otherPosition % 4 - hitPosition % 4) <= 1)
                {
                    ApplyNewSkillExtraDamage(caster, other, SkillDB.BasicTurretShot,
                        afterHitDamage * 0.5f, DamageType.Physical);
                }
            }
        }

        // ---- 因果质押：投机侧幻影普攻累积因果 ----
        if (afterHitDamage > 0 && caster.IsCultivatorIllusion && !skill.IsCultivatorVolley
            && skill.SkillType == SkillType.NormalAttack
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorCausality))
        {
            // Only the illusion's own normal attacks count, not its volley hits. The amount passed
            // comes from the player unit's CultivatorCausalityMaxBonus stat.
            _BattleStatsModel.AddCultivatorCausality(
                GetPlayerUnit().UnitStats.GetStatsValue(StatsType.CultivatorCausalityMaxBonus));
        }

        // ---- 内功心法：机甲重炮附带机甲火焰炮 ----
        if (afterHitDamage > 0 && target.IsAlive && IsPlayerCharacterUnit(caster) && caster.CurShield > 0
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerFlameCore)
            && (skill.SkillType == SkillType.NormalAttack || skill.SkillType == SkillType.ActiveSkill))
        {
            // Needs the player's shield above 0. Damage is AttackPower × (0.2 + bonus%). Example:
            // 1000 AP with a 30% bonus gives 500.
            ApplyNewSkillExtraDamage(caster, target, SkillDB.FireTurretShot,
                caster.UnitStats.AttackPower * (0.2f + caster.UnitStats.GetStatsValue(StatsType.EngineerMechFireBonus_Percent) * 0.01f), DamageType.Magical, true, ElementDamageType.Fire);
        }

        // ---- 内功心法：齐射令 ----
        if (afterHitDamage > 0 && target.IsAlive && IsPlayerCharacterUnit(caster)
            && skill.SkillType == SkillType.ActiveSkill
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtilleryVolley)
            && UnityEngine.Time.time >= _BattleStatsModel.ArtilleryVolleyReadyTime)
        {
            // Two-second cooldown shared by all turrets. Each alive engineer turret recasts its
            // first non-null base attack at the target with ExtraDmgMultiplier 2 + bonus%, so 50%
            // gives 2.5.
            _BattleStatsModel.ArtilleryVolleyReadyTime = UnityEngine.Time.time + 2f;
            foreach (var turret in GetAlivePlayerSummon().Where(unit => unit.IsEngineerTurret))
            {
                // The ?. yields null for a turret with no BaseAttackSkills, and that turret is
                // skipped.
                var turretSkill = turret.BaseAttackSkills?.FirstOrDefault(s => s != null);
                if (turretSkill != null)
                {
                    var volleySkill = new SkillInstance(turretSkill)
                    {
                        ExtraDmgMultiplier = 2f + caster.UnitStats.GetStatsValue(StatsType.EngineerVolleyDamageBonus_Percent) * 0.01f
                    };
                    CastSkill(turret, target.BattlePosition, volleySkill);
                }
            }
        }

        // ---- 内功心法：枪击 ----
        if (afterHitDamage > 0 && IsPlayerCharacterUnit(caster) && skill.SkillType == SkillType.NormalAttack
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterPierce)
            && this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(StatsConditionType.EquipSpear)
            && target.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            int pierceHits = 0;
            var maxPierce = 2 + caster.UnitStats.GetStatsValue(StatsType.ProjectilePenetrateCnt);
            // Walks the same column by steps of 4 through EnemyUnits. Empty or dead slots are
            // skipped and not counted. Up to 2 + ProjectilePenetrateCnt live units are hit. A
            // dodged unit still uses up a pierce.
            for (int i = target.BattlePosition.Position + 4; i < _BattleStatsModel.EnemyUnits.Length && pierceHits < maxPierce; i += 4)
            {
                var other = _BattleStatsModel.EnemyUnits[i];
                if (other == null || !other.IsAlive)
                {
                    continue;
                }

                pierceHits++;
                if (!IsDodge(caster, other, skill))
                {
                    // Pierce damage comes from the unreduced damage.DamageValue scaled by
                    // FighterPierceMultiplier(pierceHits). The armor break on a survivor gets
                    // pierceHits + 1 stacks, so the first unit behind the target gets 2.
                    ApplyNewSkillExtraDamage(caster, other, SkillDB.SpearTrust, damage.DamageValue * FighterPierceMultiplier(pierceHits), DamageType.Physical);
                    if (other.IsAlive)
                    {
                        _BuffSystem.AddBuff(caster, other, BuffDB.SpearArmorBreak, skill, 0f, pierceHits + 1);
                    }
                }
            }
        }

        // ---- 玄墨融形：禁断惯性保底转化 ----
        if (afterHitDamage > 0 && target.IsAlive && IsPlayerCharacterUnit(target) && !IsPlayerCharacterUnit(caster)
            && (skill.SkillType == SkillType.NormalAttack || skill.SkillType == SkillType.ActiveSkill)
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OmniarchAgilityConversion))
        {
            // Only for hits from a non-player-character caster on the player character. Duration
            // is 4 seconds plus the OmniarchAgilityDuration stat, with one stack.
            _BuffSystem.AddBuff(target, target, BuffDB.OmniarchAgility, null,
                4f + target.UnitStats.GetStatsValue(StatsType.OmniarchAgilityDuration), 1);
        }

        // The echo uses afterHitDamage without a > 0 check here, and the extra damage is credited
        // to JudgmentCaster rather than this hit's caster.
        var judgmentEcho = AsceticSkillEffect.JudgmentEcho(target, afterHitDamage);
        if (judgmentEcho > 0 && target.IsAlive)
        {
            ApplyNewSkillExtraDamage(AsceticSkillEffect.JudgmentCaster(target), target, SkillDB.VoidJudgment,
                judgmentEcho, DamageType.Magical, true);
        }

        if (afterHitDamage > 0 && skill.SkillType == SkillType.NormalAttack && IsPlayerCharacterUnit(caster) && target.IsAlive)
        {
            ApplyNewSkillExtraDamage(caster, target, SkillDB.VoidBody,
                AsceticSkillEffect.VoidSealBonus(caster), DamageType.Physical, true);
        }

        if (!target.IsAlive)
        {
            // Both death hooks run for any dead target, whoever the caster is.
            ArtificerSkillEffect.OnDeath(target, this);
            AsceticSkillEffect.SpreadJudgment(target, this);
        }

        // ---- 防御精通：御械追触器 ----
        if (afterHitDamage > 0 && IsPlayerCharacterUnit(caster) && skill.SkillType == SkillType.NormalAttack)
        {
            AsceticSkillEffect.OnBasicAttackHit(caster);
        }

        // ---- 战斗意志：负重最后一击 ----
        if (afterHitDamage > 0 && target.IsAlive && IsPlayerCharacterUnit(caster)
            && skill.SkillType == SkillType.NormalAttack && !skill.IsOffHandAttack
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistFollowUp)
            && this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(StatsConditionType.DualWield))
        {
            // Needs an off-hand instance with a non-negative SkillID. TryDuelistFollowUp uses a
            // cooldown based on the off-hand attack interval at GetAtkSpd(caster, true).
            var offHandSkill = this.GetSystem<SkillSystem>().GetOffHandSkillInstance();
            // The follow-up is cast as an ExtraSkill, so it fails the SkillType.NormalAttack test above
            // and cannot chain. Its cooldown is tied to the off-hand attack interval.
            if (offHandSkill != null && offHandSkill.SkillID >= 0
                && _BattleStatsModel.TryDuelistFollowUp(
                    UnityEngine.Time.time,
                    this.GetSystem<SkillSystem>().GetAttackInterval(offHandSkill, GetAtkSpd(caster, true))))
            {
                CastSkill(caster, target.BattlePosition, new SkillInstance(offHandSkill)
                {
                    SkillType = SkillType.ExtraSkill,
                    DuelistFollowUp = true
                });
            }
        }

        // ---- 技击精通：武僧连击 ----
        if (afterHitDamage > 0 && IsPlayerCharacterUnit(caster) && skill.SkillType == SkillType.NormalAttack
            && (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkCombo)
                || (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialCombo)
                    && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle())))
        {
            // The Martial Combo path only counts with the martial monk style. extended, or Eighth
            // Strike, is passed to RecordMonkComboHit with a duration of 2 seconds plus the
            // MonkComboDuration stat.
            bool extended = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialCombo)
                && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle();
            float duration = 2f + caster.UnitStats.GetStatsValue(StatsType.MonkComboDuration);
            int comboHits = _BattleStatsModel.RecordMonkComboHit(
                target,
                UnityEngine.Time.time,
                extended || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MonkEighthStrike),
                duration);

            // AddBuff merges reapplication by BuffID, so clear first when the target chain breaks.
            _BuffSystem.RemoveBuff(caster, BuffDB.MonkCombo);
            // No buff is added while RecordMonkComboHit returns 0, so a broken chain leaves the
            // caster without Monk Combo.
            if (comboHits > 0)
            {
                _BuffSystem.AddBuff(caster, caster, BuffDB.MonkCombo, null, duration, 1);
            }
        }

        // ---- 技击精通：双刃仙 ----
        if (afterHitDamage > 0 && IsPlayerCharacterUnit(caster) && crit
            && (skill.SkillType == SkillType.NormalAttack || skill.SkillType == SkillType.ActiveSkill)
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistCriticalHaste))
        {
            _BuffSystem.AddBuff(caster, caster, BuffDB.DuelistCriticalHaste);
        }

        // ---- 内功心法：武僧术式 ----
        if (afterHitDamage > 0 && IsPlayerCharacterUnit(caster) && crit
            && (skill.SkillType == SkillType.NormalAttack || skill.SkillType == SkillType.ActiveSkill))
        {
            // Tiger form is tried before the Tiger stun check below, so a crit that switches forms
            // can already roll for stun on this hit.
            TryChangeMonkForm(caster, MonkForm.Tiger);
        }

        // ---- 技击精通：武术虎形 ----
        if (afterHitDamage > 0 && target.IsAlive && IsPlayerCharacterUnit(caster)
            && _BattleStatsModel.CurrentMonkForm == MonkForm.Tiger
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MartialForms)
            && this.GetSystem<ItemManageSystem>().IsMartialMonkStyle()
            && (skill.SkillType == SkillType.NormalAttack || skill.SkillType == SkillType.ActiveSkill)
            && this.GetUtility<Utility>().IsSuccessTrigger(10, 0, 100))
        {
            // A 10% roll while in Tiger form gives a 1-second stun, and only to a target still
            // alive after the hit.
            _BuffSystem.AddBuff(caster, target, BuffDB.StunBuff, skill, 1f);
        }

        // ---- 战斗意志：战意 ----
        if (afterHitDamage > 0 && IsPlayerCharacterUnit(caster)
            && (skill.SkillType == SkillType.NormalAttack || skill.SkillType == SkillType.ActiveSkill)
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DuelistWarIntent)
            && (crit || this.GetUtility<Utility>().IsSuccessTrigger(
                20 + caster.UnitStats.GetStatsValue(StatsType.WarIntentGainChance_Percent), 0, 100)))
        {
            // A crit short-circuits the check, so no roll is made. Otherwise the chance is 20 plus
            // WarIntentGainChance_Percent.
            _BuffSystem.AddBuff(caster, caster, BuffDB.WarIntent, skill);
        }

        // ---- 内功心法：武僧蛇形 ----
        if (afterHitDamage > 0 && !target.IsAlive && IsPlayerCharacterUnit(caster))
        {
            // A kill that dealt damage switches to Snake form. War Intent stacks come from
            // WarIntentOnKill, plus 2 with Death Dance.
            TryChangeMonkForm(caster, MonkForm.Snake);
            var warIntentStacks = caster.UnitStats.GetStatsValue(StatsType.WarIntentOnKill);
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.GladiatorDeathDance))
            {
                warIntentStacks += 2;
                // Setting the ready time to 0 clears the block-counter cooldown for the next
                // TryDuelistBlockCounter call.
                _BattleStatsModel.DuelistBlockCounterReadyTime = 0f;
            }
            if (warIntentStacks > 0)
            {
                _BuffSystem.AddBuff(caster, caster, BuffDB.WarIntent, skill, 0f, warIntentStacks);
            }
        }

        // ---- 轻装齐备：枪术破甲 ----
        if (afterHitDamage > 0 && target.IsAlive && IsPlayerCharacterUnit(caster)
            && (skill.SkillType == SkillType.NormalAttack || skill.SkillType == SkillType.ActiveSkill)
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterArmorBreak)
            && this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(StatsConditionType.EquipSpear))
        {
            // One Spear Armor Break application per damaging normal or active hit on a living
            // target while a spear is equipped.
            _BuffSystem.AddBuff(caster, target, BuffDB.SpearArmorBreak, skill);
        }

        // ---- 轻装齐备：枪术趁机 ----
        if (afterHitDamage > 0 && target.IsAlive && IsPlayerCharacterUnit(caster)
            && (skill.SkillType == SkillType.NormalAttack || skill.SkillType == SkillType.ActiveSkill)
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterPrecisionDisrupt)
            && this.GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(StatsConditionType.EquipSpear)
            && this.GetUtility<Utility>().IsSuccessTrigger(FighterStunChance(target.CurSkillAtk != null), 0, 100))
        {
            // FighterStunChance takes whether the target is mid-cast. The cast is only cancelled
            // and its progress reset when the stun buff is really present afterwards.
            _BuffSystem.AddBuff(caster, target, BuffDB.StunBuff, skill, 0.8f);
            if (target.CurSkillAtk != null && target.UnitBuffs.HasBuff(BuffDB.StunBuff))
            {
                target.CurSkillAtk = null;
                ResetUnitProgress(target, ref target.SkillAttackProgress.Progress, AttackProgressType.Cast);
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterPursuit)
                    && UnityEngine.Time.time >= _BattleStatsModel.FighterPursuitReadyTime)
                {
                    _BattleStatsModel.FighterPursuitReadyTime = UnityEngine.Time.time + 3f;
                    // Three-second cooldown. The multiplier comes from
                    // ConsumeFighterPursuitMultiplier with the two block-effect flags.
                    float multiplier = _BattleStatsModel.ConsumeFighterPursuitMultiplier(
                        _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterBlockMomentum),
                        _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.FighterBlockFocus));
                    var dext = new StatsModifier(StatsType.Armor, -0.3f, ModifierType.MultiplySeperate,
                        StatsConditionType.None);
                    // The -0.3 multiplicative armor change lasts only for this one strike. finally
                    // removes it even if the extra damage throws, so the target does not keep the
                    // lower armor.
                    target.UnitStats.ApplyStatsModifier(dext);
                    try
                    {
                        ApplyNewSkillExtraDamage(caster, target, SkillDB.SpearTrust,
                            caster.UnitStats.AttackPower * 2.5f * multiplier, DamageType.Physical);
                    }
                    finally
                    {
                        target.UnitStats.RemoveStatsModifier(dext);
                    }
                }
            }
        }

        // ---- 内功心法：主动技能额外增益 ----
        if (afterHitDamage > 0 && IsPlayerCharacterUnit(caster) && skill.SkillType == SkillType.ActiveSkill)
        {
            // Runs for every damaging active-skill hit by the player character. Ice Split also
            // grants Rage.
            AsceticSkillEffect.OnActiveSkillHit(caster, skill);
            if (skill.SkillID == SkillDB.IceSplit)
            {
                _BuffSystem.AddBuff(caster, caster, BuffDB.RageBuff, skill);
            }
        }

        // ---- 荆棘之誓延伸 ----
        if (IsPlayerCharacterUnit(caster) && skill.SkillID == SkillDB.Thorns)
        {
            if (target.IsAlive && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardArmorBreak))
            {
                _BuffSystem.AddBuff(caster, target, BuffDB.ThornguardArmorBreak, skill);
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardShieldLeech)
                && UnityEngine.Time.time >= _BattleStatsModel.ThornguardShieldLeechReadyTime)
            {
                // Half-second cooldown, then a shield refill of 5% of afterHitDamage. This block
                // does not check afterHitDamage > 0.
                _BattleStatsModel.ThornguardShieldLeechReadyTime = UnityEngine.Time.time + 0.5f;
                UnitRegen(caster, afterHitDamage * 0.05f, ResourceType.Shield);
            }
        }

        // ---- 暗帷指令：暗能传导触发通电 ----
        if (target.IsAlive && IsPlayerCharacterUnit(caster)
            && damage.ElementDamageTypes.Contains(ElementDamageType.Dark)
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerDarkConduct)
        )
        {
            // Chance is ceil(ThunderRate × clamp01(1 - ThunderResist%)). Example: rate 30 and
            // resist 25 gives ceil(22.5) = 23. Resist of 100 or more gives 0.
            int thunderRate = UnityEngine.Mathf.CeilToInt(casterStats.GetStatsValue(StatsType.ThunderRate_Percent)
                * UnityEngine.Mathf.Clamp01(1f - target.UnitStats.GetStatsValue(StatsType.ThunderResist_Percent) * 0.01f));
            if (this.GetUtility<Utility>().IsSuccessTrigger(thunderRate, 0, 100))
            {
                _BuffSystem.AddBuff(caster, target, BuffDB.ThunderBuff, skill);
            }
        }

        // ---- 受击回复护盾 ----
        if (IsPlayerCharacterUnit(target)
            && target.IsAlive
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TakedmgShieldRegen)
            && this.GetUtility<Utility>().IsSuccessTrigger(5, 0, 100))
        {
            // A 5% roll on each hit a living player character takes, for 5% of its max shield.
            UnitRegen(target, target.UnitStats.MaxShield * 0.05f, ResourceType.Shield);
        }

        // 记录伤害流水账 
        _PlayerModel.DPSStatisticsManager.RecordDamage(caster, target, damage, skill);

        // 处理攻击方单位后续效果
        if (caster == null || !caster.IsAlive)
        {
            // The DPS record has already been written. Kill rewards, defender block effects, life
            // steal, mana steal and AfterDamage all need a live caster.
            return;
        }

        // Kill rewards use casterStats, so a caller-supplied stats object decides HP and MP gained
        // on kill.
        if (!target.IsAlive)
        {
            // 填充击毁回血回蓝
            if (casterStats.GetStatsValue(StatsType.HpGenKill) > 0)
            {
                UnitRegen(caster, casterStats.GetStatsValue(StatsType.HpGenKill), ResourceType.HP);
            }
            if (casterStats.GetStatsValue(StatsType.MpGenKill) > 0)
            {
                UnitRegen(caster, casterStats.GetStatsValue(StatsType.MpGenKill), ResourceType.MP);
            }

            // electricRecovery and reapSkill were read before HP deduction, so they reflect the
            // Thunder and Bleed buffs the target had when the hit landed.
            if (electricRecovery)
            {
                UnitRegen(caster, casterStats.MaxShield * 0.04f, ResourceType.Shield);
            }

            if (reapSkill)
            {
                UnitRegen(caster, casterStats.MaxHP * 0.05f, ResourceType.HP);
            }

            if (IsPlayerCharacterUnit(caster) && overKillDamage > 0
                && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OverkillShield))
            {
                // Overkill is the excess worked out before deduction and becomes shield for the
                // player character.
                UnitRegen(caster, overKillDamage, ResourceType.Shield);
            }


            ChargeAllPotions(target.UnitType, skill);

            if (IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SoulHarvest))
            {
                _BuffSystem.AddBuff(caster, caster, BuffDB.SoulHarvest);
            }

            if (IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjKillRegen)
                && this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).IsProjectile)
            {
                // -1 means no target index was available, and then no projectile is sent.
                var randomIndex = GetRandomActiveIndex(false);
                if (randomIndex != -1)
                {
                    this.SendEvent<GenerateProjectileEvent>(new GenerateProjectileEvent(caster.BattlePosition,
                        GetTargetBattleUnits(false)[randomIndex].BattlePosition, skill,
                            this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID)));
                }
            }

            // KillEvent carries the overkill amount, the hit's element types and the skill.
            this.SendEvent<KillEvent>(new KillEvent(caster, target, overKillDamage, damage.ElementDamageTypes, skill));
        }

        // 应用受攻击方的相关内容
        if (IsPlayerCharacterUnit(target))
        {
            // Defender-side block effects run only while the attacker is alive, since everything
            // here needs a live caster.
            if (damage.IsBlocked)
            {
                // 格挡时触发 眩晕处理
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockStun) &&
                    this.GetUtility<Utility>().IsSuccessTrigger(CalculateBlockStunChance(target.UnitStats.GetStatsValue(StatsType.StunRateEnhance_Percent),
                        caster.UnitStats.GetStatsValue(StatsType.StunResist_Percent)), 0, 100))
                {
                    _BuffSystem.AddBuff(target, caster, BuffDB.StunBuff);
                }

                // 弹刀后摇
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BlockBaseAtk))
                {
                    CastSkill(target, caster.BattlePosition, this.GetSystem<SkillSystem>().GetMainHandSkillInstance());
                }
            }

            // 甲获
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RegenArmorShield) && skill.SkillType == SkillType.NormalAttack)
            {
                // 5% of the defender's armor, rounded to an int, for each normal attack taken.
                UnitRegen(target, UnityEngine.Mathf.RoundToInt(target.UnitStats.GetStatsValue(StatsType.Armor) * 0.05f), ResourceType.Shield);
            }

            // 受伤时充能药水
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InjureRegenHpPotion) && target.IsInjured())
            {
                var potion1 = GetPotion(true);
                // Charges 30% of the potion's MaxCharge, rounded. Example: MaxCharge 10 gives 3.
                var chargeCnt = UnityEngine.Mathf.RoundToInt(potion1.MaxCharge * 0.3f);
                ChargePotion(chargeCnt, 0);
            }
        }

        // 吸血功能
        bool lifeStealApplies = skill.SkillType == SkillType.NormalAttack;
        // Normal attacks steal life by default. The player character's active skills, a 5% roll on
        // click attacks and Thorns can add it, and Thorns cuts the multiplier to 0.1.
        float lifeStealMultiplier = 1f;
        if (IsPlayerCharacterUnit(caster))
        {
            if (skill.SkillType == SkillType.ActiveSkill
                && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ActiveSkillLifeSteal))
            {
                lifeStealApplies = true;
            }
            if (skill.SkillType == SkillType.ClickAttack
                && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickLifeSteal)
                && this.GetUtility<Utility>().IsSuccessTrigger(5, 0, 100))
            {
                lifeStealApplies = true;
            }
            if (skill.SkillID == SkillDB.Thorns
                && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThronsLifeSteal))
            {
                lifeStealApplies = true;
                lifeStealMultiplier = 0.1f;
            }
            if (skill.SkillID == SkillDB.Ignite)
            {
                UpdateAutoCastSkillEnergyPool(GenEnergyType.IgniteDamage, 1);
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.HitStunRegenHp)
                && this.GetSystem<BuffSystem>().IsStunnedForCondition(target, skill, true))
            {
                UnitRegen(caster, caster.UnitStats.MaxHP * 0.01f, ResourceType.HP);
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChaosEleEffect) &&
            damage.ElementDamageTypes.Contains(ElementDamageType.Chaos) &&
                this.GetUtility<Utility>().IsSuccessTrigger(25, 0, 100))
            {
                // One of four debuffs picked evenly. Random.Range with ints excludes
                // buffIds.Length.
                int[] buffIds = { BuffDB.Ignite, BuffDB.ThunderBuff, BuffDB.FreezeBuff, BuffDB.DarkBuff };
                int randomBuffId = buffIds[UnityEngine.Random.Range(0, buffIds.Length)];
                this.GetSystem<BuffSystem>().AddBuff(caster, target, randomBuffId, skill);
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjMark) && this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Projectile))
            {
                // Base 5 chance in 100, raised to 15 with ProjMarkEnhance.
                int triggerChance = 5;
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjMarkEnhance))
                {
                    triggerChance += 10;
                }
                if (this.GetUtility<Utility>().IsSuccessTrigger(triggerChance, 0, 100))
                {
                    _BuffSystem.AddBuff(caster, target, BuffDB.ProjMarkTrigger);
                }
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetAtkNoDodge) && damage.IsCritical && skill.SkillType == SkillType.NormalAttack)
            {
                _BuffSystem.AddBuff(caster, target, BuffDB.PetAtkNoDodge);
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.Tetanus) && target.UnitBuffs.HasBuff(BuffDB.BleedBuff))
            {
                _BuffSystem.AddBuff(caster, target, BuffDB.Tetanus);
            }
        }
        if (lifeStealApplies)
        {
            // Based on rawDamageAmount, the amount that went to HP. A positive result heals the
            // caster, and a pet's heal is also given to the player unit with PetLSShare. A
            // negative result takes HP from the caster with no source unit.
            var lifeStealDmg = caster.GetLifeStealAmount(rawDamageAmount, lifeStealMultiplier, casterStats);
            if (lifeStealDmg > 0)
            {
                UnitRegen(caster, lifeStealDmg, ResourceType.HP);
                if (caster.UnitType == BattleUnitType.PlayerPet &&
                    _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetLSShare))
                {
                    // 理论上玩家的生命偷取值可以是负数
                    UnitRegen(GetPlayerUnit(), lifeStealDmg, ResourceType.HP);
                }
            }
            if (lifeStealDmg < 0)
            {
                DealResourceModifyValueToUnit(caster, ResourceType.HP, lifeStealDmg, null);
            }
        }
        // 魔法窃取
        if (skill.SkillType == SkillType.NormalAttack ||
            (IsPlayerCharacterUnit(caster) && skill.SkillType == SkillType.ActiveSkill &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ActiveSkillMagicSteal)) ||
            (caster.UnitType == BattleUnitType.PlayerPet && skill.SkillType == SkillType.ActiveSkill &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PetSkillMpSteal)))
        {
            // Same split as life steal: a positive amount restores MP, and a negative one drains
            // the caster's MP with no source unit.
            SuperNumber manaStealedAmount = caster.GetManaStealAmount(rawDamageAmount, casterStats);
            if (manaStealedAmount > 0)
            {
                UnitRegen(caster, manaStealedAmount, ResourceType.MP);
            }
            if (manaStealedAmount < 0)
            {
                DealResourceModifyValueToUnit(caster, ResourceType.MP, manaStealedAmount, null);
            }
        }
        // Called with afterHitDamage for every hit that reaches here, including ones that dealt 0.
        this.GetSystem<CareerTalentSystem>().AfterDamage(caster, target, skill, afterHitDamage);

        if (caster.IsAlive && afterHitDamage > 0 && crit && !triggerCriticalChanneling
            && IsPlayerCharacterUnit(caster) && CanTriggerMeasuredFate(skill.SkillType))
        {
            // Same crit rule as the crit block above: a player crit that dealt damage sends the
            // event unless it was a ThornguardCritical Thorns hit or CanTriggerMeasuredFate
            // rejects the skill type.
            this.SendEvent<MeasuredFateCriticalEvent>(new MeasuredFateCriticalEvent(caster, target.BattlePosition));
        }
    }
}
