using System.Collections.Generic;
using QFramework;
using UnityEngine;

/// <summary>
/// Scene singleton that pools effect objects: skill effects (and projectiles, terrains) by skill
/// id, buff effects by buff id. A pooled skill effect is reset from its prefab when it comes back.
/// </summary>
public class SkillEffectPoolManager : MonoBehaviour, IController
{
    public static SkillEffectPoolManager Instance;

    public Dictionary<int, Queue<GameObject>> SkillEffectPoolDict = new Dictionary<int, Queue<GameObject>>();
    public Dictionary<int, Queue<GameObject>> BuffEffectPoolDict = new Dictionary<int, Queue<GameObject>>();

    // The skill id each pooled skill effect was made for.
    private readonly Dictionary<GameObject, int> _SkillEffectIds = new Dictionary<GameObject, int>();

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        Instance = this;
    }

    public GameObject GetSkillEffect(int skillId)
    {
        var effect = Get(SkillEffectPoolDict, skillId, this.GetSystem<SkillSystem>().GetSkillConfig(skillId).EffectPrefab);
        _SkillEffectIds[effect] = skillId;
        return effect;
    }

    /// <summary>
    /// Takes back a finished skill effect. One the pool did not hand out is destroyed.
    /// </summary>
    public void RecycleSkillEffect(GameObject effect)
    {
        if (!_SkillEffectIds.TryGetValue(effect, out var skillId))
        {
            Destroy(effect);
            return;
        }

        var origin = this.GetSystem<SkillSystem>().GetSkillConfig(skillId).EffectPrefab;
        effect.GetComponent<SkillEffectView>().ResetSkillEffect(origin.GetComponent<SkillEffectView>());
        Recycle(SkillEffectPoolDict, skillId, effect);
    }

    public GameObject GetBuffEffect(int buffId)
    {
        return Get(BuffEffectPoolDict, buffId, this.GetSystem<BuffSystem>().GetBuffEffect(buffId));
    }

    public void RecycleBuffEffect(int buffId, GameObject effect)
    {
        Recycle(BuffEffectPoolDict, buffId, effect);
    }

    private GameObject Get(Dictionary<int, Queue<GameObject>> poolDict, int id, GameObject prefab)
    {
        var pool = GetPool(poolDict, id);
        // Handed out inactive; the caller places it and turns it on.
        var effect = pool.Count > 0 ? pool.Dequeue() : Instantiate(prefab, transform);
        effect.SetActive(false);
        return effect;
    }

    private void Recycle(Dictionary<int, Queue<GameObject>> poolDict, int id, GameObject effect)
    {
        effect.SetActive(false);
        effect.transform.SetParent(transform);
        var pool = GetPool(poolDict, id);
        if (!pool.Contains(effect)) pool.Enqueue(effect);
    }

    private static Queue<GameObject> GetPool(Dictionary<int, Queue<GameObject>> poolDict, int id)
    {
        if (!poolDict.TryGetValue(id, out var pool))
        {
            pool = new Queue<GameObject>();
            poolDict[id] = pool;
        }

        return pool;
    }
}
