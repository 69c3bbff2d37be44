/*
 * Applies support-gem rules to skills. It scales buff duration and strength, turns freeze or
 * poison applications into immediate damage, and retargets and empowers summon attacks issued by
 * order skills. Per-skill state is created lazily by State and stored on the skill, so every
 * helper called with the same skill instance shares its sets and counters. Command stamps the
 * attack copy with OrderGemSource and that shared state, which AfterHit then reads.
 */
using QFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shared state on a skill instance, updated across the Command, AfterHit and ConvertBuff calls
/// made with that skill.
/// </summary>
public sealed class SupportGemExecution
{
    /// <summary>
    /// Target supplied with the first commanded summon; DividedOrder falls back to it and withholds
    /// its bonus from attacks aimed at it.
    /// </summary>
    public BattleUnit Primary;
    /// <summary>
    /// Number of summons already given a DividedOrder target, used as the next index into the
    /// alive-enemy list.
    /// </summary>
    public int Distributed;
    public readonly HashSet<BattleUnit> Commanded = new HashSet<BattleUnit>();
    /// <summary>
    /// Casters whose commanded hit already triggered AfterHit, so each caster triggers it once.
    /// </summary>
    public readonly HashSet<BattleUnit> CommandHits = new HashSet<BattleUnit>();
    /// <summary>
    /// Freeze layers converted so far per target, capped at five.
    /// </summary>
    public readonly Dictionary<BattleUnit, int> ConvertedFrost = new Dictionary<BattleUnit, int>();
    public readonly Dictionary<BattleUnit, SuperNumber> BaseHits = new Dictionary<BattleUnit, SuperNumber>();
}

public static class SupportGemExpansion
{
    /// <summary>
    /// Command leaves the attack untouched unless the origin skill carries at least one of these
    /// ids.
    /// </summary>
    static readonly int[] OrderGems = { 80, 85, 86, 87, 88, 93, 94 };
    static BattleManageSystem Battle => Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>();
    static BuffSystem Buffs => Architecture<GameCore>.Interface.GetSystem<BuffSystem>();
    public static bool Has(SkillInstance skill, int id) => skill != null && skill.ContainsSupportGem(id);
    /// <summary>
    /// Creates the state on first use and stores it on the skill, so later calls share it.
    /// </summary>
    public static SupportGemExecution State(SkillInstance skill) => skill.GemExecution ?? (skill.GemExecution = new SupportGemExecution());

    /// <summary>
    /// Multipliers stack and default to 1; e.g. Ignite with CompressedEmber lasts 0.7x.
    /// </summary>
    public static float BuffDuration(int id, SkillInstance skill)
    {
        float m = 1;
        if (id == BuffDB.Ignite && Has(skill, SupportGemDB.CompressedEmberSup)) m *= .7f;
        if (id == BuffDB.PoisonBuff && Has(skill, SupportGemDB.ConcentratedPoisonSup)) m *= .75f;
        if ((id == BuffDB.ArmorBreak || BuffSystem.IsPercentageArmorBreak(id)) && Has(skill, SupportGemDB.FocusedArmorBreakSup)) m *= .6f;
        return m;
    }

    /// <summary>
    /// Pairs with BuffDuration: the same gems shorten a buff and raise its value, e.g. armor break
    /// lasts 0.6x but is worth 1.8x.
    /// </summary>
    public static float BuffValue(int id, SkillInstance skill)
    {
        float m = 1;
        if (id == BuffDB.Ignite && Has(skill, SupportGemDB.CompressedEmberSup)) m *= 2;
        if (id == BuffDB.PoisonBuff && Has(skill, SupportGemDB.ConcentratedPoisonSup)) m *= 2;
        if ((id == BuffDB.ArmorBreak || BuffSystem.IsPercentageArmorBreak(id)) && Has(skill, SupportGemDB.FocusedArmorBreakSup)) m *= 1.8f;
        return m;
    }

