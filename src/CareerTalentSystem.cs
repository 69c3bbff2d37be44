/*
 * Keeps the player's career-talent combat state and turns it into stat-condition lists that are
 * priced through the player's condition modifiers. That state covers rhythm, breath and energy
 * stacks with deadlines, a monk combo stage, a causality mark on one enemy, an armor plate and
 * turret commands. Per cast, a CareerTalentAction stored on the SkillInstance carries flags
 * between the hooks so that each primary-hit effect runs once. Begin creates it, Complete and
 * PrepareDamage create it when it is missing, and CaptureBase, AfterDamage and AfterEffects read
 * and set it. Defend, Dodge, Block and ShieldAbsorbed handle hits against the player. Deadlines
 * are compared with Time.time, Tick expires stacks and mirrors them onto display buffs, and Reset
 * clears everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using System.Runtime.CompilerServices;
public class CareerTalentSystem : AbstractSystem {
 /// <summary>
 /// Buff ids passed to SyncDisplay so that stacks, the plate and the mark appear as buffs on units.
 /// </summary>
 const int RhythmDisplay=267,BreathDisplay=268,EnergyDisplay=269,MarkDisplay=270,PlateDisplay=271;
 /// <summary>
 /// Stack counts and their Time.time deadlines. Once a deadline passes, Tick zeroes the count. Caps
 /// are enforced by AddRhythm (3), AddBreath (3 or 4) and AddEnergy (6 or 8).
 /// </summary>
 public int Rhythm,Breath,Energy; public float RhythmUntil,BreathUntil,EnergyUntil;
 /// <summary>
 /// Private deadlines. A value of 0 means inactive, because Time.time is never below 0. Several of
 /// them are one-shot windows that are set back to 0 when consumed in PrepareDamage.
 /// </summary>
 float breathReady,followUntil,guardUntil,blockUntil,dodgeUntil,borrowUntil,stableUntil,protectUntil,emergencyUntil,regenUntil,plateUntil,plateStrikeUntil;
 /// <summary>
 /// stage holds the combo position as current%3, so it is 0, 1 or 2. markingHit is the base damage
 /// of the hit that placed the mark. plate is the current absorb pool and plateCap is its ceiling.
 /// absorbedForStrike builds up absorbed damage toward the plate-strike threshold.
 /// </summary>
 int stage; float comboUntil,markStarted,markReady,commandUntil; BattleUnit comboTarget,markTarget,commandTarget; SuperNumber markingHit,plate,plateCap,absorbedForStrike; bool markReturned,skipNextOpening,recoveredAmmo; int commandCount;
 /// <summary>
 /// Yields every modifier of the given attribute registered under any listed condition, and skips
 /// conditions that have no entry. Distinct keeps a condition that appears twice from being counted
 /// twice. The source defaults to the player's stats.
 /// </summary>
 IEnumerable<StatsModifier> ConditionModifiers(StatsType attribute,IEnumerable<StatsConditionType> conditions,PlayerStats source=null){source??=Player.PlayerStats;foreach(var c in conditions.Distinct()) if(source.ConditionStatsDict.TryGetValue(c,out var list)) foreach(var m in list) if(m.AttributeType==attribute)yield return m;}
 (float add,float multiply,float more)ConditionFactors(StatsType attribute,IEnumerable<StatsConditionType> conditions,PlayerStats source=null,int layers=1){float add=0,multiply=1,more=1;foreach(var source0 in ConditionModifiers(attribute,conditions,source)){var m=layers==1?source0:new(source0){Layer=source0.Layer*layers};m.AddValue(ref add);m.AddMultiValue(ref multiply,ref more);}return(add,Mathf.Max(0,multiply),Mathf.Max(0,more));}
 /// <summary>
 /// Computes (basis + add) × multiply × more. Each modifier's Layer is first scaled by layers on a
 /// copy, so a count of stacks scales its strength. With no matching modifiers, the factors are 0,
 /// 1 and 1 and the basis comes back unchanged. Multiplicative factors are clamped at 0, so the
 /// result never flips sign from them.
 /// </summary>
 float ConditionValue(StatsType attribute,float basis,IEnumerable<StatsConditionType> conditions,PlayerStats source=null,int layers=1){var f=ConditionFactors(attribute,conditions,source,layers);return (basis+f.add)*f.multiply*f.more;}
 /// <summary>
 /// Integer form of ConditionValue, computed in decimal and clamped to the int range before
 /// rounding. Math.Round rounds halves to even. Example: basis 100, add 0, multiply 0.8, more 1
 /// gives 80.
 /// </summary>
 int ConditionIntValue(StatsType attribute,int basis,IEnumerable<StatsConditionType> conditions){var f=ConditionFactors(attribute,conditions);decimal v=((decimal)basis+(decimal)f.add)*(decimal)f.multiply*(decimal)f.more;return(int)Math.Round(Math.Min(int.MaxValue,Math.Max(int.MinValue,v)));}
 /// <summary>
 /// Conditions that come from ongoing state rather than from a specific hit. Breath counts only
 /// while MonkStyle holds. The own mark counts for 6 seconds after markStarted while its target
 /// lives.
 /// </summary>
 List<StatsConditionType> StateConditions(){var r=new List<StatsConditionType>();if(Rhythm>0&&Time.time<RhythmUntil)r.Add(StatsConditionType.RhythmActive);if(MonkStyle&&Breath>0&&Time.time<BreathUntil)r.Add(StatsConditionType.BreathActive);if(CurrentlyBalanced)r.Add(StatsConditionType.BalancedAttributes);if(markTarget!=null&&markTarget.IsAlive&&Time.time<markStarted+6)r.Add(StatsConditionType.OwnCausalityMark);if(Time.time<stableUntil)r.Add(StatsConditionType.ComboSteady);if(plate>0&&Time.time<plateUntil)r.Add(StatsConditionType.HasArmorPlate);if(Time.time<regenUntil)r.Add(StatsConditionType.PlateRecharge);return r;}
 /// <summary>
 /// Returns an empty list unless the skill is an original, damaging active skill. With upcoming
 /// set, the cross-category test uses the previous cast's category, because no CareerAction exists
 /// before Begin. Otherwise it prefers the value captured in Begin. Category 1 means non-physical.
 /// </summary>
 List<StatsConditionType> ActiveConditions(SkillInstance skill,bool upcoming=false){var r=new List<StatsConditionType>();if(!Original(skill)||skill.SkillType!=SkillType.ActiveSkill)return r;if(!Damaging(skill))return r;if(CurrentlyBalanced)r.Add(StatsConditionType.BalancedActiveSkill);r.Add(StatsConditionType.DamagingActiveSkill);if(Dual&&Single(skill))r.Add(StatsConditionType.ActiveSingleDualWield);if(MonkStyle)r.Add(StatsConditionType.MonkDamagingActiveSkill);if(upcoming?NextCastCrossesCategory(skill):Cross(skill))r.Add(StatsConditionType.CrossCategoryActive);if(Category(skill)==1)r.Add(StatsConditionType.MagicDamagingActive);return r;}
 /// <summary>
 /// SpearVsArmorBreak also holds when the primary was broken at its first hit (PrimaryBroken), even
 /// if the break has since ended. ComboFirstAttack uses NextStage, so it describes the hit about to
 /// land.
 /// </summary>
 List<StatsConditionType> AttackConditions(SkillInstance skill,BattleUnit target){var r=new List<StatsConditionType>();if(!Original(skill))return r;r.Add(StatsConditionType.OriginalAttack);if(Rhythm>0&&Time.time<RhythmUntil)r.Add(StatsConditionType.RhythmActive);if(CurrentlyBalanced)r.Add(StatsConditionType.BalancedAttributes);if(Exposed(target))r.Add(StatsConditionType.OriginalVsExposed);if(Spear&&(Broken(target)||skill.CareerAction?.Primary==target&&skill.CareerAction.PrimaryBroken))r.Add(StatsConditionType.SpearVsArmorBreak);if(AllStatusCount(target)>=2)r.Add(StatsConditionType.OriginalVsMultipleStatuses);if(AnyStatus(target))r.Add(StatsConditionType.OriginalVsAnyStatus);if(MonkStyle){if(skill.CareerAction?.BreathSpent>0)r.Add(StatsConditionType.BreathSpentCast);if(Breath>0&&Time.time<BreathUntil)r.Add(StatsConditionType.BreathActive);}if(skill.SkillType==SkillType.NormalAttack){r.Add(StatsConditionType.OriginalNormalAttack);if(Spear)r.Add(StatsConditionType.OriginalSpearNormalAttack);if(Swords)r.Add(StatsConditionType.OriginalDualSwordNormalAttack);if(MonkStyle){r.Add(StatsConditionType.OriginalMonkNormalAttack);if(NextStage(target)==1)r.Add(StatsConditionType.ComboFirstAttack);}if(AnyStatus(target)&&Category(skill)==0)r.Add(StatsConditionType.PhysicalNormalVsAilment);}return r;}
 /// <summary>
 /// Adds or removes the dual-sword and monk-style conditions on the battle stats to match the
 /// current equipment, so it has to run again after gear changes.
 /// </summary>
 public void RefreshEquipmentConditions(){foreach(var c in new[]{(StatsConditionType.DualSwords,Swords),(StatsConditionType.MonkCombatStyle,MonkStyle)})if(c.Item2)Battle.AddConditionStats(c.Item1);else Battle.RemoveConditionStats(c.Item1);}
 /// <summary>
 /// The basis of 1 means the skill's cost is unchanged when no modifier applies.
 /// </summary>
 public float CostMultiplier(SkillInstance skill,bool upcoming=false)=>ConditionValue(StatsType.ManaCost_Percent,1,ActiveConditions(skill,upcoming));
 public float CooldownMultiplier(SkillInstance skill,bool upcoming=false)=>ConditionValue(StatsType.BaseCooldown_Percent,1,ActiveConditions(skill,upcoming));
 /// <summary>
 /// Tick(false) expires stacks first without triggering an auto supply. Player units use state
 /// conditions, plus the combo second stage for normal attacks or the current skill's active
 /// conditions for skills. Turrets get SuppliedTurret while their supply boost lasts. The basis is
 /// 0, so the result is a rounded percentage bonus.
 /// </summary>
 public int SpeedBonus(BattleUnit unit,bool normal){Tick(false);var c=new List<StatsConditionType>();if(Battle.IsPlayerCharacterUnit(unit)){c=StateConditions();if(normal&&MonkStyle&&unit.Target!=null&&NextStage(unit.Target)==2)c.Add(StatsConditionType.ComboSecondStage);if(!normal)c.AddRange(ActiveConditions(unit.CurSkillAtk));}if(IsTurret(unit)){c.Add(StatsConditionType.FriendlyTurret);if(turretBoost.TryGetValue(unit,out var until)&&Time.time<until)c.Add(StatsConditionType.SuppliedTurret);}return Mathf.RoundToInt(ConditionValue(normal?StatsType.NormalAtkSpeed_Percent:StatsType.ActiveSkillPriority_Percent,0,c));}
 /// <summary>
 /// Applies this attack's accuracy modifiers directly onto the stats object passed in.
 /// </summary>
 public void TempStats(UnitStats stats,SkillInstance skill,BattleUnit target){foreach(var m in ConditionModifiers(StatsType.Accuracy,AttackConditions(skill,target)))stats.ApplyStatsModifier(m);}
 /// <summary>
 /// Only player-character casters scale the target's armor. Every other caster gets the armor value
 /// back unchanged.
 /// </summary>
 public int ArmorForHit(int armor,BattleUnit caster,BattleUnit target,SkillInstance skill)=>Battle.IsPlayerCharacterUnit(caster)?ConditionIntValue(StatsType.TargetArmor_Percent,armor,AttackConditions(skill,target)):armor;
 /// <summary>
 /// The exposed-target condition applies only with dual swords, and exposed means armor-broken or
 /// bleeding. Otherwise the list is empty and the multiplier is 1.
 /// </summary>
 public float SweepDamageMultiplier(BattleUnit target)=>ConditionValue(StatsType.SweepDmg_Percent,1,Swords&&Exposed(target)?new[]{StatsConditionType.DualSwordSweepExposed}:Array.Empty<StatsConditionType>());
 public float ShieldRecoverySpeed(BattleUnit unit)=>Battle.IsPlayerCharacterUnit(unit)?ConditionValue(StatsType.ShieldRegenSpeedUp_Percent,0,StateConditions()):0;
 /// <summary>
 /// Scales damage only for player casters whose damage contains the Fire element. Every other case
 /// returns exactly 1.
 /// </summary>
 public float FireBonus(BattleUnit caster,Damage damage)=>Battle.IsPlayerCharacterUnit(caster)&&damage.ElementDamageTypes.Contains(ElementDamageType.Fire)?ConditionValue(StatsType.FireDmg_Percent,1,StateConditions()):1;
 /// <summary>
 /// Only the listed ailment buffs get the extended-duration condition. Other buffs pass an empty
 /// list, which yields exactly 1.
 /// </summary>
 public float DurationMultiplier(int buff)=>ConditionValue(StatsType.ConsistentDuration_Percent,1,buff==BuffDB.Ignite||buff==BuffDB.PoisonBuff||buff==BuffDB.FreezeBuff||buff==BuffDB.StickyBuff||buff==BuffDB.TempleHolyBarrierSlow?new[]{StatsConditionType.ExtendedAilment}:Array.Empty<StatsConditionType>());
 public int EquipmentBonus(Equipment equipment,StatsEntry entry)
 {
  // Only the equipment's primary stats entry gets a bonus.
  if(entry!=equipment.PrimaryStats) return 0;
  var conditions=new List<StatsConditionType>{StatsConditionType.FixedEquipmentPrimary};
  // Example: an entry with Strength and Intelligence modifiers has 2 distinct primary attributes,
  // so the multi-primary condition is added.
  if(entry.StatsModifiers.Where(m=>m.AttributeType is StatsType.Strength or StatsType.Dexterity or StatsType.Intelligence).Select(m=>m.AttributeType).Distinct().Count()>=2)conditions.Add(StatsConditionType.MultiPrimaryEquipment);
  return Mathf.RoundToInt(ConditionValue(StatsType.EquipmentPrimaryStats_Percent,0,conditions));
 }
 /// <summary>
 /// Requires an active, damaging skill, balanced stats and node O(10). The skill itself must also
 /// sit in a SkillStone slot of the skill-equip inventory, matched by reference.
 /// </summary>
 public int SkillLevelBonus(SkillInstance skill,UnitStats stats){if(skill.SkillType!=SkillType.ActiveSkill||!Balanced(stats)||!O(10)||!Damaging(skill))return 0;if(!GetSystem<ItemManageSystem>().GetInventory(InventoryType.SkillEquip).Slots.Any(slot=>slot.Item is SkillStone s&&s.skill==skill))return 0;return Mathf.RoundToInt(ConditionValue(StatsType.AllSkillLevel,0,new[]{StatsConditionType.BalancedEquippedActive}));}
 /// <summary>
 /// The command condition is added only when the turret's target is the unit most recently
 /// commanded.
 /// </summary>
 public int TurretAccuracy(BattleUnit caster,BattleUnit target,int value){if(!IsTurret(caster))return value;var c=new List<StatsConditionType>{StatsConditionType.FriendlyTurret};if(target==commandTarget)c.Add(StatsConditionType.TurretCommandTarget);return ConditionIntValue(StatsType.Accuracy,value,c);}
 PlayerModel Player=>GetModel<PlayerModel>();BattleManageSystem Battle=>GetSystem<BattleManageSystem>();SkillSystem Skills=>GetSystem<SkillSystem>();BuffSystem Buffs=>GetSystem<BuffSystem>();
 protected override void OnInit() { }
 /// <summary>
 /// Reads the current save slot. The unsigned cast rejects both negative and too-large indexes in
 /// one comparison. A node counts as unlocked if either of the two talent trees has it, and any
 /// missing save data gives false.
 /// </summary>
 public bool Has(int id){var s=GetModel<GameCoreModel>().GameSaveData?.HeroSaveDatas;int v=Player.SelectSaveIdx;return s!=null&&(uint)v<(uint)s.Length&&((s[v]?.LevelOneCareerTalentTree?.IsNodeUnlocked(id)==true)||(s[v]?.LevelTwoCareerTalentTree?.IsNodeUnlocked(id)==true));}
 /// <summary>
 /// Each helper checks whether the node at its base id plus n is unlocked. The default n of 0
 /// checks the base node.
 /// </summary>
 bool D(int n=0)=>Has(2103+n);bool G(int n=0)=>Has(2120+n);bool F(int n=0)=>Has(2131+n);bool M(int n=0)=>Has(2142+n);bool W(int n=0)=>Has(2159+n);bool A(int n=0)=>Has(2170+n);bool P(int n=0)=>Has(2181+n);bool L(int n=0)=>Has(2198+n);bool O(int n=0)=>Has(2209+n);bool E(int n=0)=>Has(2220+n);bool C(int n=0)=>Has(2237+n);bool T(int n=0)=>Has(2248+n);
 /// <summary>
 /// Checking also consumes: a true result starts a new cooldown for the key. Example: Ready("x",3)
 /// at t=10 returns true and stores 13, at t=12 returns false, and at t=13 returns true again.
 /// </summary>
 bool Ready(string key,float delay){if(cooldowns.TryGetValue(key,out var until)&&Time.time<until)return false;cooldowns[key]=Time.time+delay;return true;}
 /// <summary>
 /// Returns every stack, deadline, target, per-unit dictionary and cooldown to the starting state.
 /// previousCategory is set to -1 so the next cast cannot count as crossing categories.
 /// </summary>
 public void Reset(){Rhythm=Breath=Energy=stage=commandCount=0;previousCategory=-1;RhythmUntil=BreathUntil=EnergyUntil=breathReady=followUntil=guardUntil=blockUntil=dodgeUntil=borrowUntil=0f;stableUntil=protectUntil=emergencyUntil=regenUntil=plateUntil=plateStrikeUntil=comboUntil=markStarted=markReady=commandUntil=0f;comboTarget=markTarget=commandTarget=null;markingHit=plate=plateCap=absorbedForStrike=0;markReturned=recoveredAmmo=false;cooldowns.Clear();reactionReady.Clear();turretBoost.Clear();weakUntil.Clear();weakness.Clear();displays.Clear();emergencyReduction=1;skipNextOpening=false;}
 /// <summary>
 /// Zeroes expired stacks, clears the mark after 6 seconds or when its target dies, then works on
 /// the player unit. With E unlocked, C locked, no turrets or T locked, and 3 or more energy, it
 /// spends energy on a supply. The plate display shows a single layer whenever any plate remains.
 /// </summary>
 public void Tick(bool autoSupply=true){if(Time.time>=RhythmUntil)Rhythm=0;if(Time.time>=BreathUntil)Breath=0;if(Time.time>=EnergyUntil)Energy=0;if(Time.time>=plateUntil)plate=0;if(markTarget!=null&&(!markTarget.IsAlive||Time.time>=markStarted+6))ClearMark();var a=GetModel<BattleStatsModel>().PlayerUnits?.FirstOrDefault(u=>u!=null&&u.UnitType==BattleUnitType.Player);if(a!=null){if(autoSupply&&E()&&Energy>=3&&!C()&&(!T()||Turrets().Length==0))Supply(a,false,true);SyncDisplay(a,RhythmDisplay,Rhythm,RhythmUntil);SyncDisplay(a,BreathDisplay,Breath,BreathUntil);SyncDisplay(a,EnergyDisplay,Energy,EnergyUntil);SyncDisplay(a,PlateDisplay,plate>0?1:0,plateUntil);if(markTarget!=null)SyncDisplay(markTarget,MarkDisplay,1,markStarted+6);}}
 /// <summary>
 /// MonkStyle requires no chest armor together with either no weapon or a flail, or a staff once
 /// A() is unlocked.
 /// </summary>
 bool Weapon(StatsConditionType c)=>GetSystem<ItemManageSystem>().GetPlayerWeaponConditions().Contains(c);bool Spear=>Weapon(StatsConditionType.EquipSpear);bool Dual=>Weapon(StatsConditionType.DualWield);bool NoChest=>GetSystem<ItemManageSystem>().HasNoChestArmor();public bool MonkStyle=>NoChest&&(Weapon(StatsConditionType.NoWeapon)||Weapon(StatsConditionType.EquipFlail)||A()&&Weapon(StatsConditionType.EquipStaff));
 /// <summary>
 /// Requires dual wielding with swords in both of the first two equipment slots.
 /// </summary>
 bool Swords{get{var s=GetSystem<ItemManageSystem>().GetInventory(InventoryType.Equipment).Slots;return Dual&&(s[0].Item as Equipment)?.EquipmentType==EquipmentType.Weapon_Sword&&(s[1].Item as Equipment)?.EquipmentType==EquipmentType.Weapon_Sword;}}
 /// <summary>
 /// Original excludes auto-released casts, duelist follow-ups, Consistent-tagged skills and
 /// anything that is neither a normal attack nor an active skill.
 /// </summary>
 public bool Original(SkillInstance s)=>s!=null&&!s.IsAutoRelease&&!s.DuelistFollowUp&&(s.SkillType==SkillType.NormalAttack||s.SkillType==SkillType.ActiveSkill)&&!Skills.GetSkillConfig(s.SkillID).Tags.Contains(SkillTag.Consistent);
 /// <summary>
 /// Because &amp;&amp; binds tighter than ||, the skill counts as damaging if any prefab effect
 /// deals direct damage. Failing that, it counts if it is tagged Physical or Magical without a
 /// Summon or Buff tag.
 /// </summary>
 bool Damaging(SkillInstance s){var c=Skills.GetSkillConfig(s.SkillID);var e=c.EffectPrefab;return e!=null&&e.GetComponentsInChildren<SkillEffectView>(true).SelectMany(v=>v.Effects).Any(fx=>fx!=null&&fx.DealsDirectDamage)||(c.Tags.Contains(SkillTag.Physical)||c.Tags.Contains(SkillTag.Magical))&&!c.Tags.Contains(SkillTag.Summon)&&!c.Tags.Contains(SkillTag.Buff);}
 bool Single(SkillInstance s)=>s.SkillType==SkillType.ActiveSkill&&Damaging(s)&&Skills.GetSkillConfig(s.SkillID).TargetCountType==TargetCountType.Single&&!Skills.GetSkillConfig(s.SkillID).Tags.Contains(SkillTag.AreaOfEffect);
 bool ActiveAttack(SkillInstance s)=>Original(s)&&s.SkillType==SkillType.ActiveSkill&&Damaging(s);
 /// <summary>
 /// Returns 0 for physical and 1 for anything else. It prefers the first damage effect's types and
 /// falls back to the Physical tag when the prefab has none.
 /// </summary>
 int Category(SkillInstance s){var c=Skills.GetSkillConfig(s.SkillID);var e=c.EffectPrefab;var d=e==null?null:e.GetComponentsInChildren<SkillEffectView>(true).SelectMany(v=>v.Effects).OfType<DealDmgEffect>().FirstOrDefault();if(d==null)return c.Tags.Contains(SkillTag.Physical)?0:1;return d.DamageTypes.Contains(DamageType.Physical)?0:1;}
 /// <summary>
 /// Always false before any damaging active has completed, since previousCategory starts at -1.
 /// </summary>
 bool NextCastCrossesCategory(SkillInstance s)=>previousCategory>=0&&Category(s)!=previousCategory;
 /// <summary>
 /// Prefers the value frozen in Begin, because Complete may already have moved previousCategory to
 /// this skill's category.
 /// </summary>
 bool Cross(SkillInstance s)=>s.CareerAction?.CrossClass??NextCastCrossesCategory(s);
 /// <summary>
 /// StatusCount counts ignite, poison and frozen, plus one for any slow. AllStatusCount adds armor
 /// break and five more debuffs. Example: Ignite with both Freeze and Sticky gives a StatusCount of
 /// 2, because the slows count once.
 /// </summary>
 bool Broken(BattleUnit t)=>t!=null&&t.UnitBuffs.HasArmorBreak();bool Exposed(BattleUnit t)=>Broken(t)||t!=null&&t.UnitBuffs.HasBuff(BuffDB.BleedBuff);int StatusCount(BattleUnit t)=>t==null?0:new[]{BuffDB.Ignite,BuffDB.PoisonBuff,BuffDB.FrozenBuff}.Count(t.UnitBuffs.HasBuff)+(Slowed(t)?1:0);bool Slowed(BattleUnit t)=>t.UnitBuffs.HasBuff(BuffDB.FreezeBuff)||t.UnitBuffs.HasBuff(BuffDB.StickyBuff)||t.UnitBuffs.HasBuff(BuffDB.TempleHolyBarrierSlow);bool AnyStatus(BattleUnit t)=>AllStatusCount(t)>0;int AllStatusCount(BattleUnit t)=>t==null?0:StatusCount(t)+(Broken(t)?1:0)+new[]{BuffDB.BleedBuff,BuffDB.StunBuff,BuffDB.ThunderBuff,BuffDB.DarkBuff,BuffDB.PlagueBuff}.Count(t.UnitBuffs.HasBuff);
 /// <summary>
 /// Caps at 3 and refreshes the deadline to 8 seconds, or 12 with D(11), even when the count is
 /// already full.
 /// </summary>
 void AddRhythm(int count){Rhythm=Mathf.Min(3,Rhythm+count);RhythmUntil=Time.time+8+(D(11)?4:0);}
 /// <summary>
 /// Gains within 0.75 seconds of the previous gain are dropped. A borrow adds one extra stack only
 /// if the result stays below the cap, and it is consumed in doing so. Example: Breath 1, count 1,
 /// cap 3 gives 2 &lt; 3, so count becomes 2 and Breath 3.
 /// </summary>
 void AddBreath(int count,bool useBorrow=false){if(Time.time<breathReady)return;int max=M(15)?4:3;if(useBorrow&&Time.time<borrowUntil&&Breath+count<max){count++;borrowUntil=0;}breathReady=Time.time+.75f;Breath=Mathf.Min(max,Breath+count);BreathUntil=Time.time+10+(M(5)?4:0)+(A(3)?4:0);}
 /// <summary>
 /// Expired energy restarts from 0 rather than adding to stale stacks. The cap is 6, or 8 with
 /// E(5), and the lifetime is 16 seconds, or 22 with E(3).
 /// </summary>
 void AddEnergy(int count){Energy=Mathf.Min(E(5)?8:6,(Time.time<EnergyUntil?Energy:0)+count);EnergyUntil=Time.time+16+(E(3)?6:0);}
 /// <summary>
 /// Freezes the primary target and the cross-category result before Complete updates
 /// previousCategory. A damaging monk active with node M(0) and at least 3 breath spends exactly 3
 /// and records it for the damage bonuses.
 /// </summary>
 public void Begin(BattleUnit caster,SkillInstance s){if(!Battle.IsPlayerCharacterUnit(caster)||!Original(s))return;Tick(false);s.CareerAction=new CareerTalentAction{Primary=caster.Target,CrossClass=NextCastCrossesCategory(s)};if(M(0)&&MonkStyle&&s.SkillType==SkillType.ActiveSkill&&Damaging(s)&&Breath>=3){Breath-=3;s.CareerAction.BreathSpent=3;}}
 /// <summary>
 /// Idempotent through Completed. It repoints Primary to the target the cast actually hit. Only
 /// damaging actives update previousCategory, so normal attacks never break a category chain.
 /// </summary>
 public void Complete(BattleUnit caster,SkillInstance s,BattleUnit target){if(!Battle.IsPlayerCharacterUnit(caster)||!Original(s))return;if(s.CareerAction==null)Begin(caster,s);var a=s.CareerAction;if(a.Completed)return;a.Completed=true;a.Primary=target;if(s.SkillType==SkillType.ActiveSkill&&Damaging(s))previousCategory=Category(s);}
 /// <summary>
 /// Needs 3 energy, a positive max shield and a 2-second cooldown, and charges 6 instead of 3 when
 /// a dual supply is possible. Example: MaxShield 200 with a 50% plate stat and capacity multiplier
 /// 1 gives a cap of 100. An existing plate of 40 then grows to min(100, 40+50) = 90.
 /// </summary>
 bool DeployPlate(BattleUnit caster,BattleUnit target){if(Energy<3||caster.UnitStats.MaxShield<=0||Time.time<GetReady("plate"))return false;cooldowns["plate"]=Time.time+2;bool both=CanDualSupply();Energy-=both?6:3;var c=new StatsConditionType[]{StatsConditionType.ArmorPlateDeployment};plateCap=caster.UnitStats.MaxShield*ConditionValue(StatsType.ArmorPlateShield_Percent,0,c)/100d*ConditionValue(StatsType.ArmorPlateCapacity_Percent,1,c);plate=plate>0?Min(plateCap,plate+plateCap*.5f):plateCap;plateUntil=Time.time+ConditionValue(StatsType.ArmorPlateDuration,0,c);Supply(caster,both,false);if(C(2)&&plateCap>0&&target?.IsAlive==true)DealForgeImpact(caster,target);return true;}
 void Visual(string name,BattleUnit target)=>SendEvent(new CareerTalentParticleEvent(name,target));
 /// <summary>
 /// Deals magical splash damage equal to 80% of plateCap. It runs through base calculation, then
 /// final damage, then settlement against the target.
 /// </summary>
 void DealForgeImpact(BattleUnit caster,BattleUnit target){Visual("ForgeImpact",target);SkillInstance splash=new(SkillDB.Splash,1,SkillType.ExtraSkill,false);var effect=new DealDmgEffect{ElementalTypes=new ElementDamageType[1],DamageTypes=new[]{DamageType.Magical}};var elements=effect.GetElementDamageTypes(true,splash);var types=effect.GetDamageTypes(true,splash);SuperNumber amount=plateCap*.8f;Battle.CalculateDamage(caster.UnitStats,splash,elements,ref amount,true,types);Damage damage=new(elements,types,amount,false,false,false);Battle.CalculateFinalDamage(caster,caster.UnitStats,target,splash,ref damage);Battle.SettleUnitDamage(caster,target,splash,damage,caster.UnitStats);}
 /// <summary>
 /// Read-only counterpart of Ready: returns the stored deadline, or 0 for an unknown key, without
 /// starting a cooldown.
 /// </summary>
 float GetReady(string key)=>cooldowns.TryGetValue(key,out var until)?until:0;
 /// <summary>
 /// A new combo starts when no stage is held, the target changed or the window lapsed. It opens at
 /// 1, or at 2 when skipNextOpening is set. Example: stage 2 on the same target inside the window
 /// gives 3.
 /// </summary>
 bool StartsCombo(BattleUnit target)=>stage==0||comboTarget!=target||Time.time>=comboUntil;int NextStage(BattleUnit target)=>StartsCombo(target)?(skipNextOpening?2:1):stage+1;
 /// <summary>
 /// Only the first hit on the primary target collects the primary-hit bonuses, and the PrimaryHit
 /// flag blocks repeats. mult gathers the all-damage and base-attack factors, while increase sums
 /// percentage bonuses scaled by 0.01. Example: mult 1.2 and increase 0.3 multiply damage by 1.56.
 /// crit is raised in percentage points.
 /// </summary>
 public void PrepareDamage(BattleUnit caster,BattleUnit target,SkillInstance s,ref SuperNumber damage,ref float crit,int sweepCount=0,UnitStats hitStats=null){if(!Battle.IsPlayerCharacterUnit(caster)||!Original(s))return;Tick(false);var a=s.CareerAction;if(a==null){Begin(caster,s);a=s.CareerAction;a.Primary=target;}bool first=target==a.Primary&&!a.PrimaryHit,normal=s.SkillType==SkillType.NormalAttack;float mult=1,increase=0;bool exposed=Exposed(target),broken=Broken(target);var conditions=AttackConditions(s,target);if(plate>0&&(normal||Damaging(s)))conditions.Add(StatsConditionType.HasArmorPlate);if(!normal&&CurrentlyBalanced&&Damaging(s))conditions.Add(StatsConditionType.BalancedActiveSkill);mult*=ConditionValue(StatsType.AllDamage_Percent,1,conditions);if(normal)mult*=ConditionValue(StatsType.BaseAtkDmg_Percent,1,conditions);if(first){a.PrimaryHit=true;a.PrimaryBroken=broken;a.EnergyBeforeHit=Energy;
  // A burst spends 3 rhythm on a single-target active. The D(14) layer count is 0 to 2, one each
  // for the caster's own bleed and the caster's own armor break. The block refund returns 50% of
  // the paid cost within 4 seconds of a block and closes that window. The guard bonus is consumed
  // by this hit.
  if(D()&&Single(s)&&Rhythm>=3){a.Burst=true;Rhythm-=3;var conditions2=new List<StatsConditionType>{StatsConditionType.BurstHit};if(Dual||F()&&Spear&&broken)conditions2.Add(StatsConditionType.DualOrBrokenSpearBurst);if(exposed)conditions2.Add(StatsConditionType.ExposedBurst);if(Spear&&broken)conditions2.Add(StatsConditionType.BrokenSpearBurst);if(G(10)&&Swords){int cleave=sweepCount+(hitStats??caster.UnitStats).GetStatsValue(StatsType.SweepCnt);cleave+=Mathf.RoundToInt(ConditionValue(StatsType.SweepCnt,0,new[]{StatsConditionType.DualSwordBurst}));if(!HasExtraSweepTarget(target,cleave))conditions2.Add(StatsConditionType.DualSwordBurstNoSweep);}increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,conditions2)*.01f;crit+=ConditionValue(StatsType.CriticalRate_Percent,0,conditions2);if(D(14)){bool casterBleed=target.UnitBuffs.GetBuffInstance(BuffDB.BleedBuff)?.Caster==caster,ownBreak=target.UnitBuffs.HasArmorBreak(caster);int layer=(casterBleed?1:0)+(ownBreak?1:0);increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.BurstOwnAilment},layers:layer)*.01f;}if(D(16)&&Ready("rhythmReturn",3))AddRhythm(1);}bool paid=a.Paid.HpCost>0||a.Paid.ManaCost>0;if(D(8)&&Time.time<blockUntil&&paid&&ActiveAttack(s)&&Ready("rhythmRefund",2)){Refund(caster,a.Paid,50);blockUntil=0;}if(Time.time<guardUntil){increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.GuardPreparedHit})*.01f;a.GuardBonus=true;guardUntil=0;}
  // Spent breath adds a flat bonus, a bonus scaled by the number of stacks spent, and a further
  // bonus when the skill is single-target.
  if(a.BreathSpent>0){increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.BreathSpentCast})*.01f;increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.SpentBreathLayer},layers:a.BreathSpent)*.01f;if(Single(s))increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.SpentBreathSingle})*.01f;}
  // Because stage becomes current%3, a finisher (current 3) resets stage to 0 so the next normal
  // attack opens a new combo. The finisher spends up to 3 breath. It adds the weakened-armor
  // multiplier when the target is broken, its armor is below base, or it is stunned. It then opens
  // a 3-second ComboSteady window.
  if(MonkStyle&&normal){a.HadBreathBeforeNormalHit=Breath>0;if(Time.time<dodgeUntil){increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.DodgePreparedNormal})*.01f;dodgeUntil=0;}if(W(0)){int current=NextStage(target);if(StartsCombo(target))skipNextOpening=false;comboTarget=target;stage=current%3;comboUntil=Time.time+5+(W(5)?3:0);if(current==2)a.Second=true;if(current==2)increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.ComboSecondHit})*.01f;if(current==3){a.Third=true;a.ThirdSpent=Mathf.Min(3,Breath);Breath-=a.ThirdSpent;increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.ComboFinisher})*.01f;increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.FinisherBreathLayer},layers:a.ThirdSpent)*.01f;crit+=ConditionValue(StatsType.CriticalRate_Percent,0,new[]{StatsConditionType.ComboFinisher});var armor=target.UnitStats.GetStat(StatsType.Armor);if(broken||armor.ModifiedValue<armor.BaseValue||target.UnitBuffs.HasBuff(BuffDB.StunBuff))mult*=ConditionValue(StatsType.AllDamage_Percent,1,new[]{StatsConditionType.FinisherVsWeakenedArmorOrStun});stableUntil=Time.time+3;}}}
  // The plate-strike bonus applies to one active attack and then closes. The P(12) refund returns
  // 30% of the paid cost for a cross-category active, on a 3-second cooldown.
  if(s.SkillType==SkillType.ActiveSkill&&a.CrossClass)increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.CrossCategoryActive})*.01f;if(P(12)&&a.CrossClass&&paid&&ActiveAttack(s)&&Ready("crossRefund",3))Refund(caster,a.Paid,30);if(Time.time<plateStrikeUntil&&ActiveAttack(s)){increase+=ConditionValue(StatsType.PrimaryHitDamageBonus_Percent,0,new[]{StatsConditionType.PlateAbsorptionPreparedHit})*.01f;plateStrikeUntil=0;}}damage*=mult*(1+increase);}
 /// <summary>
 /// Integer percent of the paid costs, truncated through long arithmetic. Example: an HpCost of 15
 /// at 50% refunds 750/100 = 7.
 /// </summary>
 void Refund(BattleUnit u,SkillCost cost,int percent){Battle.DealResourceModifyValueToUnit(u,ResourceType.HP,(SuperNumber)((long)cost.HpCost*percent/100L));Battle.DealResourceModifyValueToUnit(u,ResourceType.MP,(SuperNumber)((long)cost.ManaCost*percent/100L));}
 /// <summary>
 /// Keeps only the first value per target. The second element is the reaction basis. With L(0) it
 /// is 0 if outgoing elements are blocked, and otherwise it is scaled by the fire multiplier unless
 /// the value was already fire-scaled. Without L(0) it equals value.
 /// </summary>
 public void CaptureBase(BattleUnit caster,BattleUnit target,SkillInstance s,SuperNumber value,UnitStats hitStats=null,bool scaledAsFire=false){if(!Battle.IsPlayerCharacterUnit(caster)||!Original(s)||s.CareerAction==null||s.CareerAction.Bases.ContainsKey(target))return;var rawValue=value;if(L(0))if(Battle.BlocksOutgoingElements(true,false))rawValue=0;else if(!scaledAsFire)rawValue*=Battle.GetElementDmpMultplier(ElementDamageType.Fire,hitStats??caster.UnitStats);s.CareerAction.Bases.Add(target,(value,rawValue));}
 static SuperNumber Min(SuperNumber a,SuperNumber b)=>a<b?a:b;
 /// <summary>
 /// Runs once per cast on the primary, and only for positive damage with A() unlocked. A mark is
 /// created when none exists, in monk style, on an active attack, after markReady, and with a
 /// recorded base. The echo hits only the marked target within 6 seconds. Example ratio with A(2),
 /// A(5) and A(9) on an active: .3+.2+.1+.15 = .75 of actual damage.
 /// </summary>
 public void AfterDamage(BattleUnit caster,BattleUnit target,SkillInstance s,SuperNumber actual){if(!Battle.IsPlayerCharacterUnit(caster)||!Original(s)||s.CareerAction==null)return;var a=s.CareerAction;if(!A()||target!=a.Primary||a.SettledPrimaryHit||actual<=0)return;a.SettledPrimaryHit=true;if(!target.IsAlive){if(target==markTarget)ClearMark();return;}bool active=ActiveAttack(s),create=markTarget==null&&MonkStyle&&active&&Time.time>=markReady;if(create&&a.Bases.TryGetValue(target,out var basis)){markTarget=target;markStarted=Time.time;markReady=Time.time+4;markingHit=basis.Item1;markReturned=false;SyncDisplay(target,MarkDisplay,1,markStarted+6);}if(markTarget!=target||Time.time>=markStarted+6||!active&&s.SkillType!=SkillType.NormalAttack)return;float ratio=.3f+(A(2)?.2f:0)+(A(5)?.1f:0)+(A(9)&&active?.15f:0)+(A(10)&&create?.8f:0);Visual("CausalEcho",target);Extra(caster,target,actual*ratio,DamageType.Magical);if(!target.IsAlive)ClearMark();}
 /// <summary>
 /// The TwoTurretCommandHits weakening applies only when the second distinct turret of one command
 /// hits the commanded target with T(6) unlocked. CommandHits.Add returns false for repeat hits, so
 /// it fires once. The player part needs a base captured for this target, and Generated keeps the
 /// primary effects to one run per cast.
 /// </summary>
 public void AfterEffects(BattleUnit caster,BattleUnit target,SkillInstance s){var t=s!=null?s.CareerAction:null;if(IsTurret(caster)&&t!=null&&t.TurretCommand&&target==t.Primary&&target?.IsAlive==true&&t.CommandHits.Add(caster)&&t.CommandHits.Count==2&&T(6))Weaken(target,1-ConditionValue(StatsType.AllDamage_Percent,1,new[]{StatsConditionType.TwoTurretCommandHits}));if(target==null||!Battle.IsPlayerCharacterUnit(caster)||!Original(s)||s.CareerAction==null)return;var a=s.CareerAction;if(!a.Bases.TryGetValue(target,out var basis))return;var value=basis.Item1;var normal=s.SkillType==SkillType.NormalAttack;if(!a.Generated&&target==a.Primary){a.Generated=true;
    if(a.Burst)Visual("RhythmBurst",target);if(a.BreathSpent>0)Visual("BreathRelease",target);if(a.Second)Visual("ComboSecond",target);if(a.Third)Visual("ComboFinish",target);
    // Normal attacks and single-target actives refresh the rhythm deadline. They gain 1 rhythm, or
    // 2 for a normal attack inside the follow window, except on a burst, which already spent its
    // stacks. A guard-boosted hit gains 1 more.
    if(D()&&(normal||Single(s))){RhythmUntil=Time.time+8+(D(11)?4:0);if(!a.Burst){int r=1;if(normal&&Time.time<followUntil){r++;followUntil=0;}AddRhythm(r);}}if(a.GuardBonus)AddRhythm(1);
    // The spear armor break is passed as a negative amount of 10% of attack power, or 20% with
    // F(4), and is at least 1. Example: attack power 53 at 10% gives round(5.3) = 5, passed as -5.
    if(D(2)&&s.SkillType==SkillType.ActiveSkill)followUntil=Time.time+4;if(F()&&Spear&&target.IsAlive&&(normal||ActiveAttack(s)&&Category(s)==0))Buffs.AddBuff(caster,target,BuffDB.ArmorBreak,s,0,1,-Mathf.Max(1,Mathf.RoundToInt(caster.UnitStats.AttackPower*(F(4)?.2f:.1f))),true,false,false);
    // Every monk normal hit except the finisher gains breath, with one extra when W(2) is unlocked
    // and this hit opened the combo, which leaves stage at 1. The echo deals 20% of base damage
    // per breath spent on the finisher. Example: 3 spent gives 60%.
    if(M()&&MonkStyle&&normal){if(!a.Third)AddBreath(1+(W(2)&&stage==1?1:0),M(10));if(M(12)&&a.HadBreathBeforeNormalHit&&Ready("breathHeal",3))Battle.UnitRegen(caster,caster.UnitStats.MaxHP*.04f,ResourceType.HP);if(a.Third&&a.ThirdSpent>0&&W(10)&&Ready("thirdEcho",3)){Visual("ComboEcho",target);Extra(caster,target,value*(a.ThirdSpent*.2f));}}
    // Steps through enemy positions 4 apart starting behind the target and hits up to the
    // penetrate count of living units. Dodged units still count toward that limit. Each damage
    // falls off as a power of the penetrate percent. Example: 50% gives 0.5 for the first unit and
    // 0.25 for the second.
    if(F()&&Spear&&normal&&!s.IsOffHandAttack){var units=GetModel<BattleStatsModel>().EnemyUnits;int seen=0,pierce=Mathf.Max(0,caster.UnitStats.GetStatsValue(StatsType.ProjectilePenetrateCnt));for(int p=target.BattlePosition.Position+4;p<units.Length&&seen<pierce;p+=4)if(units[p]?.IsAlive==true){seen++;if(!Battle.IsDodge(caster,units[p],s)){Visual("SpearPierce",units[p]);Extra(caster,units[p],value*Mathf.Pow(caster.UnitStats.GetStatsValue(StatsType.PenetrateDmg_Percent)*.01f,seen));}}}
    if(E()&&ActiveAttack(s)){
     // If energy was already 3 or more before the hit and a plate deploy or turret command
     // succeeds, that action replaces the usual +2 energy gain.
     if(!(a.EnergyBeforeHit>=3&&(C()&&DeployPlate(caster,target)||T()&&Command(caster,target))))AddEnergy(2);
     if(!C()&&!T())Supply(caster,false,true);if(T()&&Turrets().Length==0)Supply(caster,false,true);
    }
   }
  // Tries a reaction on every target that recorded a base during this cast, using the
  // fire-adjusted raw value, and iterates over a copy of the entries.
  if(L()){foreach(var pair in a.Bases.ToArray())React(caster,pair.Key,a,pair.Value.Item2);}
 }
 /// <summary>
 /// True if the sweep pattern reaches a living unit other than the primary. It is also true when a
 /// sweep slot is empty or dead, NoWasteSweep is held, and some other living target exists
 /// elsewhere.
 /// </summary>
 bool HasExtraSweepTarget(BattleUnit primary,int count){var targets=Battle.GetExtraAttackTargets(primary.BattlePosition,ExtraAttackType.Sweep,count);if(targets.Any(u=>u!=null&&u.IsAlive&&u!=primary))return true;return targets.Any(u=>u==null||!u.IsAlive)&&Player.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoWasteSweep)&&Battle.GetTargetBattleUnits(false).Any(u=>u!=null&&u.IsAlive&&u!=primary);}
 /// <summary>
 /// Sweeps once per cast, and only off the primary. Normal attacks always qualify. Actives qualify
 /// only as bursts with G(4) or G(10), and bursts also add the dual-sword burst sweep count.
 /// </summary>
 public bool TryGladiatorSweep(BattleUnit caster,BattleUnit target,SkillInstance s,ref int sweepCount){if(!Battle.IsPlayerCharacterUnit(caster)||!Original(s)||s.IsOffHandAttack||!G(0)||!Swords)return false;var a=s.CareerAction;if(a==null||a.Swept||target!=a.Primary||s.SkillType!=SkillType.NormalAttack&&(!a.Burst||!G(4)&&!G(10)))return false;a.Swept=true;if(a.Burst)sweepCount+=Mathf.RoundToInt(ConditionValue(StatsType.SweepCnt,0,new[]{StatsConditionType.DualSwordBurst}));return true;}
 /// <summary>
 /// Needs at least two ailments by StatusCount, under three reactions per cast, no earlier reaction
 /// on this target during the cast, and the per-target cooldown to have passed. Example: a basis of
 /// 100 with L(2) and L(5) deals 100 × (0.9+0.15) = 105 fire damage. L(6) spreads 75% of that to up
 /// to two neighbours.
 /// </summary>
 void React(BattleUnit caster,BattleUnit target,CareerTalentAction a,SuperNumber basis){if(!(target.IsAlive&&a.ReactionCount<3&&!a.Reacted.Contains(target)&&StatusCount(target)>=2))return;if(reactionReady.TryGetValue(target,out var ready)&&Time.time<ready)return;a.Reacted.Add(target);a.ReactionCount++;reactionReady[target]=Time.time+(L(9)?2.5f:3);bool chilled=target.UnitBuffs.HasBuff(BuffDB.FrozenBuff)||Slowed(target);if(L(4)&&chilled)Weaken(target,1-ConditionValue(StatsType.AllDamage_Percent,1,new[]{StatsConditionType.ReactionChilledTarget}));if(L(7)&&Ready("reactionHeal",3))Battle.UnitRegen(caster,caster.UnitStats.MaxShield*.06f,ResourceType.Shield);SuperNumber amount=basis*((L(2)?.9f:.6f)+(L(5)?.15f:0))*(StatusCount(target)>=3?ConditionValue(StatsType.AllDamage_Percent,1,new[]{StatsConditionType.ReactionThreeAilments}):1);Visual("Reaction",target);Extra(caster,target,amount,DamageType.Magical,ElementDamageType.Fire);if(L(6))foreach(var near in Adjacent(target,2)){Visual("ReactionSpread",near);Extra(caster,near,amount*.75f,DamageType.Magical,ElementDamageType.Fire);}}
 /// <summary>
 /// Treats positions 0 to 15 as a grid four wide and keeps neighbours at Manhattan distance 1.
 /// Example: position 5 (row 1, column 1) touches 1, 4, 6 and 9. Positions 3 and 4 are not
 /// neighbours, because their distance is 1+3 = 4.
 /// </summary>
 BattleUnit[] Adjacent(BattleUnit target,int count)=>Battle.GetTargetBattleUnits(target.BattlePosition.DisplayType==BattleUnitDisplayType.Player).Where(u=>u!=null&&u.IsAlive&&u!=target&&u.BattlePosition.Position<16&&target.BattlePosition.Position<16&&Mathf.Abs(u.BattlePosition.Position/4-target.BattlePosition.Position/4)+Mathf.Abs(u.BattlePosition.Position%4-target.BattlePosition.Position%4)==1).Take(count).ToArray();
 /// <summary>
 /// Ignores a missing source or target, a dead target and non-positive amounts. Each hit is a fresh
 /// splash skill settled from the source's stats.
 /// </summary>
 public void Extra(BattleUnit source,BattleUnit target,SuperNumber amount,DamageType type=DamageType.Physical,ElementDamageType? element=null,bool calculateFinalDamage=false){if(source==null||target==null||!target.IsAlive||amount<=0)return;SkillInstance splash=new(SkillDB.Splash,1,SkillType.ExtraSkill,false);Damage extra=CalculateExtraDamage(source,target,splash,amount,type,element,calculateFinalDamage);Battle.SettleUnitDamage(source,target,splash,extra,source.UnitStats);}
 /// <summary>
 /// Either runs the full final-damage pipeline or applies only the target's damage reduction, as
 /// selected by calculateFinalDamage.
 /// </summary>
 Damage CalculateExtraDamage(BattleUnit source,BattleUnit target,SkillInstance skill,SuperNumber amount,DamageType type,ElementDamageType? element,bool calculateFinalDamage){Damage damage=new(element.HasValue?new HashSet<ElementDamageType>{element.Value}:new HashSet<ElementDamageType>(),new[]{type},amount,false,false,false);if(calculateFinalDamage)Battle.CalculateFinalDamage(source,source.UnitStats,target,skill,ref damage);else Battle.CalculateDmgReduction(target,skill,ref damage,source,source.UnitStats);return damage;}
 /// <summary>
 /// Clears the reference before removing the display, so a callback during SyncDisplay sees no
 /// mark.
 /// </summary>
 void ClearMark(){var owner=markTarget;markTarget=null;markingHit=0;if(owner!=null)SyncDisplay(owner,MarkDisplay,0,0);}
 /// <summary>
 /// Dodging with monk style gains breath and can open the dodge-bonus and borrow windows. The mark
 /// returns 80% of markingHit to the marked attacker once per mark, guarded by markReturned.
 /// </summary>
 public void Dodge(BattleUnit attacker,BattleUnit player){if(!Battle.IsPlayerCharacterUnit(player))return;Tick(false);if(M(0)&&MonkStyle){AddBreath(1);if(M(2))dodgeUntil=Time.time+4;if(M(10)&&Ready("borrow",3))borrowUntil=Time.time+4;}if(A(6)&&attacker!=null&&attacker==markTarget&&!markReturned){markReturned=true;Visual("CausalReturn",attacker);Extra(player,attacker,markingHit*.8f,DamageType.Magical);if(!attacker.IsAlive)ClearMark();}}
 /// <summary>
 /// Handles a block by the player. It always opens the 4-second refund window, and depending on
 /// unlocked nodes it can open a guard window, refill rhythm at low HP, skip the next combo opener
 /// or counterattack.
 /// </summary>
 public void Block(BattleUnit attacker,BattleUnit player)
 {
  if(!Battle.IsPlayerCharacterUnit(player))return;
  blockUntil=Time.time+4;
  if(D(4))guardUntil=Time.time+4;
  // Fills all 3 rhythm stacks when HP is below half, at most once every 6 seconds.
  if(D(12)&&player.CurHp<player.UnitStats.MaxHP*.5f&&Ready("rhythmFill",6))AddRhythm(3);
  // Only works while ComboSteady from a recent finisher is active. The next combo then opens at
  // stage 2.
  if(W(8)&&MonkStyle&&Time.time<stableUntil&&Ready("skipFirst",3))skipNextOpening=true;
  // The counter deals a standard attack as physical damage through the full final-damage pipeline,
  // on a shared 3-second cooldown.
  if((G(8)&&Swords||F(6)&&Spear)&&attacker!=null&&attacker.IsAlive&&Ready("counter",3)){Visual(Spear?"SpearCounter":"SwordCounter",attacker);Extra(player,attacker,StandardAttack(player),DamageType.Physical,null,true);}
 }
 /// <summary>
 /// Uses the first damage effect of the unit's first base attack skill. Without one, a non-fire
 /// call returns raw attack power. fire forces the Fire element with magical damage type and
 /// creates a base attack instance when none exists.
 /// </summary>
 SuperNumber StandardAttack(BattleUnit unit,bool fire=false){var skill=unit.BaseAttackSkills?.FirstOrDefault(x=>x!=null);var prefab=skill==null?null:Skills.GetSkillConfig(skill.SkillID).EffectPrefab;var view=prefab==null?null:prefab.GetComponent<SkillEffectView>();var effect=view==null?null:view.Effects?.OfType<DealDmgEffect>().FirstOrDefault();if(effect==null&&!fire)return unit.UnitStats.AttackPower;skill??=new(SkillDB.BaseAttack,1,SkillType.NormalAttack,false);SuperNumber amount=effect==null?unit.UnitStats.AttackPower:effect.GetBaseDamage(unit.UnitStats,skill,true);var elements=fire?new HashSet<ElementDamageType>{ElementDamageType.Fire}:effect.GetElementDamageTypes(true,skill);var types=fire?new[]{DamageType.Magical}:effect.GetDamageTypes(true,skill);Battle.CalculateDamage(unit.UnitStats,skill,elements,ref amount,true,types);return amount;}
 /// <summary>
 /// Keeps the stronger of the existing and new reduction and restarts a 3-second window. Defend
 /// consumes it on the next incoming hit from that unit.
 /// </summary>
 void Weaken(BattleUnit target,float amount){Visual("ExposeWeakness",target);weakUntil[target]=Time.time+3;weakness[target]=Mathf.Max(weakness.TryGetValue(target,out var existing)?existing:0,amount);}
 /// <summary>
 /// Scales the incoming value in place and returns HP and shield amounts to restore. This method
 /// sets them but never applies them itself.
 /// </summary>
 public (SuperNumber hp,SuperNumber shield) Defend(BattleUnit caster,BattleUnit target,SkillInstance s,ref SuperNumber value,bool? physical=null,bool hadIncomingDamage=true)
 {
  // Expires stacks first so that stale breath, energy or plate cannot mitigate this hit.
  Tick(false);if(value<=0)return default;
  // Counts as incoming only between opposing sides, and not for buff-effect ticks or
  // Consistent-tagged skills.
  bool incoming=hadIncomingDamage&&caster!=null&&caster.BattlePosition.DisplayType!=target.BattlePosition.DisplayType&&s.SkillType!=SkillType.BuffEffect&&!Skills.GetSkillConfig(s.SkillID).Tags.Contains(SkillTag.Consistent);
  // The attacker's weakness applies whatever side the target is on, and it is removed after one
  // hit. Example: a weakness of 0.2 multiplies value by 0.8.
  if(incoming&&weakUntil.TryGetValue(caster,out var weakUntilTime)&&Time.time<weakUntilTime){value*=1-weakness[caster];weakUntil.Remove(caster);weakness.Remove(caster);}
  if(!Battle.IsPlayerCharacterUnit(target))return default;
  (SuperNumber hp,SuperNumber shield) result=default;
  var conditions=StateConditions();
  // An explicit physical argument overrides the skill's category.
  if(Dual&&(physical??Category(s)==0))conditions.Add(StatsConditionType.DualWieldPhysicalHit);
  // Integer form of "current shield is at least 80% of max". Example: 80 of 100 gives 400 >= 400.
  if(target.UnitStats.MaxShield>0&&target.CurShield*5>=target.UnitStats.MaxShield*4)conditions.Add(StatsConditionType.HighMagicShield);
  // A stored emergency reduction keeps applying to every hit until emergencyUntil.
  value*=ConditionValue(StatsType.DamageTaken_Percent,1,conditions);if(Time.time<emergencyUntil)value*=emergencyReduction;
  // Held breath reduces damage by a layer per current stack, before any breath is spent below.
  if(M(0)&&MonkStyle){value*=ConditionValue(StatsType.DamageTaken_Percent,1,new[]{StatsConditionType.HeldBreathDefense},layers:Breath);
   if(incoming)
   {
    int before=Breath;
    // Below 40% HP (CurHp×5 < MaxHP×2) with 2 or more breath, spends 2 breath for a 4-second
    // protection window, on an 8-second cooldown.
    if(A(8)&&Breath>=2&&target.CurHp*5<target.UnitStats.MaxHP*2&&Ready("protect",8)){Breath-=2;protectUntil=Time.time+4;}
    if(Time.time<protectUntil)value*=ConditionValue(StatsType.DamageTaken_Percent,1,new[]{StatsConditionType.BreathProtection});
    else
    {
     // The last-stand option needs only 1 breath and below 40% HP. Its cooldown is checked without
     // being consumed, and it is set only when the option is used.
     bool heart=M(16)&&Breath>=1&&target.CurHp*5<target.UnitStats.MaxHP*2&&Time.time>=GetReady("stillMind");
     if(Breath>=2||heart)
     {
      // Example: 3 breath at high HP spends 2 for BreathGuard. 1 breath at 30% HP with M(16)
      // spends 1 for BreathLastStand.
      Breath-=heart?1:2;
      if(heart)cooldowns["stillMind"]=Time.time+8;
      value*=ConditionValue(StatsType.DamageTaken_Percent,1,new[]{heart?StatsConditionType.BreathLastStand:StatsConditionType.BreathGuard,StatsConditionType.BreathGuardUpgrade});
     }
    }
    if(Breath<before)Visual("BreathGuard",target);
    // The heal of 5% of max HP is returned rather than applied, and only when breath actually
    // dropped during this hit.
    if(Breath<before&&M(8)&&Ready("heartHeal",2))result.hp=target.UnitStats.MaxHP*.05;
   }
  }
  if(incoming&&E(16)&&Energy>0&&target.CurHp*5<target.UnitStats.MaxHP*2&&Ready("emergency",10)){Visual("EmergencyEnergy",target);int spent=Mathf.Min(6,Energy);Energy-=spent;emergencyReduction=ConditionValue(StatsType.DamageTaken_Percent,1,new[]{StatsConditionType.EmergencyEnergyLayer},layers:spent);emergencyUntil=Time.time+4;value*=emergencyReduction;}
  // The plate absorbs min(plate, value). Absorbed damage counts toward a strike once it reaches a
  // quarter of max shield. Re-arming waits 3 seconds.
  if(plate>0){SuperNumber absorbed=Min(plate,value);value-=absorbed;if(incoming&&absorbed>0&&C(10)&&Time.time>=GetReady("plateStrike")){absorbedForStrike+=absorbed;if(target.UnitStats.MaxShield>0&&absorbedForStrike>=target.UnitStats.MaxShield*.25f){absorbedForStrike=0;plateStrikeUntil=Time.time+6;cooldowns["plateStrike"]=Time.time+3;}}
   // The counter is computed while the plate still holds its value but is settled only after the
   // plate has been reduced.
   SkillInstance counter=null;Damage damage=default;if(incoming&&absorbed>0&&C(8)&&caster.IsAlive&&Ready("plateCounter",2)){var amount=StandardAttack(target,true)*.6f;if(amount>0){counter=new(SkillDB.Splash,1,SkillType.ExtraSkill,false);damage=CalculateExtraDamage(target,caster,counter,amount,DamageType.Magical,ElementDamageType.Fire,true);}}
   // Plate break effects start the recharge window, grant energy with C(6) and return 8% shield
   // with C(5). They are limited to once every 3 seconds.
   plate-=absorbed;if(plate<=0&&incoming&&Ready("plateBreak",3)){Visual("PlateBreak",target);regenUntil=Time.time+ConditionValue(StatsType.ArmorPlateRechargeDuration,0,new[]{StatsConditionType.PlateRecharge});if(C(6))AddEnergy(3);if(C(5))result.shield=target.UnitStats.MaxShield*.08;}if(counter!=null){Visual("PlateCounter",caster);Battle.SettleUnitDamage(target,caster,counter,damage,target.UnitStats);}}
  return result;
 }
 /// <summary>
 /// Only shield absorption from an opposing side's real hit grants energy, at most one stack per
 /// second, or per 0.5 seconds with E(13).
 /// </summary>
 public void ShieldAbsorbed(BattleUnit target,BattleUnit source,SkillInstance s,SuperNumber amount){if(!E(0)||!Battle.IsPlayerCharacterUnit(target)||source==null||source.BattlePosition.DisplayType==target.BattlePosition.DisplayType||s.SkillType==SkillType.BuffEffect||Skills.GetSkillConfig(s.SkillID).Tags.Contains(SkillTag.Consistent)||amount<=0)return;if(Ready("shieldEnergy",E(13)?.5f:1))AddEnergy(1);if(!C()&&(!T()||Turrets().Length==0))Supply(target,false,true);}
 public bool IsTurret(BattleUnit u)=>u!=null&&u.UnitType==BattleUnitType.PlayerSummon&&(u.UnitId==UnitDB.SummonBasicTurret||u.UnitId==UnitDB.SummonFireTurret||u.UnitId==UnitDB.SummonIceTurret||u.UnitId==UnitDB.SummonThunderTurret);
 BattleUnit[] Turrets()=>Battle.GetAlivePlayerSummon().Where(IsTurret).ToArray();
 /// <summary>
 /// A dual supply needs E(10), 6 energy, the supply cooldown clear, missing player shield, and a
 /// turret whose boost has lapsed.
 /// </summary>
 bool CanDualSupply()=>E(10)&&Energy>=6&&Time.time>=GetReady("supply")&&Battle.GetPlayerUnit().CurShield<Battle.GetPlayerUnit().UnitStats.MaxShield&&Turrets().Any(u=>!turretBoost.TryGetValue(u,out var until)||Time.time>=until);
 /// <summary>
 /// The player needs shield when below 50%, or when below max and no turret can take the supply.
 /// Energy is charged only when spend is set. Without both, a needy player takes precedence over a
 /// turret. With both, the player and the turret are each supplied.
 /// </summary>
 void Supply(BattleUnit player,bool both,bool spend){if(Energy<3&&spend||Time.time<GetReady("supply"))return;var turret=Turrets().FirstOrDefault(u=>!turretBoost.TryGetValue(u,out var until)||Time.time>=until);bool playerNeeds=player.CurShield<player.UnitStats.MaxShield*.5f||turret==null&&player.CurShield<player.UnitStats.MaxShield;if(spend)both=CanDualSupply();if(!playerNeeds&&turret==null&&!both)return;if(spend)Energy-=both?6:3;cooldowns["supply"]=Time.time+3;if(playerNeeds||both){Visual("SupplyShield",player);Battle.UnitRegen(player,player.UnitStats.MaxShield*(E(2)?.2f:.1f),ResourceType.Shield);}if(turret!=null&&(!playerNeeds||both)){Visual("SupplyTurret",turret);turretBoost[turret]=Time.time+6;}}
 /// <summary>
 /// Picks up to 2 uncontrolled turrets that have an attack, or 3 with T(2). The command count
 /// restarts on a new target or once the 6-second window lapses. Example: T(2) and T(7) give a
 /// multiplier of 1.2, plus 0.5 after recovering ammo, which is a one-shot bonus.
 /// </summary>
 bool Command(BattleUnit player,BattleUnit target){var units=Turrets().Where(u=>!Battle.IsUnitControlled(u)&&u.BaseAttackSkills?.Any(s=>s!=null)==true).Take(T(2)?3:2).ToArray();if(Energy<3||units.Length==0||!target.IsAlive||Time.time<GetReady("command"))return false;cooldowns["command"]=Time.time+(T(9)?2:2.5f);bool both=CanDualSupply();Energy-=both?6:3;if(commandTarget!=target||Time.time>=commandUntil)commandCount=0;commandTarget=target;commandUntil=Time.time+6;commandCount++;float c=(T(2)?1:.75f)+(T(7)?.2f:0)+(recoveredAmmo?.5f:0);recoveredAmmo=false;if(T(10)&&commandCount==2){c*=ConditionValue(StatsType.AllDamage_Percent,1,new[]{StatsConditionType.SecondTurretCommand});commandCount=0;}Visual("Command",target);CareerTalentAction command=new(){Primary=target,TurretCommand=true};foreach(var u in units)u.Target=target;foreach(var u in units){if(!target.IsAlive)break;SkillInstance shot=u.BaseAttackSkills.First(s=>s!=null);Battle.CastSkill(u,target.BattlePosition,new SkillInstance(shot){ExtraDmgMultiplier=shot.ExtraDmgMultiplier*c,CareerAction=command},0);}Supply(player,both,false);return true;}
 /// <summary>
 /// Applies turret max-HP modifiers and then heals to the new maximum.
 /// </summary>
 public void TurretSpawned(BattleUnit u){if(!IsTurret(u))return;foreach(var m in ConditionModifiers(StatsType.MaxHP,new[]{StatsConditionType.FriendlyTurret}))u.UnitStats.ApplyStatsModifier(m);u.CurHp=u.UnitStats.MaxHP;RecoverTurretAmmo();}
 /// <summary>
 /// Returns a volley fraction every third ordinary shot, or every second shot with E(14).
 /// Auto-released shots and commanded shots are not counted.
 /// </summary>
 public float CountTurretVolley(BattleUnit turret,SkillInstance shot){if(!IsTurret(turret)||shot.SkillType!=SkillType.NormalAttack||shot.IsAutoRelease||shot.CareerAction?.TurretCommand==true||!E(8))return 0;bool magical=E(14);turret.ShotsSinceTurretVolley++;if(turret.ShotsSinceTurretVolley<(magical?2:3))return 0;turret.ShotsSinceTurretVolley=0;return magical?1:.8f;}
 /// <summary>
 /// The crossfire bonus needs another living turret that is aiming at the same target.
 /// </summary>
 public float TurretDamage(BattleUnit u,BattleUnit target,SkillInstance s){if(!IsTurret(u)||s.SkillType!=SkillType.NormalAttack)return 1;var c=new List<StatsConditionType>{StatsConditionType.FriendlyTurret};if(u.Target==target&&target!=null&&Turrets().Any(t=>t!=u&&t.Target==target))c.Add(StatsConditionType.TurretCrossfireTarget);return ConditionValue(StatsType.AllDamage_Percent,1,c);}
 /// <summary>
 /// Only turrets destroyed by enemy-side units trigger salvage. Ammo recovery runs even without
 /// E(12).
 /// </summary>
 public void EnemyDestroyedTurret(BattleUnit target,BattleUnit source){if(!IsTurret(target)||source==null||source.BattlePosition.DisplayType!=BattleUnitDisplayType.Enemy)return;var player=Battle.GetPlayerUnit();if(player==null||!player.IsAlive)return;if(E(12)&&Ready("turretSalvage",2)){Battle.UnitRegen(player,player.UnitStats.MaxShield*.1f,ResourceType.Shield);AddEnergy(2);}RecoverTurretAmmo();}
 void RecoverTurretAmmo(){if(T(8)&&!recoveredAmmo&&Ready("turretSalvageAmmo",2))recoveredAmmo=true;}
 /// <summary>
 /// At most once per 2 seconds. With T(), a successful command replaces the +1 energy gain.
 /// </summary>
 public void OnTurretAttackCycle(BattleUnit turret){if(!IsTurret(turret)||!E())return;var player=Battle.GetPlayerUnit();if(player==null||!player.IsAlive||!Ready("turretEnergy",2))return;if(Time.time>=EnergyUntil)Energy=0;if(!T()||turret.Target?.IsAlive!=true||!Command(player,turret.Target))AddEnergy(1);}
 public bool Balanced(UnitStats stats)=>stats is PlayerStats p&&p.CareerBalanced;bool CurrentlyBalanced=>Balanced(GetSystem<InfoSystem>().GetPlayerStats());
 /// <summary>
 /// CareerBalanced is recomputed from scratch on each call. Without P(), it stays false and the
 /// effect is applied with an empty list.
 /// </summary>
 public void Balance(PlayerStats stats){bool previous=stats.CareerBalanced;stats.CareerBalanced=false;var list=new List<StatsModifier>();if(!P()){stats.CalSpecialEffects(SpecialEffectType.CareerTalentBalance,list);return;}
  // The bonus is the flat lowest-attribute bonus plus round(max × conversion%/100), split among
  // all attributes tied for the minimum.
  var attrs=new[]{StatsType.Strength,StatsType.Dexterity,StatsType.Intelligence};int[] values=attrs.Select(stats.GetStatsValue).ToArray();int min=values.Min(),max=values.Max(),minCount=values.Count(v=>v==min);var conditions=new[]{StatsConditionType.OriginalPrimaryMinimum};int extra=Mathf.RoundToInt(ConditionValue(StatsType.LowestPrimaryAttributeBonus,0,conditions,stats))+(int)Math.Round((decimal)max*(decimal)ConditionValue(StatsType.HighestPrimaryConversion_Percent,0,conditions,stats)/100),gain=Math.DivRem(extra,minCount,out int remainder);
  // The remainder goes one unit at a time to the earliest tied attributes. Example: an extra of 7
  // over 2 minimums gives 4 and 3. values is updated with the previewed result for the balance
  // test below.
  for(int i=0;i<attrs.Length;i++)if(values[i]==min){int portion=gain+Math.Sign(remainder);remainder-=Math.Sign(remainder);var modifier=new StatsModifier(attrs[i],portion,ModifierType.Increase,StatsConditionType.None);list.Add(modifier);var preview=new ModifiableInt(stats.GetStat(attrs[i]));preview.AddModifier(modifier);values[i]=(int)preview.ModifiedValue;}
  // Balanced means the lowest attribute is at least 70% of the highest, checked in long
  // arithmetic. Example: 70 and 100 give 700 >= 700, which is true.
  stats.CareerBalanced=O()&&values.Min()*10L>=values.Max()*7L;if(stats.CareerBalanced)foreach(var attr in attrs)list.AddRange(ConditionModifiers(attr,new[]{StatsConditionType.BalancedAttributes},stats));
  stats.CalSpecialEffects(SpecialEffectType.CareerTalentBalance,list);
  // Skill stone levels depend on balance, so they are refreshed when the flag flips for the battle
  // player stats.
  if(previous!=stats.CareerBalanced&&O(10)&&stats==GetModel<BattleStatsModel>().PlayerBattleStats)Skills.RefreshEquippedSkillStoneLevels(stats);
 }
 /// <summary>
 /// Adds attack power equal to a percentage of Strength for physical skills or Intelligence for
 /// magical ones.
 /// </summary>
 public void ConvertAttackPower(UnitStats stats,SkillInstance s){if(!Original(s))return;bool magical=Category(s)!=0;float ratio=ConditionValue(magical?StatsType.MagicPower_Percent:StatsType.PhysicalPower_Percent,0,new[]{StatsConditionType.OriginalAttack})*.01f;if(ratio!=0)stats.ApplyStatsModifier(new StatsModifier(StatsType.AttackPower,Mathf.RoundToInt(stats.GetStatsValue(magical?StatsType.Intelligence:StatsType.Strength)*ratio),ModifierType.Increase,StatsConditionType.None));}
 /// <summary>
 /// Removes the buff when layers is not positive. It skips the update when the cached layers and
 /// deadline are unchanged. Durations are at least 0.01 seconds so a deadline that has already
 /// passed cannot create a zero-length buff.
 /// </summary>
 void SyncDisplay(BattleUnit owner,int id,int layers,float until){var buff=owner.UnitBuffs.GetBuffInstance(id);if(layers<=0){if(buff!=null){owner.UnitBuffs.RemoveBuff(id);SendEvent(new BuffRemoveEvent(owner,id));}displays.Remove(id);return;}if(buff!=null&&displays.TryGetValue(id,out var state)&&state.layers==layers&&state.until==until)return;displays[id]=(layers,until);if(buff==null){buff=new StatsBuffInstance(owner,(StatBuffSO)Buffs.GetBuffSO(id),null,Mathf.Max(.01f,until-Time.time),layers){MaxLayer=Buffs.GetBuffSO(id).Config.MaxLayer};owner.UnitBuffs.AddBuff(buff);SendEvent(new BuffAddEvent(owner,id));}else{buff.Layer=layers;buff.AddDuration(Mathf.Max(.01f,until-Time.time));}SendEvent(new BuffUpdateEvent(owner,buff));}
 /// <summary>
 /// cooldowns maps named triggers to the deadlines used by Ready and GetReady. The per-unit
 /// dictionaries hold reaction cooldowns, turret supply boosts and pending weakness. displays
 /// caches what SyncDisplay last sent.
 /// </summary>
 int previousCategory=-1;readonly Dictionary<string,float> cooldowns=new();readonly Dictionary<BattleUnit,float> reactionReady=new(),turretBoost=new(),weakUntil=new(),weakness=new();readonly Dictionary<int,(int layers,float until)> displays=new();float emergencyReduction=1;
}
