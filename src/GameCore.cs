/*
 * Registers the game's models, systems and utilities when the architecture starts, and declares
 * the value types for battle modes along with BattleStatsModel. BattleStatsModel holds the state
 * of one battle: unit arrays, terrain lists, timers and many per-class counters. Its cooldown
 * helpers take the current time from the caller and compare it with stored ready times. Its
 * Consume methods return a stored value and then reset or spend it, so each bonus is paid out
 * once. OnInit and Reset both rebuild the containers and both end in ResetSecondJobState, which
 * clears the class-specific counters.
 */
using QFramework;
using System;
using System.Collections.Generic;

public class GameCore : Architecture<GameCore>
{
    /// <summary>
    /// Static, so every user of the architecture shares this single state. It starts at
    /// StartScreen, and listeners can bind to its changes.
    /// </summary>
    public static BindableProperty<GameStates> GameState = new BindableProperty<GameStates>(GameStates.StartScreen);//游戏状态
    /// <summary>
    /// GameCoreModel's OnInit looks up SaveUtils through GetUtility, so that utility must be
    /// registered here as well, even though it comes after the models.
    /// </summary>
    protected override void Init()
    {
        RegisterModel(new GameCoreModel());
        RegisterModel(new PlayerModel());
        RegisterModel(new BattleStatsModel());
        RegisterModel(new GameDBModel());

        RegisterSystem(new BattleManageSystem());
        RegisterSystem(new TalentTreeSystem());
        RegisterSystem(new ItemManageSystem());
        RegisterSystem(new SkillSystem());
        RegisterSystem(new CareerTalentSystem());
        RegisterSystem(new SelectSaveSystem());
        RegisterSystem(new BuffSystem());
        RegisterSystem(new CraftSystem());
        RegisterSystem(new PetSystem());
        RegisterSystem(new QuestSystem());
        RegisterSystem(new UIManageSystem());
        RegisterSystem(new InfoSystem());
        RegisterSystem(new TransmogSystem());

        RegisterUtility(new SaveUtils());
        RegisterUtility(new Utility());
        RegisterUtility(new BattleUtils());
        RegisterUtility(new ItemUtils());
        RegisterUtility(new FilterManager());
    }
}

/// <summary>
/// PlayerModel starts this as (null, -1), so a null ticket with index -1 is the state where nothing
/// is selected.
/// </summary>
public struct MassarceModeInfo
{
    public MassarceTicket MassarceTicket;
    public int SelectedTicketIndex;
    public MassarceModeInfo(MassarceTicket massarceTicket, int selectedTicketIndex)
    {
        MassarceTicket = massarceTicket;
        SelectedTicketIndex = selectedTicketIndex;
    }
}
/// <summary>
/// BattleStatsModel.Reset sets this to the GoblinKingZombie boss at its first difficulty grade,
/// costing one ticket of the matching currency.
/// </summary>
public struct BossModeInfo
{
    public int BossId;
    public BossDiffGrad BossDifficulty;
    public int RequiredTicketCount;
    public SharedCurrencyType RequiredTicketType;

    public BossModeInfo(int bossId, BossDiffGrad bossDifficulty, int requiredTicketCount, SharedCurrencyType requiredTicketType)
    {
        BossId = bossId;
        BossDifficulty = bossDifficulty;
        RequiredTicketCount = requiredTicketCount;
        RequiredTicketType = requiredTicketType;
    }
}
/// <summary>
/// Compared by value: two instances are equal when both IsEffectPlayer and the effect id match.
/// </summary>
public struct SecretRealmNegative
{
    public bool IsEffectPlayer;
    public int SecretRealmNagetiveEffectId;

    // 构造函数
    public SecretRealmNegative(bool isEffectPlayer, int secretRealmNagetiveEffectId)
    {
        IsEffectPlayer = isEffectPlayer;
        SecretRealmNagetiveEffectId = secretRealmNagetiveEffectId;
    }

