/*
 * Runs each combat unit's actions: effective attack and cast speed, picking and charging skills
 * every tick, paying and refunding skill costs, death and last-chance revival, free battle slots,
 * and potion charges. UpdateUnitAttack is the per-tick entry point. It gates each candidate skill
 * with IsAbleToCast, pays for it with ConsumeResource, and advances progress bars whose completion
 * callbacks clear CurSkillAtk, CurBaseAtk or CurOffHandAtk. ConsumeResource stores the final cost
 * on SkillInstance.SkillCost, and RevertResource and TryConsumeDuelistRepeatCost later read it
 * back. Actual casting is only announced through events such as UnitCastSequenceEvent and
 * UnitCastEvent; the unit arrays in _BattleStatsModel and the player's special effects are read
 * throughout.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using Random = UnityEngine.Random;

    /// <summary>
    /// 战斗管理系统
    /// </summary>
    public partial class BattleManageSystem : AbstractSystem
    {
        #region 属性相关

        /// <summary> 获取生物的实际攻速 </summary>
        /// <param name="unit">生物</param>
        /// <param name="isNormalSkill">是否是普通攻击</param>
        public int GetAtkSpd(BattleUnit unit, bool isNormalSkill)
        {
            // Starts from the percent stat that matches the attack kind: attack speed for normal
            // attacks, cast speed for everything else.
            var ast = isNormalSkill
                ? unit.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent)
                : unit.UnitStats.GetStatsValue(StatsType.CastSpeed_Percent);

            // Overrides come before the flat bonuses so that the bonuses always add to whichever
            // base value wins. The injured rule is checked after BaseUseCstSpd, so when both apply
            // the larger of the two speeds is used.
            if (IsPlayerCharacterUnit(unit))
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseUseCstSpd))
                {
                    ast = unit.UnitStats.GetStatsValue(StatsType.CastSpeed_Percent);
                }

                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.InjureAtkCstSpd) &&
                    unit.IsInjured())
                    ast = Mathf.Max(unit.UnitStats.GetStatsValue(StatsType.CastSpeed_Percent),
                        unit.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));
            }

            // 召唤物
            if (unit.UnitType == BattleUnitType.PlayerSummon &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SumASCSUseMax))
                ast = Mathf.Max(unit.UnitStats.GetStatsValue(StatsType.CastSpeed_Percent),
                    unit.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));

            // Resonance needs at least three active illusions. For example, with two illusions no
            // bonus is added, and with three a base of 40 becomes 55.
            if (IsPlayerCharacterUnit(unit) && _BattleStatsModel.CultivatorActiveIllusionCount >= 3 &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CultivatorResonance))
            {
                ast += 15;
            }

            // The emergency window lasts until the time stored in MechEmergencyUntil.
            // ArtificerEmergencyDodge doubles the bonus from 15 to 30.
            if (IsPlayerCharacterUnit(unit) && Time.time < _BattleStatsModel.MechEmergencyUntil)
            {
                ast += _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArtificerEmergencyDodge)
                    ? 30
                    : 15;
            }

            // This tests the display side, not IsPlayerCharacterUnit, so any unit placed on the
            // player side gets the +20 while at least one living player summon is an engineer
            // turret.
            if (unit.BattlePosition.DisplayType == BattleUnitDisplayType.Player && _PlayerModel.PlayerStats
                    .SpecialEffects.Contains(SpecialEffectType.ArtilleryAura) &&
                GetAlivePlayerSummon().Any(summon => summon.IsEngineerTurret))
            {
                ast += 20;
            }

            // Talent bonuses are added last, and the total is floored at 10. For example, a base
            // of 5 minus a talent penalty of 8 gives -3, which is returned as 10.
            ast += this.GetSystem<CareerTalentSystem>().SpeedBonus(unit, isNormalSkill);
            return ast < 10 ? 10 : ast;
        }

        #endregion

        #region 生物相关

        /// <summary>
        /// 根据生物位置获取生物角色实例
        /// </summary>
        public BattleUnit GetUnitInstance(BattlePosition battlePosition)
        {
            // Player and enemy positions index straight into their unit arrays. Any other display
            // type falls back to the training dummy, which can be null.
            if (battlePosition.DisplayType == BattleUnitDisplayType.Player)
            {
                return _BattleStatsModel.PlayerUnits[battlePosition.Position];
            }

            if (battlePosition.DisplayType == BattleUnitDisplayType.Enemy)
            {
                return _BattleStatsModel.EnemyUnits[battlePosition.Position];
            }

            return _BattleStatsModel.DummyUnit;
        }

        /// <summary>
        /// 生物施法吟唱前的准备工作
        /// </summary>
        /// <param name="battleUnit">施法生物</param>
        /// <param name="skillInstance">技能实例</param>
        /// <param name="isActiveSkill">释放主动技能</param>
        public void CastSkillSequence(BattleUnit battleUnit, SkillInstance skillInstance, bool isActiveSkill)
        {
            // The short-circuit order means ConsumeGoldFastCastCharge is only called for an active
            // skill cast by the player character. Only when it returns true is the GoldFast buff
            // removed.
            if (isActiveSkill && skillInstance.SkillType == SkillType.ActiveSkill &&
                IsPlayerCharacterUnit(battleUnit) && _BattleStatsModel.ConsumeGoldFastCastCharge())
            {
                this.GetSystem<BuffSystem>().RemoveBuff(battleUnit, BuffDB.GoldFastCast);
            }

            // 0.5 seconds is the wind-up used when the unit has no config (UnitId -1). Otherwise
            // the unit config supplies separate delays for casts and for attacks.
            float aniWaitTime = 0.5f;
            if (battleUnit.UnitId != -1)
            {
                var unitSO = GetUnitConfig(battleUnit.UnitId);
                aniWaitTime = isActiveSkill ? unitSO.CastDelay : unitSO.AttackDelay;
            }

            // With no target, the event aims at slot 0 on the opposing side: enemies for
            // player-side units, the player side for everyone else.
            var targetPosition = new BattlePosition(
                battleUnit.GetDisplayType(battleUnit.UnitType) == BattleUnitDisplayType.Player
                    ? BattleUnitDisplayType.Enemy
                    : BattleUnitDisplayType.Player, 0);
            if (battleUnit.Target != null)
                targetPosition = battleUnit.Target.BattlePosition;
            this.SendEvent(new UnitCastSequenceEvent(battleUnit, targetPosition, skillInstance, aniWaitTime));
            // Turret attack-cycle talents advance only on normal attacks started through this
            // sequence, never on active casts.
            if (!isActiveSkill && skillInstance.SkillType == SkillType.NormalAttack)
            {
                this.GetSystem<CareerTalentSystem>().OnTurretAttackCycle(battleUnit);
            }
        }

        /// <summary>
        /// The target is cleared first, so the Cast reset below runs its CanCastSkill check against
        /// a null target.
        /// </summary>
        public void ResetUnitTarget(BattleUnit unit)
        {
            unit.Target = null;
            ResetUnitProgress(unit, ref unit.BaseAttackProgress.Progress, AttackProgressType.BaseAttack);
            ResetUnitProgress(unit, ref unit.OffHandAttackProgress.Progress, AttackProgressType.SubBaseAttack);
            ResetUnitProgress(unit, ref unit.SkillAttackProgress.Progress, AttackProgressType.Cast);
        }

        /// <summary>
        /// 重置目标生物进度条为0
        /// </summary>
        public void ResetUnitProgress(BattleUnit unit, ref float progress, AttackProgressType progressType)
        {
            // A Cast bar is kept while the current skill can still be cast on the unit's target,
            // so a valid channel survives a reset request. Base-attack bars are always zeroed.
            if (progressType == AttackProgressType.Cast && unit.CurSkillAtk != null &&
                CanCastSkill(unit.CurSkillAtk, unit.Target))
            {
                return;
            }

            progress = 0;
            this.SendEvent(new BattleUnitAttackProgressModifyEvent(progressType, unit, progress, 0, null));
        }

        /// <summary>
        /// 更新生物攻击技能
        /// </summary>
        public void UpdateUnitAttack(BattleUnit unit, float deltaTime)
        {
            // Dead or controlled units skip the whole tick, including their base-attack bars, so
            // those bars do not advance.
            if (unit == null || !unit.IsAlive)
                return;

            if (IsUnitControlled(unit))
                return;

            // With no skill in progress, the loop looks for the next usable active skill in
            // round-robin order, starting just after the last one picked. Example: 3 skills with
            // CurSkillIdx 1 tries indexes 2, 0, then 1. If nothing qualifies, CurSkillIdx ends
            // back at its start value.
            if (unit.CurSkillAtk == null)
            {
                var startIdx = unit.CurSkillIdx;
                for (int i = 0; i < unit.ActiveSkills.Length; i++)
                {
                    unit.CurSkillIdx = (startIdx + i + 1) % unit.ActiveSkills.Length;
                    var skillInstance = unit.ActiveSkills[unit.CurSkillIdx];
                    if (skillInstance == null || skillInstance.IsLocked)
                        continue;

                    // Checks run from cheapest to most costly. Passive skills, invalid targets and
                    // skills on cooldown are skipped before IsAbleToCast queries costs.
                    if (this.GetSystem<SkillSystem>().GetSkillConfig(skillInstance.SkillID).IsPassiveSkill)
                        continue;

                    if (!CanCastSkill(skillInstance, unit.Target))
                        continue;

                    if (skillInstance.CurrentCooldown > 0)
                        continue;

                    if (!IsAbleToCast(unit, skillInstance))
                        continue;

                    // Resources are paid when a skill is picked, not when it finishes. The cancel
                    // branch below refunds them.
                    ConsumeResource(unit, skillInstance);
                    unit.CurSkillAtk = skillInstance;
                    break;
                }
            }
            else
            {
                // If the target no longer suits the chosen skill, its bar is reset and its paid
                // cost (saved on SkillCost by ConsumeResource) is refunded before the slot is
                // cleared.
                if (!CanCastSkill(unit.CurSkillAtk, unit.Target))
                {
                    ResetUnitProgress(unit, ref unit.SkillAttackProgress.Progress, AttackProgressType.Cast);
                    RevertResource(unit, unit.CurSkillAtk.SkillCost);
                    unit.CurSkillAtk = default;
                }
                else
                {
                    var activeSkill = unit.CurSkillAtk;
                    // The completion callback sets the cooldown through ConsumeStoredSkillCharge,
                    // which also considers a double-cast charge, and then frees the skill slot for
                    // the next round-robin pick.
                    UpdateCastProgress(ref unit.SkillAttackProgress.Progress, activeSkill, unit, deltaTime,
                        AttackProgressType.Cast, () =>
                        {
                            var cd = this.GetSystem<SkillSystem>().GetActualSkillCD(activeSkill, unit.UnitStats, false);
                            activeSkill.CurrentCooldown = ConsumeStoredSkillCharge(
                                activeSkill.CurrentCooldown,
                                cd,
                                HasDoubleCastCharge(unit, activeSkill));
                            unit.CurSkillAtk = default;
                        });
                }
            }

            // Base attacks need a target. Units with no base-attack skills stop here.
            if (unit.BaseAttackSkills.Length == 0 || unit.Target == null)
                return;

            // Main hand: a new attack is paid for and started only when the slot is empty and
            // affordable. Otherwise the existing bar is advanced, and its callback empties the
            // slot.
            if (unit.CurBaseAtk == default && unit.BaseAttackSkills[0] != null &&
                IsAbleToCast(unit, unit.BaseAttackSkills[0]))
            {
                ConsumeResource(unit, unit.BaseAttackSkills[0]);
                unit.CurBaseAtk = unit.BaseAttackSkills[0];
                CastNormalAttackActions(unit);
            }
            else
            {
                UpdateCastProgress(ref unit.BaseAttackProgress.Progress, unit.CurBaseAtk, unit, deltaTime,
                    AttackProgressType.BaseAttack,
                    () => { unit.CurBaseAtk = default; });
            }

            // The off-hand works like the main hand, using the second base-attack skill when one
            // exists. Both hands call CastNormalAttackActions when they start, so dual wielders
            // trigger those effects twice.
            if (unit.CurOffHandAtk == default && unit.BaseAttackSkills.Length > 1 && unit.BaseAttackSkills[1] != null &&
                IsAbleToCast(unit, unit.BaseAttackSkills[1]))
            {
                ConsumeResource(unit, unit.BaseAttackSkills[1]);
                unit.CurOffHandAtk = unit.BaseAttackSkills[1];
                CastNormalAttackActions(unit);
            }
            else
            {
                UpdateCastProgress(ref unit.OffHandAttackProgress.Progress, unit.CurOffHandAtk, unit, deltaTime,
                    AttackProgressType.SubBaseAttack,
                    () => { unit.CurOffHandAtk = default; });
            }
        }

        /// <summary>
        /// 退回技能消耗的资源
        /// </summary>
        public void RevertResource(BattleUnit unit, SkillCost skillCost)
        {
            // Costs are added back as positive amounts.
            DealResourceModifyValueToUnit(unit, ResourceType.HP, skillCost.HpCost, null, false);
            // Gold goes back to the shared save currency. The two false flags differ from the
            // true, true that ConsumeResource passes when deducting.
            DealResourceModifyValueToUnit(unit, ResourceType.MP, skillCost.ManaCost, null, false);
            this.GetSystem<ItemManageSystem>()
                .ModifySharedCurrency(SharedCurrencyType.Gold, skillCost.GoldCost, false, false);
        }

        /// <summary>
        /// 释放普通攻击可能会触发的技能
        /// </summary>
        public void CastNormalAttackActions(BattleUnit caster)
        {
            // Only the player character gets rage and shield effects from normal attacks. Summons
            // and enemies return here.
            if (caster != GetPlayerUnit())
                return;

            var buffManageSys = this.GetSystem<BuffSystem>();
            var rageLayer = _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.BaseAtkRageLayer);
            // BaseAtkMaxRage gives a 5% roll to grant rage at full layers (the buff's configured
            // max plus RageMaxLayer). Only when that roll fails is the flat BaseAtkRageLayer
            // amount granted instead.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkMaxRage) &&
                this.GetUtility<Utility>().IsSuccessTrigger(5))
            {
                var maxLayer = buffManageSys.GetBuffSO(BuffDB.RageBuff).Config.MaxLayer +
                               _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.RageMaxLayer);
                this.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.RageBuff, layer: maxLayer);
            }
            else if (rageLayer > 0)
            {
                this.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.RageBuff, layer: rageLayer);
            }

            var shieldRegen = _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.BaseAtkShieldRegen);
            if (shieldRegen > 0)
            {
                UnitRegen(caster, shieldRegen, ResourceType.Shield);
            }
        }

        /// <summary>
        /// 判断生物是否可以施放技能，只有当生物的生命和其他资源足够施放技能时，才能施法
        /// </summary>
        public bool IsAbleToCast(BattleUnit caster, SkillInstance skill)
        {
            // Costs are queried with the flag set to true here, while ConsumeResource passes false
            // when it pays.
            var cost = this.GetSystem<SkillSystem>()
                .GetSkillCost(skill, caster.UnitStats, true);
            // HP may not reach zero. With CurHp 10, an HpCost of 10 fails and an HpCost of 9
            // passes.
            if (caster.CurHp - cost.HpCost <= 0)
                return false;

            // Missing mana blocks every caster except the player character casting an active skill
            // with IgnoreMpCost.
            if (caster.CurMp < cost.ManaCost)
            {
                if (IsPlayerCharacterUnit(caster))
                {
                    if (!_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreMpCost) ||
                        skill.SkillType != SkillType.ActiveSkill)
                        return false;
                }
                else
                {
                    return false;
                }
            }

            // Gold is checked against the shared save balance. Soul points are checked against the
            // player's unspent amount, whichever unit casts.
            if (_GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) < cost.GoldCost)
                return false;

            if (_PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - _PlayerModel.UsedSoulPoint <
                cost.SoulPointCost)
                return false;

            // Summon skills also need room. The training dummy may exist only once, and player
            // summons need a free player slot, while enemy summons need a free enemy slot.
            bool isSummon =
                this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).Tags.Contains(SkillTag.Summon);
            if (isSummon)
            {
                if (IsPlayerCharacterUnit(caster))
                {
                    if (skill.SkillID == SkillDB.TrainingDummy && _BattleStatsModel.DummyUnit != null)
                        return false;

                    if (NRandomEmptyPosition().Length == 0)
                        return false;
                }
                else
                {
                    if (RandomEmptyEnemyPosition() == -1)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 消耗资源
        /// </summary>
        public void ConsumeResource(BattleUnit caster, SkillInstance skill)
        {
            // The career-talent hook runs before any cost is paid. The old HP and MP are kept to
            // measure what was actually spent.
            this.GetSystem<CareerTalentSystem>().Begin(caster, skill);
            SuperNumber oldHp = caster.CurHp;
            SuperNumber oldMp = caster.CurMp;
            // Per-cast flags are reset so a later step or the cast itself can tell whether this
            // particular payment applied a sacrifice or a multiplier.
            skill.OathbreakerSacrificeApplied = false;
            skill.LightbringerCycleMultiplier = 1f;

            // 实际的资源消耗
            var cost = this.GetSystem<SkillSystem>().GetSkillCost(skill, caster.UnitStats, false);

            // A 20% chance for a buffed pet makes the cast free of mana, and IgnoreMpCost does the
            // same for the player's active skills. Either one also lowers the MagicSurge chance
            // below.
            if (caster.UnitBuffs.HasBuff(BuffDB.PetNoMpConsume) && this.GetUtility<Utility>().IsSuccessTrigger(20))
            {
                cost.ManaCost = 0;
            }

            if (IsPlayerCharacterUnit(caster) &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreMpCost) &&
                skill.SkillType == SkillType.ActiveSkill)
            {
                cost.ManaCost = 0;
            }

            DealResourceModifyValueToUnit(caster, ResourceType.HP, -cost.HpCost, null, false);
            // paidMp is measured before the deduction: the smaller of current mana and the cost,
            // or 0 if the caster is dead or has no mana. For example, 30 mana against a cost of 50
            // gives paidMp 30.
            SuperNumber paidMp = caster.IsAlive && caster.CurMp > 0
                ? caster.CurMp < cost.ManaCost ? caster.CurMp : cost.ManaCost
                : 0;
            DealResourceModifyValueToUnit(caster, ResourceType.MP, -cost.ManaCost, null, false);
            // The integer amounts come from the real drops in HP and MP. A tiny epsilon is added
            // before conversion, and Mathf.Max keeps the result from going negative.
            int paidHp = Mathf.Max(0, (oldHp - caster.CurHp + 0.000001f).ToIntClamped());
            int paidMpInt = Mathf.Max(0, (oldMp - caster.CurMp + 0.000001f).ToIntClamped());

            // The Oathbreaker sacrifice takes 5% of max shield, and only when at least that much
            // shield remains. With MaxShield 200, the shield needs 10 or more, and 10 is removed.
            if (IsPlayerCharacterUnit(caster) && skill.SkillType == SkillType.ActiveSkill &&
                _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerShieldSacrifice) &&
                caster.UnitStats.MaxShield > 0 &&
                caster.CurShield >= caster.UnitStats.MaxShield * 0.05f)
            {
                DealResourceModifyValueToUnit(caster, ResourceType.Shield, -caster.UnitStats.MaxShield * 0.05f,
                    null, false);
                skill.OathbreakerSacrificeApplied = true;
            }

            if (paidMp > 0 && IsPlayerCharacterUnit(caster))
            {
                //【灵魂技能】充能恢复
                var supSkill = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.HolyCycle);
                if (supSkill != null)
                {
                    // Shield gained equals the mana paid times (1 + 0.1 × level), times 1.1 with
                    // the research gem. At level 3 with the gem, 30 mana gives 30 × 1.3 × 1.1 =
                    // 42.9 shield.
                    var replenishEff = 1f + 0.1f * supSkill.RealLevel;
                    var supPlus = supSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                    UnitRegen(caster, paidMp * replenishEff * supPlus, ResourceType.Shield);
                }
            }

            if (cost.GoldCost > 0)
            {
                this.GetSystem<ItemManageSystem>()
                    .ModifySharedCurrency(SharedCurrencyType.Gold, -cost.GoldCost, true, true);
            }

            // In the two-sided-suffering secret realm, every active cast also costs 5% of current
            // HP, taken after the normal HP cost.
            if (skill.SkillType == SkillType.ActiveSkill &&
                caster.UnitBuffs.HasBuff(BuffDB.SecretRealmBothSidesSufferBuff))
            {
                DealResourceModifyValueToUnit(caster, ResourceType.HP, -caster.CurHp * 0.05f,
                    null, false);
            }

            if (skill.ContainsSupportGem(SupportGemDB.AddMagicSurgeSup))
            {
                // The MagicSurge chance is the mana cost as a percent of max mana, clamped to
                // 5–100. A cost of 100 with MaxMP 400 gives 25%, and a zeroed cost gives the
                // minimum of 5%.
                var buffLayer = Mathf.Clamp(((cost.ManaCost * 100) / caster.UnitStats.MaxMP).FloorToInt(), 5, 100);
                if (this.GetUtility<Utility>().IsSuccessTrigger(buffLayer))
                {
                    this.GetSystem<BuffSystem>()
                        .AddBuff(caster, caster, BuffDB.MagicSurge, layer: 1);
                }
            }

            // The stored cost is what RevertResource refunds on cancel and what the Duelist repeat
            // halves.
            skill.SkillCost = cost;

            if (skill.CareerAction != null)
            {
                // The career action receives only the HP and MP that were actually deducted, with
                // gold and soul points set to 0.
                skill.CareerAction.Paid = new SkillCost(paidHp, paidMpInt, 0, 0);
            }
        }

        /// <summary>决斗士「剑钝化」：二次释放花费减半（向上取整），资源不足则本次不释放。</summary>
        public bool TryConsumeDuelistRepeatCost(BattleUnit caster, SkillInstance skill)
        {
            var c = skill.SkillCost;
            // Each part of the stored cost is halved and rounded up, so 5 becomes 3 and 0 stays 0.
            var hp = (c.HpCost + 1) / 2;
            var mp = (c.ManaCost + 1) / 2;
            var gold = (c.GoldCost + 1) / 2;
            // Everything is checked before anything is deducted, so a failed check leaves all
            // resources untouched. HP must stay strictly above the halved cost.
            if (caster.CurHp <= hp || caster.CurMp < mp ||
                _GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) < gold)
                return false;
            DealResourceModifyValueToUnit(caster, ResourceType.HP, -hp, null, false);
            DealResourceModifyValueToUnit(caster, ResourceType.MP, -mp, null, false);
            if (gold > 0)
                this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, -gold, true, true);
            return true;
        }

        /// <summary>
        /// 处理生物死亡后的资源结算
        /// </summary>
        public void DealWithUnitHpResource(BattleUnit target)
        {
            // A player character at zero HP is revived once if the FinalHope soul skill is active
            // and its buff is not already present. The buff then blocks another revival until it
            // ends.
            if (target.CurHp <= 0)
            {
                SkillSystem sys = this.GetSystem<SkillSystem>();
                if (IsPlayerCharacterUnit(target) && !target.UnitBuffs.HasBuff(BuffDB.FinalHope) &&
                    sys.IsSoulSkillActive(SkillDB.FinalHope))
                {
                    //最终的荣耀灵魂技能
                    target.CurHp = 1;
                    this.SendEvent(new BattleUnitResourceModifyEvent(target, ResourceType.HP));
                    var skillInstance = sys.GetActiveSoulSkill(SkillDB.FinalHope);
                    // The revival shield is (0.3 + 0.02 × level) × max shield. At level 5 with
                    // MaxShield 500, that is 0.4 × 500 = 200.
                    UnitRegen(target, (0.3f + 0.02f * skillInstance.RealLevel) * target.UnitStats.MaxShield, ResourceType.Shield);
                    this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.FinalHope, layer: 1);
                }
                else
                {
                    DealWithDeadUnit(target);
                }
            }

            // The Fury abyss effect relies on enum order, covering every type from Enemy to Boss.
            // It needs a living unit at or below 30% of max HP, for example 300 HP or less out of
            // 1000.
            if (_BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.FuryBuff) &&
                target.UnitType >= BattleUnitType.Enemy &&
                target.UnitType <= BattleUnitType.Boss &&
                target.IsAlive && target.CurHp <= target.UnitStats.MaxHP * 0.3f)
            {
                this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.FuryBuff, layer: 1);
            }
        }

        public bool IsPlayerCharacterUnit(BattleUnit unit)
        {
            // This is a reference comparison with the current player unit, so summons and
            // illusions never count.
            return unit == GetPlayerUnit();
        }

        /// <summary>
        /// Frees the unit's slot by type so it can be reused by summons and spawns. Dead player
        /// summons also return their soul points.
        /// </summary>
        private void RemoveDeadUnit(BattleUnit unit)
        {
            if (unit.UnitType == BattleUnitType.Enemy || unit.UnitType == BattleUnitType.EnhanceEnemy ||
                unit.UnitType == BattleUnitType.EnemySummon || unit.UnitType == BattleUnitType.Boss)
            {
                _BattleStatsModel.EnemyUnits[unit.BattlePosition.Position] = null;
            }

            if (unit.UnitType == BattleUnitType.Dummy)
            {
                _BattleStatsModel.DummyUnit = null;
            }

            if (unit.UnitType == BattleUnitType.PlayerSummon)
            {
                ModifyUsedSoulPoint(-unit.SoulPointCost);
                _BattleStatsModel.PlayerUnits[unit.BattlePosition.Position] = default;
            }
        }

        /// <summary>获取随机空位置</summary>
        public int RandomEmptyEnemyPosition()
        {
            // Only the first 16 enemy slots are scanned. The result is -1 when all of them are
            // taken, and IsAbleToCast checks for that value.
            var list = new List<int>();
            for (int i = 0; i < 16; i++)
            {
                if (_BattleStatsModel.EnemyUnits[i] == default)
                    list.Add(i);
            }

            return list.Count > 0 ? list[Random.Range(0, list.Count)] : -1;
        }

        /// <summary>获取随机多个空位置</summary>
        public int[] NRandomEmptyPosition(int amount = 1, bool isPlayer = true)
        {
            // The whole chosen array is scanned. Picking `amount` distinct free indices is left to
            // the utility, and an empty result means no free slot.
            var battleUnitArray = isPlayer ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;
            var list = new List<int>();
            for (int i = 0; i < battleUnitArray.Length; i++)
            {
                if (battleUnitArray[i] == default)
                    list.Add(i);
            }

            return this.GetUtility<Utility>().GetMultiplyRandomFromArray(amount, list);
        }

        /// <summary>【全局影响型】部分宝石随机从模型获得敌人单位</summary>
        public BattleUnit[] GetAliveEnemiesForGem()
        {
            // Empty slots and dead enemies are filtered out, so gems only pick living targets.
            return _BattleStatsModel.EnemyUnits.Where(x => x != null && x.IsAlive).ToArray();
        }

        #endregion

        #region 技能施放

        /// <summary>
        /// 生物释放技能
        /// </summary>
        public void CastSkill(BattleUnit caster, BattlePosition targetPosition, SkillInstance skillInstance,
            SuperNumber modifyvalue = default)
        {
            // This only raises the cast event. Listeners resolve the skill's effects, and
            // resources must already have been paid.
            this.SendEvent(new UnitCastEvent(caster, targetPosition, skillInstance, modifyvalue));
        }

        /// <summary>
        /// 更新特殊技能产生的能量池效果
        /// </summary>
        public void UpdateAutoCastSkillEnergyPool(GenEnergyType genEnergyType, float energyTime = 1)
        {
            // Works only during battle and while the player is alive. Energy of the given
            // generation type goes to every auto-cast soul skill.
            if (GameCore.GameState.Value != GameStates.Battle)
                return;

            var unit = GetPlayerUnit();
            if (unit == null || !unit.IsAlive)
                return;

            foreach (var autoSkill in _PlayerModel.AutoCastSkillInstances.Values)
            {
                if (autoSkill.AutoCastSkill == null || autoSkill.GenEnergyType != genEnergyType)
                    continue;

                // Fractional energy rounds up, so an energyTime of 0.4 adds 1. The second argument
                // tells AddEnergy whether the player has a living target and can afford the skill
                // right now.
                var isFull = autoSkill.AddEnergy(Mathf.CeilToInt(energyTime),
                    unit.Target is { IsAlive: true } && IsAbleToCast(unit,
                        autoSkill.AutoCastSkill));

                // The recovery gems heal 10 HP or 10 MP on every energy tick, whether or not the
                // pool fills.
                if (autoSkill.SoulSkill.ContainsSupportGem(SupportGemDB.ChargeRecoverySup))
                {
                    UnitRegen(unit, 10, ResourceType.HP);
                }

                if (autoSkill.SoulSkill.ContainsSupportGem(SupportGemDB.RechargeManaSup))
                {
                    UnitRegen(unit, 10, ResourceType.MP);
                }

                this.SendEvent(new AutoCastSkillEnergyPoolModifyEvent(autoSkill));

                // When the pool fills, the soul skill's cooldown is reset to its base config
                // value, and the linked skill is paid for and cast on the player's current target.
                if (isFull)
                {
                    //重置技能释放cd
                    autoSkill.SoulSkill.CurrentCooldown =
                        this.GetSystem<SkillSystem>().GetSkillConfig(autoSkill.SoulSkill.SkillID).Cooldown;
                    ConsumeResource(unit, autoSkill.AutoCastSkill);
                    CastSkill(unit, unit.Target.BattlePosition, autoSkill.AutoCastSkill);
                }
            }
        }

        #endregion

        #region 药水

        public bool CanUsePotion(int potionIdx)
        {
            if (GameCore.GameState.Value != GameStates.Battle)
                return false;

            // With TwinPotion, a slot can be used whenever any slot has enough charge, starting
            // the search at the requested one.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TwinPotion))
                return GetSharedPotionChargeSlot(potionIdx) >= 0;

            if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[potionIdx]
                    .Item is not Potion item)
                return false;

            if (item.CurrentCharge < item.ConsumeThreshold)
                return false;

            return true;
        }

        private int GetSharedPotionChargeSlot(int preferredSlot)
        {
            var slots = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots;
            for (int i = 0; i < slots.Length; i++)
            {
                // The search wraps around the slots. With 2 slots and preferred slot 1, it checks
                // 1 and then 0, and returns -1 if neither has reached its threshold.
                int slotIndex = (preferredSlot + i) % slots.Length;
                Potion potion = slots[slotIndex].Item as Potion;
                if (potion != null && potion.CurrentCharge >= potion.ConsumeThreshold)
                    return slotIndex;
            }

            return -1;
        }

        /// <summary>
        /// 扣除药剂充能
        /// </summary>
        public void ChargeAllPotions(BattleUnitType type, SkillInstance killSkill)
        {
            var slots = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots;
            int chargeValue = 0;
            for (int i = 0; i < slots.Length; i++)
            {
                //药剂充能计算
                if (slots[i] == null || slots[i].Item == null)
                    continue;

                // Kill rewards scale with the enemy type: normal ×1, enhanced ×2, boss ×10, and 0
                // for anything else. The Harvest gem then doubles the result, so a boss kill with
                // recovery 3 gives 60.
                chargeValue = ((Potion)slots[i].Item).ChargeRecovery;
                switch (type)
                {
                    case BattleUnitType.EnhanceEnemy:
                        chargeValue *= 2;
                        break;
                    case BattleUnitType.Boss:
                        chargeValue *= 10;
                        break;
                    case BattleUnitType.Enemy:
                        break;
                    default:
                        chargeValue = 0;
                        break;
                }
                if (killSkill.ContainsSupportGem(SupportGemDB.HarvestSup))
                {
                    chargeValue *= 2;
                }

                ChargePotion(chargeValue, i);
            }
        }

        public void ChargePotion(int chargeValue, int slotIndex)
        {
            Potion potion =
                (Potion)_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[
                    slotIndex].Item;
            // Slot 0 uses the HP potion bonus and every other slot uses the MP bonus, plus the
            // general bonus. Charge 10 with 50% total becomes 15, and with 90 of 100 stored only
            // 10 is added.
            float enhancePercent = slotIndex == 0
                ? _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionChargeEnhance_Percent)
                : _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.MpPotionChargeEnhance_Percent);
            enhancePercent += _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PotionChargeEnhance_Percent);
            chargeValue = Mathf.RoundToInt(chargeValue * (1 + enhancePercent * 0.01f));
            var addCharge = potion.CurrentCharge + chargeValue > potion.MaxCharge
                ? potion.MaxCharge - potion.CurrentCharge
                : chargeValue;
            potion.CurrentCharge += addCharge;

            this.SendEvent(new InventorySlotModifyEvent(InventoryType.Potion, slotIndex, 0, isSetSlot: false));
            // After charging, auto-use is tried for both of the first two slots, not only the one
            // that was charged.
            TryAutoUsePotion(0);
            TryAutoUsePotion(1);
        }

        public void ConsumePotionCharge(Potion potion, int slotIndex)
        {
            if (potion == null)
                return;

            // One use removes exactly the threshold amount that CanUsePotion requires to be
            // present.
            potion.CurrentCharge -= potion.ConsumeThreshold;
            this.SendEvent(new InventorySlotModifyEvent(InventoryType.Potion, slotIndex, 0, isSetSlot: false));
        }

        /// <summary>
        /// 充满药剂，战斗结束时调用
        /// </summary>
        public void FullPotionCharge()
        {
            // Every non-empty slot is set to its max charge, and one refresh event is sent per
            // slot.
            var slots = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots;
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] == null || slots[i].Item == null)
                    continue;

                Potion potion = (Potion)slots[i].Item;
                potion.CurrentCharge = potion.MaxCharge;
                this.SendEvent(new InventorySlotModifyEvent(InventoryType.Potion, i, 0, isSetSlot: false));
            }
        }

        #endregion
    }
