/*
 * Moves a spawned skill projectile each frame, optionally steering it toward a target, and applies
 * the skill to opposing units it overlaps. InitProjectile must run before Update: it resets
 * per-flight counters and scales speed, lifetime, size, penetration and bounces from caster stats,
 * support gems and player special effects. Update hits each overlapping collider at most once
 * while it stays in range. After a hit, the projectile first spends bounces (retargeting), then
 * penetrations, and finishes when both run out. ResetSkillEffect restores the tunable fields from
 * the source prefab so that bonuses added by InitProjectile do not pile up when the object is
 * reused.
 */
using QFramework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProjectileView : SkillEffectView
{
    public bool IsSplitOut;
    //飞射物的速度
    public float ProjectileSpeed;
    /// <summary>
    /// Flight lifetime in seconds; Update finishes the effect once LifeTimer reaches it.
    /// </summary>
    public float ProjectileDuration;
    //是否追踪
    public bool IsTracing;
    [ConditionalField("IsTracing", true)]
    public float TrackingStength = 1f;
    //子弹飞行的方向
    public Vector3 Direction;
    //可穿透的次数
    public int PenetrateCnt;
    //弹射次数
    public int BounceCount;
    //飞行特效
    public Transform TrailTransform;
    //计时器
    [HideInInspector]
    public float LifeTimer;
    //影响后的排除碰撞体
    [HideInInspector]
    public List<Collider2D> ExcludeColliders;
    //结束特效的X偏移
    public float OffSetX;
    //结束实体
    public GameObject EndEffectPrefab;
    public Transform EndEffectTransform;
    /// <summary>
    /// When set, the tracing support gem cannot turn tracing on.
    /// </summary>
    public bool CantTracing;
    /// <summary>
    /// Set when the trail was detached on finish, so ResetSkillEffect builds a new trail.
    /// </summary>
    public bool NeedInitTrail;

    //已命中的次数
    private int _CurPenCnt;
    /// <summary>
    /// Bounces used so far; bounces are spent before penetrations.
    /// </summary>
    private int _CurBounceCnt;

    public void InitProjectile(BattleUnit caster, BattleUnitDisplay targetDisplay, Vector3 direction, SkillInstance skillInstance)
    {
        _Caster = caster;
        _TargetDisplay = targetDisplay;
        Direction = direction.normalized;
        // A new SkillInstance is built from the given one, so the ExtraDmgMultiplier change below
        // is applied to that new object.
        SkillInstance = new SkillInstance(skillInstance);
        LifeTimer = 0;
        _CurPenCnt = 0;
        _CurBounceCnt = 0;
        // No hit has happened yet, so no end effect should spawn from an earlier flight's
        // position.
        EndEffectTransform = null;
        NeedInitTrail = false;
        if (ClickCountText != null)
        {
            ClickCountText.text = ClickCount.ToString();
            ClickCountText.gameObject.SetActive(ClickCount > 1);
        }

        //计算角度并设置
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

        //添加特殊效果
        float sizeForce = 1f;
        sizeForce *= caster.UnitStats.GetStatsValue(StatsType.ProjectileRange_Percent) * 0.01f;
        // The percent stat becomes a factor clamped to 0.01–100, e.g. 150 gives ×1.5 and 0 gives
        // ×0.01, so speed never drops to zero.
        ProjectileSpeed *= Mathf.Clamp(caster.UnitStats.GetStatsValue(StatsType.ProjectileSpeed_Percent) / 100f, 0.01f, 100f);
        ProjectileDuration *= caster.UnitStats.GetStatsValue(StatsType.ProjectileDuration_Percent) * 0.01f;
        // These are added on top of the prefab values, which is why ResetSkillEffect must restore
        // them before the next use.
        PenetrateCnt += caster.UnitStats.GetStatsValue(StatsType.ProjectilePenetrateCnt);
        BounceCount += caster.UnitStats.GetStatsValue(StatsType.ProjectileBounceCnt);
        //宽阔
        if (SkillInstance.ContainsSupportGem(SupportGemDB.LargeProjectileSup))
        {
            sizeForce *= 1.3f;
        }
        //强劲
        if (SkillInstance.ContainsSupportGem(SupportGemDB.StrongProjectileSup))
        {
            ProjectileSpeed *= 0.8f;
        }
        //锋利
        if (SkillInstance.ContainsSupportGem(SupportGemDB.SharpProjectileSup))
        {
            ProjectileSpeed *= 1.3f;
        }
        //追踪
        if (SkillInstance.ContainsSupportGem(SupportGemDB.TracingSup) && !CantTracing)
        {
            IsTracing = true;
            // Computed after every speed change above, e.g. a final speed of 10 gives a strength
            // of 2.
            TrackingStength = ProjectileSpeed / 5f;
        }
        //穿透
        if (SkillInstance.ContainsSupportGem(SupportGemDB.PenetrateSup))
        {
            PenetrateCnt += 1;
        }
        //弹射
        if (SkillInstance.ContainsSupportGem(SupportGemDB.BounceSup))
        {
            BounceCount += 2;
        }

        //是否为玩家角色攻击
        if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))
        {
            var playerModel = this.GetModel<PlayerModel>();
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjHuge)
                && this.GetUtility<Utility>().IsSuccessTrigger(15))
            {
                PenetrateCnt += 5;
                sizeForce *= 2;

            }
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjSizeDmg))
            {
                // Uses sizeForce as built so far, including the ×2 from the huge-projectile roll.
                SkillInstance.ExtraDmgMultiplier *= sizeForce;
            }
            if (SkillInstance.SkillID == SkillDB.LightningSpear &&
                caster.UnitBuffs.HasBuff(BuffDB.KeenEyeBuff))
            {
                PenetrateCnt += 2;
            }



        }

        //完美投射物|固定投射物
        if (SkillInstance.ContainsSupportGem(SupportGemDB.FullPenetrationSup)
        || SkillInstance.ContainsSupportGem(SupportGemDB.FixedProjectileSup))
        {
            //完美弹道支持时，穿透次数-1
            PenetrateCnt = Mathf.Max(0, PenetrateCnt - 1);

            if (SkillInstance.ContainsSupportGem(SupportGemDB.FixedProjectileSup))
            {
                PenetrateCnt = 0;
                BounceCount = 0;
            }
        }
        // Scale is applied last, after every size multiplier has been collected.
        EffectTransform.localScale *= sizeForce;

    }

    public virtual void Update()
    {
        if (GameCore.GameState.Value == GameStates.BattleEnd
            || GameCore.GameState.Value == GameStates.PrepareBattle)
        {
            // Projectiles left over outside of battle are ended right away.
            EffectFinished();
            return;
        }
        if (ClickCountText != null)
            ClickCountText.transform.rotation = Quaternion.identity;
        //飞行一段时间后追踪目标
        if (LifeTimer >= 0.2f && IsTracing)
        {
            if (_TargetDisplay != null)
            {
                if (_TargetDisplay.GetUnitInstance() == null || !_TargetDisplay.GetUnitInstance().IsAlive)
                {
                    this.GetSystem<BattleManageSystem>().SwitchTargetUnit(this, _TargetDisplay.BattlePosition);
                }
            }
            // Checked again because the retarget call above may have changed _TargetDisplay.
            if (_TargetDisplay != null)
            {
                // Aims one unit above the target transform's position.
                Vector3 targetDir = _TargetDisplay.UnitTransform.position + Vector3.up - transform.position;
                //断言方向与朝向
                Debug.Assert(Direction != Vector3.zero);
                //追踪强度与时间相关，超过一定时间追踪强度大幅提升。
                float t = Mathf.Clamp(TrackingStength * LifeTimer, TrackingStength, TrackingStength * 2);
                // Lerp clamps its factor to 1, so a large t × deltaTime snaps straight to the
                // target direction.
                Direction = Vector3.Lerp(Direction, targetDir, t * Time.deltaTime).normalized;
                //计算方向的角度，转换为Quaternion

                float angle = Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg;
                //将物体的Z轴方向对准子弹方向
                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            }
        }

        //向前运动
        transform.position += Direction * ProjectileSpeed * Time.deltaTime;

        //判断范围
        Collider2D[] aroundColliders = Physics2D.OverlapCircleAll(EffectTransform.position, EffectRadius);

        var playerModel = this.GetModel<PlayerModel>();
        //遍历范围内的敌人
        foreach (var collider in aroundColliders)
        {
            //排除已经命中过的
            if (ExcludeColliders.Contains(collider) || collider == null)
                continue;
            //我方攻击是否命中敌人，对方攻击是否命中我方
            if (_Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player
                && collider.gameObject.tag == "Enemy"
            ||
            _Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy
            && collider.gameObject.tag == "Player"
            )
            {
                // Colliders without an anim controller or its parent unit are skipped.
                UnitAnimController unitAnimController = collider.GetComponent<UnitAnimController>();
                if (unitAnimController == null || unitAnimController.Parent == null)
                    continue;

                // Records the hit unit so EffectFinished can spawn the end effect there.
                EndEffectTransform = unitAnimController.MonsterTransform;
                //天生穿透
                if (_Caster.UnitType == BattleUnitType.Player)
                {
                    // On an ignited target this may add a penetration before the end check below,
                    // letting the projectile keep going.
                    if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PenIgniteTarget)
                        && unitAnimController.Parent.GetUnitInstance() != null
                        && unitAnimController.Parent.GetUnitInstance().UnitBuffs.HasBuff(BuffDB.Ignite)
                        && this.GetUtility<Utility>().IsSuccessTrigger(80))
                    {
                        PenetrateCnt += 1;
                    }
                }

                CastSkillOnTarget(unitAnimController.Parent, unitAnimController.transform, _CurPenCnt, _CurBounceCnt);

                // The hit may have ended the battle, so the projectile stops without an end
                // effect.
                if (GameCore.GameState.Value != GameStates.Battle)
                {
                    EndEffectTransform = null;
                    EffectFinished();
                    return;
                }
                // Prevents hitting this collider again while it stays inside the circle.
                ExcludeColliders.Add(collider);

                //如果不会穿透，销毁
                if (SkillInstance.ContainsSupportGem(SupportGemDB.FixedProjectileSup)
                    ||
                _CurBounceCnt >= BounceCount
                    && _CurPenCnt >= PenetrateCnt)
                {
                    if (TrailTransform != null)
                    {
                        // Detaching lets the trail stay in the scene after the projectile ends.
                        TrailTransform.SetParent(null);
                        NeedInitTrail = true;
                    }
                    EffectFinished();
                    return;
                }

                //重新计算目标，电锤
                if (_CurBounceCnt < BounceCount)
                {
                    this.GetSystem<BattleManageSystem>().SwitchTargetUnit(this, unitAnimController.Parent.BattlePosition);
                    // Points straight at the new target, one unit above its position.
                    Direction = (_TargetDisplay.UnitTransform.position + Vector3.up - transform.position).normalized;
                    float angle = Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg;
                    transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                    //穿透，但是不计入PenetrateCnt;
                    _CurBounceCnt += 1;                    
                    // Leaves the loop so no other collider in this frame is hit after retargeting.
                    break;
                }
                else if (_CurPenCnt < PenetrateCnt)
                {
                    _CurPenCnt += 1;
                    // The event is sent for the unit whose collider was just hit.
                    this.GetSystem<BuffSystem>()
                        .TriggerBuffEvent(_Caster,
                        unitAnimController.Parent.GetUnitInstance(),
                        EventBuffTriggerType.ProjectilePenetrate);
                }
            }
        }
        // Drops excluded colliders that left the circle, so they can be hit again if they come
        // back.
        UpdateExcludeColliders(aroundColliders.ToList());
        // Cleared so that expiry below spawns no end effect at the last hit's position.
        EndEffectTransform = null;
        //更新飞行时间
        if (LifeTimer < ProjectileDuration)
        {
            LifeTimer += Time.deltaTime;

            if (LifeTimer >= ProjectileDuration)
            {
                EffectFinished();
                return;
            }
        }

        // Runs only when the projectile is still alive this frame.
        AutoClick();
    }
    //当前特效完成
    public override void EffectFinished()
    {
        // The end effect spawns only when a hit in this frame set EndEffectTransform.
        if (EndEffectPrefab != null && EndEffectTransform != null)
        {
            GameObject objEffect = Instantiate(EndEffectPrefab,
                new Vector3(EndEffectTransform.position.x + OffSetX, EndEffectTransform.position.y),
                Quaternion.identity);
            // The spawned prefab is expected to carry a SkillEffectView, which is given the same
            // caster, target and skill.
            objEffect.GetComponent<SkillEffectView>().Init(_Caster, _TargetDisplay, SkillInstance);
        }

        base.EffectFinished();
    }

    /// <summary>
    /// 更新要排除的碰撞体
    /// </summary>
    /// <param name="hitEnemies"></param>
    private void UpdateExcludeColliders(List<Collider2D> hitEnemies)
    {
        // Walking backward keeps indexes valid while items are removed.
        for (int i = ExcludeColliders.Count - 1; i >= 0; i--)
        {
            if (!hitEnemies.Contains(ExcludeColliders[i]))
            {
                ExcludeColliders.Remove(ExcludeColliders[i]);
            }
        }
    }

    public override void ResetSkillEffect(SkillEffectView originSkillEffect)
    {
        base.ResetSkillEffect(originSkillEffect);

        // originSkillEffect is expected to be a ProjectileView; its fields hold the unmodified
        // prefab values.
        ProjectileView originProjSkillEffect = originSkillEffect as ProjectileView;

        // The trail is rebuilt only if it was detached earlier and the VFX-blocking setting is
        // off.
        if (originProjSkillEffect.TrailTransform != null && NeedInitTrail && !this.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX)
        {
            GameObject objTrail = Instantiate(originProjSkillEffect.TrailTransform.gameObject);
            // Passing false keeps the copy's local transform values, so it sits relative to this
            // projectile.
            objTrail.transform.SetParent(transform, false);
            TrailTransform = objTrail.transform;
            NeedInitTrail = false;
        }
        ProjectileSpeed = originProjSkillEffect.ProjectileSpeed;
        ProjectileDuration = originProjSkillEffect.ProjectileDuration;
        IsTracing = originProjSkillEffect.IsTracing;
        TrackingStength = originProjSkillEffect.TrackingStength;
        PenetrateCnt = originProjSkillEffect.PenetrateCnt;
        BounceCount = originProjSkillEffect.BounceCount;

        EndEffectTransform = null;
        // A reused projectile must start with no excluded colliders.
        ExcludeColliders.Clear();
    }

    public virtual void ResetTrailTransform()
    {
        if (TrailTransform != null)
        {
            // Clearing the trail points stops a reused projectile from drawing a line from its old
            // position.
            TrailTransform.GetComponent<TrailRenderer>().Clear();
            foreach (var trailRenderer in TrailTransform.GetComponentsInChildren<TrailRenderer>())
            {
                trailRenderer.Clear();
            }
        }
    }
}
