/*
 * An on/off button. Switch flips IsOn, swaps the displayed sprite and runs SetOnAction or
 * SetOffAction to match. Start only syncs the sprite with the starting IsOn and runs no callback.
 * A separate Hint object can be shown or hidden.
 */
using UnityEngine;
using UnityEngine.UI;

//开关按钮
public class SwitchBtn : MonoBehaviour
{
    public bool IsOn = false;       //是否是开
    public Image BtnDisplay;        //展示图片
    public Sprite SwitchOnImg;      //开图片
    public Sprite SwitchOffImg;     //关图片

    public System.Action SetOnAction;   //设置开的回调
    public System.Action SetOffAction;  //设置关的回调

    public GameObject Hint;         //提示按钮

    public Button Button;           //按钮

    private void Start()
    {
        // Only the sprite is set here, so callbacks assigned before Start are not fired for the
        // starting state.
        if (IsOn)
        {
            BtnDisplay.sprite = SwitchOnImg;
        }
        else
        {
            BtnDisplay.sprite = SwitchOffImg;
        }
    }

    //开关按钮
    public void Switch()
    {
        if (IsOn)
        {
            SetOff();
        }
        else
        {
            SetOn();
        }
    }

    /// <summary>
    /// SetOn and SetOff don't check the current state, so calling them directly runs the callback
    /// again even when IsOn doesn't change.
    /// </summary>
    public void SetOn()
    {
        IsOn = true;
        BtnDisplay.sprite = SwitchOnImg;
        SetOnAction?.Invoke();
    }

    public void SetOff()
    {
        IsOn = false;
        BtnDisplay.sprite = SwitchOffImg;
        SetOffAction?.Invoke();
    }

    public void ShowHint()
    {
        // ShowHint and HideHint do nothing when no Hint object is assigned.
        if (Hint != null)
        {
            Hint.SetActive(true); // 启用Hint对象
        }
    }

    public void HideHint()
    {
        if (Hint != null)
        {
            Hint.SetActive(false); // 禁用Hint对象
        }
    }
}
