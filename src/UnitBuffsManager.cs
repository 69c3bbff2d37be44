/*
 * Shows a unit's buffs as icons in a fixed set of BuffView slots and as pooled effect objects
 * parented to the unit, driven by buff add and remove events. BuffEffects maps each buff id to its
 * live effect object. ClearEffect returns one effect to the pool or destroys it. ClearEffects
 * empties all of them when the game leaves Battle or Pause, when the unit at Parent's
 * BattlePosition dies or is removed, and when this component is disabled or destroyed. The buff
 * events also freeze or unfreeze the unit's animator, depending on whether BattleManageSystem
 * reports the unit as controlled.
 */
using QFramework;
using System.Collections.Generic;
using UnityEngine;

public class UnitBuffsManager : MonoBehaviour, IController
{
    public BuffView[] BuffViews;

    public BattleUnitDisplay Parent;

    public Dictionary<int,GameObject> BuffEffects;

    /// <summary>
    /// Returns the first hidden slot, or -1 when every slot is in use.
    /// </summary>
    public int GetInactiveBuffViewIndex()
    {
        for (int i = 0; i < BuffViews.Length; i++)
        {
            if (!BuffViews[i].gameObject.activeSelf)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Finds the visible slot already showing buffID, so that a reapplied buff reuses its icon
    /// instead of taking a second slot; returns -1 if there is none.
    /// </summary>
    public int GetActiveBuffViewIndex(int buffID)
    {
        for (int i = 0; i < BuffViews.Length; i++)
        {
            if (BuffViews[i].gameObject.activeSelf && BuffViews[i].BuffId == buffID)
            {
                return i;
            }
        }

        return -1;
    }

    void Awake()
    {
        BuffEffects = new Dictionary<int, GameObject>();

        // Pause is grouped with Battle so that pausing keeps the effects; any other state clears
        // them.
        GameCore.GameState.Register((state =>
        {
            switch (state)
            {
                case GameStates.Battle:
                case GameStates.Pause:
                    break;
                default:
                    ClearEffects();
                    break;
            }
        })).UnRegisterWhenGameObjectDestroyed(this.gameObject);


        this.RegisterEvent<BattleUnitDieEvent>(e =>
        {
            if (Parent && e.BattleUnit.BattlePosition == Parent.BattlePosition)
            {
                ClearEffects();
            }
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);

        this.RegisterEvent<RemoveBattleUnitEvent>(e =>
        {
            if (Parent && e.BattleUnit.BattlePosition == Parent.BattlePosition)
            {
                ClearEffects();
            }
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);

        this.RegisterEvent<BuffAddEvent>(e =>
        {
            // Events for a dead owner, or arriving while the display is inactive, are ignored.
            if (!Parent || !Parent.gameObject.activeInHierarchy || !e.Owner.IsAlive)
            {
                return;
            }

            if (Parent.GetUnitInstance() == null)
            {
                return;
            }


            if (e.Owner != Parent.GetUnitInstance())
            {
                return;
            }

            // Any existing effect for this id is cleared before a new one is taken from the pool,
            // so a reapplied buff never leaves two copies attached.
            if (this.GetSystem<BuffSystem>().GetBuffEffect(e.BuffId) != null)
            {
                ClearEffect(e.BuffId);

                GameObject buffEffect = SkillEffectPoolManager.Instance.GetBuffEffect(e.BuffId);

                buffEffect.transform.SetParent(Parent.UnitTransform);
                buffEffect.transform.position = Parent.UnitTransform.position;

                buffEffect.SetActive(true);

                BuffEffects[e.BuffId] = buffEffect;
            }

            int index = GetActiveBuffViewIndex(e.BuffId);
            if (index == -1)
            {
                index = GetInactiveBuffViewIndex();
            }

            // When every slot is taken the icon is not shown. Buffs flagged IsHideOnDisplay can
            // still get an effect but never an icon.
            if (index != -1 && !this.GetSystem<BuffSystem>().GetBuffSO(e.BuffId).Config.IsHideOnDisplay)
            {
                BuffViews[index].gameObject.SetActive(true);
                BuffViews[index].BuffId = e.BuffId;
                BuffViews[index].BuffIcon.sprite = this.GetSystem<BuffSystem>().GetBuffSO(e.BuffId).Icon;
            }

            if (Parent.UnitAnimCtr != null)
            {
                // The stun is checked again on each added buff and is applied only while
                // BattleManageSystem reports the unit as controlled.
                if (this.GetSystem<BattleManageSystem>().IsUnitControlled(Parent.GetUnitInstance()))
                {
                    Parent.UnitAnimCtr.SetUnitStuned(true);
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);

        this.RegisterEvent<BuffRemoveEvent>(e =>
        {
            if (Parent.GetUnitInstance() == null)
            {
                return;
            }


            if (e.Owner != Parent.GetUnitInstance())
            {
                return;
            }

            if (this.GetSystem<BuffSystem>().GetBuffEffect(e.BuffId) != null)
            {
                ClearEffect(e.BuffId);
            }


            int index = GetActiveBuffViewIndex(e.BuffId);

            if (index != -1 && !this.GetSystem<BuffSystem>().GetBuffSO(e.BuffId).Config.IsHideOnDisplay)
            {
                BuffViews[index].gameObject.SetActive(false);
            }


            if (Parent.UnitAnimCtr != null)
            {
                // The animator resumes only once BattleManageSystem no longer reports the unit as
                // controlled.
                if (!this.GetSystem<BattleManageSystem>().IsUnitControlled(Parent.GetUnitInstance()))
                {
                    Parent.UnitAnimCtr.SetUnitStuned(false);
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);
    }

    private void ClearEffect(int buffId)
    {
        if (BuffEffects == null || !BuffEffects.TryGetValue(buffId, out GameObject effect))
        {
            return;
        }

        // The entry is removed before the object is handled, so an effect that is already null
        // still leaves the map without that id.
        BuffEffects.Remove(buffId);

        if (effect == null)
        {
            return;
        }


        // Particles and trails, including those on inactive children, are cleared so that a
        // recycled effect does not show leftover particles or trail segments when it is reused.
        var particles = effect.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < particles.Length; i++)
        {
            particles[i].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        var trails = effect.GetComponentsInChildren<TrailRenderer>(true);
        for (int i = 0; i < trails.Length; i++)
        {
            trails[i].Clear();
        }


        var poolMgr = SkillEffectPoolManager.Instance;
        // An effect whose id has no pool in SkillEffectPoolManager is destroyed instead of
        // recycled.
        if (poolMgr && poolMgr.BuffEffectPoolDict.ContainsKey(buffId))
        {
            poolMgr.RecycleBuffEffect(buffId, effect);
        }
        else
        {
            Destroy(effect);
        }
    }

    private void ClearEffects()
    {
        if (BuffEffects == null)
        {
            return;
        }

  
        // The keys are copied first because ClearEffect removes entries, and changing a Dictionary
        // while enumerating it throws.
        var keys = new List<int>(BuffEffects.Keys);
        for (int i = 0; i < keys.Count; i++)
        {
            ClearEffect(keys[i]);
        }
    }

    void OnDisable()
    {
        ClearEffects();
    }

    void OnDestroy()
    {
        ClearEffects();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
