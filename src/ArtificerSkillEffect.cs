/*
 * Implements twelve artificer skill actions as one serializable SkillEffect, where the Effect
 * value picks the branch inside CastSkill. Every hit builds a fresh DealDmgEffect and casts it on
 * a unit display. HitAt finds the display for units other than the clicked target, and Neighbors
 * supplies the surrounding area. Status-granting actions build their buff through
 * GetStatusPreview, which also feeds ApplyStatus and the description text, so the id, duration and
 * percent shown match what is applied. The public static members DamageMultiplier, OnDeath and
 * ClearBattle react to buffs these actions leave behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

// 工匠技能相关内容全部在此文件
[Serializable]
public class ArtificerSkillEffect : SkillEffect
{
    // Recycle、EnhancedBarrel 与 ElementalEmpower 只赋予状态，不构成直接伤害
    public enum Action
    {
        IceMissile = 0,         // 冰雾导弹
        Recycle = 1,            // 回收循环
        FireStorm = 2,          // 火焰风暴
        ThunderStrike = 3,      // 落雷
        FireCoverage = 4,       // 火力覆盖
        ThunderFireball = 5,    // 雷火齐发
        EnhancedBarrel = 6,     // 强化机炮
        Meltdown = 7,           // 熔断
        ElementClash = 8,       // 元素碰撞
        FrostShock = 9,         // 冰冻震荡
        ChainReaction = 10,     // 连锁反应
        ElementalEmpower = 11   // 元素赋能
    }

    /// <summary>
    /// Selects the branch in CastSkill, GetStatusPreview and AddDescriptionArguments. An action
    /// with no case in GetStatusPreview gets a null preview, which makes ApplyStatus do nothing.
    /// </summary>
    public Action Effect;

    // 仅状态技能（回收/强化机炮/元素赋能）不直接伤害
    public override bool DealsDirectDamage => Effect != Action.Recycle && Effect != Action.EnhancedBarrel && Effect != Action.ElementalEmpower;

    /// <summary>
    /// Resolved through GameCore on each access, so the static helpers can reach the buff system
    /// without an instance; CastSkill itself uses this.GetSystem.
    /// </summary>
    private static BuffSystem Buffs => GameCore.Interface.GetSystem<BuffSystem>();

    /// <summary>
    /// The target is the unit behind display. Damaging actions stop at once without a live target.
    /// The three status-only actions carry on even when display or its unit is null, because they
    /// buff the caster or a whole unit list.
    /// </summary>
    public override void CastSkill(BattleUnit caster, BattleUnitDisplay display, SkillInstance skill, int penetrateCnt = 0, int bounceCnt = 0)
    {
        BattleUnit target = display != null ? display.GetUnitInstance() : null;
        if (DealsDirectDamage && (target == null || !target.IsAlive)) return;

        var battle = this.GetSystem<BattleManageSystem>();
        var buffs = this.GetSystem<BuffSystem>();

        // Element states are read once, before any hit lands. ElementClash, FrostShock and
        // ChainReaction therefore use the state at cast time, even if an earlier hit in this cast
        // changes it.
        bool hasIgnite = target != null && target.UnitBuffs.HasBuff(BuffDB.Ignite);
        bool hasFreeze = target != null && target.UnitBuffs.HasBuff(BuffDB.FreezeBuff);
        bool hasThunder = target != null && target.UnitBuffs.HasBuff(BuffDB.ThunderBuff);

        switch (Effect)
        {
            case Action.IceMissile:
                // Only IceMissile and ThunderFireball forward penetrateCnt and bounceCnt; every
                // other action hits with zero for both.
                Hit(caster, display, skill, 50, ElementDamageType.Ice, 0f, DamageType.Magical, penetrateCnt, bounceCnt);
                if (target != null) buffs.AddBuff(caster, target, BuffDB.FreezeBuff, skill);
                break;

            case Action.Recycle:
                // The preview must be built before the timer reset below. It reads SummonDuration
                // minus SummonLifeTimer, and the reset drives that to zero, so building it
                // afterwards would cut the buff to the flat 8 seconds.
                AddBuffEffect statusEffect = GetStatusPreview(skill);
                var recycled = RecycleTarget();
                if (recycled != null) recycled.SummonLifeTimer = recycled.SummonDuration;
                // The Recycle buff goes on the caster, not on the clicked target.
                ApplyStatus(caster, caster, skill, statusEffect);
                break;

            case Action.FireStorm:
                if (target != null)
                {
                    var targets = new List<BattleUnit> { target };
                    // Neighbors excludes the centre unit, so the target appears once, followed by
                    // the live units in the area.
                    targets.AddRange(Neighbors(target, battle, AreaRadius(skill)));
                    foreach (var one in targets)
                    {
                        // Ends the whole sweep as soon as the game leaves the Battle state.
                        if (GameCore.GameState.Value != GameStates.Battle) break;
                        if (!one.IsAlive) continue;
                        // The clicked target is hit through the display passed in; the others go
                        // through HitAt, which looks up their display by battle position.
                        if (one == target) Hit(caster, display, skill, 50, ElementDamageType.Fire);
                        else HitAt(caster, one, skill, 50, ElementDamageType.Fire);
                        // Ignite and the FireStorm status are given only to units that survived
                        // their hit.
                        if (one.IsAlive)
                        {
                            buffs.AddBuff(caster, one, BuffDB.Ignite, skill);
                            ApplyStatus(caster, one, skill);
                        }
                    }
                }
                break;

            case Action.ThunderStrike:
                // Leak is applied before the damage because ApplyStatus skips dead units. If the
                // hit killed first, OnDeath would find no ArtificerLeak to spread.
                if (target != null) ApplyStatus(caster, target, skill);
                Hit(caster, display, skill, 75, ElementDamageType.Thunder);
                break;

            case Action.FireCoverage:
                if (target != null)
                {
                    var targets = new List<BattleUnit> { target };
                    targets.AddRange(Neighbors(target, battle, AreaRadius(skill)));
                    foreach (var one in targets)
                    {
                        if (GameCore.GameState.Value != GameStates.Battle) break;
                        if (one == target) Hit(caster, display, skill, 30, ElementDamageType.Fire);
                        else HitAt(caster, one, skill, 30, ElementDamageType.Fire);
                    }
                    // 火力覆盖：最多三座召唤炮塔各发射一发锁定该目标的基础攻击；目标死亡则改锁随机存活敌人
                    if (GameCore.GameState.Value == GameStates.Battle)
                    {
                        // If the area hits killed the target, the turret volley locks onto a
                        // random live enemy instead; a null result skips the volley.
                        BattleUnit lockTarget = target.IsAlive ? target : battle.GetRandomAliveEnemy();
                        if (lockTarget != null)
                        {
                            // FireCoverageTurrets yields at most three turrets, so the volley is
                            // capped at three shots.
                            foreach (var turret in FireCoverageTurrets(battle.GetAlivePlayerSummon()))
                            {
                                if (GameCore.GameState.Value != GameStates.Battle) break;
                                // A turret shot can kill the lock target, so each later turret
                                // rechecks it and picks a new random enemy, stopping when none is
                                // left.
                                if (!lockTarget.IsAlive) lockTarget = battle.GetRandomAliveEnemy();
                                if (lockTarget == null) break;
                                var aimedTarget = lockTarget;
                                // Command may replace the skill and, through ref, the target. The
                                // shot is cast only when it returns a skill and a live target.
                                var aimedBase = SupportGemExpansion.Command(turret, skill, turret.BaseAttackSkills[0], ref aimedTarget);
                                if (aimedBase != null && aimedTarget != null && aimedTarget.IsAlive)
                                    battle.CastSkill(turret, aimedTarget.BattlePosition, aimedBase, new SuperNumber());
                            }
                        }
                    }
                }
                break;

            case Action.ThunderFireball:
                FireballHit(caster, display, skill, penetrateCnt, bounceCnt);
                break;

            case Action.EnhancedBarrel:
                // Buffs every live unit in the list returned for true; no damage is dealt.
                foreach (var one in battle.GetTargetBattleUnits(true))
                    if (one != null && one.IsAlive) ApplyStatus(caster, one, skill);
                break;

            case Action.Meltdown:
                var meltTargets = new List<BattleUnit> { target };
                // Base radius 2 means that, through AreaRadius, the reach is 1 with FocusSup, 3
                // with ExpandSup, and 2 with both or neither.
                meltTargets.AddRange(Neighbors(target, battle, AreaRadius(skill, 2)));
                foreach (var one in meltTargets)
                {
                    if (GameCore.GameState.Value != GameStates.Battle) break;
                    if (!one.IsAlive) continue;
                    // Fire and ice are read per unit before its own hits, so the extra segments
                    // depend on that unit's state before Meltdown touched it.
                    bool hasFire = one.UnitBuffs.HasBuff(BuffDB.Ignite), hasIce = one.UnitBuffs.HasBuff(BuffDB.FreezeBuff);
                    // Each live unit takes a 35 non-elemental hit, plus 35 fire if ignited and 35
                    // ice if frozen: at most three hits of 35.
                    HitAt(caster, one, skill, 35, null);
                    if (hasFire) HitAt(caster, one, skill, 35, ElementDamageType.Fire);
                    if (hasIce) HitAt(caster, one, skill, 35, ElementDamageType.Ice);
                    if (hasFire && hasIce && one.IsAlive)
                    {
                        // With both states and the unit still alive, the freeze is consumed. The
                        // ignite's modify value is then multiplied by 2.5, e.g. 40 becomes 100,
                        // but only when the instance is a PeriodicBuffInstance.
                        buffs.RemoveBuff(one, BuffDB.FreezeBuff);
                        if (one.UnitBuffs.GetBuffInstance(BuffDB.Ignite) is PeriodicBuffInstance fire) fire.ChangeBuffModifyValue(fire.GetLastModifyValue() * 2.5d);
                    }
                }
                break;

            case Action.ElementClash:
                // The count of distinct states maps to a ratio: 0 gives 1.0, 1 gives 1.5, 2 gives
                // 2.0, and 3 gives 3.5 rather than the 2.5 the linear formula would produce.
                int count = (hasIgnite ? 1 : 0) + (hasFreeze ? 1 : 0) + (hasThunder ? 1 : 0);
                float ratio = count == 3 ? 3.5f : 1f + 0.5f * count;
                Hit(caster, display, skill, 0, null, ratio, DamageType.Physical);
                // Only with all three states does each neighbor also take a hit at the same ratio.
                if (count == 3 && target != null)
                    foreach (var one in Neighbors(target, battle, AreaRadius(skill))) HitAt(caster, one, skill, 0, null, ratio, DamageType.Physical);
                break;

            case Action.FrostShock:
                // A 30 non-elemental hit always lands, and each present state adds a 25 hit of
                // that element. Both states together add a further 100 ice hit and FreezeBuff on
                // each neighbor, with 0f and 3 as AddBuff's remaining arguments.
                Hit(caster, display, skill, 30);
                if (hasFreeze) Hit(caster, display, skill, 25, ElementDamageType.Ice);
                if (hasThunder) Hit(caster, display, skill, 25, ElementDamageType.Thunder);
                if (hasFreeze && hasThunder && target != null)
                {
                    Hit(caster, display, skill, 100, ElementDamageType.Ice);
                    foreach (var one in Neighbors(target, battle, AreaRadius(skill))) buffs.AddBuff(caster, one, BuffDB.FreezeBuff, skill, 0f, 3);
                }
                break;

            case Action.ChainReaction:
                Hit(caster, display, skill, 65);
                if (target != null)
                {
                    int elementCnt = (hasIgnite ? 1 : 0) + (hasFreeze ? 1 : 0) + (hasThunder ? 1 : 0);
                    // With two or more states, the spread has no cap. With one or none, it reaches
                    // at most two neighbors: remain goes 2, 1, 0, and the third neighbor sees 0 <=
                    // 0 and breaks. With no state the loop runs but adds nothing.
                    int remain = elementCnt > 1 ? int.MaxValue : 2;
                    foreach (var one in Neighbors(target, battle, AreaRadius(skill)))
                    {
                        if (GameCore.GameState.Value != GameStates.Battle) break;
                        if (remain-- <= 0) break;
                        if (hasIgnite) buffs.AddBuff(caster, one, BuffDB.Ignite, skill);
                        if (hasFreeze) buffs.AddBuff(caster, one, BuffDB.FreezeBuff, skill);
                        // Thunder is applied through TryApplyThunder, which casts an AddBuffEffect
                        // on the neighbor's display, rather than through Buffs.AddBuff.
                        if (hasThunder) TryApplyThunder(caster, one, skill);
                    }
                }
                break;

            case Action.ElementalEmpower:
                foreach (var one in battle.GetTargetBattleUnits(true))
                    if (one != null && one.IsAlive) ApplyStatus(caster, one, skill);
                break;

        }
    }

    /// <summary>
    /// Matches the four summon turret ids; used both to choose the Recycle turret and to choose the
    /// FireCoverage shooters.
    /// </summary>
    private static bool IsTurret(int id)
    {
        return id == UnitDB.SummonBasicTurret
            || id == UnitDB.SummonFireTurret
            || id == UnitDB.SummonIceTurret
            || id == UnitDB.SummonThunderTurret;
    }

    /// <summary>
    /// Lazily yields, in input order, live turrets whose first base attack skill exists. The
    /// counter stops after the third, so callers get zero to three units.
    /// </summary>
    private static IEnumerable<BattleUnit> FireCoverageTurrets(IEnumerable<BattleUnit> summons)
    {
        int count = 0;
        foreach (var unit in summons)
            if (unit != null && unit.IsAlive && IsTurret(unit.UnitId) && unit.BaseAttackSkills != null && unit.BaseAttackSkills.Length > 0 && unit.BaseAttackSkills[0] != null)
            {
                yield return unit;
                if (++count == 3) break;
            }
    }

    // 扩散+1、专注-1（不低于0）
    private static int AreaRadius(SkillInstance skill, int baseRadius = 1)
    {
        // Example: base 1 with FocusSup gives 0, with ExpandSup gives 2, and with both stays 1;
        // the result never drops below 0.
        return Mathf.Max(0,
            baseRadius
            + (skill.ContainsSupportGem(SupportGemDB.ExpandSup) ? 1 : 0)
            + (skill.ContainsSupportGem(SupportGemDB.FocusSup) ? -1 : 0));
    }

    private static BattleUnit RecycleTarget()
    {
        // Picks the live turret with the smallest SummonDuration minus SummonLifeTimer, or null
        // when there is none. Ties go to the earliest in summon order, because OrderBy is stable.
        return GameCore.Interface.GetSystem<BattleManageSystem>().GetAlivePlayerSummon()
            .Where(unit => IsTurret(unit.UnitId))
            .OrderBy(unit => unit.SummonDuration - unit.SummonLifeTimer)
            .FirstOrDefault();
    }

    /// <summary>
    /// Builds the status buff shared by ApplyStatus and AddDescriptionArguments. BuffModifyValue
    /// holds a percent times 100.
    /// </summary>
    public AddBuffEffect GetStatusPreview(SkillInstance skill)
    {
        int buffID;
        float duration;
        int buffPct = 0;
        switch (Effect)
        {
            case Action.Recycle:
                var recycled = RecycleTarget();
                buffID = BuffDB.ArtificerRecycle;
                // Example: a turret with SummonDuration 20 and SummonLifeTimer 15 gives 8 + 5 = 13
                // seconds at 3500. With no turret, the buff lasts 8 seconds at 1500.
                duration = 8f + (recycled == null ? 0f : Mathf.Max(0f, recycled.SummonDuration - recycled.SummonLifeTimer));
                buffPct = recycled == null ? 1500 : 3500; // 无召唤物为15%；有召唤物为35%
                break;
            case Action.FireStorm:
                buffID = BuffDB.ArtificerFireStorm;
                duration = 4f;
                break;
            case Action.ThunderStrike:
                buffID = BuffDB.ArtificerLeak;
                duration = 8f;
                break;
            case Action.ThunderFireball:
                buffID = BuffDB.ArtificerSuperConduct;
                duration = 6f;
                break;
            case Action.EnhancedBarrel:
                buffID = BuffDB.ArtificerEnhancedBarrel;
                duration = 10f;
                break;
            case Action.ElementalEmpower:
                buffID = BuffDB.ArtificerElementalEmpower;
                duration = 10f;
                // Starts at 20 at level 1, rises 1.5 per level, and is capped at 50 from level 21.
                // Level 5 gives 20 + 6 = 26, stored as 2600.
                buffPct = Mathf.RoundToInt(Mathf.Min(50f, 20f + 1.5f * (skill.RealLevel - 1)) * 100f);
                break;
            default:
                return null;
        }
        return new AddBuffEffect
        {
            Buff = Buffs.GetBuffSO(buffID),
            AddBuffDuration = duration,
            BuffModifyValue = buffPct,
            AddBuffProb = 100,
            layer = 1,
            IsEffectCaster = Buffs.GetBuffSO(buffID).Config.IsBuff,
        };
    }

    /// <summary>
    /// Passes on only the buff id, AddBuffDuration and BuffModifyValue, with one layer; AddBuffProb
    /// and IsEffectCaster are not read here. A null preview, or a missing or dead target, does
    /// nothing.
    /// </summary>
    private void ApplyStatus(BattleUnit caster, BattleUnit target, SkillInstance skill, AddBuffEffect effect = null)
    {
        if (effect == null) effect = GetStatusPreview(skill);
        if (effect == null || target == null || !target.IsAlive) return;
        Buffs.AddBuff(caster, target, effect.Buff.Config.BuffID, skill, effect.AddBuffDuration, 1, effect.BuffModifyValue);
    }

    // 把本技能的一段伤害交给通用伤害效果结算，复用通用"固定伤害 / 攻击力倍率伤害"
    private static void Hit(BattleUnit caster, BattleUnitDisplay display, SkillInstance skill,
        int baseDamage, ElementDamageType? element = null, float attackRatio = 0f, DamageType damageType = DamageType.Magical,
        int penetrateCnt = 0, int bounceCnt = 0)
    {
        // Quietly skips a display whose unit is gone, so callers may pass displays of units that
        // died mid-cast.
        if (display == null || display.GetUnitInstance() == null) return;
        // A new DealDmgEffect is built per segment, so each hit is resolved separately by the
        // generic damage code.
        DamageEffect(baseDamage, element, attackRatio, damageType).CastSkill(caster, display, skill, penetrateCnt, bounceCnt);
    }

    private static DealDmgEffect DamageEffect(int baseDamage, ElementDamageType? element, float attackRatio = 0f, DamageType damageType = DamageType.Magical)
    {
        var damage = new DealDmgEffect
        {
            BaseDamage = baseDamage,
            AttackPowerMultiplierPerLevel = attackRatio,
            DamageTypes = new[] { damageType },
            ElementalTypes = element.HasValue ? new[] { element.Value } : Array.Empty<ElementDamageType>(),
        };
        return damage;
    }

    /// <summary>
    /// Fills the placeholders of the skill text. Each number is built the same way as a real hit,
    /// through GetBaseDamage and then CalculateDamage on the given stats, so displayed values
    /// follow stats and skill level.
    /// </summary>
    public void AddDescriptionArguments(Dictionary<string, string> args, SkillInstance skill, UnitStats stats, bool isPlayer)
    {
        var utils = GameCore.Interface.GetUtility<Utility>();
        var style = GameCore.Interface.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;
        SuperNumber value = (SuperNumber)0;
        string Value(SuperNumber damage) => utils.GetSuperNumberString(damage, style);
        SuperNumber Calculate(int basis, ElementDamageType? element = null, float ratio = 0f, DamageType type = DamageType.Magical)
        {
            DealDmgEffect source = DamageEffect(basis, element, ratio, type);
            SuperNumber result = source.GetBaseDamage(stats, skill, isPlayer);
            source.CalculateDamage(stats, skill, ref result, isPlayer);
            return result;
        }

        // Base values mirror CastSkill. deathDamage matches the 20 thunder used by OnDeath, and
        // tickDamage is not computed anywhere in this class.
        switch (Effect)
        {
            case Action.IceMissile: value = Calculate(50, ElementDamageType.Ice); break;
            case Action.FireStorm:
                value = Calculate(50, ElementDamageType.Fire);
                args["tickDamage"] = Value(Calculate(20, ElementDamageType.Fire));
                break;
            case Action.ThunderStrike:
                value = Calculate(75, ElementDamageType.Thunder);
                args["deathDamage"] = Value(Calculate(20, ElementDamageType.Thunder));
                break;
            case Action.FireCoverage: value = Calculate(30, ElementDamageType.Fire); break;
            case Action.ThunderFireball:
                value = Calculate(60);
                args["fireDamage"] = Value(Calculate(40, ElementDamageType.Fire));
                args["thunderDamage"] = Value(Calculate(40, ElementDamageType.Thunder));
                break;
            case Action.Meltdown:
                value = Calculate(35);
                args["fireDamage"] = Value(Calculate(35, ElementDamageType.Fire));
                args["iceDamage"] = Value(Calculate(35, ElementDamageType.Ice));
                break;
            case Action.ElementClash:
                // Shows the 1.0 ratio for no states and the 3.5 ratio for all three.
                value = Calculate(0, null, 1f, DamageType.Physical);
                args["attackMax"] = Value(Calculate(0, null, 3.5f, DamageType.Physical));
                break;
            case Action.FrostShock:
                value = Calculate(30);
                args["iceDamage"] = Value(Calculate(25, ElementDamageType.Ice));
                args["thunderDamage"] = Value(Calculate(25, ElementDamageType.Thunder));
                args["comboDamage"] = Value(Calculate(100, ElementDamageType.Ice));
                break;
            case Action.ChainReaction: value = Calculate(65); break;
        }

        // Always set; for Recycle, EnhancedBarrel and ElementalEmpower it is the formatted zero.
        args["attack"] = Value(value);
        // Turns hundredths into a percent with at most one decimal: 3500 shows as 35, and 2600 as
        // 26.
        if (Effect == Action.Recycle) args["recycleBonus"] = (GetStatusPreview(skill).BuffModifyValue * 0.01f).ToString("0.#");
        if (Effect == Action.ElementalEmpower) args["empowerChance"] = (GetStatusPreview(skill).BuffModifyValue * 0.01f).ToString("0.#");
    }

    private static void HitAt(BattleUnit caster, BattleUnit target, SkillInstance skill,
        int damage, ElementDamageType? element, float ratio = 0f, DamageType type = DamageType.Magical)
    {
        // Finds the scene BattleManager on every call to map the unit's position to its display.
        // With no manager, or a dead target, nothing happens.
        var manager = UnityEngine.Object.FindFirstObjectByType<BattleManager>();
        if (manager != null && target != null && target.IsAlive)
            Hit(caster, manager.GetBattleUnitDisplay(target.BattlePosition), skill, damage, element, ratio, type);
    }

    // 给目标施加一层雷元素状态
    private static void TryApplyThunder(BattleUnit caster, BattleUnit target, SkillInstance skill)
    {
        // Does nothing if no manager or display is found; otherwise one ThunderBuff layer is cast
        // through AddBuffEffect.
        var display = UnityEngine.Object.FindFirstObjectByType<BattleManager>()?.GetBattleUnitDisplay(target.BattlePosition);
        if (display == null) return;
        var thunder = new AddBuffEffect { Buff = Buffs.GetBuffSO(BuffDB.ThunderBuff), layer = 1, };
        thunder.CastSkill(caster, display, skill);
    }

    // 周围单位（不含目标自身），不依赖主角攻击范围
    private static IEnumerable<BattleUnit> Neighbors(BattleUnit target, BattleManageSystem battle, int radius = 1)
    {
        // True when the target stands on the player display side. It selects which unit list is
        // scanned and whether 3 or 4 is passed to GetExplodeIdxs.
        bool isEnemyLine = target.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        var units = battle.GetTargetBattleUnits(isEnemyLine);
        int[] area = GameCore.Interface.GetUtility<BattleUtils>().GetExplodeIdxs(isEnemyLine ? 3 : 4, target.BattlePosition.Position, radius);
        foreach (int idx in area)
            if (idx != target.BattlePosition.Position && idx < units.Length && units[idx] != null && units[idx].IsAlive) yield return units[idx];
    }

    // 雷火齐发：自己 60 + 每有一种元素状态多一段 40；火雷同在时再追加点燃值一半的火焰伤害
    private void FireballHit(BattleUnit caster, BattleUnitDisplay display, SkillInstance skill, int penetrateCnt, int bounceCnt)
    {
        // Unlike CastSkill's flags, the element states here are read after the 60 hit, and only if
        // the target survived it.
        BattleUnit target = display != null ? display.GetUnitInstance() : null;
        if (target == null) return;
        Hit(caster, display, skill, 60, null, 0f, DamageType.Magical, penetrateCnt, bounceCnt);
        if (!target.IsAlive) return;
        bool hasIgnite = target.UnitBuffs.HasBuff(BuffDB.Ignite), hasThunder = target.UnitBuffs.HasBuff(BuffDB.ThunderBuff);
        if (hasIgnite) Hit(caster, display, skill, 40, ElementDamageType.Fire, 0f, DamageType.Magical, penetrateCnt, bounceCnt);
        if (hasThunder) Hit(caster, display, skill, 40, ElementDamageType.Thunder, 0f, DamageType.Magical, penetrateCnt, bounceCnt);
        if (hasIgnite && hasThunder)
        {
            // With both states, a fire hit of half the ignite's last modify value is added (e.g.
            // 90 gives 45), and the target receives SuperConduct.
            if (target.UnitBuffs.GetBuffInstance(BuffDB.Ignite) is PeriodicBuffInstance fire)
                Hit(caster, display, skill, Mathf.RoundToInt(fire.GetLastModifyValue() * 0.5f), ElementDamageType.Fire, 0f, DamageType.Magical, penetrateCnt, bounceCnt);
            ApplyStatus(caster, target, skill);
        }
    }

    public static float DamageMultiplier(BattleUnit target, HashSet<ElementDamageType> elements)
    {
        // A target carrying SuperConduct takes 1.2 times damage whose element set contains
        // thunder, e.g. 100 becomes 120; every other case returns 1.
        return target != null && target.UnitBuffs.HasBuff(BuffDB.ArtificerSuperConduct) && elements.Contains(ElementDamageType.Thunder) ? 1.2f : 1f;
    }

    public static void OnDeath(BattleUnit target, BattleManageSystem battle)
    {
        // Acts only during battle, and only for a target with Leak whose caster is alive and whose
        // source skill is known.
        if (target == null || GameCore.GameState.Value != GameStates.Battle) return;
        var leak = target.UnitBuffs.GetBuffInstance(BuffDB.ArtificerLeak);
        if (leak?.Caster == null || !leak.Caster.IsAlive || leak.AddBuffSkill == null) return;
        var caster = leak.Caster;
        // The spread is cast as a copy of the source skill marked ExtraSkill, not as the original
        // instance.
        var skill = new SkillInstance(leak.AddBuffSkill) { SkillType = SkillType.ExtraSkill };
        Buffs.RemoveBuff(target, BuffDB.ArtificerLeak);
        // Neighbors is lazy, so it is copied into a list first; the set of units is fixed before
        // HitAt can kill any of them. The radius is the default 1, with no gem adjustment.
        foreach (var one in new List<BattleUnit>(Neighbors(target, battle)))
        {
            if (GameCore.GameState.Value != GameStates.Battle) break;
            // Each neighbor takes 20 thunder damage and one ThunderBuff layer; HitAt skips
            // neighbors that are already dead.
            HitAt(caster, one, skill, 20, ElementDamageType.Thunder);
            TryApplyThunder(caster, one, skill);
        }
    }

    // 战斗结束时移除工匠状态，避免跨局残留又无法解除。
    public static void ClearBattle()
    {
        var battle = GameCore.Interface.GetSystem<BattleManageSystem>();
        // Scans both unit lists and removes each active buff whose id lies between
        // ArtificerRecycle and ArtificerFireStorm inclusive. ToArray copies the active list first,
        // so RemoveBuff does not change the sequence being enumerated.
        foreach (bool enemy in new[] { true, false })
            foreach (var unit in battle.GetTargetBattleUnits(enemy))
                if (unit != null)
                    foreach (var buff in unit.UnitBuffs.ActiveBuffs.ToArray())
                        if (buff.BuffSO.Config.BuffID >= BuffDB.ArtificerRecycle
                            && buff.BuffSO.Config.BuffID <= BuffDB.ArtificerFireStorm)
                            Buffs.RemoveBuff(unit, buff.BuffSO.Config.BuffID);
    }
}
