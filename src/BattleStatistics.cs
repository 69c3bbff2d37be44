/*
 * Holds the damage totals of one battle: start and end times, the player side's overall damage
 * dealt and taken, and two per-skill-id maps of BattleRecord. Each record sums a skill's damage
 * with hit and critical counts.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One battle's damage figures, per skill id, dealt and taken by the player's side.
/// </summary>
public class BattleStatistics
{
    public DateTime StartTime;
    public DateTime EndTime;
    public SuperNumber TotalPlayerDamageDealt;
    public SuperNumber TotalPlayerDamageTaken;
    public Dictionary<int, BattleRecord> SkillTotalDamage = new Dictionary<int, BattleRecord>();
    public Dictionary<int, BattleRecord> TakeSkillDamage = new Dictionary<int, BattleRecord>();
}

public class BattleRecord
{
    public SuperNumber SkillDamage;
    public int HitCnt;
    public int CrtCnt;
    public List<DamageType> DamageTypes;
    public HashSet<ElementDamageType> ElementTypes;

    public BattleRecord(SuperNumber skillDamage, DamageType[] damageTypes, HashSet<ElementDamageType> elementTypes)
    {
        SkillDamage = skillDamage;
        // The list and set are built from the arguments, so later changes to the caller's array or
        // set leave the record unchanged; HitCnt and CrtCnt start at 0.
        DamageTypes = new List<DamageType>(damageTypes);
        ElementTypes = new HashSet<ElementDamageType>(elementTypes);
    }
}
