/*
 * Shows the string tooltip while the pointer is over this object. On enter it looks up
 * ObjectString in GameInfoTable and shows that text, and on exit it hides the tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class HelperObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string ObjectString;

    public void OnPointerEnter(PointerEventData eventData)
    {
        var text = new LocalizedString("GameInfoTable", ObjectString).GetLocalizedString();
        CommonToolTip<string>.ShowToolTip(text);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<string>.HideToolTip();
    }
}
