/// <summary> The UI panels UIManageSystem tracks. </summary>
public enum UIPanelType
{
    Main,
    Character,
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

/// <summary> Asks the hero's outfit to redraw its worn gear. </summary>
public struct PlayerOutfitSetEvent
{
}

/// <summary> Asks the hero's outfit to redraw hair, eyes and hair colour. </summary>
public struct PlayerAppearanceSetEvent
{
}
