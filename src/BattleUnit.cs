/*
 * Models one combat unit's runtime state: its field slot, derived from its type, current HP, MP
 * and shield starting at their maxima, skill slots with attack progress, and summon, turret and
 * gem flags. The Accumulate methods compute regeneration per call, add it to private fractional
 * remainders and return only whole points, carrying the rest to the next call. Shield regeneration
 * waits until ShieldRegenDelay seconds of calls have passed since ResetShieldTimer unless the
 * caller bypasses the delay.
 */
using UnityEngine;

/// <summary>
/// A unit standing on the battle field: its stats, resources, skills, buffs and attack progress.
/// </summary>
public class BattleUnit
{
    public class AttackProgress
    {
        public float Progress;
    }

    // Seconds without damage before the shield starts to regenerate, and its base rate per second.
    private const float ShieldRegenDelay = 3f;
    /// <summary>
    /// For example, MaxShield 500 with ShieldRegenEnhance_Percent 100 and no speed-up regains 500 *
    /// 0.1 = 50 per second.
    /// </summary>
    private const float ShieldRegenPerSec = 0.1f;

    public int UnitId;
    public BattleUnitType UnitType;
    public BattlePosition BattlePosition;
    public UnitStats UnitStats;
    public UnitBuffs UnitBuffs;
    public int Level;
    public PickTargetType PickTargetType;
    public BattleUnit Target;

    public SuperNumber CurHp;
    public SuperNumber CurMp;
    public SuperNumber CurShield;
    public SuperNumber HpBeforeLastDamage;
    public bool DeathHandled;

    /// <summary>
    /// Array slots start null until skills are assigned.
    /// </summary>
    public SkillInstance[] BaseAttackSkills = new SkillInstance[2];
    public SkillInstance[] ActiveSkills = new SkillInstance[6];
    public SkillInstance CurSkillAtk;
    public SkillInstance CurBaseAtk;
    public SkillInstance CurOffHandAtk;
    /// <summary>
    /// Starts at -1, outside ActiveSkills' 0 to 5 range.
    /// </summary>
    public int CurSkillIdx = -1;
    public AttackProgress SkillAttackProgress = new AttackProgress();
    public AttackProgress BaseAttackProgress = new AttackProgress();
    public AttackProgress OffHandAttackProgress = new AttackProgress();

    public bool IsSummon;
    public float SummonDuration;
    public float SummonLifeTimer;
    public int SoulPointCost;
    public float RepairNextTick = 1f;
    public float RepairOverdriveUntil;

    public bool IsEngineerTurret;
    public bool IsEngineerGiantTurret;
    public int ShotsSinceTurretVolley;
    public bool IsCultivatorIllusion;
    public bool IsCultivatorTemporaryIllusion;
    public float GemIronwallUntil;
    public bool GemNextCastSlow;
    public bool GemCastSlowed;

    /// <summary>
    /// Fractions below one point kept between calls by TakeWhole; the HP remainder is shared by
    /// AccumulateHpRegen and HpUseShieldRegen.
    /// </summary>
    private float _hpRegenRemainder;
    private float _mpRegenRemainder;
    private float _shieldRegenRemainder;
    /// <summary>
    /// Counts seconds since the last ResetShieldTimer; the constructor starts it at
    /// ShieldRegenDelay so a new unit can regenerate at once.
    /// </summary>
    private float _shieldTimer;
    private float _stealTimer;

    /// <summary>
    /// A unit at exactly 0 HP counts as dead.
    /// </summary>
    public bool IsAlive => CurHp > 0;

    public BattleUnit(int unitId, BattleUnitType unitType, int position, UnitStats unitStats, int level, PickTargetType pickTargetType)
    {
        UnitId = unitId;
        UnitType = unitType;
        // The side comes from the type, so equal indexes on different sides give different
        // positions.
        BattlePosition = new BattlePosition(GetDisplayType(unitType), position);
        UnitStats = unitStats;
        Level = level;
        PickTargetType = pickTargetType;
        UnitBuffs = new UnitBuffs(this);
        CurHp = unitStats.MaxHP;
        CurMp = unitStats.MaxMP;
        CurShield = unitStats.MaxShield;
        _shieldTimer = ShieldRegenDelay;
    }

    public BattleUnit(int unitId, BattleUnitType unitType, int position, UnitStats unitStats, int level, PickTargetType pickTargetType,
        float summonDuration, int soulPointCost) : this(unitId, unitType, position, unitStats, level, pickTargetType)
    {
        // A zero or negative duration leaves IsSummon false even with this constructor.
        IsSummon = summonDuration > 0;
        SummonDuration = summonDuration;
        SoulPointCost = soulPointCost;
    }

    /// <summary>
    /// Player, pet and summon share the player side, Dummy has its own, and every other type falls
    /// to Enemy.
    /// </summary>
    public BattleUnitDisplayType GetDisplayType(BattleUnitType unitType)
    {
        switch (unitType)
        {
            case BattleUnitType.Player:
            case BattleUnitType.PlayerPet:
            case BattleUnitType.PlayerSummon:
                return BattleUnitDisplayType.Player;
            case BattleUnitType.Dummy:
                return BattleUnitDisplayType.Dummy;
            default:
                return BattleUnitDisplayType.Enemy;
        }
    }

