/*
 * On hover, it gets the config for ItemID from the game architecture's ItemManageSystem and shows
 * it in the ItemConfigSO tooltip. Pointer exit hides that tooltip. Being an IController is what
 * gives it access to the system.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using QFramework;

//道具信息插件，鼠标悬停显示道具提示
public class ItemConfigHelper : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    public int ItemID;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var itemConfig = this.GetSystem<ItemManageSystem>().GetItemConfig(ItemID);
        CommonToolTip<ItemConfigSO>.ShowToolTip(itemConfig);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<ItemConfigSO>.HideToolTip();
    }
}
