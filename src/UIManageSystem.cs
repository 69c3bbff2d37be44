using QFramework;

/// <summary> Keeps the set of open panels and tells panels when one opens or closes. </summary>
public class UIManageSystem : AbstractSystem
{
    protected override void OnInit()
    {
    }

    public void ShowPanel(UIPanelType panelType)
    {
        this.GetModel<PlayerModel>().ActivePanelSet.Add(panelType);
        this.SendEvent(new UIActiveEvent { PanelType = panelType });
    }

    public void HidePanel(UIPanelType panelType)
    {
        this.GetModel<PlayerModel>().ActivePanelSet.Remove(panelType);
        this.SendEvent(new UIInactiveEvent { PanelType = panelType });
    }

    /// <summary> Extra panels open over others without closing them; UIPanelType has none. </summary>
    public bool IsExtraPanel(UIPanelType panelType)
    {
        return false;
    }

    /// <summary> Left-side panels stay open beside Main; UIPanelType has none. </summary>
    public bool IsLeftUI(UIPanelType panelType)
    {
        return false;
    }
}
