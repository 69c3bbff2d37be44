/*
 * Forwards pointer enter and exit from this area to SlotView, so hovering this region acts like
 * hovering the slot itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ExpendInventorySlotArea : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
    public InventorySlotView SlotView;
    public void OnPointerEnter(PointerEventData eventData)
    {
        SlotView.PointerEnter();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SlotView.PointerExit();
    }
}
