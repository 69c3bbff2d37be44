/*
 * Shows or hides the layers in vfxLayerMask on a camera according to the saved IsBlockVFX setting.
 * It applies the setting at Start and again on each VFXChangeEvent.
 */
using QFramework;
using UnityEngine;

public class VFXVisibilityController : MonoBehaviour,IController
{
    public Camera targetCamera;
    public LayerMask vfxLayerMask;

    private void Start()
    {

        if (targetCamera == null)
        {
            // Falls back to the main camera when none is assigned in the inspector.
            targetCamera = Camera.main; 
        }

        ChangeVFXVisibility();

        this.RegisterEvent<VFXChangeEvent>(e =>
        {
            ChangeVFXVisibility();
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);
    }

    /// <summary>
    /// Only the VFX bits change: a mask of 0b1011 with vfxLayerMask 0b0010 becomes 0b1001, and
    /// every other layer keeps its state.
    /// </summary>
    public void HideVFX()
    {
        // 使用 & 和 ~ 操作移除 VFX 层
        targetCamera.cullingMask &= ~vfxLayerMask;
    }

    public void ShowVFX()
    {
        // 使用 | 运算符添加 VFX 层
        targetCamera.cullingMask |= vfxLayerMask;
    }

    public void ChangeVFXVisibility()
    {
        if (this.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX)
        {
            HideVFX();
        }
        else
        {
            ShowVFX();
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
