/*
 * Keeps the TextMeshPro text on this object filled with the localized entry EntryKey from
 * TableName. It refreshes on enable and, while enabled, on every change of the selected locale.
 * Code that sets EntryKey at runtime can call RefreshText to apply it at once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

/// <summary>
/// 运行时TMP文本本地化适配脚本
/// 功能：动态代码创建文本时本地化，自动响应多语言切换
/// </summary>
public class LocalizedTmpText : MonoBehaviour
{
    [Header("本地化配置")]
    public string TableName = "GameInfoTable"; // 你的表格名
    public string EntryKey;                    // 条目Key（运行时赋值）

    private TextMeshProUGUI _Text;

    void Awake()
    {
        _Text = GetComponent<TextMeshProUGUI>();
    }

    void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        RefreshText();
    }

    void OnDisable()
    {
        // Unsubscribing here matches the subscription in OnEnable, so disabled or destroyed
        // objects get no locale callbacks.
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale)
    {
        RefreshText();
    }

    public void RefreshText()
    {
        if (_Text == null)
        {
            _Text = GetComponent<TextMeshProUGUI>();
        }
        // When EntryKey is empty or no text component exists, the current text is left unchanged.
        if (_Text != null && !string.IsNullOrEmpty(EntryKey))
        {
            LocalizedString localizedString = new LocalizedString(
                tableReference: TableName,
                tableEntryReference: EntryKey
            );

            _Text.text = localizedString.GetLocalizedString();
        }
    }
}