    // 重载等于运算符
    public static bool operator ==(SecretRealmNegative a, SecretRealmNegative b)
    {
        return a.IsEffectPlayer == b.IsEffectPlayer && a.SecretRealmNagetiveEffectId == b.SecretRealmNagetiveEffectId;
    }

    // 重载不等于运算符
    public static bool operator !=(SecretRealmNegative a, SecretRealmNegative b)
    {
        return !(a == b);
    }

    // Object.Equals的重写
    public override bool Equals(object obj)
    {
        // Null and other types return false here before the unboxing cast, so the cast below
        // cannot throw.
        if (!(obj is SecretRealmNegative)) return false;
        return this == (SecretRealmNegative)obj;
    }

    // 而一般情况下还需要重写GetHashCode
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
public class BattleStatsModel : AbstractModel
{
    public ChallengeType ChallengeType;
    /// <summary>
    /// PlayerUnits has 9 slots and EnemyUnits has 16; OnInit and Reset reallocate both arrays at
    /// these sizes.
    /// </summary>
    public BattleUnit[] PlayerUnits, EnemyUnits;
    public BattleUnit DummyUnit;//仅供试炼场或者圣杯战争使用
    /// <summary>
    /// Sixteen lists, each created up front in OnInit and Reset, so callers can add to any index
    /// without a null check.
    /// </summary>
    public List<TerrainInstance>[] TerrainEffectInstances;
    public int BattleProgress;
    public Dictionary<CountDownType, CountDownTimer> CountDownTimerDict = new Dictionary<CountDownType, CountDownTimer>();
    public Dictionary<int, HashSet<int>> PlayerAuraBuffDict = new Dictionary<int, HashSet<int>>();
    public Dictionary<int, HashSet<int>> EnemyAuraBuffDict = new Dictionary<int, HashSet<int>>();
    public SkillInstance ClickSkill;
    public StoryModeInfo StoryModeInfo;
    public MassarceTicket MassarceTicket; // 当前选择的神殿门票
    public WaveDataConfigSO WaveDataConfig; // 当前波次数据
    public int CurrentEnemyAmount; // 当前波次敌人数量
    public int KilledEnemyAmount; // 当前波次敌人击杀数量
    public List<AbyssEffectType> ActiveAbyssEffectTypes; // 当前激活的深渊效果列表
    public SecretRealmModeInfo SecretRealmModeInfo; //当前使用的秘境门票和负面效果
    public  BossModeInfo BossModeInfo;//boss挑战
    public PlayerStats PlayerBattleStats;//玩家在战斗途中的统计数据
    public List<CountDownTimer> PetReviveCountDownTimers = new List<CountDownTimer>();
    public int PlayerSummonedUnitAmount; //玩家召唤的单位数量
    public SuperNumber BloodLost;//玩家当前战斗流失的血量
    public StatsModifier LowShieldHighASStats;//虚无护盛空速修正
    public bool OathkeeperThunderInfusionReady;
    /// <summary>
    /// Changed only through AddOathkeeperShieldAttackBonus, ConsumeOathkeeperShieldAttackBonus and
    /// the two init paths, because the setter is private.
    /// </summary>
    public float OathkeeperShieldAttackBonusPercent { get; private set; }
    public float LightbringerConductiveShieldReadyTime;
    public float LightbringerShieldBreakManaReadyTime;
    public float BulwarkBlockShieldReadyTime;
    public float ThornguardShieldLeechReadyTime;
    public float LinzhenyidaiReadyTime;
    public bool OathbreakerShieldBreakArmed;
    public float GreaterHitAegisReadyTime;
    public float SteadyCriticalProgress;
    public float DuelistPrecisionBlockUntil;
    public float DuelistBlockCounterReadyTime;
    public float FighterPursuitReadyTime;
    public int FighterBlockMomentumLayers;
    public BattleUnit MonkComboTarget;
    public int MonkComboHits;
    public float MonkComboUntil;
    public float MonkMarkReadyTime;
    public BattleUnit DuelistDanceTarget;
    public int DuelistDanceHits;
    public float DuelistFollowUpReadyTime;
    public float MonkDodgeStrikeUntil;
    public MonkForm CurrentMonkForm;
    public float MonkFormInvulnerableUntil;
    public float MonkFormInvulnerableReadyTime;
    public float MonkCraneStrikeUntil;
    public float CultivatorIllusionReadyTime;
    public int CultivatorPreviousIllusionCount;
    public int CultivatorActiveIllusionCount;
    public int CultivatorCausality;
    public float EngineerTurretReadyTime;
    public int EngineerTurretPreviousCount;
    public float MechArmorCooldownUntil;
    public float MechEmergencyUntil;
    public SuperNumber MechCharge;
    public float ArtilleryVolleyReadyTime;
    public int EngineerLinkCount;
    public StatsModifier EngineerLinkShield;
    public StatsModifier EngineerLinkRegen;
    public StatsModifier EngineerLinkReduction;
    /// <summary>
    /// Holds the modifier that SetMonkForm applied to the player, so the next form change or
    /// ClearMonkForm can remove that exact instance.
    /// </summary>
    private StatsModifier _monkFormModifier;
    public int GoldGainedThisBattle;
    public int GoldFastCastCharges;
    public int ElementCycleIndex;
    public SuperNumber AzureScepterStoredDamage;
    public SuperNumber VioletScepterStoredDamage;

