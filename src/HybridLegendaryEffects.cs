/*
 * Applies bonuses from equipped items to the player's hero by hooking skill casts, damage
 * calculation, post-hit handling, critical bleed checks, terrain creation and pet orders. Each
 * check reads the selected save's equipped slots at call time rather than caching them. Static
 * fields carry state between calls: flags armed by one event (a buff cast, a summon hit, a
 * single-target crit) are consumed by Cast on a later active skill, which stores multipliers on
 * the SkillInstance for Damage to read. AfterHit records the last target and consecutive hit
 * counts that the next Damage call uses. Reset clears all of this state.
 */
using System;
using System.Linq;
using QFramework;
using UnityEngine;

public static class HybridLegendaryEffects
    {
        /// <summary>
        /// Set only after a single-target hit while the Desperate Wind item is worn; Damage gives a
        /// 1.4x bonus when the next single-target hit lands on this same unit.
        /// </summary>
        private static BattleUnit lastWindTarget;
        private static BattleUnit lastBladeTarget;
        private static BattleUnit lastSunTarget;
        /// <summary>
        /// Consecutive hits on lastBladeTarget, capped at 3, so the Relentless Blades bonus tops
        /// out at 1 + 0.2 * 3 = 1.6.
        /// </summary>
        private static int bladeHits;
        /// <summary>
        /// Counts consecutive physical hits on lastSunTarget; on reaching 3 it drops back to 0.
        /// </summary>
        private static int sunHits;
        /// <summary>
        /// These flags are armed by one event and consumed by a later Cast, so a bonus waits for
        /// the next qualifying active skill.
        /// </summary>
        private static bool starPending;
        private static bool twinPending;
        private static bool shadowPending;
        /// <summary>
        /// Returns false when there is no game interface or save data, or the selected save index
        /// is outside the hero array; otherwise it is true when any available slot of that hero
        /// holds the item ID.
        /// </summary>
        private static bool Wearing(int id)
        {
            var game=Architecture<GameCore>.Interface;if(game==null)return false;var data=game.GetModel<GameCoreModel>()?.GameSaveData;int idx=game.GetModel<PlayerModel>().SelectSaveIdx;var hero=data?.HeroSaveDatas;if(hero==null||idx<0||idx>=hero.Length)return false;var slots=hero[idx]?.EquippedInventory?.Slots;return slots!=null&&slots.Any(slot=>slot!=null&&slot.IsAvaliable&&slot.Item?.ItemID==id);
        }
        private static bool Has(SkillConfigSO config,SkillTag tag){return config!=null&&config.Tags?.Contains(tag)==true;}
        /// <summary>
        /// Counts element families on the target, from 0 to 3, with Freeze and Frozen counting as
        /// one; for example, Ignite plus Frozen gives 2.
        /// </summary>
        private static int Elements(BattleUnit target) => (target.UnitBuffs.HasBuff(BuffDB.Ignite)?1:0)+(target.UnitBuffs.HasBuff(BuffDB.FreezeBuff)||target.UnitBuffs.HasBuff(BuffDB.FrozenBuff)?1:0)+(target.UnitBuffs.HasBuff(BuffDB.ThunderBuff)?1:0);
        public static void Reset() {lastWindTarget=lastBladeTarget=lastSunTarget=null;bladeHits=sunHits=0;starPending=twinPending=shadowPending=false;}
        public static void Cast(BattleUnit caster,SkillInstance skill,SkillConfigSO config)
        {
            if(caster==null||skill==null||config==null||skill.SkillType!=SkillType.ActiveSkill||!Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))return;
            // Resets the per-cast values first, so multipliers left on a reused SkillInstance do
            // not leak into this cast's Damage calls.
            skill.HybridShadowTriggered=false;skill.HybridSpellMultiplier=skill.HybridSingleTargetMultiplier=1f;
            if(Has(config,SkillTag.SingleTarget)&&shadowPending&&Wearing(ItemDB.WindtrailShadowCounter)){skill.HybridSingleTargetMultiplier=1.5f;shadowPending=false;}
            if(Has(config,SkillTag.Magical))
            {
                // When both charges are pending, the two factors stack: 1.8 * 1.6 = 2.88.
                if(starPending&&Wearing(ItemDB.StarweaveStarlitAegis)){skill.HybridSpellMultiplier*=1.8f;starPending=false;}
                if(twinPending&&Wearing(ItemDB.StarweaveTwinCast)){skill.HybridSpellMultiplier*=1.6f;twinPending=false;}
            }
            // The charge is armed after the Magical checks, so a cast cannot consume the charge it
            // arms itself.
            if(Has(config,SkillTag.Buff)&&Wearing(ItemDB.StarweaveStarlitAegis))starPending=true;
        }
        public static float Damage(BattleUnit caster,BattleUnit target,SkillInstance skill,SkillConfigSO config,global::Damage damage)
        {
            if(caster==null||target==null||skill==null||config==null||!Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))return 1f;
            // Buff-effect ticks and zero-damage hits are not offensive and skip the hit-streak
            // bonuses.
            bool offensive=skill.SkillType!=SkillType.BuffEffect&&damage.DamageValue>0;float multiplier=1f;
            if(Has(config,SkillTag.SingleTarget)){if(offensive&&Wearing(ItemDB.WindtrailDesperateWind)&&lastWindTarget==target)multiplier*=1.4f;}
            // Damage runs before AfterHit updates the count. The second straight hit on a target
            // sees bladeHits = 1, giving 1.2x, and the fourth and later hits give 1.6x.
            if(offensive&&Wearing(ItemDB.WindtrailRelentlessBlades))multiplier*=1+.2f*(lastBladeTarget==target?Mathf.Min(3,bladeHits):0);
            if(Wearing(ItemDB.WindtrailShadowCounter)&&Has(config,SkillTag.SingleTarget))multiplier*=skill.HybridSingleTargetMultiplier;
            if(Has(config,SkillTag.Magical))
            {
                if(Wearing(ItemDB.StarweaveTriadCrown))multiplier*=1+.25f*Elements(target);
                // This multiplier is applied even if the item that armed it is no longer worn.
                multiplier*=skill.HybridSpellMultiplier;
            }
            // Grants 1.5x when the skill's element differs from an element already on the target,
            // such as a Fire skill against a frozen or thundered unit.
            if(Wearing(ItemDB.StarweaveElementalFission)&&((Has(config,SkillTag.Fire)&&(target.UnitBuffs.HasBuff(BuffDB.FreezeBuff)||target.UnitBuffs.HasBuff(BuffDB.FrozenBuff)||target.UnitBuffs.HasBuff(BuffDB.ThunderBuff)))||(Has(config,SkillTag.Ice)&&(target.UnitBuffs.HasBuff(BuffDB.Ignite)||target.UnitBuffs.HasBuff(BuffDB.ThunderBuff)))||(Has(config,SkillTag.Thunder)&&(target.UnitBuffs.HasBuff(BuffDB.Ignite)||target.UnitBuffs.HasBuff(BuffDB.FreezeBuff)||target.UnitBuffs.HasBuff(BuffDB.FrozenBuff)))))multiplier*=1.5f;
            if(Wearing(ItemDB.StarweaveEternalField)&&Has(config,SkillTag.Terrian))multiplier*=1.5f;
            // The factors multiply, so Desperate Wind and Eternal Field together give 1.4 * 1.5 =
            // 2.1.
            return multiplier;
        }
        public static void AfterHit(BattleUnit caster,BattleUnit target,SkillInstance skill,SkillConfigSO config,global::Damage damage)
        {
            bool valid=caster!=null&&Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster)&&target!=null&&skill!=null&&skill.SkillType!=SkillType.BuffEffect&&damage.DamageValue>0;
            if(valid)
            {
                // Any valid hit overwrites the target, so a hit that is not single-target clears
                // it.
                lastWindTarget=Wearing(ItemDB.WindtrailDesperateWind)&&Has(config,SkillTag.SingleTarget)?target:null;
                // Taking the item off resets the streak, so re-equipping it starts again from 1.
                if(Wearing(ItemDB.WindtrailRelentlessBlades)){bladeHits=lastBladeTarget==target?Mathf.Min(3,bladeHits+1):1;lastBladeTarget=target;}
                else{lastBladeTarget=null;bladeHits=0;}
            }
            // Summon hits arm the Twin Cast charge without the player-character check above.
            if(caster!=null&&caster.UnitType==BattleUnitType.PlayerSummon&&damage.DamageValue>0&&Wearing(ItemDB.StarweaveTwinCast))twinPending=true;
            if(valid&&Has(config,SkillTag.Physical)&&damage.DamageTypes.Contains(DamageType.Physical)&&Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))
            {
                var battle=Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>();
                if(Wearing(ItemDB.WindtrailInsight)&&target.UnitBuffs.HasBuff(BuffDB.BleedBuff))
                {
                    // Spreads bleed only to a living unit, other than the current target, that is
                    // not already bleeding.
                    var next=battle.GetTargetBattleUnits(false).FirstOrDefault(x=>x!=null&&x!=target&&x.IsAlive&&!x.UnitBuffs.HasBuff(BuffDB.BleedBuff));
                    var bleed=target.UnitBuffs.GetBuffInstance(BuffDB.BleedBuff) as PeriodicBuffInstance;
                    // Copies the bleed's remaining duration and last value onto the new unit.
                    if(next!=null&&bleed!=null&&bleed.GetLastModifyValue()>0&&bleed.CurrentDuration>0)Architecture<GameCore>.Interface.GetSystem<BuffSystem>().AddBuff(caster,next,BuffDB.BleedBuff,bleed.AddBuffSkill,bleed.CurrentDuration,1,bleed.GetLastModifyValue(),true,true,false);
                }
                if(Wearing(ItemDB.WindtrailSunpiercer)&&skill.SkillType!=SkillType.BuffEffect)
                {
                    sunHits=lastSunTarget==target?sunHits+1:1;lastSunTarget=target;
                    // The third hit applies the bleed's periodic effect once more, right away,
                    // when a positive bleed is present.
                    if(sunHits>=3){sunHits=0;var bleed=target.UnitBuffs.GetBuffInstance(BuffDB.BleedBuff) as PeriodicBuffInstance;if(bleed!=null&&bleed.GetLastModifyValue()>0)((PeriodicEffectBuffSO)bleed.BuffSO).Effect.ApplyEffect(target,bleed);}
                }
            }
            // HybridShadowTriggered, cleared in Cast, limits a cast to arming the shadow charge
            // once, even when the skill hits many times.
            if(caster!=null&&skill!=null&&skill.SkillType==SkillType.ActiveSkill&&damage.IsCritical&&damage.DamageValue>0&&!skill.HybridShadowTriggered&&Has(config,SkillTag.SingleTarget)&&Wearing(ItemDB.WindtrailShadowCounter)&&Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster)){shadowPending=true;skill.HybridShadowTriggered=true;}
        }
        public static bool ForcesBleed(BattleUnit caster,SkillInstance skill,global::Damage damage)=>caster!=null&&skill!=null&&skill.SkillType!=SkillType.BuffEffect&&damage.IsCritical&&damage.DamageValue>0&&Wearing(ItemDB.WindtrailBloodDebt)&&Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster);
        /// <summary>
        /// Stretches the terrain duration by 1.5x.
        /// </summary>
        public static void Terrain(BattleUnit caster,TerrainInstance terrain){if(caster!=null&&Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster)&&Wearing(ItemDB.StarweaveEternalField))terrain.MultiplyDuration(1.5f);}
        public static void Order(BattleUnit caster,SkillConfigSO config,BattleUnit target)
        {
            if(caster==null||!Has(config,SkillTag.OrderPet)||!Wearing(ItemDB.StarweaveMachineResonance))return;var battle=Architecture<GameCore>.Interface.GetSystem<BattleManageSystem>();if(!battle.IsPlayerCharacterUnit(caster))return;
            // An invalid or non-enemy target falls back to the caster's living target, then to a
            // random living enemy.
            if(target==null||target.BattlePosition.DisplayType!=BattleUnitDisplayType.Enemy||!target.IsAlive)target=caster.Target!=null&&caster.Target.IsAlive?caster.Target:battle.GetRandomAliveEnemy();
            if(target==null)return;
            // Up to three living summons that have a first base attack each use it on the chosen
            // target.
            foreach(var pet in battle.GetAlivePlayerSummon().Where(x=>x.BaseAttackSkills?.Length>0&&x.BaseAttackSkills[0]!=null).Take(3))battle.CastSkill(pet,target.BattlePosition,pet.BaseAttackSkills[0],default);
        }
}
