using System.Collections;
using QFramework;
using TMPro;
using UnityEngine;

/// <summary>
/// The component on a skill's effect prefab. It holds the skill's effects and runs each one's
/// CastSkill on a target. Played from the prefab itself, or as a pooled instance that is handed
/// back to the pool after EffectDuration.
/// </summary>
public class SkillEffectView : MonoBehaviour, IController
{
    [SerializeReference]
    public SkillEffect[] Effects;

    public Transform EffectTransform;
    public float EffectRadius = 0.5f;
    public float EffectDuration = 1f;
    public int ClickCount = 1;
    public TextMeshPro ClickCountText;

    [HideInInspector]
    public SkillInstance SkillInstance;
    protected BattleUnit _Caster;
    protected BattleUnitDisplay _TargetDisplay;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void CastSkillEffect(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, Transform effectTransform, int penetrateCnt, int bounceCnt)
    {
        // An effect without skill effects (a plain visual) casts nothing.
        if (Effects == null || Effects.Length == 0)
            return;
        BattleUnit target = targetDisplay != null ? targetDisplay.GetUnitInstance() : null;
        foreach (SkillEffect effect in Effects)
            effect?.CastSkill(caster, targetDisplay, skillInstance, penetrateCnt, bounceCnt);
        this.GetSystem<CareerTalentSystem>().AfterEffects(caster, target, skillInstance);
    }

    /// <summary>
    /// Starts a placed instance: the skill lands on the target at once, the visual stays for
    /// EffectDuration.
    /// </summary>
    public void Init(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int repeatCount = 0)
    {
        _Caster = caster;
        _TargetDisplay = targetDisplay;
        SkillInstance = skillInstance;
        if (targetDisplay != null)
            CastSkillOnTarget(targetDisplay, targetDisplay.UnitTransform, 0, 0);
        StartCoroutine(FinishAfter(EffectDuration));
    }

    private IEnumerator FinishAfter(float duration)
    {
        yield return new WaitForSeconds(duration);
        EffectFinished();
    }

    protected void CastSkillOnTarget(BattleUnitDisplay targetDisplay, Transform hitTransform, int penetrateCnt, int bounceCnt)
    {
        CastSkillEffect(_Caster, targetDisplay, SkillInstance, hitTransform, penetrateCnt, bounceCnt);
    }

    public void SetTarget(BattleUnitDisplay targetDisplay)
    {
        _TargetDisplay = targetDisplay;
    }

    /// <summary>
    /// Clicks are counted when the effect is made; nothing is left to click on a plain effect.
    /// </summary>
    protected virtual void AutoClick()
    {
    }

    public virtual void EffectFinished()
    {
        if (!gameObject.activeSelf)
            return;
        SkillEffectPoolManager.Instance.RecycleSkillEffect(gameObject);
    }

    /// <summary>
    /// Puts a reused instance back to its prefab's values.
    /// </summary>
    public virtual void ResetSkillEffect(SkillEffectView originSkillEffect)
    {
        EffectRadius = originSkillEffect.EffectRadius;
        EffectDuration = originSkillEffect.EffectDuration;
        ClickCount = originSkillEffect.ClickCount;
        if (EffectTransform != null && originSkillEffect.EffectTransform != null)
            EffectTransform.localScale = originSkillEffect.EffectTransform.localScale;
        SkillInstance = null;
        _Caster = null;
        _TargetDisplay = null;
    }
}
