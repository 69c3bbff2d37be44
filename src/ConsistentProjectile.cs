/*
 * A beam projectile that flies at StartSpeed until its first hit and at ProjectileSpeed after
 * that. Once 0.2 s have passed it can steer toward its target, and after its first Border trigger
 * it can reflect off later ones. Every DamagePeriod it scans a circle around EffectTransform and
 * casts the skill on each opposing unit found. It ends at ProjectileDuration, when the battle ends
 * or is being prepared, when a hit ends the battle, or, with LimitHitCountByBuffLayers, after a
 * hit count derived from buff layers. ResetSkillEffect clears the per-shot state so that a reused
 * instance starts fresh.
 */
using QFramework;
using UnityEngine;

public class ConsistentProjectile : ProjectileView
{
    //射线的初始速度(射线离开发射器后会开始持续加速)
    public float StartSpeed;
    //射线的伤害判定周期
    public float DamagePeriod;
    //射线自主反弹(区域)
    public bool IsRegionalBounce;
    //是否进入了区域
    public bool IsInner;
    [Header("Buff layer hit limit")]
    public bool LimitHitCountByBuffLayers;
    [ConditionalField(nameof(LimitHitCountByBuffLayers), true)] public int HitCountBuffID;
    [ConditionalField(nameof(LimitHitCountByBuffLayers), true)] public int BaseHitCount = 2;
    [ConditionalField(nameof(LimitHitCountByBuffLayers), true)] public int BuffLayersPerExtraHit = 5;
    [ConditionalField(nameof(LimitHitCountByBuffLayers), true)] public int MaxHitCount = 5;
    //判定周期的计时器
    private float _DamageTimer;
    //是否射线已经击中目标
    private bool _IsHitTarget;
    private int _HitCount;
    private int _HitLimit;

    public void Awake()
    {
        // Starting the timer at DamagePeriod lets the first frame scan at once; ResetSkillEffect
        // sets it to 0 instead, so a reset projectile waits a full period before its first scan.
        _DamageTimer = DamagePeriod;
        _IsHitTarget = false;
    }

    public override void Update()
    {
        if (GameCore.GameState.Value == GameStates.BattleEnd || GameCore.GameState.Value == GameStates.PrepareBattle) { EffectFinished(); return; }
        // A value of 0 means the limit has not been computed yet; it is worked out once after each
        // reset, on the first Update.
        if (_HitLimit == 0) _HitLimit = GetHitLimit();
        //如果被设定成会追踪 且已经飞行了一小段时间(为了特效更好看)
        if (LifeTimer >= 0.2f && IsTracing == true && _TargetDisplay != null)
        {
            //计算自身与目标的位置差
            Vector3 Temp = _TargetDisplay.UnitTransform.position + Vector3.up - this.transform.position;
            //根据制导力强度插值算出发射器的下个一位移方向
            Direction = Vector3.Lerp(Direction, Temp, TrackingStength * Time.deltaTime).normalized;
            //计算发射器的朝向旋转
            float Angle = Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg;
            // Atan2(y, x) gives the heading from the +X axis, so rotating about Z points the
            // object's right side along Direction.
            this.transform.rotation = Quaternion.AngleAxis(Angle, Vector3.forward);
        }
        //如果已经击中了目标
        if (_IsHitTarget)
        {
            //射线匀速前进
            this.transform.position += Direction * ProjectileSpeed * Time.deltaTime;
        }
        //如果射线还没有击中目标
        else
        {
            //射线初速度进行前进
            this.transform.position += Direction * StartSpeed * Time.deltaTime;
        }
        #region 伤害判定区域
        //伤害判定周期计时
        if (_DamageTimer < DamagePeriod)
            _DamageTimer += Time.deltaTime;
        else
        {
            //获取范围内的所有碰撞体
            var enemys = Physics2D.OverlapCircleAll(EffectTransform.position, EffectRadius);
            //遍历范围内的碰撞体
            foreach (var enemy in enemys)
            {
                // Every collider in the circle is processed within one scan, so several opposing
                // units can each be hit in the same period.
                if (enemy != null)
                {
                    //如果是玩家的技能 且 命中了敌人
                    if (_Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player && enemy.gameObject.tag == "Enemy" ||
                        //如果是敌人的技能 且 命中了玩家
                        _Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy && enemy.gameObject.tag == "Player")
                    {

                        //视为技能成功命中
                        UnitAnimController Target = enemy.GetComponent<UnitAnimController>();
                        //如果没获取到目标
                        if (Target == null) continue;
                        //如果没有父节点
                        if (Target.Parent == null) continue;
                        // Damage is applied before any limit check, so the hit that reaches the
                        // limit still lands.
                        CastSkillOnTarget(Target.Parent, Target.transform,0,0);
                        // 伤害导致战败时不再继续追加命中（会执行到此、在敌人正在播放死亡动画期间造成多余伤害）
                        if (GameCore.GameState.Value != GameStates.Battle)
                        {
                            EffectFinished();
                            return;
                        }
                        //命中后立即归零 以产生造成多段伤害的效果
                        _IsHitTarget = true;
                        // Resetting the timer inside the loop still lets the remaining colliders
                        // in this scan be hit; the next scan waits a full DamagePeriod.
                        _DamageTimer = 0;
                        // The counter only advances when the limit is enabled; for example, with a
                        // limit of 3 the third hit ends the effect.
                        if (LimitHitCountByBuffLayers && ++_HitCount >= _HitLimit)
                        {
                            EffectFinished();
                            return;
                        }
                    }
                }
            }
        }
        #endregion
        // Once LifeTimer reaches ProjectileDuration this block stops running, and EffectFinished
        // is called once at the crossing.
        if (LifeTimer < ProjectileDuration)
        {
            LifeTimer += Time.deltaTime;
            if (LifeTimer >= ProjectileDuration)
            {
                EffectFinished();
                return;
            }
        }
    }

