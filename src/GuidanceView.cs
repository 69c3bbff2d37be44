using QFramework;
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
    public GuidancePointer Pointer;

    private GuidanceTopic? _Lesson;

    private void Awake()
    {
        Instance = this;
        // A finished lesson closes; a craft result is shown in the help panel.
        GameCore.Interface.RegisterEvent<GuidanceCompletedEvent>(e =>
        {
            if (e.Topic == _Lesson) SuspendForHelp();
            if (e.Detail != null)
            {
                HelpText.text = e.Detail;
                HelpPanel.SetActive(true);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    /// <summary>
    /// Starts a lesson of the current settings: its text in the help panel and the pointer on its
    /// target.
    /// </summary>
    public void Begin(GuidanceTopic topic)
    {
        GuidanceLesson lesson = GuidanceSettings.Current?.Find(topic);
        if (lesson == null) return;
        _Lesson = topic;
        OpenHelp(topic);
        Pointer.Card.gameObject.SetActive(true);
        Pointer.Focus(lesson.Source, lesson.Target);
    }

    /// <summary>
    /// Stops the running lesson: pointer and help panel close.
    /// </summary>
    public void SuspendForHelp()
    {
        _Lesson = null;
        Pointer.Card.gameObject.SetActive(false);
        HelpPanel.SetActive(false);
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
