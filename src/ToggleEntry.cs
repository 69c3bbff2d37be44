/*
 * One tab entry. When its Toggle changes, it shows or hides its content object and, on turning on,
 * reports its ToggleIdx through OnToggle. It can also show a hint marker and a lock image. While
 * it is locked, hovering shows a localized lock explanation in the shared string tooltip.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

//标签条目
// ReSharper disable once CheckNamespace
public class ToggleEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Action<int> OnToggle;    //标签回调

    public int ToggleIdx;           //标签序号
    public GameObject ToggleContent;    //内容
    public Toggle Toggle;               //开关
    public GameObject LockImage;        //锁定图片
    public GameObject Hint;             //提示图片

    public string ToggleText;       //标签文本
    
    private bool _IsLock;             //是否锁定

    //切换开
    public void SwitchOnToggle(bool isOn)
    {
        if (ToggleContent != null)
        {
            ToggleContent.SetActive(isOn);
        }
        
        // Only the turn-on reports to OnToggle; turning off raises no callback.
        if (isOn)
        {
            OnToggle?.Invoke(ToggleIdx);
        }
    }

    //切换提示
    public void ModifyHint(bool isShow)
    {
        // SetActive runs only when the state actually changes.
        if (Hint != null && Hint.activeSelf != isShow)
        {
            Hint.SetActive(isShow);
        }
    }
    
    //切换锁定
    public void ModifyLock(bool isShow)
    {
        // _IsLock changes only together with a visible change of LockImage. Without a LockImage it
        // stays false, so no lock tooltip ever shows.
        if (LockImage != null && LockImage.activeSelf != isShow)
        {
            _IsLock = isShow;
            LockImage.SetActive(isShow);
        }
    }

    // 鼠标进入UI区域
    public void OnPointerEnter(PointerEventData eventData)
    {
        // The lookup key is ToggleText plus "_LockInfo"; for example, "Pet" looks up
        // "Pet_LockInfo" in GameInfoTable.
        if (_IsLock)
        {
            // 获取本地化字符串
            var text = new LocalizedString("GameInfoTable", ToggleText + "_LockInfo").GetLocalizedString();
            CommonToolTip<string>.ShowToolTip(text);
        }
    }

    // 鼠标离开UI区域
    public void OnPointerExit(PointerEventData eventData)
    {
        // Exit always hides the shared string tooltip, whether or not the entry is locked.
        CommonToolTip<string>.HideToolTip();
    }
}
