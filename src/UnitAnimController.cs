/*
 * Plays a battle unit's attack, cast, hit, death and revive animations through Animator triggers.
 * It tracks IsAttacking, IsCasting and a dead flag so that these actions do not override each
 * other; a dead unit ignores attack, cast and hit requests. Death disables the collider and plays
 * the sound and the Die trigger. When IsDeadFly is set, it also runs a DOTween hop sequence whose
 * completion fades the sprite and shadow and hands UnitObject to DestroySelfAfterDelayGracefully.
 */
using DG.Tweening;
using QFramework;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitAnimController : MonoBehaviour
{
    public GameObject UnitObject;

    public Animator UnitAnimator;

    [HideInInspector]
    public bool IsAttacking = false;
    [HideInInspector]
    public bool IsCasting = false;
    private bool _IsDead = false;

    public BattlePosition BattlePosition;
    public Transform MonsterTransform;
    public Collider2D UnitCollider;
    public Transform ShadowTransform;
    public SpriteRenderer UnitSpriteRenderer;

    public AudioClip DieSound;

    public BattleUnitDisplay Parent;

    [Header("跳跃参数")]
    public bool IsDeadFly = true;

    [ConditionalField("IsDeadFly",true)]
    public int jumpCount = 2;

    [ConditionalField("IsDeadFly", true)]
    public float firstJumpPower = 1f;

    [ConditionalField("IsDeadFly", true)]
    public float totalDistance = 2f;

    [ConditionalField("IsDeadFly", true)]
    public float totalDuration = 1f;

    public void SetUnitStuned(bool isStuned)
    {
        // Speed 0 freezes the animator on its current frame, and speed 1 resumes normal playback.
        UnitAnimator.speed = isStuned ? 0 : 1;
    }

    public void PlayNormalAttackAnimation()
    {
        if (_IsDead||IsCasting)
        {
            return;
        }

        IsAttacking = true;


        // Random.Range with int arguments excludes the upper bound, so AttackDice is 0 to 99.
        int atkIndex = Random.Range(0, 100);
        UnitAnimator.SetInteger("AttackDice", atkIndex);
        UnitAnimator.SetTrigger("Attack");
    }

    /// <summary>
    /// Waits UnitCastTime seconds, then calls OnFinished; the caller has to run it with
    /// StartCoroutine.
    /// </summary>
    public IEnumerator RegisterCastSequence(float UnitCastTime,System.Action OnFinished)
    {
        yield return new WaitForSeconds(UnitCastTime);

        OnFinished.Invoke();
    }

    public virtual void PlaySkillAnimation()
    {
        if (_IsDead)
        {
            return;
        }

        IsCasting = true;

        int atkIndex = Random.Range(0, 100);
        UnitAnimator.SetInteger("AttackDice", atkIndex);
        UnitAnimator.SetTrigger("Cast");
    }


   
    public virtual void PlayDieAnimation()
    {
        // The animator is unfrozen first, because at speed 0 a stunned unit would never advance
        // into its Die state.
        SetUnitStuned(false);

        UnitCollider.enabled = false;

        if(DieSound != null)
        {
            SoundManager.Instance.PlayEffect(DieSound);
        }

        _IsDead = true;
        UnitAnimator.SetTrigger("Die");

        if (IsDeadFly)
        {
            PlayDeathAnimation();
        }

        
    }

    public void DieAnimationFinished()
    {
        StartCoroutine(FadeOutSequence());
    }

    public void AttackFinished()
    {
        IsAttacking = false;
    }

    public void CastFinished()
    {
        IsCasting = false;
    }

    public void SetEnhanceStatus()
    {
        if (UnitSpriteRenderer != null)
        {
            UnitSpriteRenderer.material.SetFloat("_OuterOutlineFade", 1);
        }
    }

    public void Revive()
    {
        UnitCollider.enabled = true;
        UnitAnimator.SetTrigger("Revive");
        _IsDead = false;
    }

    public void PlayHitAnimation()
    {
        if (_IsDead)
        {
            return;
        }

        // A hit reaction is skipped during an attack or cast, so it cannot cut those animations
        // short.
        if (IsAttacking||IsCasting)
        {
            return;
        }


        UnitAnimator.SetTrigger("Hit");
    }

    public void PlayDeathAnimation()
    {
        _DeathSequence = DOTween.Sequence();

        // jumpCount is used as a divisor and is expected to be at least 1. With the defaults of 2
        // jumps, 1 second and 2 units, each hop lasts 0.5 seconds and covers 1 unit.
        float eachJumpDuration = totalDuration / jumpCount;
        float eachJumpDistance = totalDistance / jumpCount;


        Vector3 originalShadowScale = ShadowTransform.localScale;

        Vector3 originalMonsterPosition = MonsterTransform.position;
        Vector3 originalShadowPosition = ShadowTransform.position;

        for (int i = 0; i < jumpCount; i++)
        {
            // Each hop is one fifth as high as the one before and is measured from the start
            // position. The defaults give a hop of height 1 ending at +1, then a hop of height 0.2
            // ending at +2.
            float currentJumpPower = firstJumpPower * Mathf.Pow(0.2f,i);
            float currentJumpDistance = eachJumpDistance * (i + 1);

           
            Vector3 monsterTarget = originalMonsterPosition + (Vector3.right * currentJumpDistance);

            _DeathSequence.Append(
                MonsterTransform.DOJump(monsterTarget, currentJumpPower, 1, eachJumpDuration)
                    .SetEase(Ease.Flash)
            );

            // Append makes the hops play one after another, while Join runs the shadow's move and
            // scale alongside the hop just appended.
            _DeathSequence.Join(
                ShadowTransform.DOMoveX(originalShadowPosition.x + currentJumpDistance, eachJumpDuration)
            );

            // Higher hops shrink the shadow more: with the defaults the factor is 0.7 for the
            // first hop and 0.94 for the second.
            float scaleFactor = 1 - (currentJumpPower / firstJumpPower) * 0.3f;
            _DeathSequence.Join(
                ShadowTransform.DOScale(originalShadowScale * scaleFactor, eachJumpDuration)
            );
        }

        _DeathSequence.OnComplete(() =>
        {
            PlayFadeOutAnimation();
        });

        _DeathSequence.Play();
    }

    private IEnumerator FadeOutSequence()
    {
        SpriteRenderer monsterRenderer = MonsterTransform.GetComponent<SpriteRenderer>();
        if (monsterRenderer != null)
        {
            // The sprite fades over 0.5 seconds, and the shadow starts 0.2 seconds later and fades
            // over 0.3, so both finish together before their tweens are killed.
            monsterRenderer.DOFade(0f, 0.5f);
        }

        yield return new WaitForSeconds(0.2f);

        SpriteRenderer shadowRenderer = ShadowTransform.GetComponent<SpriteRenderer>();
        if (shadowRenderer != null)
        {
            shadowRenderer.DOFade(0f, 0.3f);
        }

        yield return new WaitForSeconds(0.3f);

        if (MonsterTransform != null)
        {
            MonsterTransform.DOKill();
        }
        if (ShadowTransform != null)
        {
            ShadowTransform.DOKill();
        }

        UnitObject.DestroySelfAfterDelayGracefully(0.5f);
    }

    public void PlayFadeOutAnimation()
    {
        UnitCollider.enabled = false;
        StartCoroutine(FadeOutSequence());
    }

    private Sequence _DeathSequence;

    public void OnDestroy()
    {
        // Tweens on the renderers and transforms, and the death sequence, are killed so that none
        // keeps running after this object is destroyed.
        MonsterTransform.GetComponent<SpriteRenderer>()?.DOKill();
        ShadowTransform.GetComponent<SpriteRenderer>()?.DOKill();

        MonsterTransform?.DOKill();
        ShadowTransform?.DOKill();

        _DeathSequence?.Kill();
    }
}
