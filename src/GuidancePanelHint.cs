/*
 * Drives a panel's built-in guidance: a localized hint card, a help button that toggles a lesson
 * catalog, and per-topic lesson buttons that start a demo through GuidanceView. The hint text
 * comes through a LocalizedString subscription made in OnEnable and removed in OnDisable. Update
 * re-checks at most every 0.3 seconds of unscaled time whether any topic is both configured in
 * GuidanceSettings and allowed by the current mission. From that result it shows or hides the
 * card, help button, catalog and each lesson button, which are matched to Topics by index.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>面板内置引导：可随时打开的教程、卡片提示与合成解释</summary>
public class GuidancePanelHint : MonoBehaviour
{
    /// <summary>提示卡片根节点，内层也可以是提示图片和提示文字</summary>
    public GameObject Content;

    /// <summary>提示的文本组件</summary>
    public TextMeshProUGUI HintText;

    /// <summary>本地化表中的提示词条key</summary>
    public string HintKey;

    /// <summary>此面板可主动演示的课程。</summary>
    public GuidanceTopic[] Topics;

    /// <summary>课程目录按钮，顺序与 Topics 对应。</summary>
    public Button[] LessonButtons;

    /// <summary>是否为铭刻与镶嵌界面</summary>
    public bool CraftModeHint;

    /// <summary>可随时打开此面板课程的帮助按钮。</summary>
    public Button HelpButton;

    /// <summary>课程选择容器，打开演示时会被自动隐藏。</summary>
    public GameObject LessonsRoot;

    /// <summary>
    /// Unscaled time before which Update skips its checks; set to zero in OnEnable so the first
    /// frame after enabling refreshes at once.
    /// </summary>
    private float _nextRefresh;

    private LocalizedString _hint;

    private void OnEnable()
    {
        if (_hint == null)
        {
            // Created once and reused across enable cycles, so HintKey is only read the first time
            // the component is enabled.
            _hint = new LocalizedString("GameInfoTable", HintKey);
        }

        // The localization system delivers the string through this event, including again after a
        // locale change.
        _hint.StringChanged += UpdateHintText;
        _nextRefresh = 0;
    }

    private void UpdateHintText(string text)
    {
        if (HintText != null)
        {
            HintText.text = text;
        }
    }

    private void Start()
    {
        if (HelpButton != null)
        {
            // Acts as a toggle: a second press closes an open catalog instead of suspending the
            // lesson again.
            HelpButton.onClick.AddListener(() =>
            {
                if (LessonsRoot.activeSelf)
                {
                    LessonsRoot.SetActive(false);
                }
                else
                {
                    OpenLessons();
                }
            });
        }

        for (int i = 0; i < LessonButtons.Length; i++)
        {
            // Copied into a local so each lambda captures its own topic rather than the shared
            // loop index.
            GuidanceTopic topic = Topics[i];
            LessonButtons[i].onClick.AddListener(() =>
            {
                if (LessonsRoot != null)
                {
                    LessonsRoot.SetActive(false);
                }

                GuidanceView.Instance?.Begin(topic);
            });
        }
    }

    /// <summary>
    /// 暂停当前课程，再打开课程目录。
    /// </summary>
    public void OpenLessons()
    {
        // The current lesson is suspended before the catalog appears; the null-conditional makes
        // this a no-op when no GuidanceView exists.
        GuidanceView.Instance?.SuspendForHelp();
        if (LessonsRoot != null)
        {
            LessonsRoot.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (_hint != null)
        {
            _hint.StringChanged -= UpdateHintText;
        }

        // Hiding the catalog on disable means the panel reopens with it closed.
        if (LessonsRoot != null)
        {
            LessonsRoot.SetActive(false);
        }
    }

    private void Update()
    {
        if (Time.unscaledTime < _nextRefresh)
        {
            return;
        }

        _nextRefresh = Time.unscaledTime + 0.3f;
        GuidanceSettings settings = GuidanceSettings.Current;
        MissionEnum? mission = GuidanceRules.Hero?.CurrentMission?.MissionEnum;
        // True when at least one topic has an entry in the current settings and is permitted for
        // the active mission; a null mission is passed through when there is no hero or mission.
        bool lessonAvailable = settings != null &&
            Topics.Any(t => settings.Find(t) != null && GuidanceRules.MissionAllows(t, mission));
        // Whenever lessonAvailable is true, settings is non-null, so these dereferences are
        // reached only with settings present.
        bool show = lessonAvailable && settings.PermanentHints;
        if (HelpButton != null)
        {
            HelpButton.gameObject.SetActive(lessonAvailable && settings.InteractiveLessons);
        }

        if (LessonsRoot != null && (!lessonAvailable || !settings.InteractiveLessons))
        {
            LessonsRoot.SetActive(false);
        }

        if (CraftModeHint && Content != null)
        {
            CraftView view = GetComponentInParent<CraftView>();
            // In the craft panel the card is also hidden while the decompose view is open or an
            // item occupies the craft slot (slot index 0 or more).
            show = show && view != null && !view.DecomposeView.activeSelf &&
                QFramework.Architecture<GameCore>.Interface.GetModel<PlayerModel>().CraftInfo.ItemSlotIndex < 0;
        }

        if (Content != null)
        {
            Content.SetActive(show);
        }

        for (int i = 0; i < LessonButtons.Length; i++)
        {
            // Each button is shown only if its own topic passes the same checks that let
            // lessonAvailable become true.
            LessonButtons[i].gameObject.SetActive(lessonAvailable &&
                settings.InteractiveLessons && settings.Find(Topics[i]) != null &&
                GuidanceRules.MissionAllows(Topics[i], mission));
        }
    }
}
