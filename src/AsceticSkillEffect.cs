/*
 * Runs one of eighteen ascetic actions picked by Effect. CastSkill deals damage by building a
 * fresh DealDmgEffect for each hit through Hit and DamageEffect. It applies statuses whose buff,
 * duration and modifier come from GetStatusPreview. AddDescriptionArguments computes tooltip
 * numbers from the same ratios used in CastSkill, so the two must be changed together. The public
 * static hooks read the ascetic statuses on units so other battle code can apply them. ClearBattle
 * strips those statuses from both sides. Rage layers are read once per cast, and several actions
 * consume them.
 */
using System;
using System.Collections.Generic;
using QFramework;
using UnityEngine;
[Serializable]
public class AsceticSkillEffect : SkillEffect
{
    /// <summary>
    /// Selects the branch in CastSkill, GetStatusPreview and AddDescriptionArguments; an action
    /// with no case in a switch does nothing there.
    /// </summary>
    public Action Effect;

    /// <summary>
    /// False only for the five self-status actions, which may run without a living target; every
    /// other action is aborted in CastSkill when the target is missing or dead.
    /// </summary>
    public override bool DealsDirectDamage => Effect != Action.IceArmor && Effect != Action.RapidHits && Effect != Action.VoidBody && Effect != Action.PreciseStance && Effect != Action.AccuracyConversion;
    /// <summary>
    /// Resolved from the game architecture on each access so static helpers, which cannot call the
    /// instance GetSystem extension, share it.
    /// </summary>
    private static BuffSystem Buffs => GameCore.Interface.GetSystem<BuffSystem>();

