/*
 * At Start, gathers every SkillPickEntry and SupportPickEntry child, active or not. It fills the
 * dropdown with an "all" option plus each distinct non-None tag from their configs, in enum order.
 * Choosing an option activates only the entries whose skill tags or support-gem required tags
 * contain that tag. Labels are rebuilt when the locale changes, keeping the selected index.
 * LateUpdate recounts visible entries and rewrites the count text only when the number changes or
 * when _visible has been reset to -1.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;

// 技能/能量选择界面的标签筛选器，技能与能量共用同一筛选规则；
// 自动收集子节点中的全部条目，仅切换条目GameObject的激活状态。
// 标签本地化键: {Tag}_Tag。
public class PickTagFilter : MonoBehaviour,IController
{
    public TMP_Dropdown Tags;          // AllTags=全部，其余为实际用到的标签
    public TMP_Text Count;             // 当前筛选下可选择数量
    private SkillPickEntry[] _skills;
    private SupportPickEntry[] _gems;
    private List<SkillTag> _tags;      // 下拉项对应的标签，None表示全部
    public IArchitecture GetArchitecture() { return GameCore.Interface; }

    private void Start()
    {
        _skills = GetComponentsInChildren<SkillPickEntry>(true);
        _gems = GetComponentsInChildren<SupportPickEntry>(true);
        var sys = this.GetSystem<SkillSystem>();
        // 下拉项只提供候选条目中实际用到的标签
        _tags = _skills.SelectMany(s => sys.GetSkillConfig(s.SkillId).Tags ?? new List<SkillTag>())
                       .Concat(_gems.SelectMany(g => sys.GetSupportGemConfig(g.SupportId).RequireTag ?? new List<SkillTag>()))
                       .Where(t => t != SkillTag.None).Distinct().OrderBy(t => t).ToList();
        // Index 0 stands for "all", so positions in _tags line up with dropdown values.
        _tags.Insert(0, SkillTag.None);
        RefreshLabels();
        Tags.onValueChanged.AddListener(_ => Apply());
        Apply();
    }

    private void OnEnable() { LocalizationSettings.SelectedLocaleChanged += LocaleChanged; }
    private void OnDisable() { LocalizationSettings.SelectedLocaleChanged -= LocaleChanged; }
    private void LocaleChanged(Locale _)
    {
        // The locale can change between OnEnable and Start, before the tag list exists.
        if (_tags == null) return;
        RefreshLabels();
        // Forces the next LateUpdate to rewrite the count text in the new language even if the
        // count is unchanged.
        _visible = -1;
    }
    private void RefreshLabels()
    {
        int index = Tags.value;
        Tags.ClearOptions();
        Tags.AddOptions(_tags.Select(t => t == SkillTag.None
            ? InventoryBatchView.Localize("AllTags")
            : new LocalizedString(new TableReference("SkillTable"), t + "_Tag").GetLocalizedString()).ToList());
        // Clamping keeps the previous selection valid; SetValueWithoutNotify avoids re-running
        // Apply just because labels changed.
        Tags.SetValueWithoutNotify(Mathf.Clamp(index, 0, _tags.Count - 1));
        Tags.RefreshShownValue();
    }

    /// <summary>
    /// None matches every entry; a null tag collection matches only None.
    /// </summary>
    public static bool Matches(ICollection<SkillTag> tags, SkillTag selected) { return selected == SkillTag.None || tags != null && tags.Contains(selected); }

    private void Apply()
    {
        var sys = this.GetSystem<SkillSystem>();
        var selected = _tags[Tags.value];
        foreach (var s in _skills) s.gameObject.SetActive(Matches(sys.GetSkillConfig(s.SkillId).Tags, selected));
        foreach (var g in _gems) g.gameObject.SetActive(Matches(sys.GetSupportGemConfig(g.SupportId).RequireTag, selected));
        // Entries' active states changed, so the cached count is invalidated.
        _visible = -1;
        // Hides both tooltip types so none stays up for an entry the filter just hid.
        CommonToolTip<SkillInstruction>.HideToolTip();
        CommonToolTip<SupportGemConfigSO>.HideToolTip();
    }

    private int _visible = -1;
    private void LateUpdate()
    {
        if (_skills == null) return;
        // Counts both entry kinds; because activeInHierarchy is used, entries under an inactive
        // parent are not counted.
        int visible = _skills.Count(s => s.gameObject.activeInHierarchy) + _gems.Count(g => g.gameObject.activeInHierarchy);
        if (visible == _visible) return;
        _visible = visible;
        Count.text = InventoryBatchView.Localize(visible == 0 ? "NoTagMatches" : "TagMatches", visible);
    }
}