    /// <summary>
    /// Returns false when no charges are left, and also returns false while charges remain after
    /// spending one. It returns true only when this call spends the last charge: 2 becomes 1 and
    /// returns false, then 1 becomes 0 and returns true.
    /// </summary>
    public bool ConsumeGoldFastCastCharge()
    {
        if (GoldFastCastCharges <= 0)
        {
            return false;
        }

        GoldFastCastCharges--;
        return GoldFastCastCharges == 0;
    }

    /// <summary>
    /// Gold is capped at 2000 and divided with integer division by 100, so only whole hundreds
    /// count, up to 20 steps. Each step adds 1% (2% for an alchemist) plus bonusPercentPerHundred
    /// percent. Example: 1250 gold, alchemist, bonus 1 gives 12 × 0.03, so the result is 1.36.
    /// </summary>
    public float GildedDamageMultiplier(bool alchemist, int bonusPercentPerHundred = 0)
    {
        int stackableGold = UnityEngine.Mathf.Min(2000, GoldGainedThisBattle);
        return 1f + (stackableGold / 100) * ((alchemist ? 0.02f : 0.01f) + bonusPercentPerHundred * 0.01f);
    }

    /// <summary>
    /// Gives 5 per full 500 gold, with gold capped at 2000, so the result ranges from 0 to 20. For
    /// example, 1499 gold gives 10.
    /// </summary>
    public int GildedCriticalDamageBonus()
    {
        return (UnityEngine.Mathf.Min(2000, GoldGainedThisBattle) / 500) * 5;
    }

    /// <summary>
    /// Negative gold and negative per-coin rates both clamp to 0. The product is computed in long
    /// so that large gold values cannot overflow int, then capped at 1,000,000. Example: 300 gold,
    /// not an alchemist, extraPerCoin 1 gives 300 × 3 = 900.
    /// </summary>
    public static int GoldGuardShield(int gold, bool alchemist, int extraPerCoin = 0)
    {
        long shield = (long)UnityEngine.Mathf.Max(0, gold) * UnityEngine.Mathf.Max(0, (alchemist ? 5 : 2) + extraPerCoin);
        return (int)System.Math.Min(1000000L, shield);
    }

    /// <summary>
    /// The attribute is multiplied by 10% (50% for omniarch) plus bonusPercent, and negative inputs
    /// clamp to 0. Example: attribute 200, omniarch, bonus 10 gives 200 × 60 × 0.01 = 120.
    /// </summary>
    public static float AttributeConversionDamage(int attribute, bool omniarch, int bonusPercent = 0)
    {
        return UnityEngine.Mathf.Max(0, attribute) * ((omniarch ? 50 : 10) + UnityEngine.Mathf.Max(0, bonusPercent)) * 0.01f;
    }

