/*
 * Shows one stat as a localized name and a value in two TextMeshPro fields. It reads either an
 * assigned UnitStats or, when none is set, the player's stats from InfoSystem. While enabled, the
 * name is re-localized on every locale change, and with IsRefreshBySelf the view also redraws
 * itself on PlayerStatsModifyEvent. Hovering shows a localized description tooltip, with Armor and
 * DodgeValue filled in with a computed rate.
 */
using TMPro;
using UnityEngine;
using QFramework;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class StatsEntryView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IController
{
    public StatsType StatsType;

    public TextMeshProUGUI AttributeNameText;
    public TextMeshProUGUI AttributeValueText;

    /// <summary>
    /// When true, Start draws the value and subscribes to stat changes; otherwise the value is
    /// drawn only through SetUnitStats or ShowAttributeText.
    /// </summary>
    public bool IsRefreshBySelf;
    private UnitStats _UnitStats;
    private StatsConditionType _StatsConditionType;
    /// <summary>
    /// Last value drawn by ShowAttributeText; SetUnitStats compares against it to skip redraws.
    /// </summary>
    private float _StatsValue;

    void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        if (AttributeNameText != null)
        {
            // Draws the name at once in the current locale, since the event fires only on later
            // changes.
            OnLocaleChanged(null);
        }
    }

    void OnDisable()
    {
        // SelectedLocaleChanged is a static event, so the handler is removed here to stop a
        // disabled view from being updated or kept referenced.
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void OnLocaleChanged(Locale locale)
    {
        // A condition other than None is prefixed to the stat name, and both are looked up in
        // AttributeTable by enum name.
        var conditionStr = _StatsConditionType == StatsConditionType.None
            ? ""
            : new LocalizedString("AttributeTable", _StatsConditionType.ToString()).GetLocalizedString();
        AttributeNameText.text = conditionStr + new LocalizedString("AttributeTable", StatsType.ToString())
            .GetLocalizedString();
    }

    void Start()
    {
        AttributeNameText.text = new LocalizedString("AttributeTable", StatsType.ToString()).GetLocalizedString();
        if (IsRefreshBySelf)
        {
            ShowAttributeText();

            this.RegisterEvent<PlayerStatsModifyEvent>(e => { ShowAttributeText(); })
                .UnRegisterWhenGameObjectDestroyed(gameObject);
        }
    }

    public void SetUnitStats(UnitStats unitStats, StatsType statsType)
    {
        _UnitStats = unitStats;
        // Skips the redraw when the stat type is unchanged and the cached value still matches;
        // _UnitStats is replaced either way.
        if (StatsType == statsType && _StatsValue == GetStatsValue(statsType))
        {
            return;
        }

        StatsType = statsType;
        ShowAttributeText();
    }

    public void ShowAttributeText()
    {
        var statsCoditionStr = _StatsConditionType == StatsConditionType.None
            ? ""
            : new LocalizedString("AttributeTable", _StatsConditionType.ToString()).GetLocalizedString();
        var statsNameStr = statsCoditionStr + new LocalizedString("AttributeTable", StatsType.ToString())
            .GetLocalizedString();
        _StatsValue = GetStatsValue(StatsType);
        var statsValueStr = _StatsValue.ToString();
        // Stat types whose name contains "Percent" get a "%" suffix; the number itself is not
        // scaled.
        if (StatsType.ToString().Contains("Percent"))
        {
            statsValueStr += "%";
        }

        SetText(statsNameStr, statsValueStr);
    }

    public int GetStatsValue(StatsType statsType)
    {
        int result;
        if (_UnitStats == null)
        {
            result = this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType);
        }
        else
        {
            // HP, MaxMP and MaxShield come from the resource stats and are converted by
            // ToIntClamped.
            if (StatsType == StatsType.HP || StatsType == StatsType.MaxMP || StatsType == StatsType.MaxShield)
            {
                result = _UnitStats.GetResourceStatsValue(StatsType).ToIntClamped();
            }
            else
            {
                result = _UnitStats.GetStatsValue(StatsType);
            }
        }

        // Names containing "TenTimes" are divided by 10 and rounded up, so 25 gives 3 and 20 gives
        // 2.
        if (StatsType.ToString().Contains("TenTimes"))
        {
            result = Mathf.CeilToInt(result * 0.1f);
        }

        return result;
    }

    private void SetText(string statsNameStr, string statsValueStr)
    {
        AttributeNameText.text = statsNameStr;
        AttributeValueText.text = statsValueStr;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var value = "";
        if (_UnitStats == null)
        {
            // Caches the player's stats on first hover, so later GetStatsValue calls read this
            // object instead of asking InfoSystem.
            _UnitStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        }

        if (StatsType == StatsType.Armor)
        {
            // Rates use the current player level and are formatted by "P1" as a percentage with
            // one decimal, so 0.253 shows as about 25.3%.
            value = this.GetSystem<BattleManageSystem>()
                .CalculateCurrentDefenceRate(_UnitStats.GetStatsValue(StatsType), this.SendQuery(new PlayerLevelQuery()))
                .ToString("P1");
        }

        if (StatsType == StatsType.DodgeValue)
        {
            value = this.GetSystem<BattleManageSystem>()
                .CalculateCurrentDodgeRate(_UnitStats.GetStatsValue(StatsType), this.SendQuery(new PlayerLevelQuery()),
                    _UnitStats.GetStatsValue(StatsType.DodgeRate_Percent)).ToString("P1");
        }

        // The description is looked up under the stat name plus "_StatsDesc" and receives value as
        // its format argument, which is empty for stats other than Armor and DodgeValue.
        CommonToolTip<string>.ShowToolTip(
            new LocalizedString("AttributeTable", StatsType.ToString() + "_StatsDesc")
                .GetLocalizedString(value));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<string>.HideToolTip();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
