/*
 * An asset for one unit: its id, name, prefab, stats, attack and cast skill ids, attack and cast
 * delays, targeting rule and ticket item.
 */
using UnityEngine;

public class UnitConfigSO : ScriptableObject
{
    public int UnitID;
    public string UnitName;
    public GameObject UnitPrefab;
    public UnitStatsConfig Stats;

    public int[] BaseAttackIds;
    public int[] CastSkillIds;

    public float AttackDelay;
    public float CastDelay;

    public PickTargetType PickTargetType;
    public ItemConfigSO TicketItem;
}