    /// <summary>
    /// Each stored layer adds 0.4 with strongerBlockMomentum and 0.1 with blockFocus. The layers
    /// are cleared even when neither flag is set. Example: 3 layers with both flags gives 1 + 3 ×
    /// 0.5 = 2.5.
    /// </summary>
    public float ConsumeFighterPursuitMultiplier(bool strongerBlockMomentum, bool blockFocus)
    {
        float multiplier = 1f + FighterBlockMomentumLayers * ((strongerBlockMomentum ? 0.4f : 0f) + (blockFocus ? 0.1f : 0f));
        FighterBlockMomentumLayers = 0;
        return multiplier;
    }

    /// <summary>
    /// True when the target is the same one, the combo window is still open and 7 hits are
    /// recorded. Check this before RecordMonkComboHit, because recording the eighth martial hit
    /// resets the count to 0.
    /// </summary>
    public bool IsMonkEighthHit(BattleUnit target, float now)
    {
        return ReferenceEquals(MonkComboTarget, target) && now < MonkComboUntil && MonkComboHits == 7;
    }

    /// <summary>
    /// The count restarts when the target changes or the window has expired. The window then
    /// becomes now + duration, and the count rises by one, capped at 8 with martial and 5 without.
    /// With martial, the eighth hit wraps the count to 0 and returns 0. Without martial, the count
    /// stays at 5.
    /// </summary>
    public int RecordMonkComboHit(BattleUnit target, float now, bool martial, float duration)
    {
        if (!ReferenceEquals(target, MonkComboTarget) || now >= MonkComboUntil)
            MonkComboHits = 0;
        MonkComboTarget = target;
        MonkComboUntil = now + duration;
        MonkComboHits = UnityEngine.Mathf.Min(martial ? 8 : 5, MonkComboHits + 1);
        if (martial && MonkComboHits == 8) MonkComboHits = 0;
        return MonkComboHits;
    }

    public int RecordDuelistDanceHit(BattleUnit target)
    {
        // A hit on the same target adds one, up to 3. A hit on a different target starts the count
        // again at 1.
        DuelistDanceHits = ReferenceEquals(target, DuelistDanceTarget) ? UnityEngine.Mathf.Min(3, DuelistDanceHits + 1) : 1;
        DuelistDanceTarget = target;
        return DuelistDanceHits;
    }

    /// <summary>
    /// On success, the next follow-up becomes available after the interval, with a floor of 0.2
    /// seconds so that tiny intervals cannot chain every frame.
    /// </summary>
    public bool TryDuelistFollowUp(float now, float interval)
    {
        if (now < DuelistFollowUpReadyTime) return false;
        DuelistFollowUpReadyTime = now + UnityEngine.Mathf.Max(0.2f, interval);
        return true;
    }

    /// <summary>
    /// Returns a 15% multiplier only while the window is open, and closes the window on every call.
    /// </summary>
    public float ConsumeMonkDodgeStrike(float now)
    {
        bool active = now < MonkDodgeStrikeUntil;
        MonkDodgeStrikeUntil = 0f;
        return active ? 1.15f : 1f;
    }

    /// <summary>
    /// Stores the current count. A drop below the previous count starts a respawn cooldown of 30 -
    /// respawnReduction seconds, with a floor of 5. Example: previous count 1, count 0, now 100,
    /// reduction 10 sets the ready time to 120, so the method returns false until now reaches 120.
    /// The ready time starts at 0, so the first spawn is not delayed.
    /// </summary>
    public bool ShouldSpawnCultivatorIllusion(int count, float now, int respawnReduction = 0, int limit = 1)
    {
        CultivatorActiveIllusionCount = count;
        if (count < CultivatorPreviousIllusionCount)
            CultivatorIllusionReadyTime = now + UnityEngine.Mathf.Max(5f, 30f - respawnReduction);
        CultivatorPreviousIllusionCount = count;
        return count < limit && now >= CultivatorIllusionReadyTime;
    }

