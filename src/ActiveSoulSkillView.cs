/*
 * Keeps one pooled slot view per active soul skill under this object's transform. The slots are
 * seeded from the hero save data at Start, then kept in step with ModifySoulSkillActiviable
 * events. The pool's callbacks instantiate the prefab inactive, activate it on Get, deactivate it
 * on Release, and Destroy whatever the pool will not keep. The dictionary keyed by skill ID is how
 * an event finds the slot to return. Awake must run before Start, because Start draws from the
 * pool that Awake builds.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using UnityEngine.Pool;

public class ActiveSoulSkillView : MonoBehaviour,IController
{
    public GameObject SoulSkillPrefab;
    public IObjectPool<GameObject> SoulSkillObjectPool;
    /// <summary>
    /// Holds at most one slot per skill ID, so an activation event for an ID that is already
    /// present adds nothing.
    /// </summary>
    public Dictionary<int, ActiveSoulSkillSlotView> ActiveSoulSkillDict = new Dictionary<int, ActiveSoulSkillSlotView>() ;

    private SkillSystem _SkillSystem;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    private void Awake()
    {
        _SkillSystem = this.GetSystem<SkillSystem>();
        // With collectionCheck set to true, releasing the same object twice throws; the pool
        // starts with a capacity of 10 and retains up to 10000 released objects, and any beyond
        // that go to OnDestroyItem.
        SoulSkillObjectPool = new ObjectPool<GameObject>(CreateItem, OnGet,OnRelease, OnDestroyItem, true, 10, 10000);
    }

    private void Start()
    {
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        var activeSkills = heroSaveData.ActiveSoulSkills;
        for (int i = 0; i < activeSkills.Count; i++)
        {
            ActiveSoulSkillSlotView activeSkill = SoulSkillObjectPool.Get().GetComponent<ActiveSoulSkillSlotView>();
            activeSkill.SetView(activeSkills[i].SkillID);
            // Save entries need distinct SkillIDs here, since Dictionary.Add throws on a repeated
            // key.
            ActiveSoulSkillDict.Add(activeSkills[i].SkillID, activeSkill);
        }
        //监听灵魂技能变动
        this.RegisterEvent<ModifySoulSkillActiviable>(e =>
        {
            if (e.IsActive == true && ActiveSoulSkillDict.ContainsKey(e.ActiveSoulSkillID) == false)
            {
                ActiveSoulSkillSlotView activeSkill = SoulSkillObjectPool.Get().GetComponent<ActiveSoulSkillSlotView>();
                activeSkill.SetView(e.ActiveSoulSkillID);
                ActiveSoulSkillDict.Add(e.ActiveSoulSkillID, activeSkill);
            }
            else if (e.IsActive == false && ActiveSoulSkillDict.ContainsKey(e.ActiveSoulSkillID) == true&&ActiveSoulSkillDict[e.ActiveSoulSkillID].gameObject.activeSelf == true)
            {
                // Deactivation only returns a slot that exists and is still active; Release hides
                // it through OnRelease before its key is dropped, so the same ID can be activated
                // again later.
                SoulSkillObjectPool.Release(ActiveSoulSkillDict[e.ActiveSoulSkillID].gameObject);
                ActiveSoulSkillDict.Remove(e.ActiveSoulSkillID);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    private GameObject CreateItem()
    {
        // Passing false for worldPositionStays places the slot by its prefab's local values under
        // this transform.
        GameObject gameObject = Instantiate(SoulSkillPrefab, transform, false);
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// 获取元素时调用，激活可用对象。
    /// </summary>
    private void OnGet(GameObject gameObject)
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// 归还元素时调用，禁用不可见对象。
    /// </summary>
    private void OnRelease(GameObject gameObject)
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 当超过最大容量时，使用Destroy销毁对象。
    /// </summary>
    private void OnDestroyItem(GameObject gameObject)
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Clearing destroys the inactive objects the pool still holds through OnDestroyItem; the
        // null check covers the case where Awake never ran.
        SoulSkillObjectPool?.Clear();
    }
}
