/*
 * One choice in the support gem pick view. When enabled, it shows the gem's icon and greys it out
 * unless the gem's level fits the slot being filled. Clicking fills an empty slot with this gem,
 * refreshes that slot and closes the tooltip and the view; hovering shows the tooltip.
 */
using UnityEngine;
using QFramework;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SupportPickEntry : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    public int SupportId;
    public Image GemImage;

    public  IArchitecture GetArchitecture()
    {
        return Architecture<GameCore>.Interface;
    }

    private void OnEnable()
    {
        var config = this.GetSystem<SkillSystem>().GetSupportGemConfig(SupportId);
        var pickContent = DragDisplay.instance?.MouseData?.SupportGemToPick;
        GemImage.sprite = config.SupportGemIcon;
        // White only when a gem is being picked and this gem's level is at or below its level;
        // otherwise grey.
        GemImage.color = (pickContent != null && config.GemLevel <= pickContent.GemLevel) ? Color.white : Color.grey;
    }

    public void OnPick()
    {
       // A pick counts only when a gem is being picked, its ID is still -1 (empty) and this gem's
       // level is allowed.
       if(DragDisplay.instance.MouseData.SupportGemToPick != null 
            && DragDisplay.instance.MouseData.SupportGemToPick.SupportGemID == -1 
            && this.GetSystem<SkillSystem>().GetSupportGemConfig(SupportId).GemLevel <=
            DragDisplay.instance.MouseData.SupportGemToPick.GemLevel)
        {
            DragDisplay.instance.MouseData.SupportGemToPick.SupportGemID = SupportId;
            // The slot must be refreshed before HidePickView, because that call clears
            // InventorySlotViewMouseOver.
            DragDisplay.instance.MouseData.InventorySlotViewMouseOver.ShowItem();
            CommonToolTip<SupportGemConfigSO>.HideToolTip();
            SupportGemView.Instance.HidePickView();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (DragDisplay.instance.MouseData.SupportGemToPick !=null)
        {
            CommonToolTip<SupportGemConfigSO>.ShowToolTip(this.GetSystem<SkillSystem>().GetSupportGemConfig(SupportId));

        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<SupportGemConfigSO>.HideToolTip();
    }
}