    public void AddCultivatorCausality(int maxBonus)
    {
        // Adds one point per call, capped at 30 plus the non-negative maxBonus.
        CultivatorCausality = UnityEngine.Mathf.Min(30 + UnityEngine.Mathf.Max(0, maxBonus), CultivatorCausality + 1);
    }

    public int ConsumeCultivatorCausality()
    {
        int value = CultivatorCausality;
        CultivatorCausality = 0;
        return value;
    }

    public static float CultivatorResonanceDamageMultiplier(int activeCount)
    {
        // Adds 6% per active unit, and negative counts count as 0. For example, 2 active units
        // gives 1.12.
        return 1f + UnityEngine.Mathf.Max(0, activeCount) * 0.06f;
    }

    public static bool CanSpawnCultivatorAfterimage(int activeCount)
    {
        return activeCount < 2;
    }

    /// <summary>
    /// Returns false and changes nothing when the player is null or the form is unchanged. The
    /// previous modifier is removed before the new one is built, so form multipliers never stack.
    /// Snake raises Accuracy, Tiger raises AttackPower, and any other form applies no modifier.
    /// With martial, a form switch grants 1 second of invulnerability, at most once every 8
    /// seconds.
    /// </summary>
    public bool SetMonkForm(BattleUnit player, MonkForm form, bool martial, bool tigerBoost, float now)
    {
        if (player == null || CurrentMonkForm == form) return false;
        if (_monkFormModifier != null) player.UnitStats.RemoveStatsModifier(_monkFormModifier);
        _monkFormModifier = form switch
        {
            MonkForm.Snake => new StatsModifier(StatsType.Accuracy, martial ? 0.25f : 0.12f, ModifierType.Multiply, StatsConditionType.None),
            MonkForm.Tiger => new StatsModifier(StatsType.AttackPower, (martial ? 0.15f : 0.08f) + (tigerBoost ? 0.03f : 0f), ModifierType.Multiply, StatsConditionType.None),
            _ => null
        };
        if (_monkFormModifier != null) player.UnitStats.ApplyStatsModifier(_monkFormModifier);
        CurrentMonkForm = form;
        if (martial && now >= MonkFormInvulnerableReadyTime)
        {
            MonkFormInvulnerableUntil = now + 1f;
            MonkFormInvulnerableReadyTime = now + 8f;
        }
        return true;
    }

    public void ClearMonkForm(BattleUnit player)
    {
        // Besides the monk form, this clears the cultivator, engineer, mech and artillery state.
        // With a null player the modifier reference is dropped without being removed from any
        // unit.
        if (_monkFormModifier != null && player != null) player.UnitStats.RemoveStatsModifier(_monkFormModifier);
        _monkFormModifier = null;
        CurrentMonkForm = MonkForm.None;
        MonkFormInvulnerableUntil = 0f;
        MonkFormInvulnerableReadyTime = 0f;
        MonkCraneStrikeUntil = 0f;
        CultivatorIllusionReadyTime = 0f;
        CultivatorPreviousIllusionCount = 0;
        CultivatorActiveIllusionCount = 0;
        CultivatorCausality = 0;
        EngineerTurretReadyTime = 0f;
        EngineerTurretPreviousCount = 0;
        MechArmorCooldownUntil = 0f;
        MechEmergencyUntil = 0f;
        MechCharge = (SuperNumber)0f;
        ArtilleryVolleyReadyTime = 0f;
        EngineerLinkCount = 0;
        EngineerLinkShield = null;
        EngineerLinkRegen = null;
        EngineerLinkReduction = null;
    }

    public float ConsumeMonkCraneStrike(float now)
    {
        // Returns a 30% multiplier only while the window is open, and closes the window on every
        // call.
        bool active = now < MonkCraneStrikeUntil;
        MonkCraneStrikeUntil = 0f;
        return active ? 1.3f : 1f;
    }

