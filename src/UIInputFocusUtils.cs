using QFramework;

/// <summary> Keyboard shortcuts stay off while the player is typing text (PlayerModel.IsInputString). </summary>
public static class UIInputFocusUtils
{
    public static bool IsTextInputFocused()
    {
        return Architecture<GameCore>.Interface.GetModel<PlayerModel>().IsInputString;
    }
}