    /// <summary>
    /// Returns true when the application was turned into damage; layers may be raised in place even
    /// when it returns false.
    /// </summary>
    public static bool ConvertBuff(BattleUnit caster, BattleUnit target, int id, SkillInstance skill, ref int layers,
        float duration, int value, float baseDuration)
    {
        if (id == BuffDB.FreezeBuff)
        {
            // Sums in long so a result above int.MaxValue saturates instead of wrapping.
            if (Has(skill, SupportGemDB.DeepChillSup)) layers = (int)Math.Min(int.MaxValue, layers + 2L);
            if (Has(skill, SupportGemDB.IceBurstConversionSup))
            {
                if (!State(skill).ConvertedFrost.TryGetValue(target, out var n)) n = 0;
                // At most five layers convert per target; e.g. 3 already converted and 4 incoming
                // gives min(2, 4) = 2. Negative layers count as zero.
                int used = Mathf.Min(5 - n, Mathf.Max(0, layers));
                if (used > 0)
                {
                    State(skill).ConvertedFrost[target] = n + used;
                    var cfg = Architecture<GameCore>.Interface.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID);
                    DealDmgEffect sample = cfg.EffectPrefab == null ? null :
                        cfg.EffectPrefab.GetComponent<SkillEffectView>()?.Effects?.OfType<DealDmgEffect>()
                            .FirstOrDefault();
                    SuperNumber hit = 0;
                    // A stored BaseHits entry wins; otherwise the prefab's first damage effect
                    // supplies base damage, and with neither the hit keeps its default.
                    if (!State(skill).BaseHits.TryGetValue(target, out hit) && sample != null)
                        hit = sample.GetBaseDamage(caster.UnitStats, skill, Battle.IsPlayerCharacterUnit(caster));
                    // Each converted layer deals 20% of one base hit as ice damage.
                    Extra(caster, target, hit * used * .2f, ElementDamageType.Ice);
                }
                // Returns true even when the cap left nothing to convert.
                return true;
            }
        }
        if (id == BuffDB.PoisonBuff && Has(skill, SupportGemDB.PoisonBurstConversionSup))
        {
            // value x layers x (duration / baseDuration) x 0.7, with baseDuration floored at 0.01
            // against division by zero; e.g. 10, 3 layers, 4 over 2 gives 10 x 4.2 = 42.
            SuperNumber total = (SuperNumber)Mathf.Max(0, value) * (SuperNumber)(Mathf.Max(0, layers) * (duration / Mathf.Max(.01f, baseDuration)) * .7f);
            // A temporary Poison skill at the source's level with the same gems lets the poison
            // damage effect apply its normal scaling to total.
            SkillInstance poison = new SkillInstance(SkillDB.Poison, skill.RealLevel, SkillType.BuffEffect, false);
            poison.CopySupportGems(skill);
            var prefab = Architecture<GameCore>.Interface.GetSystem<SkillSystem>().GetSkillConfig(SkillDB.Poison)
                .EffectPrefab.GetComponent<SkillEffectView>().Effects.OfType<DealDmgEffect>().First();
            prefab.CalculateDamage(caster.UnitStats, poison, ref total, Battle.IsPlayerCharacterUnit(caster), null);
            Battle.ApplyNewSkillExtraDamage(caster, target, SkillDB.Poison, total, DamageType.Physical, false, ElementDamageType.Chaos);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the attack to execute and may retarget it through the ref parameter.
    /// </summary>
    public static SkillInstance Command(BattleUnit summon, SkillInstance origin, SkillInstance attack, ref BattleUnit target)
    {
        if (origin == null || !Architecture<GameCore>.Interface.GetSystem<SkillSystem>().GetSkillConfig(origin.SkillID).Tags.Contains(SkillTag.OrderPet)) return attack;
        if (!OrderGems.Any(id => Has(origin, id))) return attack;
        SupportGemExecution state = State(origin);
        // A repeat command for the same summon gets a copy without gem source or state, so
        // AfterHit ignores it.
        if (!state.Commanded.Add(summon)) return new SkillInstance(attack) { OrderGemSource = null, GemExecution = null };
        // Set before any redistribution, so Primary is the target given with the first command.
        if (state.Primary == null) state.Primary = target;
        if (Has(origin, SupportGemDB.DividedOrderSup))
        {
            BattleUnit[] alive = Battle.GetAliveEnemiesForGem();
            // With three alive enemies and four summons, targets are enemies 0, 1, 2, then
            // Primary.
            target = state.Distributed < alive.Length ? alive[state.Distributed] : state.Primary;
            state.Distributed++;
        }
        SkillInstance cmd = new SkillInstance(attack) { OrderGemSource = origin, GemExecution = state };
        // Only summons sent away from the primary target gain the 1.6x multiplier.
        if (Has(origin, SupportGemDB.DividedOrderSup) && target != state.Primary)
            cmd.ExtraDmgMultiplier *= 1.6f;
        return cmd;
    }

    public static void AfterHit(BattleUnit caster, BattleUnit target, SkillInstance attack, Damage damage, SuperNumber rawDamage = default(SuperNumber))
    {
        SkillInstance origin = attack.OrderGemSource;
        // Acts only on commanded attacks that dealt damage, and only on each caster's first such
        // hit.
        if (origin == null || damage.DamageValue <= 0 || !State(origin).CommandHits.Add(caster)) return;
        if (Has(origin, SupportGemDB.StunningOrderSup) && target.IsAlive)
        {
            // Chance is (1 + enhance/100) x clamp01(1 - resist/100); e.g. 50 and 40 give 1.5 x 0.6
            // = 0.9, and a chance of 1 or more always stuns.
            float rate = (1 + caster.UnitStats.GetStatsValue(StatsType.StunRateEnhance_Percent) * .01f) *
                         Mathf.Clamp01(1 - target.UnitStats.GetStatsValue(StatsType.StunResist_Percent) * .01f);
            if (UnityEngine.Random.value < rate)
            {
                // Read before AddBuff so the stun keeps the longer of the old remainder and the
                // fresh base duration.
                float current = target.UnitBuffs.GetBuffInstance(BuffDB.StunBuff)?.CurrentDuration ?? 0;
                BuffSO stun = Buffs.GetBuffSO(BuffDB.StunBuff);
                float baseStun = Buffs.GenerateBuffDuration(1, stun, Battle.IsPlayerCharacterUnit(caster), caster.UnitStats, target.UnitStats);
                Buffs.AddBuff(caster, target, BuffDB.StunBuff);
                target.UnitBuffs.GetBuffInstance(BuffDB.StunBuff)?.SetRemainingDuration(Mathf.Max(current, baseStun));
            }
        }
        if (Has(origin, SupportGemDB.SeizeOrderSup) && target.IsAlive) target.GemNextCastSlow = true;
        // Extra damage equal to 20% of the caster's maximum HP.
        if (Has(origin, SupportGemDB.HeavyOrderSup)) ExtraLike(caster, target, caster.UnitStats.MaxHP * .2f, damage);
        if (Has(origin, SupportGemDB.VolleyOrderSup))
        {
            var cfg = Architecture<GameCore>.Interface.GetSystem<SkillSystem>().GetSkillConfig(attack.SkillID);
            DealDmgEffect sample = cfg.EffectPrefab == null ? null :
                cfg.EffectPrefab.GetComponent<SkillEffectView>()?.Effects?.OfType<DealDmgEffect>().FirstOrDefault();
            // 60% of the attack's base damage from its prefab's first damage effect; skipped when
            // there is none.
            if (sample != null)
                ExtraLike(caster, target,
                    sample.GetBaseDamage(caster.UnitStats, attack, false) * .6f, damage);
        }
        // Position / 4 groups slots in fours, e.g. 4 to 7 form one row; each other living enemy
        // there takes half of rawDamage, or of the dealt damage when rawDamage is not positive.
        if (Has(origin, SupportGemDB.RowOrderSup))
            foreach (var other in Battle.GetAliveEnemiesForGem())
                if (other != target && other.BattlePosition.Position / 4 == target.BattlePosition.Position / 4)
                    ExtraLike(caster, other, (rawDamage > (SuperNumber)0 ? rawDamage : damage.DamageValue) * .5f, damage);
    }

    /// <summary>
    /// Mirrors the triggering damage: physical if it had a physical part, otherwise magical, with
    /// its first element if any.
    /// </summary>
    static void ExtraLike(BattleUnit caster, BattleUnit target, SuperNumber amount, Damage damage)
    {
        Battle.ApplyNewSkillExtraDamage(caster, target, SkillDB.Thorns, amount,
            damage.DamageTypes.Contains(DamageType.Physical) ? DamageType.Physical : DamageType.Magical, false,
            damage.ElementDamageTypes.Count > 0 ? damage.ElementDamageTypes.First() : (ElementDamageType?)null);
    }
    /// <summary>
    /// Magical extra hit under the Thorns id with a fixed element.
    /// </summary>
    static void Extra(BattleUnit caster, BattleUnit target, SuperNumber amount, ElementDamageType element)
    { Battle.ApplyNewSkillExtraDamage(caster, target, SkillDB.Thorns, amount, DamageType.Magical, false, element); }
}
