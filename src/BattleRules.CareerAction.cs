/*
 * Holds the state of one action as public fields: a primary unit, an attack and defense pair for
 * each unit, sets of units, flags, counters and a paid cost.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// The dictionary and sets are readonly, so their references stay fixed while their contents
/// change; adding a unit twice to a set leaves it unchanged.
/// </summary>
public sealed class CareerTalentAction{public BattleUnit Primary;public readonly Dictionary<BattleUnit,(SuperNumber Attack,SuperNumber Defense)> Bases=new Dictionary<BattleUnit,(SuperNumber Attack,SuperNumber Defense)>();public readonly HashSet<BattleUnit> Reacted=new HashSet<BattleUnit>();public readonly HashSet<BattleUnit> CommandHits=new HashSet<BattleUnit>();public bool CrossClass;public bool Completed;public bool PrimaryHit;public bool PrimaryBroken;public bool Burst;public bool Generated;public bool Third;public bool GuardBonus;public bool Swept;public bool TurretCommand;public bool SettledPrimaryHit;public bool HadBreathBeforeNormalHit;public bool Second;public int BreathSpent;public int ThirdSpent;public int ReactionCount;public int EnergyBeforeHit;public SkillCost Paid;}
