/// <summary> The UI panels UIManageSystem tracks. </summary>
public enum UIPanelType
{
    Main,
}

public struct UIActiveEvent
{
    public UIPanelType PanelType;
}

public struct UIInactiveEvent
{
    public UIPanelType PanelType;
}

/// <summary> Sent when the hide-tier setting changes; receivers read GameSettings.IsHideTier. </summary>
public struct TierHideEvent
{
}