    public float ConsumeDuelistPrecisionBlockBonus(float now)
    {
        // Returns a flat 30 rather than a multiplier, and clears the window whether or not it was
        // open.
        bool active = DuelistPrecisionBlockUntil > now;
        DuelistPrecisionBlockUntil = 0f;
        return active ? 30f : 0f;
    }

    public bool TryDuelistBlockCounter(float now)
    {
        if (now < DuelistBlockCounterReadyTime) return false;
        // Fixed 2-second cooldown between counters.
        DuelistBlockCounterReadyTime = now + 2f;
        return true;
    }

    public void ClearScepterDamage()
    {
        AzureScepterStoredDamage = (SuperNumber)0f;
        VioletScepterStoredDamage = (SuperNumber)0f;
    }

    public void StoreScepterBlockDamage(SuperNumber preventedDamage)
    {
        // Only positive prevented damage is stored, at 30%, in the azure pool.
        if (preventedDamage > (SuperNumber)0f)
            AzureScepterStoredDamage += preventedDamage * (SuperNumber)0.3f;
    }

    public void StoreScepterOverkillDamage(SuperNumber overkillDamage)
    {
        // Only positive overkill damage is stored, at 50%, in the violet pool.
        if (overkillDamage > (SuperNumber)0f)
            VioletScepterStoredDamage += overkillDamage * (SuperNumber)0.5f;
    }


    public SuperNumber ConsumeScepterDamage(bool hasAzure, bool hasViolet)
    {
        // Sums only the pools the caller owns, but ClearScepterDamage empties both, so a pool
        // whose flag is false is discarded.
        SuperNumber total = (hasAzure ? AzureScepterStoredDamage : (SuperNumber)0f) + (hasViolet ? VioletScepterStoredDamage : (SuperNumber)0f);
        ClearScepterDamage();
        return total;
    }

    /// <summary>
    /// Reset clears more than this method does (ChallengeType, DummyUnit, KilledEnemyAmount, the
    /// timers, BossModeInfo), so a new per-battle field must be cleared in both places.
    /// </summary>
    protected override void OnInit()
    {
        PlayerUnits = new BattleUnit[9];
        EnemyUnits = new BattleUnit[16];
        TerrainEffectInstances = new List<TerrainInstance>[16];
        for (int i = 0; i < 16; i++)
        {
            TerrainEffectInstances[i] = new List<TerrainInstance>();
        }
        StoryModeInfo = default(StoryModeInfo);
        ActiveAbyssEffectTypes = new List<AbyssEffectType>();

        SecretRealmModeInfo = new SecretRealmModeInfo
        {
            SecretRealmStoneType = SharedCurrencyType.None,
            NegativeEffects = new List<SecretRealmNegative>()
        };

        PlayerAuraBuffDict = new Dictionary<int, HashSet<int>>();
        EnemyAuraBuffDict = new Dictionary<int, HashSet<int>>();
        BattleProgress = 0;
        CurrentEnemyAmount = 0;
        PlayerSummonedUnitAmount = 0;
        BloodLost = (SuperNumber)0f;
        LowShieldHighASStats = null;
        OathkeeperThunderInfusionReady = false;
        OathkeeperShieldAttackBonusPercent = 0f;
        ResetSecondJobState();
    }
    /// <summary>
    /// Arrays, dictionaries and SecretRealmModeInfo are replaced with new objects, while
    /// ActiveAbyssEffectTypes and the timer collections are cleared in place. Holders of the old
    /// arrays keep their old contents. The in-place Clear calls need OnInit to have run first.
    /// </summary>
    public void Reset()
    {
        ChallengeType = ChallengeType.Story;
        PlayerUnits = new BattleUnit[9];
        EnemyUnits = new BattleUnit[16];
        DummyUnit = null;
        TerrainEffectInstances = new List<TerrainInstance>[16];
        for (int i = 0; i < 16; i++)
        {
            TerrainEffectInstances[i] = new List<TerrainInstance>();
        }
        ActiveAbyssEffectTypes.Clear();
        SecretRealmModeInfo = new SecretRealmModeInfo
        {
            SecretRealmStoneType = SharedCurrencyType.None,
            ChallengeType = SecretRealmChallengeType.None,
            NegativeEffects = new List<SecretRealmNegative>(),
            HuntAmount = 0,
            Round = 0
        };
        PlayerAuraBuffDict = new Dictionary<int, HashSet<int>>();
        EnemyAuraBuffDict = new Dictionary<int, HashSet<int>>();
        BattleProgress = 0;
        CurrentEnemyAmount = 0;
        KilledEnemyAmount = 0;
        ClickSkill = null;
        MassarceTicket = null;
        WaveDataConfig = null;
        CountDownTimerDict.Clear();
        PetReviveCountDownTimers.Clear();
        BossModeInfo = new BossModeInfo(UnitDB.GoblinKingZombie, BossDiffGrad.BossDiffGradFirst, 1, SharedCurrencyType.GoblinKingZombieTicket);
        PlayerSummonedUnitAmount = 0;
        BloodLost = (SuperNumber)0f;
        LowShieldHighASStats = null;
        OathkeeperThunderInfusionReady = false;
        OathkeeperShieldAttackBonusPercent = 0f;
        ResetSecondJobState();
    }

