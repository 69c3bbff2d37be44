/// <summary>
/// Scenes opened through ScreenSwitchManager. The member name is the scene's name.
/// </summary>
public enum SceneType
{
    MainScene,
    BattleScene
}
