/*
 * Mirrors achievement unlocks and seven gameplay counters to Steam user stats through Steamworks.
 * Game code calls the Increase methods and SetAchievementUnlock, which only change fields on this
 * component. Update drives all Steam traffic. Until OnUserStatsReceived reports a successful load
 * for this app, Update only requests stats, at most once every 10 seconds of unscaled time. After
 * that, it unlocks each flagged achievement not already achieved and, while storeStats is set,
 * writes every counter and calls StoreStats. OnEnable must find SteamManager initialized, or the
 * public methods do nothing.
 */
using UnityEngine;
using Steamworks;
using UnityEngine.Assertions;
using UnityEngine.Scripting;

public class SteamAchievement : MonoBehaviour
{
    /// <summary>
    /// Local record for one achievement: its enum ID and whether it counts as achieved. The flag is
    /// filled from Steam on load through the GetAchievement out parameter and set true by
    /// UnlockAchievement.
    /// </summary>
    private class Achievement_t
    {
        public Achievement eAchievementID;
        public bool bAchieved;

        public Achievement_t(Achievement achievementID)
        {
            eAchievementID = achievementID;
            bAchieved = false;
        }
    }

    /// <summary>
    /// App ID wrapped in OnEnable; each callback compares it with m_nGameID to ignore results for
    /// other games.
    /// </summary>
    private CGameID gameID;
    /// <summary>
    /// Stays false until a successful stats load for this app; while it is false, Update only
    /// issues throttled stats requests and unlocks nothing.
    /// </summary>
    private bool statsValid;
    /// <summary>
    /// Dirty flag set by every counter increase and every unlock; it is cleared only when
    /// StoreStats returns true.
    /// </summary>
    private bool storeStats;
    /// <summary>
    /// Unscaled times before which Update will not issue another stats request or store,
    /// respectively.
    /// </summary>
    private float _nextStatsRequest;
    private float _nextStatsStore;
    /// <summary>
    /// Unlock requests indexed by the Achievement enum's integer value and written by
    /// SetAchievementUnlock. OnEnable allocates 87 entries, so valid indices run from 0 to 86, and
    /// each OnEnable with Steam available replaces the array and drops earlier requests.
    /// </summary>
    private bool[] IsAchievementUnlock;
    /// <summary>
    /// Counter values: overwritten with Steam's values on each successful load, raised locally by
    /// the Increase methods, and written back with SetStat before each StoreStats.
    /// </summary>
    private int totalEnemyKilled;
    private int totalBossKilled;
    private int totalDeath;
    private int totalAdvCom;
    private int totalQuestCnt;
    private int totalPolishCnt;
    private int totalRefineCnt;