    /// <summary>
    /// Sums HitCountBuffID layers over the living units returned for the target display's side (the
    /// flag is whether that display is Player). With no target display the layer sum stays 0, which
    /// gives the base count; with the limit off, the result is int.MaxValue.
    /// </summary>
    private int GetHitLimit() { if (!LimitHitCountByBuffLayers) return int.MaxValue; int layers = 0; if (_TargetDisplay != null) { var units = this.GetSystem<BattleManageSystem>().GetTargetBattleUnits(_TargetDisplay.BattlePosition.DisplayType == BattleUnitDisplayType.Player); for (int i = 0; i < units.Length; i++) if (units[i] != null && units[i].IsAlive) layers += units[i].UnitBuffs.GetBuffLayer(HitCountBuffID); } return CalculateHitLimit(layers, BaseHitCount, BuffLayersPerExtraHit, MaxHitCount); }

    /// <summary>
    /// Example: with 12 layers, base 2, 5 layers per extra hit and max 5, the extra hits are 2,
    /// giving 4. With 30 layers the extras are 6, so 8 is clamped to 5. Negative layers count as 0,
    /// a non-positive divisor adds no extras, and a max below base yields base.
    /// </summary>
    public static int CalculateHitLimit(int totalBuffLayers, int baseHitCount, int buffLayersPerExtraHit, int maxHitCount)
    { int maximum = Mathf.Max(baseHitCount, maxHitCount); int extraHits = buffLayersPerExtraHit > 0 ? Mathf.Max(0, totalBuffLayers) / buffLayersPerExtraHit : 0; return Mathf.Clamp(baseHitCount + extraHits, baseHitCount, maximum); }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        //如果进入了边界
        if (collision.gameObject.CompareTag("Border") && IsRegionalBounce)
        {
            //如果还没进入过边界区域
            if (IsInner == false)
            {
                // The first Border contact only marks the beam as inside the region, so it can
                // cross in without reflecting.
                IsInner = true;
            }
            //如果已经进入过了边界 则进行反弹
            else
                this.Direction = Vector2.Reflect(Direction.normalized, collision.transform.right.normalized);
        }
    }

    /// <summary>
    /// Zeroing the hit limit makes Update recompute it from the current buff layers for the new
    /// shot.
    /// </summary>
    public override void ResetSkillEffect(SkillEffectView originSkillEffect)
    {
        base.ResetSkillEffect(originSkillEffect);
        IsInner = false;
        _IsHitTarget = false;
        _DamageTimer = 0;
        _HitCount = 0;
        _HitLimit = 0;
    }

    public override void ResetTrailTransform()
    {
        base.ResetTrailTransform();
    }
}