    public bool IsInjured()
    {
        // Threshold is 30% of MaxHP plus InjuredThresholdPercent points; with the stat at 10 and
        // MaxHP 1000, HP at or below 400 counts as injured.
        return CurHp <= UnitStats.MaxHP * (0.3 + UnitStats.GetStatsValue(StatsType.InjuredThresholdPercent) * 0.01);
    }

    public void UpdateStealTimer(float deltaTime)
    {
        _stealTimer += deltaTime;
    }

    // Regen is added up as a fraction and paid out in whole points.
    private static SuperNumber TakeWhole(ref float remainder, float amount)
    {
        // Remainder 0.7 plus 0.5 gives 1.2: one point is returned and 0.2 kept. FloorToInt rounds
        // down, so a negative amount returns a negative whole and leaves a remainder between 0 and
        // 1.
        remainder += amount;
        int whole = Mathf.FloorToInt(remainder);
        remainder -= whole;
        return SuperNumber.FromInt(whole);
    }

    /// <summary>
    /// Per second: HPRegenPerSec_TenTimes / 10 plus HpRegenPercentPerSec % of MaxHP, scaled by
    /// HpRegenEnhance_Percent and raised by the missing-HP ratio.
    /// </summary>
    public SuperNumber AccumulateHpRegen(float deltaTime, float missHpRatio)
    {
        // With HPRegenPerSec_TenTimes 50, HpRegenPercentPerSec 1, MaxHP 1000, enhance 100 and
        // missing ratio 0.5: (5 + 10) * 1 * 1.5 = 22.5 per second.
        float perSec = UnitStats.GetStatsValue(StatsType.HPRegenPerSec_TenTimes) * 0.1f
                       + UnitStats.MaxHP.ToFloat() * UnitStats.GetStatsValue(StatsType.HpRegenPercentPerSec) * 0.01f;
        // An enhance stat of 0 cancels all HP regen.
        perSec *= UnitStats.GetStatsValue(StatsType.HpRegenEnhance_Percent) * 0.01f * (1f + missHpRatio);
        return TakeWhole(ref _hpRegenRemainder, perSec * deltaTime);
    }

    public SuperNumber AccumulateMpRegen(float deltaTime, float missMpRatio)
    {
        // Same formula as HP regen with the MP stats and the missing-MP ratio.
        float perSec = UnitStats.GetStatsValue(StatsType.MPRegenPerSec_TenTimes) * 0.1f
                       + UnitStats.MaxMP.ToFloat() * UnitStats.GetStatsValue(StatsType.MpRegenPercentPerSec) * 0.01f;
        perSec *= UnitStats.GetStatsValue(StatsType.MpRegenEnhance_Percent) * 0.01f * (1f + missMpRatio);
        return TakeWhole(ref _mpRegenRemainder, perSec * deltaTime);
    }

    private float ShieldRegenAmount(float deltaTime, float speedUpPercent)
    {
        // The unit's ShieldRegenSpeedUp_Percent and the caller's speedUpPercent add together; 20
        // and 30 give a 1.5 multiplier.
        return UnitStats.MaxShield.ToFloat() * ShieldRegenPerSec * deltaTime
               * UnitStats.GetStatsValue(StatsType.ShieldRegenEnhance_Percent) * 0.01f
               * (1f + (UnitStats.GetStatsValue(StatsType.ShieldRegenSpeedUp_Percent) + speedUpPercent) * 0.01f);
    }

    /// <summary>
    /// The shield regenerates only once ShieldRegenDelay seconds have passed since the last hit,
    /// unless ignoreDelay is set.
    /// </summary>
    public SuperNumber AccumulateShieldRegen(float deltaTime, bool ignoreDelay, float speedUpPercent)
    {
        // The timer advances even while regen is held back, so the delay measures time since the
        // last reset.
        _shieldTimer += deltaTime;
        // While delayed, returns 0 without touching the shield remainder.
        if (!ignoreDelay && _shieldTimer < ShieldRegenDelay) return SuperNumber.FromInt(0);
        return TakeWhole(ref _shieldRegenRemainder, ShieldRegenAmount(deltaTime, speedUpPercent));
    }

    /// <summary>
    /// The shield's regen rate turned into HP, with no delay.
    /// </summary>
    public SuperNumber HpUseShieldRegen(float deltaTime)
    {
        // Uses no speed-up and the HP remainder, so its fractions mix with AccumulateHpRegen's; it
        // never advances the shield timer.
        return TakeWhole(ref _hpRegenRemainder, ShieldRegenAmount(deltaTime, 0));
    }

    public void ResetShieldTimer()
    {
        // After this, AccumulateShieldRegen returns 0 until ShieldRegenDelay seconds of further
        // calls unless ignoreDelay is set.
        _shieldTimer = 0;
    }

    public SuperNumber GetLifeStealAmount(SuperNumber damage, float multiplier, UnitStats casterStats)
    {
        // Reads the caster's stats, not this unit's; 1000 damage with LifeSteal_Percent 5 and
        // multiplier 2 yields 100.
        return damage * (casterStats.GetStatsValue(StatsType.LifeSteal_Percent) * 0.01f * multiplier);
    }

    // Mana steal mirrors life steal and uses the same stat.
    public SuperNumber GetManaStealAmount(SuperNumber damage, UnitStats casterStats)
    {
        // Has no multiplier: 1000 damage with LifeSteal_Percent 5 yields 50.
        return damage * (casterStats.GetStatsValue(StatsType.LifeSteal_Percent) * 0.01f);
    }
}