    /// <summary>
    /// Achievements that Update checks each frame once stats are valid. An enum value absent from
    /// this list is never unlocked here, whatever SetAchievementUnlock recorded. Lookup goes by
    /// enum value, so list order does not matter.
    /// </summary>
    private Achievement_t[] m_Achievements = new Achievement_t[]
    {
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_1_ADV),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_2_ADV),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_3_ADV),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_4_ADV),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_5_ADV),

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_1_TOR),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_2_TOR),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_3_TOR),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_4_TOR),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_STORY_5_TOR),

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_ADVEN_15S_HARD),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_ADVEN_15S_EXPERT),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_ADVEN_15S_TORTURE),

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_1CHANGECLASS),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_2CHANGECLASS),

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_1STAR_REALM), 
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_2STAR_REALM), 
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_3STAR_REALM), 
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_4STAR_REALM), 
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_5STAR_REALM), 
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_5STAR_REALM_TORTURE), 

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_INVASION_BRONZE),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_INVASION_SILVER),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_INVASION_GOLD),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_INVASION_GOLD_ABOVE80_HARD),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_INVASION_GOLD_ABOVE80_EXPERT),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_INVASION_GOLD_ABOVE80_TORTURE),

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_BASIC),        
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_WEREWOLF_BASIC),       
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_BONEDRAGON_BASIC),     
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_FIREDRAGON_BASIC),     
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_MUMMYKING_BASIC),      
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_STARDEVOURER_BASIC),   

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_ELITE),         
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_WEREWOLF_ELITE),       
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_BONEDRAGON_ELITE),     
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_FIREDRAGON_ELITE),     
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_MUMMYKING_ELITE),      
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_STARDEVOURER_ELITE),   

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_HELL),          
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_WEREWOLF_HELL),        
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_BONEDRAGON_HELL),      
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_FIREDRAGON_HELL),      
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_MUMMYKING_HELL),       
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_STARDEVOURER_HELL),    

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_HELL_EXPERT),   
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_WEREWOLF_HELL_EXPERT), 
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_BONEDRAGON_HELL_EXPERT),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_FIREDRAGON_HELL_EXPERT),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_MUMMYKING_HELL_EXPERT),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_STARDEVOURER_HELL_EXPERT),
        
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_HELL_TORTURE),   
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_WEREWOLF_HELL_TORTURE), 
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_BONEDRAGON_HELL_TORTURE),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_FIREDRAGON_HELL_TORTURE),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_MUMMYKING_HELL_TORTURE),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_BOSS_STARDEVOURER_HELL_TORTURE),

        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_1),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_10),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_50),
        new Achievement_t(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_100),

        new Achievement_t(Achievement.ACHIEVEMENT_LEVEL_20),
        new Achievement_t(Achievement.ACHIEVEMENT_LEVEL_100),

        new Achievement_t(Achievement.ACHIEVEMENT_BOUNTY_BOARD_1_EPIC),
        new Achievement_t(Achievement.ACHIEVEMENT_BOUNTY_BOARD_1_LEGENDARY),

        new Achievement_t(Achievement.ACHIEVEMENT_ATTACK_DAMAGE_10000),
        new Achievement_t(Achievement.ACHIEVEMENT_ATTACK_DAMAGE_100000),
        
        new Achievement_t(Achievement.ACHIEVEMENT_CHAOTIC_1CHAOSAFFIX),
        new Achievement_t(Achievement.ACHIEVEMENT_CHAOTIC_1_AFFIX_CHANGE_TO_ZERO),
        new Achievement_t(Achievement.ACHIEVEMENT_CHAOTIC_4_AFFIX_CHANGE_TO_ZERO),

        new Achievement_t(Achievement.ACHIEVEMENT_GOLD_MORE_THAN_1E),
        new Achievement_t(Achievement.ACHIEVEMENT_GAIN_1_LEGENDARY_ITEM),
        new Achievement_t(Achievement.ACHIEVEMENT_USE_1_ASCE_STONE),

        new Achievement_t(Achievement.ACHIEVEMENT_PET_1_ATTRIBUTE_S),
        new Achievement_t(Achievement.ACHIEVEMENT_PET_6_ATTRIBUTE_S),

        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_BERSERKER),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_BLOODWARRIOR),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_WARLORD),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_SPARTAN),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_SHARPSHOOTER),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_BEASTMASTER),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_VENOMANCER),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_ASSASSIN),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_ARCANESAGE),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_SPELLBLADE),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_WARLOCK),
        new Achievement_t(Achievement.ACHIEVEMENT_MAX_LEVEL_LICH),


    };

    /// <summary>
    /// Kept in fields so the callback registrations stay referenced while the component lives.
    /// </summary>
    protected Callback<UserStatsReceived_t> userStatsReceived;
    protected Callback<UserStatsStored_t> userStatsStored;
    protected Callback<UserAchievementStored_t> userAchievementStored;

    /// <summary>
    /// Resets the guard flag first, so a re-enable without Steam leaves the public methods inert.
    /// With Steam, it allocates the unlock flags, registers the three callbacks and clears
    /// statsValid so that Update requests a fresh load.
    /// </summary>
    private void OnEnable()
    {
        _IsSteamManaerInitialized = false;
        if (!SteamManager.Initialized) return;
        _IsSteamManaerInitialized = true;
        IsAchievementUnlock = new bool[87];

        gameID = new CGameID(SteamUtils.GetAppID());
        userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        userAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
        statsValid = false;
    }


    private void Update()
    {
        if (!SteamManager.Initialized)
            return;
        if (!statsValid)
        {
            // Example of the throttle: a request at unscaled time 3.0 sets the next allowed
            // request to 13.0. The first request goes out at once because _nextStatsRequest starts
            // at 0.
            if (Time.unscaledTime < _nextStatsRequest)
                return;
            _nextStatsRequest = Time.unscaledTime + 10.0f;
            SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
            return;
        }
        // Runs every frame once stats are valid; an achievement goes to SetAchievement only while
        // its local bAchieved is false.
        foreach (Achievement_t achievement in m_Achievements)
        {
            if (!achievement.bAchieved && ShouldUnlockAchievement(achievement))
            {
                UnlockAchievement(achievement);
            }
        }
        // Stores only when something changed and the store delay has passed; all seven counters
        // are pushed together, along with any achievements set since the last store.
        if (storeStats && (Time.unscaledTime >= _nextStatsStore))
        {
            SteamUserStats.SetStat("KILLCOUNT_ENEMY", totalEnemyKilled);
            SteamUserStats.SetStat("KILLCOUNT_BOSS", totalBossKilled);
            SteamUserStats.SetStat("DEATH_COUNT", totalDeath);
            SteamUserStats.SetStat("COMPLETE_ADV", totalAdvCom);
            SteamUserStats.SetStat("COMPLETE_QUESTCOUNT", totalQuestCnt);
            SteamUserStats.SetStat("POLISH_COUNT", totalPolishCnt);
            SteamUserStats.SetStat("REFINE_COUNT", totalRefineCnt);
            bool bSuccess = SteamUserStats.StoreStats();
            // A true result clears storeStats and waits 1 second before the next store. A false
            // result keeps storeStats set and retries after 10 seconds; for example, a failure at
            // 50.0 retries at 60.0.
            _nextStatsStore = Time.unscaledTime + (bSuccess ? 1.0f : 10.0f);
            storeStats = !bSuccess;
        }
    }

    /// <summary>
    /// Returns true only after SetAchievementUnlock has flagged this enum value.
    /// </summary>
    private bool ShouldUnlockAchievement(Achievement_t achievement)
    {
        return IsAchievementUnlock[(int)achievement.eAchievementID];
    }

    /// <summary>
    /// Marks the record achieved first so later frames skip it, then sets the achievement by its
    /// enum name. It also raises storeStats so the next store in Update commits the unlock.
    /// </summary>
    private void UnlockAchievement(Achievement_t achievement)
    {
        achievement.bAchieved = true;
        SteamUserStats.SetAchievement(achievement.eAchievementID.ToString());
        storeStats = true;
    }
    /// <summary>
    /// Handles the load result. For this app and an OK result, it marks stats valid, then replaces
    /// every record's bAchieved and all seven counters with Steam's values, so local counter
    /// changes made before this point are replaced.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
            return;

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                statsValid = true;
                foreach (Achievement_t achievement in m_Achievements)
                {
                    // On failure the out parameter still receives a value and only a warning is
                    // logged; the loop continues with the next achievement.
                    if (!SteamUserStats.GetAchievement(achievement.eAchievementID.ToString(), out achievement.bAchieved))
                    {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + achievement.eAchievementID.ToString() +
                                         "\nIs it registered in the Steam Partner site?");
                    }
                }
                SteamUserStats.GetStat("KILLCOUNT_ENEMY", out totalEnemyKilled);
                SteamUserStats.GetStat("KILLCOUNT_BOSS", out totalBossKilled);
                SteamUserStats.GetStat("DEATH_COUNT", out totalDeath);
                SteamUserStats.GetStat("COMPLETE_ADV", out totalAdvCom);
                SteamUserStats.GetStat("COMPLETE_QUESTCOUNT", out totalQuestCnt);
                SteamUserStats.GetStat("POLISH_COUNT", out totalPolishCnt);
                SteamUserStats.GetStat("REFINE_COUNT", out totalRefineCnt);
            }
        }
    }

    /// <summary>
    /// For this app, an OK result needs no action. InvalidParam, which the log describes as some
    /// values failing validation, triggers a reload through OnUserStatsReceived with a synthetic OK
    /// result. Any other result is only logged, and storeStats is not raised again here.
    /// </summary>
    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - some failed to validate");
                // The synthetic callback carries this app's ID and an OK result, so
                // OnUserStatsReceived passes both checks and re-reads achievements and counters
                // from Steam.
                UserStatsReceived_t callback = new UserStatsReceived_t
                {
                    m_eResult = EResult.k_EResultOK,
                    m_nGameID = (ulong)gameID
                };
                OnUserStatsReceived(callback);
            }
            else
            {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    /// <summary>
    /// Logs per-achievement store results for this app: an unlock when m_nMaxProgress is 0,
    /// otherwise the current and maximum progress.
    /// </summary>
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID)
        {
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    /// <summary>
    /// Set in OnEnable only when SteamManager is initialized; every public method returns early
    /// while it is false.
    /// </summary>
    private bool _IsSteamManaerInitialized = false;

    /// <summary>
    /// Each Increase method adds one to its counter and sets storeStats, and the value reaches
    /// Steam on a later Update. Nothing happens if OnEnable found Steam uninitialized.
    /// </summary>
    public void IncreaseEnemyKilled()
    {
        if (!_IsSteamManaerInitialized) return;
        totalEnemyKilled++;
        storeStats = true;
    }
    public void IncreaseBossKilled()
    {
        if (!_IsSteamManaerInitialized) return;
        totalBossKilled++;
        storeStats = true;
    }
    public void IncreaseDeath()
    {
        if (!_IsSteamManaerInitialized) return;
        totalDeath++;
        storeStats = true;
    }
    public void IncreaseAdvCom()
    {
        if (!_IsSteamManaerInitialized) return;
        totalAdvCom++;
        storeStats = true;
    }
    public void IncreaseQuestCnt()
    {
        if (!_IsSteamManaerInitialized) return;
        totalQuestCnt++;
        storeStats = true;
    }
    public void IncreasePolishCnt()
    {
        if (!_IsSteamManaerInitialized) return;
        totalPolishCnt++;
        storeStats = true;
    }
    public void IncreaseRefineCnt()
    {
        if (!_IsSteamManaerInitialized) return;
        totalRefineCnt++;
        storeStats = true;
    }

    /// <summary>
    /// Only records the request. A later Update unlocks the achievement once stats are valid, if
    /// the enum value is in m_Achievements and not already achieved.
    /// </summary>
    public void SetAchievementUnlock(Achievement achievement)
    {
        if (!_IsSteamManaerInitialized) return;
        IsAchievementUnlock[(int)achievement] = true;
    }
}
