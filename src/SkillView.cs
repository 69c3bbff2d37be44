/*
 * Keeps the skill bar in sync. Start gives each slot its index and view type and refreshes it,
 * then listens for base-attack changes and skill-equip inventory changes until the object is
 * destroyed. OnEnable and DealWithOffHandSkill refresh the main-hand slot and show the off-hand
 * slot only when an off-hand skill exists.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;

public class SkillView : MonoBehaviour, IController
{
    public SkillSlotView[] SkillPanelSlotViews;
    public GameObject MainHandBaseAttackSkill;
    public GameObject OffHandBaseAttackSkill;
    public GameObject ClickSkill;

    public SkillViewType SkillViewType;
    /// <summary>
    /// Binds the IController calls such as GetSystem and RegisterEvent to the GameCore
    /// architecture.
    /// </summary>
    public  IArchitecture GetArchitecture()
    {
        return Architecture<GameCore>.Interface;
    }

    private void Start()
    {
        ///初始化技能栏
        for (int i=0;i< SkillPanelSlotViews.Length;i++)
        {
            SkillPanelSlotViews[i].SlotIdx = i;
            SkillPanelSlotViews[i].ViewType = SkillViewType;
            SkillPanelSlotViews[i].RefreshSkillData();
        }

        //监听基础攻击技能的改变事件
        this.RegisterEvent<BaseSkillModifyEvent>(e =>
        {
            if (e.IsMainHand)
            {
                MainHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>().RefreshSkillData();
            }else 
            {
                DealWithOffHandSkill();
                // Passing true also finds the slot when the off-hand object is inactive, which
                // DealWithOffHandSkill may have just caused.
                OffHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>(true).RefreshSkillData();
            }
                
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            // Only skill-equip changes matter here; SlotIdx indexes the slot array directly, so it
            // must be below its length.
            if (e.InventoryType != InventoryType.SkillEquip) 
                return;
            SkillPanelSlotViews[e.SlotIdx].RefreshSkillData();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        ClickSkill.GetComponentInChildren<SkillSlotView>().RefreshSkillData();
    }

    private void OnEnable()
    {
        
        DealWithOffHandSkill();
        MainHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>().RefreshSkillData();
    }

    private void DealWithOffHandSkill()
    {
        var offhandSkill = this.GetSystem<SkillSystem>().GetOffHandSkillInstance();
        // An ID of -1 counts as no off-hand skill, the same as null.
        if(offhandSkill !=null && offhandSkill.SkillID != -1)
        {
             OffHandBaseAttackSkill.SetActive(true);
        }
        else
        {
            OffHandBaseAttackSkill.SetActive(false);
        }
        OffHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>(true).RefreshSkillData();
    }
}
