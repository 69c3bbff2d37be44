using TMPro;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// The guidance panel. While ReplacesLegacy is set, help opens here instead of in the legacy
/// tutorial windows.
/// </summary>
public class GuidanceView : MonoBehaviour
{
    public static bool ReplacesLegacy = true;
    public static GuidanceView Instance;

    public GameObject HelpPanel;
    public TextMeshProUGUI HelpText;

    private void Awake()
    {
        Instance = this;
    }

    public static string Text(string key)
    {
        return new LocalizedString("GameInfoTable", key).GetLocalizedString();
    }

    /// <summary>
    /// A soul skill is set up once it has an auto-cast skill linked.
    /// </summary>
    public static bool SoulReady(SkillInstance soulSkill)
    {
        return soulSkill.AutoCastSkill != null;
    }

    public void OpenHelp(GuidanceTopic topic)
    {
        GuidanceProgressStore.Get()?.MarkShown(topic);
        HelpText.text = Text("Guide_" + topic);
        HelpPanel.SetActive(true);
    }
}