    /// <summary>
    /// A null unit counts as having no buff.
    /// </summary>
    private static bool Has(BattleUnit unit, int id) => unit != null && unit.UnitBuffs.HasBuff(id);
    /// <summary>
    /// A null unit counts as zero layers, so Finish previews outside battle show the zero-rage
    /// values.
    /// </summary>
    private static int Layers(BattleUnit unit, int id) => unit == null ? 0 : unit.UnitBuffs.GetBuffLayer(id);

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay display, SkillInstance skill, int penetrateCnt = 0, int bounceCnt = 0)
    {
        var target = display != null ? display.GetUnitInstance() : null;
        var buffSystem = this.GetSystem<BuffSystem>();
        // Read once before any step, so thresholds and ratios use the pre-cast count even after
        // this cast removes layers; Finish with 5 rage uses 5 for its ratio, removal and status
        // duration.
        var rage = caster.UnitBuffs.GetBuffLayer(BuffDB.RageBuff);
        if (DealsDirectDamage && (target == null || !target.IsAlive)) return;

        switch (Effect)
        {
            case Action.Smash:
                Hit(caster, display, skill, 1.2f);
                // Grants the caster 2 rage layers after the hit.
                buffSystem.AddBuff(caster, caster, BuffDB.RageBuff, skill, 0, 2, 0, true, false);
                break;
            case Action.IceArmor: ApplyStatus(caster, caster, skill); break;
            case Action.DarkErosion:
                Hit(caster, display, skill, 1.1f, ElementDamageType.Dark);
                ApplyStatus(caster, target, skill);
                break;
            case Action.RapidHits: ApplyStatus(caster, caster, skill); break;
            case Action.IceSplit:
                var victims = new List<BattleUnit> { target };
                // Explosion radius is 1, plus 1 with ExpandSup, minus 1 with FocusSup, floored at
                // 0: Focus alone gives 0, both gems give 1.
                foreach (var unit in this.GetSystem<BattleManageSystem>().GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Explode, Mathf.Max(0, 1 + (skill.ContainsSupportGem(SupportGemDB.ExpandSup) ? 1 : 0) - (skill.ContainsSupportGem(SupportGemDB.FocusSup) ? 1 : 0))))
                    if (unit != null && unit.IsAlive && unit != target) victims.Add(unit);
                // Displays for secondary victims come from the scene's BattleManager; without one,
                // only the primary target is hit.
                var manager = UnityEngine.Object.FindFirstObjectByType<BattleManager>();
                foreach (var victim in victims)
                {
                    // Stops the remaining hits once the game leaves the battle state, for example
                    // after an earlier hit ends the fight.
                    if (GameCore.GameState.Value != GameStates.Battle) return;
                    if (!victim.IsAlive) continue;
                    // Only secondary victims roll IsDodge here; the primary target is hit
                    // directly.
                    if (victim == target) Hit(caster, display, skill, 0.95f, ElementDamageType.Ice);
                    else if (manager != null && !this.GetSystem<BattleManageSystem>().IsDodge(caster, victim, skill))
                        Hit(caster, manager.GetBattleUnitDisplay(victim.BattlePosition), skill, 0.95f, ElementDamageType.Ice);
                }
                break;
            case Action.BoneCrush:
                // Captured before the hit, so the modifier reflects rage at cast time: -2000 with
                // 3 or more layers, else -1000.
                var crushStatus = GetStatusPreview(skill, caster);
                Hit(caster, display, skill, 1.35f);
                ApplyStatus(caster, target, skill, 0, crushStatus);
                // Spends exactly the 3 layers that doubled the modifier; below 3 nothing is spent.
                if (rage >= 3) buffSystem.RemoveBuffLayers(caster, BuffDB.RageBuff, 3, skill);
                break;
            case Action.InnerEye:
                Hit(caster, display, skill, 1.15f, ElementDamageType.Dark, StatsType.Accuracy);
                ApplyStatus(caster, caster, skill);
                break;
            case Action.SkyBreak:
                if (target == null || !target.IsAlive) break;
                // Inner Eye on the caster turns on the armor reduction and the sweep splash.
                var ignoreArmor = Has(caster, BuffDB.AsceticInnerEye);
                SkyBreakHit(caster, display, skill, ignoreArmor);
                if (ignoreArmor)
                {
                    // One Inner Eye layer is spent after the primary hit; every splash hit below
                    // also ignores armor.
                    ConsumeEye(caster);
                    var splash = this.GetSystem<BattleManageSystem>().GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Sweep, 1);
                    var cards = UnityEngine.Object.FindFirstObjectByType<BattleManager>();
                    if (cards != null)
                        foreach (var unit in splash)
                            if (unit != null && unit.IsAlive)
                                SkyBreakHit(caster, cards.GetBattleUnitDisplay(unit.BattlePosition), skill, true);
                }
                break;
            case Action.Rush:
                // A 2-target sweep, then the Inner Eye status on the caster, which
                // GetStatusPreview shares with InnerEye.
                Hit(caster, display, skill, 0.8f, ElementDamageType.Dark, StatsType.AttackPower, ExtraAttackType.Sweep, 2);
                ApplyStatus(caster, caster, skill);
                break;
            case Action.FrostStrike:
                Hit(caster, display, skill, 0.95f);
                Hit(caster, display, skill, 0.25f, ElementDamageType.Ice, StatsType.Accuracy);
                // Freeze gets 3 layers with 3 or more rage, else 1; rage is then spent only in the
                // 3+ case.
                if (target != null) buffSystem.AddBuff(caster, target, BuffDB.FreezeBuff, skill, 0, rage >= 3 ? 3 : 1, 0, true, false);
                if (rage >= 3) buffSystem.RemoveBuffLayers(caster, BuffDB.RageBuff, 3, skill);
                break;
            case Action.Shout:
                Hit(caster, display, skill, 0.5f);
                // Random.Range(0, 100) yields 0 to 99, so values below 15 give a 15% stun chance.
                if (target != null && UnityEngine.Random.Range(0, 100) < 15) buffSystem.AddBuff(caster, target, BuffDB.StunBuff, skill, 0, 1, 0, true, false);
                break;
            case Action.ShadowStrike:
                Hit(caster, display, skill, 0.95f, ElementDamageType.Dark);
                Hit(caster, display, skill, 0.25f, ElementDamageType.Dark, StatsType.Accuracy);
                if (target != null) buffSystem.AddBuff(caster, target, BuffDB.DarkBuff, skill, 0, 1, 0, true, false);
                // With Inner Eye, a layer is spent and the target gets Shadow Break with a -1500
                // modifier.
                if (Has(caster, BuffDB.AsceticInnerEye))
                {
                    ConsumeEye(caster);
                    ApplyStatus(caster, target, skill);
                }
                break;
            case Action.PreciseStrike:
                // Exactly 3 Weakness layers trigger the payoff: 1.8 and 1.2 ratios, then Weakness
                // is removed; any other count, including more than 3, uses 0.5 and 0.35 and
                // applies Weakness again.
                var weak = Layers(target, BuffDB.AsceticWeakness);
                Hit(caster, display, skill, weak == 3 ? 1.8f : 0.5f, ElementDamageType.Ice);
                Hit(caster, display, skill, weak == 3 ? 1.2f : 0.35f, ElementDamageType.Ice, StatsType.Accuracy);
                if (target == null) break;
                if (weak == 3) buffSystem.RemoveBuff(target, BuffDB.AsceticWeakness);
                else ApplyStatus(caster, target, skill);
                break;
            case Action.VoidBody:
                // Clears the Void Seal counter before Void Body is renewed, so seals gathered
                // through OnDodge start from zero.
                buffSystem.RemoveBuff(caster, BuffDB.AsceticVoidSeal);
                ApplyStatus(caster, caster, skill);
                break;
            case Action.PreciseStance: ApplyStatus(caster, caster, skill); break;
            case Action.VoidJudgment:
                // Judgment is applied first, so the target already carries it when this hit lands.
                ApplyStatus(caster, target, skill);
                Hit(caster, display, skill, 0.55f, ElementDamageType.Dark);
                break;
            case Action.AccuracyConversion:
                // Resets the hit counter that OnActiveSkillHit builds up while Accuracy Conversion
                // lasts.
                buffSystem.RemoveBuff(caster, BuffDB.AsceticConversionHits);
                ApplyStatus(caster, caster, skill);
                break;
            case Action.Finish:
                // Ratio is 0.8 + 0.2 per rage layer: 5 rage gives 1.8. At 8 or more layers the hit
                // also uses the Reform extra attack.
                Hit(caster, display, skill, 0.8f + 0.2f * rage, extra: rage >= 8 ? ExtraAttackType.Reform : ExtraAttackType.None);
                if (rage > 0) buffSystem.RemoveBuffLayers(caster, BuffDB.RageBuff, rage, skill);
                // Passes rage as the explicit duration because the layers were just removed, and
                // GetStatusPreview would read the reduced count; 5 rage gives a 5-second Finish
                // status.
                if (rage > 0) ApplyStatus(caster, caster, skill, rage);
                break;
        }
    }

    /// <summary>
    /// Maps Effect to a buff id, base duration and modifier. It returns null for Smash, IceSplit,
    /// SkyBreak, FrostStrike and Shout. Every result has 100% chance and one layer, and
    /// IsEffectCaster follows the buff config's IsBuff flag.
    /// </summary>
    public AddBuffEffect GetStatusPreview(SkillInstance skill, BattleUnit caster = null)
    {
        int buff;
        float duration;
        int modifier = 0;
        switch (Effect)
        {
            case Action.IceArmor: buff = BuffDB.AsceticIceArmor; duration = 8; break;
            case Action.DarkErosion: buff = BuffDB.AsceticDarkErosion; duration = 6; break;
            case Action.RapidHits: buff = BuffDB.AsceticRapidHits; duration = 6; break;
            case Action.InnerEye: case Action.Rush: buff = BuffDB.AsceticInnerEye; duration = 10; break;
            case Action.BoneCrush:
                buff = BuffDB.AsceticBoneCrush; duration = 6;
                // With a null caster the rage count is 0, so the modifier is -1000.
                modifier = -1000 * (Layers(caster, BuffDB.RageBuff) >= 3 ? 2 : 1);
                break;
            case Action.ShadowStrike: buff = BuffDB.AsceticShadowBreak; duration = 6; modifier = -1500; break;
            case Action.PreciseStrike: buff = BuffDB.AsceticWeakness; duration = 20; modifier = -500; break;
            case Action.VoidBody: buff = BuffDB.AsceticVoidBody; duration = 10; break;
            case Action.PreciseStance: buff = BuffDB.AsceticPreciseStance; duration = 10; break;
            case Action.VoidJudgment: buff = BuffDB.AsceticJudgment; duration = 6; break;
            case Action.AccuracyConversion: buff = BuffDB.AsceticAccuracyConversion; duration = 8; break;
            // Duration equals the caster's current rage layers, and is 0 for a null caster.
            case Action.Finish: buff = BuffDB.AsceticFinish; duration = Layers(caster, BuffDB.RageBuff); break;
            default: return null;
        }
        return new() { Buff = Buffs.GetBuffSO(buff), AddBuffDuration = duration, BuffModifyValue = modifier, AddBuffProb = 100, layer = 1, IsEffectCaster = Buffs.GetBuffSO(buff).Config.IsBuff };
    }

    /// <summary>
    /// Falls back to the preview when no effect is given, and skips a null effect or a missing or
    /// dead target. A positive duration overrides the preview's, and exactly one layer is added.
    /// </summary>
    private void ApplyStatus(BattleUnit caster, BattleUnit target, SkillInstance skill, float duration = 0, AddBuffEffect effect = null)
    {
        effect ??= GetStatusPreview(skill, caster);
        if (effect == null || target == null || !target.IsAlive) return;
        var time = duration > 0 ? duration : effect.AddBuffDuration;
        Buffs.AddBuff(caster, target, effect.Buff.Config.BuffID, skill, time, 1, effect.BuffModifyValue, true, false);
    }

    /// <summary>
    /// Reads the remaining time, removes one layer, then sets any surviving layers back to that
    /// time; 2 layers with 7 seconds left become 1 layer with 7 seconds left.
    /// </summary>
    private static void ConsumeEye(BattleUnit caster)
    {
        var time = caster.UnitBuffs.GetBuffInstance(BuffDB.AsceticInnerEye)?.CurrentDuration ?? 0;
        Buffs.RemoveBuffLayers(caster, BuffDB.AsceticInnerEye, 1);
        caster.UnitBuffs.GetBuffInstance(BuffDB.AsceticInnerEye)?.SetRemainingDuration(time);
    }

    /// <summary>
    /// Silently skips a display with no unit. Each hit gets its own DealDmgEffect, so the settings
    /// of one hit never leak into the next.
    /// </summary>
    private void Hit(BattleUnit caster, BattleUnitDisplay display, SkillInstance skill, float ratio, ElementDamageType? element = null, StatsType stat = StatsType.AttackPower, ExtraAttackType extra = ExtraAttackType.None, int sweep = 0)
    {
        if (display == null || display.GetUnitInstance() == null) return;
        var effect = DamageEffect(ratio, element, stat, extra, sweep);
        effect.CastSkill(caster, display, skill);
    }

    /// <summary>
    /// Always physical damage, plus at most one element. The ratio scales the chosen stat, which
    /// defaults to attack power.
    /// </summary>
    private static DealDmgEffect DamageEffect(float ratio, ElementDamageType? element = null, StatsType stat = StatsType.AttackPower, ExtraAttackType extra = ExtraAttackType.None, int sweep = 0) => new()
    {
        DmgStatsType = stat,
        AttackPowerMultiplierPerLevel = ratio,
        DamageTypes = new[] { DamageType.Physical },
        ElementalTypes = element.HasValue ? new[] { element.Value } : Array.Empty<ElementDamageType>(),
        ExtraAttackType = extra,
        SweepCnt = sweep
    };

    /// <summary>
    /// Fills "attack" and "attackMax", the latter left at zero except for PreciseStrike, plus
    /// "finishDuration" for Finish. It uses the same ratios as CastSkill.
    /// </summary>
    public void AddDescriptionArguments(Dictionary<string, string> args, SkillInstance skill, UnitStats stats, bool isPlayer)
    {
        var utility = GameCore.Interface.GetUtility<Utility>();
        var display = GameCore.Interface.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;
        SuperNumber number = (SuperNumber)0;
        SuperNumber max = (SuperNumber)0;
        // The player unit is looked up only during battle or pause; elsewhere it is null, so the
        // Finish preview assumes zero rage.
        var player = GameCore.GameState.Value == GameStates.Battle || GameCore.GameState.Value == GameStates.Pause ? GameCore.Interface.GetSystem<BattleManageSystem>().GetPlayerUnit() : null;
        switch (Effect)
        {
            case Action.Smash: number = Number(1.2f); break;
            case Action.DarkErosion: number = Number(1.1f, ElementDamageType.Dark); break;
            case Action.IceSplit: number = Number(0.95f, ElementDamageType.Ice); break;
            case Action.BoneCrush: number = Number(1.35f); break;
            case Action.InnerEye: number = Number(1.15f, ElementDamageType.Dark, StatsType.Accuracy); break;
            // Shows both Sky Break hits summed, without the armor reduction.
            case Action.SkyBreak: number = Number(1.1f, ElementDamageType.Ice) + Number(0.5f, ElementDamageType.Ice, StatsType.Accuracy); break;
            case Action.Rush: number = Number(0.8f, ElementDamageType.Dark); break;
            case Action.FrostStrike: number = Number(0.95f) + Number(0.25f, ElementDamageType.Ice, StatsType.Accuracy); break;
            case Action.Shout: number = Number(0.5f); break;
            case Action.ShadowStrike: number = Number(0.95f, ElementDamageType.Dark) + Number(0.25f, ElementDamageType.Dark, StatsType.Accuracy); break;
            // attackMax shows the damage at 3 Weakness layers.
            case Action.PreciseStrike: number = Number(0.5f, ElementDamageType.Ice) + Number(0.35f, ElementDamageType.Ice, StatsType.Accuracy); max = Number(1.8f, ElementDamageType.Ice) + Number(1.2f, ElementDamageType.Ice, StatsType.Accuracy); break;
            case Action.VoidJudgment: number = Number(0.55f, ElementDamageType.Dark); break;
            case Action.Finish:
                var layers = Layers(player, BuffDB.RageBuff);
                number = Number(0.8f + 0.2f * layers);
                // Formatted to one optional decimal; "0" when there is no rage.
                args["finishDuration"] = layers > 0 ? Buffs.GenerateBuffDuration(layers, Buffs.GetBuffSO(BuffDB.AsceticFinish), isPlayer, stats, null, skill).ToString("0.#") : "0";
                break;
        }
        args["attack"] = utility.GetSuperNumberString(number, display);
        args["attackMax"] = utility.GetSuperNumberString(max, display);

        // Computes the base damage from the given stats and runs CalculateDamage without any
        // target, so only caster-side factors are included.
        SuperNumber Number(float ratio, ElementDamageType? element = null, StatsType stat = StatsType.AttackPower)
        {
            var effect = DamageEffect(ratio, element, stat);
            var value = effect.GetBaseDamage(stats, skill, isPlayer);
            effect.CalculateDamage(stats, skill, ref value, isPlayer);
            return value;
        }
    }

    /// <summary>
    /// Cuts the target's armor by 30% for both hits. The finally block removes that exact modifier
    /// even if a hit throws, so the cut never outlasts the call.
    /// </summary>
    private void SkyBreakHit(BattleUnit caster, BattleUnitDisplay display, SkillInstance skill, bool ignoreArmor)
    {
        var target = display != null ? display.GetUnitInstance() : null;
        if (target == null || !target.IsAlive) return;
        StatsModifier modifier = null;
        if (ignoreArmor) target.UnitStats.ApplyStatsModifier(modifier = new StatsModifier(StatsType.Armor, -0.3f, ModifierType.MultiplySeperate, StatsConditionType.None));
        try
        {
            Hit(caster, display, skill, 1.1f, ElementDamageType.Ice);
            Hit(caster, display, skill, 0.5f, ElementDamageType.Ice, StatsType.Accuracy);
        }
        finally { if (modifier != null) target.UnitStats.RemoveStatsModifier(modifier); }
    }
    /// <summary>
    /// Takes a snapshot of each unit's buffs with ToArray before removing any. Removal relies on
    /// the ascetic buff ids forming one contiguous range from AsceticIceArmor to AsceticFinish.
    /// </summary>
    public static void ClearBattle(BattleManageSystem battle)
    {
        foreach (var player in new[] { true, false })
            foreach (var unit in battle.GetTargetBattleUnits(player))
                if (unit != null)
                    foreach (var buff in unit.UnitBuffs.ActiveBuffs.ToArray())
                        if (buff.BuffSO.Config.BuffID >= BuffDB.AsceticIceArmor && buff.BuffSO.Config.BuffID <= BuffDB.AsceticFinish)
                            Buffs.RemoveBuff(unit, buff.BuffSO.Config.BuffID);
    }
    /// <summary>
    /// Factors multiply: Rapid Hits on a normal attack against a Dark-eroded target with a Dark
    /// element gives 1.15 × 1.25 = 1.4375.
    /// </summary>
    public static float DamageMultiplier(BattleUnit caster, BattleUnit target, SkillInstance skill, HashSet<ElementDamageType> elements)
    {
        if (caster == null || target == null) return 1;
        var value = 1f;
        if (Has(caster, BuffDB.AsceticRapidHits) && skill.SkillType == SkillType.NormalAttack) value *= 1.15f;
        if (Has(target, BuffDB.AsceticDarkErosion) && elements.Contains(ElementDamageType.Dark)) value *= 1.25f;
        return value;
    }
    /// <summary>
    /// Void Body and Ice Armor add 0.5 and 0.25, so both together give 0.75.
    /// </summary>
    public static float DodgeBonus(BattleUnit target) => target == null ? 0 : (Has(target, BuffDB.AsceticVoidBody) ? 0.5f : 0) + (Has(target, BuffDB.AsceticIceArmor) ? 0.25f : 0);
    public static void OnDodge(BattleUnit target) => AddLinkedCounter(target, BuffDB.AsceticVoidBody, BuffDB.AsceticVoidSeal);
    /// <summary>
    /// While Rapid Hits is active, each basic-attack hit gives the caster one rage layer.
    /// </summary>
    public static void OnBasicAttackHit(BattleUnit caster) { if (Has(caster, BuffDB.AsceticRapidHits)) Architecture<GameCore>.Interface.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.RageBuff, null, 0, 1, 0, true, false); }
    /// <summary>
    /// Adds nothing unless the parent buff is present with time left. The counter inherits the
    /// parent's remaining duration and source skill, so both expire together.
    /// </summary>
    private static void AddLinkedCounter(BattleUnit unit, int parentId, int counterId)
    {
        var parent = unit != null ? unit.UnitBuffs.GetBuffInstance(parentId) : null;
        if (parent == null || parent.CurrentDuration <= 0) return;
        Buffs.AddBuff(unit, unit, counterId, parent.AddBuffSkill, parent.CurrentDuration, 1, 0, true, true);
    }

    /// <summary>
    /// A non-negative baseAccuracy replaces the stat; the result is rounded, and a null caster
    /// gives 0.
    /// </summary>
    public static int EffectiveAccuracy(BattleUnit caster, int baseAccuracy = -1)
    {
        if (caster == null) return 0;
        return Mathf.RoundToInt(baseAccuracy >= 0 ? baseAccuracy : caster.UnitStats.GetStatsValue(StatsType.Accuracy));
    }

    public static void OnActiveSkillHit(BattleUnit caster, SkillInstance skill)
    {
        // Only active skills count toward Accuracy Conversion hits.
        if (caster == null || skill == null || skill.SkillType != SkillType.ActiveSkill) return;
        AddLinkedCounter(caster, BuffDB.AsceticAccuracyConversion, BuffDB.AsceticConversionHits);
    }
    /// <summary>
    /// 10% of accuracy: 150 accuracy gives 15.
    /// </summary>
    public static float CriticalDamageBonus(BattleUnit caster) => Has(caster, BuffDB.AsceticAccuracyConversion) ? EffectiveAccuracy(caster) * 0.1f : 0;
    /// <summary>
    /// A Judgment-marked target echoes 20% of positive damage dealt; otherwise 0.
    /// </summary>
    public static SuperNumber JudgmentEcho(BattleUnit target, SuperNumber dealt) => target == null || dealt <= 0 || !Has(target, BuffDB.AsceticJudgment) ? (SuperNumber)0 : dealt * (SuperNumber)0.2f;
    /// <summary>
    /// Returns the unit that applied Judgment, or null if the target has none.
    /// </summary>
    public static BattleUnit JudgmentCaster(BattleUnit target) => target == null ? null : target.UnitBuffs.GetBuffInstance(BuffDB.AsceticJudgment)?.Caster;
    /// <summary>
    /// 5% of accuracy per Void Seal layer, only while Void Body lasts: 200 accuracy with 3 seals
    /// gives 30.
    /// </summary>
    public static SuperNumber VoidSealBonus(BattleUnit caster) => !Has(caster, BuffDB.AsceticVoidBody) ? (SuperNumber)0 : (SuperNumber)(EffectiveAccuracy(caster) * 0.05f * Layers(caster, BuffDB.AsceticVoidSeal));
    public static void SpreadJudgment(BattleUnit target, BattleManageSystem battle)
    {
        if (target == null || GameCore.GameState.Value != GameStates.Battle) return;
        var instance = target.UnitBuffs.GetBuffInstance(BuffDB.AsceticJudgment);
        if (instance == null) return;
        // The player side is laid out with 3 slots and the other side with 4, which changes which
        // positions count as neighbours.
        var displayCount = target.BattlePosition.DisplayType == BattleUnitDisplayType.Player ? 3 : 4;
        var idxs = GameCore.Interface.GetUtility<BattleUtils>().GetExplodeIdxs(displayCount, target.BattlePosition.Position, 1);
        var units = battle.GetTargetBattleUnits(target.BattlePosition.DisplayType == BattleUnitDisplayType.Player);
        // Copies Judgment to living neighbours within radius 1, keeping the original caster, skill
        // and remaining time; the index check guards against positions beyond the unit array.
        foreach (var i in idxs)
            if (i != target.BattlePosition.Position && i < units.Length && units[i] != null && units[i].IsAlive) Buffs.AddBuff(instance.Caster, units[i], BuffDB.AsceticJudgment, instance.AddBuffSkill, instance.CurrentDuration, 1, 0, true, true);
        // The source loses Judgment after spreading it, so a mark moves outward rather than
        // multiplying.
        Buffs.RemoveBuff(target, BuffDB.AsceticJudgment);
    }
    public static float AccuracyBonus(BattleUnit caster, SkillInstance skill)
    {
        // Normal attacks pass this gate but get no bonus from either status below.
        if (caster == null || (skill.SkillType != SkillType.ActiveSkill && skill.SkillType != SkillType.NormalAttack)) return 0;
        var acc = (float)EffectiveAccuracy(caster);
        // For active skills, 10% of accuracy with Precise Stance plus 25% with Accuracy
        // Conversion: 100 accuracy with both gives 35.
        var value = skill.SkillType == SkillType.ActiveSkill && Has(caster, BuffDB.AsceticPreciseStance) ? acc * 0.1f : 0;
        if (skill.SkillType == SkillType.ActiveSkill && Has(caster, BuffDB.AsceticAccuracyConversion)) value += acc * 0.25f;
        return value;
    }

    /// <summary>
    /// Effect is a serialized field and Unity stores enums by number, so keep these values
    /// unchanged when editing.
    /// </summary>
    public enum Action
    {
        Smash = 0,
        IceArmor = 1,
        DarkErosion = 2,
        RapidHits = 3,
        IceSplit = 4,
        BoneCrush = 5,
        InnerEye = 6,
        SkyBreak = 7,
        Rush = 8,
        FrostStrike = 9,
        Shout = 10,
        ShadowStrike = 11,
        PreciseStrike = 12,
        VoidBody = 13,
        PreciseStance = 14,
        VoidJudgment = 15,
        AccuracyConversion = 16,
        Finish = 17,
    }
}
