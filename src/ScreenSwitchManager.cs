using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene singleton that leaves the current scene for another one.
/// </summary>
public class ScreenSwitchManager : MonoBehaviour
{
    public static ScreenSwitchManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void StartFadeToBlack(SceneType sceneType)
    {
        SceneManager.LoadScene(sceneType.ToString());
    }
}
