/*
 * Spawns a particle prefab named by the event from Resources at a battle unit's display, but only
 * during battle and only when VFX are not blocked in settings. The instance is parented under the
 * battle manager and timed to be destroyed after its longest particle lifetime.
 * CareerTalentParticlePlayback on the prefab clears and replays its particles on enable. When
 * Transient is set, it destroys itself once the state leaves Battle and Pause, or once its bound
 * unit dies or loses its display. The prefab needs that component at its root, because Play calls
 * BindTarget on the GetComponent result directly.
 */
using UnityEngine;

public sealed class CareerTalentParticlePlayback : MonoBehaviour
{
    public bool Transient;
    private ParticleSystem[] particles;
    private TrailRenderer[] trails;
    private BattleUnit target;
    private BattleUnitDisplay targetView;

    public void BindTarget(BattleUnit owner, BattleUnitDisplay display)
    {
        target = owner;
        targetView = display;
    }

    private void OnEnable()
    {
        // ClearParticles fills the cached arrays on its first call, so the particle array is never
        // null by the loop below.
        ClearParticles();
        foreach (var p in particles) if (p) p.Play(false);
    }

    private void Update()
    {
        // 持续状态：离开战斗或单位死亡、失去显示后不应遗留效果。
        if (Transient && ((GameCore.GameState.Value != GameStates.Battle
            && GameCore.GameState.Value != GameStates.Pause)
            || target != null && (!target.IsAlive || targetView == null || !targetView.isActiveAndEnabled)))
        {
            // Deactivating first runs OnDisable, which clears the particles before Destroy takes
            // effect; when no target is bound, only the game state can trigger this.
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

    private void OnDisable()
    {
        ClearParticles();
        // Transient instances never survive being disabled, even when something outside this
        // script disables them.
        if (Transient && Application.isPlaying) Destroy(gameObject);
    }

    private void ClearParticles()
    {
        // The arrays are gathered once, including inactive children, and reused on every later
        // enable and disable.
        if (particles == null) particles = GetComponentsInChildren<ParticleSystem>(true);
        if (trails == null) trails = GetComponentsInChildren<TrailRenderer>(true);
        foreach (var p in particles) if (p) p.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        foreach (var t in trails) if (t) t.Clear();
    }
}

public readonly struct CareerTalentParticleEvent
{
    public readonly string Name;
    public readonly BattleUnit Target;
    public CareerTalentParticleEvent(string name, BattleUnit target) { Name = name; Target = target; }
}

public static class CareerTalentParticles
{
    public static void Play(BattleManager manager, CareerTalentParticleEvent effect)
    {
        if (GameCore.GameState.Value != GameStates.Battle || effect.Target == null
            || GameCore.Interface.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX) return;
        var display = manager.GetBattleUnitDisplay(effect.Target.BattlePosition);
        var prefab = Resources.Load<GameObject>("CareerTalentParticles/" + effect.Name);
        if (!display || display.UnitTransform == null || prefab == null) return;

        // Spawns at the unit's world position with no rotation; the later SetParent keeps world
        // placement because worldPositionStays is true.
        var instance = Object.Instantiate(prefab, display.UnitTransform.position, Quaternion.identity);
        // 效果生命只受战斗状态管理，不挂在可能被Reset重建的局部表现层下。
        instance.transform.SetParent(manager.transform, true);
        instance.GetComponent<CareerTalentParticlePlayback>()
            .BindTarget(effect.Target, display);
        // Lifetime is the largest delay plus duration plus lifetime over all systems, with a floor
        // of 0.1 s; for example, 0.5 + 1 + 2 gives 3.5, and destruction comes at 3.55 s.
        float life = 0.1f;
        foreach (var particle in instance.GetComponentsInChildren<ParticleSystem>(true))
        {
            var main = particle.main;
            life = Mathf.Max(life, main.startDelay.constantMax + main.duration + main.startLifetime.constantMax);
        }
        Object.Destroy(instance, life + 0.05f);
    }
}
