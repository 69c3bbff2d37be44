/*
 * Performs the temple skill variants chosen by EffectType. Most of them resolve into helper
 * skills, cast through CastHelper, which copies the source skill's level, gems and consumed rage.
 * Others add or remove stuns, restore shield, or place barrier terrain. The static damage formulas
 * share a 15% per-level growth and are also used by TempleBuffEffect. OnStunAdded counts infusion
 * power and spreads stuns across linked units.
 */
using System.Linq;
using QFramework;
using UnityEngine;

[System.Serializable]
public class TempleSkillEffect : SkillEffect
{
    public TempleSkillEffectType EffectType;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        // A dead or missing caster ends the cast before any variant runs.
        if (caster == null || !caster.IsAlive)
            return;

        BattleManageSystem battle = this.GetSystem<BattleManageSystem>();
        BuffSystem buffs = this.GetSystem<BuffSystem>();
        BattleUnit target = targetDisplay.GetUnitInstance();

        switch (EffectType)
        {
            case TempleSkillEffectType.ShieldBlast:
                CastShieldBlast(caster, skillInstance, battle);
                break;
            case TempleSkillEffectType.JudgmentSplash:
                // Splash hits land around the target only when the buff system reports it stunned
                // under the skill's condition.
                if (buffs.IsStunnedForCondition(target, skillInstance, battle.IsPlayerCharacterUnit(caster)))
                    foreach (BattleUnit blastTarget in battle.GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Splash, 1))
                        CastHelper(caster, blastTarget, skillInstance, SkillDB.TempleJudgmentSplash);
                break;
            case TempleSkillEffectType.HolyPunishment:
                // With 3 or more rage layers, exactly 3 are consumed, and every hit passes value
                // 1; otherwise 0 is passed.
                bool fullSurge = caster.UnitBuffs.GetBuffLayer(BuffDB.RageBuff) >= 3;
                if (fullSurge) buffs.RemoveBuffLayers(caster, BuffDB.RageBuff, 3, skillInstance);
                foreach (BattleUnit enemy in AliveEnemies(battle))
                    CastHelper(caster, enemy, skillInstance, SkillDB.TempleHolyPunishmentHit, fullSurge ? 1 : 0);
                break;
            case TempleSkillEffectType.ConditionalStun:
                // Only a positive modify value triggers the stun roll, which adds one layer with
                // probability 15 for 3 seconds.
                if (skillInstance.ModifyVaule > 0)
                    new AddBuffEffect
                    {
                        Buff = buffs.GetBuffSO(BuffDB.StunBuff),
                        layer = 1,
                        AddBuffProb = 15,
                        AddBuffDuration = 3f
                    }.CastSkill(caster, targetDisplay, skillInstance);
                break;
            case TempleSkillEffectType.HolyExecution:
                // With MagicSurge, sweep hits go around the target, then one repeat hit goes to a
                // random alive enemy.
                if (caster.UnitBuffs.HasBuff(BuffDB.MagicSurge))
                {
                    foreach (BattleUnit sweepTarget in battle.GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Sweep, 1))
                        CastHelper(caster, sweepTarget, skillInstance, SkillDB.TempleHolyExecutionSweep);
                    CastHelper(caster, battle.GetRandomAliveEnemy(), skillInstance, SkillDB.TempleHolyExecutionRepeat);
                }
                break;
            case TempleSkillEffectType.HolyFlame:
                int stunnedTargets = 0;
                foreach (BattleUnit stunned in AliveEnemies(battle).Where(unit => unit.UnitBuffs.HasBuff(BuffDB.StunBuff)))
                {
                    CastHelper(caster, stunned, skillInstance, SkillDB.TempleHolyFlameHit);
                    stunnedTargets++;
                }

                // Shield is restored at 5% of max per stunned enemy hit, capped at five, so 8
                // stunned enemies still give 25%.
                if (stunnedTargets > 0)
                    battle.UnitRegen(caster, caster.UnitStats.MaxShield * 0.05f * Mathf.Min(stunnedTargets, 5), ResourceType.Shield);
                break;
            case TempleSkillEffectType.CreateBarrier:
                SkillConfigSO barrierTerrain = this.GetSystem<SkillSystem>().GetSkillConfig(SkillDB.TempleHolyBarrierTerrain);
                battle.GenerateTerrainEffect(caster, target.BattlePosition, barrierTerrain, skillInstance);
                // Barrier terrain goes on the target's position and on each living splash
                // neighbour's position.
                foreach (BattleUnit splashTarget in battle.GetExtraAttackTargets(target.BattlePosition, ExtraAttackType.Splash, 1).Where(unit => unit != null && unit.IsAlive))
                    battle.GenerateTerrainEffect(caster, splashTarget.BattlePosition, barrierTerrain, skillInstance);
                break;
            case TempleSkillEffectType.DetonateStuns:
                // The stunned set is copied into an array first, so removing stuns in the loop
                // does not change which enemies are processed or how many are counted.
                BattleUnit[] stunnedBeforeCast = AliveEnemies(battle).Where(unit => unit.UnitBuffs.HasBuff(BuffDB.StunBuff)).ToArray();
                foreach (BattleUnit stunTarget in stunnedBeforeCast)
                {
                    buffs.RemoveBuff(stunTarget, BuffDB.StunBuff);
                    buffs.AddBuff(caster, stunTarget, BuffDB.TempleDetonationVulnerability, skillInstance, 3f);
                }
                if (stunnedBeforeCast.Length > 0)
                {
                    // Damage is multiplied by the number of stuns consumed, capped at 5. One
                    // combined hit goes to the first alive enemy.
                    int poweredHits = Mathf.Min(stunnedBeforeCast.Length, 5);
                    CastHelper(caster, AliveEnemies(battle).FirstOrDefault(), skillInstance, SkillDB.TempleDetonationDamage, GetDetonationDamage(caster.UnitStats, skillInstance.RealLevel) * poweredHits);
                }
                break;
            case TempleSkillEffectType.ExtendStun:
                // Adds 1.5 seconds to an existing stun; it does nothing if there is no target or
                // no stun.
                target?.UnitBuffs.GetBuffInstance(BuffDB.StunBuff)?.ExtendDuration(1.5f);
                break;
            case TempleSkillEffectType.RandomStun:
                // Stun duration is drawn between 1 and 2 seconds.
                buffs.AddBuff(caster, target, BuffDB.StunBuff, skillInstance, Random.Range(1f, 2f));
                break;
            case TempleSkillEffectType.HolyProtection:
                // Level 1 grants 50% of max shield, and each level after that adds 5%, so level 3
                // grants 60%.
                battle.DealResourceModifyValueToUnit(caster, ResourceType.Shield, caster.UnitStats.MaxShield * GetHolyProtectionShieldPercent(skillInstance.RealLevel), null, false, true, true);
                break;
        }
    }

    /// <summary>
    /// Level 1 and below give 0.5; the level term cannot go negative.
    /// </summary>
    public static float GetHolyProtectionShieldPercent(int level) => 0.5f + 0.05f * Mathf.Max(0, level - 1);
    public static SuperNumber GetDetonationDamage(UnitStats stats, int level) => stats.GetStatsValue(StatsType.AttackPower) * 0.35f * Mathf.Pow(1.15f, Mathf.Max(0, level - 1));
    /// <summary>
    /// The power factor is 0.2 + 0.03 per layer, capped at 10 layers, which gives 0.5. For example,
    /// at level 2 the result is AttackPower·0.5·1.15.
    /// </summary>
    public static SuperNumber GetInfusionDamage(UnitStats stats, int level, int power = 0) => stats.GetStatsValue(StatsType.AttackPower) * (0.2f + 0.03f * Mathf.Min(power, 10)) * Mathf.Pow(1.15f, Mathf.Max(0, level - 1));
    public static SuperNumber GetShieldDescentDamage(UnitStats stats, int level) => stats.GetStatsValue(StatsType.AttackPower) * 0.5f * Mathf.Pow(1.15f, Mathf.Max(0, level - 1));

    /// <summary>
    /// Spends 40% of the caster's current shield and deals that amount as damage around the nearest
    /// alive enemy. Nothing happens when the shield is empty, and if no enemy is alive the shield
    /// is still spent.
    /// </summary>
    private static void CastShieldBlast(BattleUnit caster, SkillInstance source, BattleManageSystem battle)
    {
        SuperNumber consumed = caster.CurShield * 0.4f;
        if (consumed <= 0)
            return;
        battle.DealResourceModifyValueToUnit(caster, ResourceType.Shield, -consumed, null, false, false, true);
        BattleUnit nearest = AliveEnemies(battle).FirstOrDefault();
        if (nearest == null)
            return;

        SkillConfigSO blast = GameCore.Interface.GetSystem<SkillSystem>().GetSkillConfig(SkillDB.TempleShieldBlastDamage);
        TargetCountType blastTargetCountType = ShouldShieldBlastHitAll(consumed.ToFloat(), caster.UnitStats.MaxShield.ToFloat())
                                               ? TargetCountType.All
                                               : TargetCountType.FrontFourWay;
        foreach (BattlePosition blastPosition in battle.GetBattlePositionsByTargetCountType(nearest.BattlePosition, blast, source, 0, blastTargetCountType))
            CastHelper(caster, battle.GetUnitInstance(blastPosition), source, SkillDB.TempleShieldBlastDamage, consumed);
    }

    /// <summary>
    /// The blast hits all targets when the spent shield exceeds 30% of max. Since 40% of current is
    /// spent, current must be above 75% of max: with max 100, current 80 spends 32 and hits all,
    /// while current 70 spends 28 and uses FrontFourWay.
    /// </summary>
    public static bool ShouldShieldBlastHitAll(float consumedShield, float maxShield)
        => maxShield > 0f && consumedShield > maxShield * 0.3f;
    private static BattleUnit[] AliveEnemies(BattleManageSystem battle)
        => battle.GetTargetBattleUnits(false).Where(unit => unit != null && unit.IsAlive).ToArray();

    /// <summary>
    /// Builds an extra skill instance at the source's level and auto-release flag, copies its
    /// support gems and consumed rage, and casts it through the battle manager at the target's
    /// position with the given value. Missing or dead targets are skipped.
    /// </summary>
    public static void CastHelper(BattleUnit caster, BattleUnit target, SkillInstance source, int helperSkillId, SuperNumber value = default)
    {
        if (target == null || !target.IsAlive)
            return;
        SkillInstance helper = new SkillInstance(helperSkillId, source.RealLevel, SkillType.ExtraSkill, source.IsAutoRelease);
        helper.CopySupportGems(source);
        helper.ConsumedRage = source.ConsumedRage;
        GameCore.Interface.GetSystem<BattleManageSystem>().CastSkill(caster, target.BattlePosition, helper, value);
    }

    /// <summary>
    /// When a player-side caster stuns an enemy while the living player holds HolyInfusionStats,
    /// one infusion power layer is added to the player. If propagation is allowed and the target
    /// carries a stun link, every other living linked unit from the target side's list is stunned
    /// for half the duration.
    /// </summary>
    public static void OnStunAdded(BuffSystem buffs, BattleUnit caster, BattleUnit target, float duration, bool allowPropagation = true)
    {
        BattleManageSystem battle = GameCore.Interface.GetSystem<BattleManageSystem>();
        BattleUnit player = battle.GetPlayerUnit();
        if (player != null && player.IsAlive && target.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy
            && caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player && player.UnitBuffs.HasBuff(BuffDB.TempleHolyInfusionStats))
            buffs.AddBuff(player, player, BuffDB.TempleHolyInfusionPower);
        if (!allowPropagation || !target.UnitBuffs.HasBuff(BuffDB.TempleStunLink))
            return;
        bool playerSide = target.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
        foreach (BattleUnit linked in battle.GetTargetBattleUnits(playerSide).Where(unit => unit != null && unit.IsAlive && unit != target && unit.UnitBuffs.HasBuff(BuffDB.TempleStunLink)))
            buffs.AddBuff(caster, linked, BuffDB.StunBuff, null, duration * 0.5f, 1, 0, false);
    }
}
