using UnityEngine;

/// <summary>
/// Scene singleton that gives the game code its shared windows: the modal window, the tutorial and
/// the Steam achievements. Pausing stops game time and holds a running battle in Pause.
/// </summary>
public class SystemManager : MonoBehaviour
{
    public static SystemManager instance;

    public ModalWindowPanel ModalWindow;
    public TutorialView TutotialManager;
    public SteamAchievement steamAchievement;

    private void Awake()
    {
        instance = this;
    }

    public void PauseGame()
    {
        Time.timeScale = 0;
        if (GameCore.GameState.Value == GameStates.Battle) GameCore.GameState.Value = GameStates.Pause;
    }

    public void ResumeGame()
    {
        Time.timeScale = 1;
        if (GameCore.GameState.Value == GameStates.Pause) GameCore.GameState.Value = GameStates.Battle;
    }
}
