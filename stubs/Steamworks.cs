// Stand-in for Steamworks.NET (SteamAPI, SteamUserStats, SteamUser, SteamUtils, callbacks) and its SteamManager sample
// script: a local client keeping stats and achievements in one file beside the saves (Application.persistentDataPath),
// read when the stats are requested and written when they are stored; callbacks are queued and delivered by RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

    public struct AppId_t { public uint m_AppId; public AppId_t(uint value) => m_AppId = value; }
    public struct CSteamID { public ulong m_SteamID; public CSteamID(ulong id) => m_SteamID = id; }
    public struct SteamAPICall_t { public ulong m_SteamAPICall; }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t nAppID) => m_GameID = nAppID.m_AppId;
        public static explicit operator ulong(CGameID that) => that.m_GameID;
    }

    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
    public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        private DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            var cb = new Callback<T> { m_Func = func };
            SteamAPI.Listen<T>(p => cb.m_Func(p));
            return cb;
        }
    }

    public static class SteamAPI
    {
        internal static bool s_Initialized;
        internal static AppId_t s_AppId;
        internal static readonly CSteamID s_User = new CSteamID(1);
        private static readonly Dictionary<Type, List<Delegate>> s_Listeners = new();
        private static readonly Queue<Action> s_Pending = new();

        /// <summary>Starts the local client; the app id comes from steam_appid.txt in the working folder, as in development.</summary>
        public static bool Init()
        {
            Shutdown();
            uint.TryParse(File.Exists("steam_appid.txt") ? File.ReadAllText("steam_appid.txt").Trim() : "0", out var id);
            s_AppId = new AppId_t(id);
            SteamUserStats.Reset();
            // Always reports success, even with no steam_appid.txt (app id 0); the real
            // SteamAPI.Init returns false when Steam is not running or no app id can be found.
            return s_Initialized = true;
        }

        public static void Shutdown()
        {
            s_Initialized = false;
            s_Listeners.Clear();
            s_Pending.Clear();
        }

        public static void RunCallbacks()
        {
            while (s_Initialized && s_Pending.Count > 0) s_Pending.Dequeue()();
        }

        internal static void Listen<T>(Action<T> listener)
        {
            if (!s_Listeners.TryGetValue(typeof(T), out var list)) s_Listeners[typeof(T)] = list = new List<Delegate>();
            list.Add(listener);
        }

        internal static void Post<T>(T data, Action before = null) => s_Pending.Enqueue(() =>
        {
            before?.Invoke();
            if (s_Listeners.TryGetValue(typeof(T), out var list))
                foreach (var d in list.ToArray()) ((Action<T>)d)(data);
        });
    }

    public static class SteamUser
    {
        /// <summary>
        /// Always the fixed id 1, which is also the only user whose stats RequestUserStats loads
        /// here; the real call gives the logged-in account's id.
        /// </summary>
        public static CSteamID GetSteamID() => SteamAPI.s_User;
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => SteamAPI.s_AppId;
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> s_Stats = new();
        private static readonly Dictionary<string, bool> s_Achievements = new();
        private static readonly List<string> s_NewlyAchieved = new();
        private static bool s_StatsLoaded;
        private static ulong GameID => (ulong)new CGameID(SteamAPI.s_AppId);

        private static string FilePath => Path.Combine(Application.persistentDataPath, "steam_userstats.txt");

        internal static void Reset()
        {
            s_Stats.Clear();
            s_Achievements.Clear();
            s_NewlyAchieved.Clear();
            s_StatsLoaded = false;
        }

        // One line a stat ("stat NAME VALUE") or achievement ("achievement NAME").
        private static void Load()
        {
            if (s_StatsLoaded || !File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var parts = line.Split(' ');
                if (parts[0] == "stat") s_Stats[parts[1]] = int.Parse(parts[2]);
                else s_Achievements[parts[1]] = true;
            }
        }

        private static void Save()
        {
            var lines = new List<string>();
            foreach (var stat in s_Stats) lines.Add($"stat {stat.Key} {stat.Value}");
            foreach (var achievement in s_Achievements) if (achievement.Value) lines.Add($"achievement {achievement.Key}");
            File.WriteAllLines(FilePath, lines);
        }

        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
        {
            if (!SteamAPI.s_Initialized) return default;
            SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK, m_steamIDUser = steamIDUser },
                () =>
                {
                    if (steamIDUser.m_SteamID != SteamAPI.s_User.m_SteamID) return;
                    Load();
                    s_StatsLoaded = true;
                });
            // Every request gets the same handle value 1; the real API returns a distinct handle
            // for each call.
            return new SteamAPICall_t { m_SteamAPICall = 1 };
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (!SteamAPI.s_Initialized || !s_StatsLoaded) return false;
            // An unknown stat name reads as 0 and returns true; the real GetStat returns false for
            // a stat not defined for the app, and SetStat, GetAchievement and SetAchievement here
            // likewise accept any name.
            s_Stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (!SteamAPI.s_Initialized || !s_StatsLoaded) return false;
            s_Stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!SteamAPI.s_Initialized || !s_StatsLoaded) return false;
            s_Achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.s_Initialized || !s_StatsLoaded) return false;
            if (!s_Achievements.TryGetValue(pchName, out var had) || !had) s_NewlyAchieved.Add(pchName);
            s_Achievements[pchName] = true;
            return true;
        }

        /// <summary>Stores the stats and reports UserStatsStored_t, then UserAchievementStored_t for each new unlock.</summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.s_Initialized || !s_StatsLoaded) return false;
            Save();
            SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
            foreach (var name in s_NewlyAchieved)
                SteamAPI.Post(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = name });
            s_NewlyAchieved.Clear();
            return true;
        }
    }
}

/// <summary>Keeps the Steam client alive: created on first use, initialises SteamAPI, and runs its callbacks every frame.</summary>
public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;
    private bool m_bInitialized;

    private static SteamManager Instance => s_instance ? s_instance : new GameObject("SteamManager").AddComponent<SteamManager>();
    public static bool Initialized => Instance.m_bInitialized;

    private void Awake()
    {
        if (s_instance) { Destroy(gameObject); return; }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        m_bInitialized = Steamworks.SteamAPI.Init();
    }

    private void Update()
    {
        if (m_bInitialized) Steamworks.SteamAPI.RunCallbacks();
    }

    private void OnDestroy()
    {
        if (s_instance != this) return;
        s_instance = null;
        if (m_bInitialized) Steamworks.SteamAPI.Shutdown();
    }
}