    public void AddOathkeeperShieldAttackBonus(SuperNumber shieldGain)
    {
        // Shield gain is added directly as percentage points, and non-positive gains are ignored.
        if (shieldGain > (SuperNumber)0f)
            OathkeeperShieldAttackBonusPercent += shieldGain.ToFloat();
    }

    public float ConsumeOathkeeperShieldAttackBonus()
    {
        float value = OathkeeperShieldAttackBonusPercent;
        OathkeeperShieldAttackBonusPercent = 0f;
        return value;
    }

    /// <summary>
    /// OathbreakerShieldBreakArmed starts true, while every other counter here starts at zero or
    /// null. This method also resets gold counters and scepter pools. It only drops the reference
    /// to the monk form modifier; removing that modifier from a unit is done in SetMonkForm and
    /// ClearMonkForm.
    /// </summary>
    private void ResetSecondJobState()
    {
        LightbringerConductiveShieldReadyTime = 0f;
        LightbringerShieldBreakManaReadyTime = 0f;
        BulwarkBlockShieldReadyTime = 0f;
        ThornguardShieldLeechReadyTime = 0f;
        OathbreakerShieldBreakArmed = true;
        GreaterHitAegisReadyTime = 0f;
        SteadyCriticalProgress = 0f;
        DuelistPrecisionBlockUntil = 0f;
        DuelistBlockCounterReadyTime = 0f;
        FighterPursuitReadyTime = 0f;
        FighterBlockMomentumLayers = 0;
        MonkComboTarget = null;
        MonkComboHits = 0;
        MonkComboUntil = MonkMarkReadyTime = 0f;
        DuelistDanceTarget = null;
        DuelistDanceHits = 0;
        DuelistFollowUpReadyTime = MonkDodgeStrikeUntil = 0f;
        CurrentMonkForm = MonkForm.None;
        _monkFormModifier = null;
        MonkFormInvulnerableUntil = MonkFormInvulnerableReadyTime = MonkCraneStrikeUntil = 0f;
        CultivatorIllusionReadyTime = 0f;
        CultivatorPreviousIllusionCount = 0;
        CultivatorActiveIllusionCount = 0;
        CultivatorCausality = 0;
        EngineerTurretReadyTime = 0f;
        EngineerTurretPreviousCount = 0;
        MechArmorCooldownUntil = MechEmergencyUntil = 0f;
        MechCharge = (SuperNumber)0f;
        ArtilleryVolleyReadyTime = 0f;
        EngineerLinkCount = 0;
        EngineerLinkShield = EngineerLinkRegen = EngineerLinkReduction = null;
        GoldGainedThisBattle = GoldFastCastCharges = 0;
        ElementCycleIndex = 0;
        ClearScepterDamage();
    }
}
