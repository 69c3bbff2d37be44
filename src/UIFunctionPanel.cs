/*
 * Ties a panel object to its UIPanelType in UIManageSystem. Enabling it reports the panel shown
 * and disabling reports it hidden, so SetActive is how the panel opens and closes. When another
 * panel becomes active, this one deactivates unless either panel is an extra panel, or the pair is
 * a left UI panel with Main. Esc closes it unless a text field has focus, an ExtraWindow holds
 * Esc, or CanClose returns false.
 */
using System;
using QFramework;
using UnityEngine;
public class UIFunctionPanel : MonoBehaviour, IController
{
    public UIPanelType PanelType;
    
    /// <summary>
    /// Invoked when the panel is closed via Esc, before it disables itself.
    /// </summary>
    public Action OnClose;
    /// Lets a panel refuse Esc close.
    public Func<bool> CanClose;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void Show()
    {
        this.GetSystem<UIManageSystem>().ShowPanel(PanelType);
    }

    private void Start()
    {
        var uiManageSystem = this.GetSystem<UIManageSystem>();
        this.RegisterEvent<UIActiveEvent>(e =>
        {
            // 额外窗口叠在面板之上，不互相关闭
            if (uiManageSystem.IsExtraPanel(e.PanelType) || uiManageSystem.IsExtraPanel(PanelType)) return;
            // 左侧面板与主面板可同时激活，不互相禁用
            if (uiManageSystem.IsLeftUI(e.PanelType) && PanelType == UIPanelType.Main) return;
            if (uiManageSystem.IsLeftUI(PanelType) && e.PanelType == UIPanelType.Main) return;
            // A UIActiveEvent for this panel's own type leaves it open.
            if (e.PanelType != PanelType)
            {
                gameObject.SetActive(false);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        
    }
    
    private void OnEnable()
    {
        Show();
    }

    private void Update()
    {
        if (UIInputFocusUtils.IsTextInputFocused()) return;

        // 有打开的 ExtraWindow 时 Esc 由它处理
        if (Input.GetKeyDown(KeyCode.Escape) && !ExtraWindow.HandlesEscape)
        {
            // OnClose runs before deactivation, and OnDisable then reports the panel hidden to
            // UIManageSystem.
            if (CanClose != null && !CanClose()) return;
            OnClose?.Invoke();
            gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        this.GetSystem<UIManageSystem>().HidePanel(PanelType);
    }
}
