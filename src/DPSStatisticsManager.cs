/*
 * Collects per-battle damage statistics for the player side. StartNewSession opens a fresh
 * BattleStatistics, and UpdateBattleTimer adds elapsed time while that session is active.
 * RecordDamage sorts each hit into dealt or taken totals per skill. EndCurrentSession stamps the
 * end time and pushes the session into a bounded history queue. The getters keep reading the
 * latest session even after it ends, and the DPS getters divide its totals by the accumulated
 * timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DPSStatisticsManager
{
    /// <summary>
    /// Number of finished sessions kept. AddToHistory drops the oldest until the queue fits, so a
    /// value of 0 or less leaves the history empty after each push.
    /// </summary>
    [Header("历史记录容量")]
    [SerializeField] private int maxHistoryCount = 10;
    
    // 当前活跃的战斗统计
    private BattleStatistics currentSession;
    /// <summary>
    /// Stays false until StartNewSession runs. While false, timer updates and damage records are
    /// ignored, but currentSession still holds the last session's data for the getters.
    /// </summary>
    private bool isSessionActive;
    private float battleTimer; // 战斗计时器
    
    // 历史战斗记录
    private Queue<BattleStatistics> historyStats = new Queue<BattleStatistics>();
    
    
    // 公开属性
    public bool IsSessionActive => isSessionActive;
    public float BattleTimer => battleTimer;

    #region GetFunc
    /// <summary>
    /// Returns the session's own dictionary, not a copy, so changes made by callers alter the live
    /// statistics. Only the no-session case builds a fresh empty dictionary.
    /// </summary>
    public Dictionary<int, BattleRecord> GetCurrentSkillDamage()
    {
        if (currentSession == null) return new Dictionary<int, BattleRecord>();
        return currentSession.SkillTotalDamage;
    }

    public Dictionary<int, BattleRecord> GetTakeSkillDamage()
    {
        if (currentSession == null) return new Dictionary<int, BattleRecord>();
        return currentSession.TakeSkillDamage;
    }
    
    public SuperNumber GetSkillTotalDamage(int skillId)
    {
        if(currentSession == null) return 0;
        if (!currentSession.SkillTotalDamage.ContainsKey(skillId)) return 0;
        return currentSession.SkillTotalDamage[skillId].SkillDamage;
    }

    public SuperNumber GetSkillTakeDamage(int skillId)
    {
        if(currentSession == null) return 0;
        if (!currentSession.TakeSkillDamage.ContainsKey(skillId)) return 0;
        return currentSession.TakeSkillDamage[skillId].SkillDamage;
    }
    
    /// <summary>
    /// Divides by the whole-battle timer, not the time since this skill first hit. For example, 600
    /// damage over a timer of 30 gives 20. A zero timer returns 0 instead of dividing.
    /// </summary>
    public SuperNumber GetSkillDps(int skillId)
    {
        if (currentSession == null || battleTimer == 0) return 0;
        if (!currentSession.SkillTotalDamage.ContainsKey(skillId)) return 0;
        return currentSession.SkillTotalDamage[skillId].SkillDamage / (double)battleTimer;
    }
    
    public SuperNumber GetCurTotalDamageDealt()
    {
        if (currentSession == null) return 0;
        return currentSession.TotalPlayerDamageDealt;
    }
    
    public SuperNumber GetCurTotalDamageTaken()
    {
        if (currentSession == null) return 0;
        return currentSession.TotalPlayerDamageTaken;
    }
    #endregion

    // 更新战斗计时器
    public void UpdateBattleTimer(float deltaTime)
    {
        // Adds whatever unit the caller passes, so every DPS value is damage per that unit.
        if (!isSessionActive) return;
        battleTimer += deltaTime;
    }
    
    // 开始新的战斗会话
    public void StartNewSession()
    {
        // Replaces the reference instead of clearing the old object, so a session already stored
        // in the history stays unchanged.
        currentSession = new BattleStatistics
        {
            StartTime = DateTime.Now,
            TotalPlayerDamageDealt = 0,
            TotalPlayerDamageTaken = 0,
            SkillTotalDamage = new Dictionary<int, BattleRecord>()
        };
        isSessionActive = true;
        battleTimer = 0f;
    }
    
    // 结束当前战斗会话
    public void EndCurrentSession()
    {
        // This guard stops a second call from adding the same session to the history twice.
        if (!isSessionActive) return;
            
        currentSession.EndTime = DateTime.Now;
        isSessionActive = false;
        AddToHistory(currentSession);
    }

    public void RecordDamage(BattleUnit source, BattleUnit target, Damage damage, SkillInstance skill)
    {
        // Hits without a skill are dropped and count toward neither the per-skill nor the overall
        // totals.
        if (!isSessionActive || skill == null) return;
        
        // The player, summons and pets all count as the player side. A hit from one side onto the
        // other is recorded, while player-on-player and enemy-on-enemy hits fall through both
        // branches.
        bool isSourcePlayer = (source.UnitType == BattleUnitType.Player || source.UnitType == BattleUnitType.PlayerSummon || source.UnitType == BattleUnitType.PlayerPet);
        bool isTargetPlayer = (target.UnitType == BattleUnitType.Player || target.UnitType == BattleUnitType.PlayerSummon || target.UnitType == BattleUnitType.PlayerPet);
        int skillId = skill.SkillID;

        if (isSourcePlayer && !isTargetPlayer)
        {
            // The first hit of a skill creates its record with zero damage, and the lines below
            // then add the hit itself.
            if (!currentSession.SkillTotalDamage.ContainsKey(skillId))
            {
                currentSession.SkillTotalDamage[skillId] = new BattleRecord(0, damage.DamageTypes, damage.ElementDamageTypes);
            }

            // Merging runs only when the stored list is shorter than the incoming array. For
            // example, a record holding two types skips an incoming two-type hit even if the types
            // differ.
            if (currentSession.SkillTotalDamage[skillId].DamageTypes.Count < damage.DamageTypes.Length)
            {
                for (int i = 0; i < damage.DamageTypes.Length; i++)
                {
                    if(!(currentSession.SkillTotalDamage[skillId].DamageTypes.Contains(damage.DamageTypes[i])))
                        currentSession.SkillTotalDamage[skillId].DamageTypes.Add(damage.DamageTypes[i]);
                }
            }

            if (currentSession.SkillTotalDamage[skillId].ElementTypes.Count < damage.ElementDamageTypes.Count)
            {
                foreach (var elementDmg in damage.ElementDamageTypes)
                {
                    if(!(currentSession.SkillTotalDamage[skillId].ElementTypes.Contains(elementDmg)))
                        currentSession.SkillTotalDamage[skillId].ElementTypes.Add(elementDmg);
                }
            }
            
            // The per-skill sum and the overall dealt sum both grow by the same value here.
            currentSession.SkillTotalDamage[skillId].SkillDamage += damage.DamageValue;
            currentSession.SkillTotalDamage[skillId].HitCnt += 1;
            if (damage.IsCritical) currentSession.SkillTotalDamage[skillId].CrtCnt += 1;
            currentSession.TotalPlayerDamageDealt += damage.DamageValue;
        }
        else if (!isSourcePlayer && isTargetPlayer)
        {
            // Mirrors the dealt branch, keyed by the attacking skill's id in TakeSkillDamage, so
            // enemy skills sharing an id add into one record.
            if (!currentSession.TakeSkillDamage.ContainsKey(skillId))
            {
                currentSession.TakeSkillDamage[skillId] = new BattleRecord(0, damage.DamageTypes, damage.ElementDamageTypes);
            }

            if (currentSession.TakeSkillDamage[skillId].DamageTypes.Count < damage.DamageTypes.Length)
            {
                for (int i = 0; i < damage.DamageTypes.Length; i++)
                {
                    if(!(currentSession.TakeSkillDamage[skillId].DamageTypes.Contains(damage.DamageTypes[i])))
                        currentSession.TakeSkillDamage[skillId].DamageTypes.Add(damage.DamageTypes[i]);
                }
            }

            if (currentSession.TakeSkillDamage[skillId].ElementTypes.Count < damage.ElementDamageTypes.Count)
            {
                foreach (var elementDmg in damage.ElementDamageTypes)
                {
                    if(!(currentSession.TakeSkillDamage[skillId].ElementTypes.Contains(elementDmg)))
                        currentSession.TakeSkillDamage[skillId].ElementTypes.Add(elementDmg);
                }
            }
            
            currentSession.TakeSkillDamage[skillId].SkillDamage += damage.DamageValue;
            currentSession.TakeSkillDamage[skillId].HitCnt += 1;
            if (damage.IsCritical) currentSession.TakeSkillDamage[skillId].CrtCnt += 1;
            currentSession.TotalPlayerDamageTaken += damage.DamageValue;
        }
    }

    // 获取玩家承伤DPS
    public SuperNumber GetPlayerReceivedDPS()
    {
        if (currentSession == null || battleTimer == 0) return 0;
        return currentSession.TotalPlayerDamageTaken / (double)battleTimer;
    }

    // 获取玩家输出DPS
    public SuperNumber GetPlayerDealtDPS()
    {
        if (currentSession == null || battleTimer == 0) return 0;
        return currentSession.TotalPlayerDamageDealt/ (double)battleTimer;
    }
    
    // 获取历史记录
    public List<BattleStatistics> GetHistoryStats()
    {
        // Copies the queue into a new list, oldest first, so callers cannot change the history's
        // order or count through it. The BattleStatistics objects themselves are shared.
        return new List<BattleStatistics>(historyStats);
    }
    
    // 添加到历史记录，并确保不超过最大容量
    private void AddToHistory(BattleStatistics stats)
    {
        // With a capacity of 10, the eleventh finished session raises the count to 11, and one
        // Dequeue removes the earliest.
        historyStats.Enqueue(stats);
            
        // 当超出最大容量时，移除最旧的记录
        while (historyStats.Count > maxHistoryCount)
        {
            historyStats.Dequeue();
        }
    }
}
