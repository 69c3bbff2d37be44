using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Which skill a SkillSlotView shows: a stone of the skill inventory, a cast-sequence position,
/// or one of the hand/click skills.
/// </summary>
public enum SkillViewType
{
    SkillEquip,
    CastSequence,
    MainHand,
    OffHand,
    Click,
}

/// <summary>
/// One skill slot: shows the skill's icon and, for cast-sequence and click slots, its cooldown; hovered, the skill's
/// tooltip.
/// </summary>
public class SkillSlotView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    public int SlotIdx;
    public SkillViewType ViewType;
    public Image SkillIcon;
    public SkillCoolDownDisplay CoolDownDisplay;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        // Cooldown events index the player's cast sequence; -1 is the click skill.
        this.RegisterEvent<SkillCooldownModifyEvent>(e =>
        {
            if ((ViewType == SkillViewType.CastSequence && e.SkillIdx == SlotIdx) || (ViewType == SkillViewType.Click && e.SkillIdx == -1))
                CoolDownDisplay.SetCooldown(e.CurrentCooldownPercent);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public SkillInstance GetSkillInstance()
    {
        SkillSystem skillSystem = this.GetSystem<SkillSystem>();
        switch (ViewType)
        {
            case SkillViewType.SkillEquip: return skillSystem.GetSkillInstance(SlotIdx);
            case SkillViewType.CastSequence: return skillSystem.GetSkillInstanceFromSequence(SlotIdx);
            case SkillViewType.MainHand: return skillSystem.GetMainHandSkillInstance();
            case SkillViewType.OffHand: return skillSystem.GetOffHandSkillInstance();
            default: return skillSystem.GetClickSkillInstance();
        }
    }

    public void RefreshSkillData()
    {
        SkillInstance skill = GetSkillInstance();
        bool hasSkill = skill != null && skill.SkillID >= 0;
        SkillIcon.enabled = hasSkill;
        if (hasSkill)
            SkillIcon.sprite = this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).SkillIcon;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        SkillInstance skill = GetSkillInstance();
        if (skill != null && skill.SkillID >= 0)
            CommonToolTip<SkillInstruction>.ShowToolTip(new SkillInstruction { SkillInstance = skill });
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<SkillInstruction>.HideToolTip();
    }
}
