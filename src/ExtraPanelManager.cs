using UnityEngine;

/// <summary>
/// Keeps the extra pick panels (skill and support gem picks), so opening one closes the others.
/// </summary>
public class ExtraPanelManager : MonoBehaviour
{
    public static ExtraPanelManager Instance;

    public GameObject[] SkillPickViews;

    private void Awake()
    {
        Instance = this;
    }

    public void HideAllSkillPickViews()
    {
        foreach (GameObject view in SkillPickViews)
            view.SetActive(false);
    }
}
