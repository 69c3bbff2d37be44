/*
 * Fills the support gem tooltip with the gem's localized name, description, required tags and
 * icon. It warns in red when the gem's level exceeds the level of the gem being picked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using QFramework;

public class SupportGemTooltip : CommonToolTip<SupportGemConfigSO>
{
    public TextMeshProUGUI GemNameText;
    public TextMeshProUGUI GemDecriptionText;
    public TextMeshProUGUI GemRequireTagText;
    public Image GemIcon;
    public GameObject GemRequireTip;
    public TextMeshProUGUI GemLevelRequireText;


    public override void SetContent(SupportGemConfigSO content)
    {
        GemNameText.text = new LocalizedString("SkillTable", content.SupportGemName + "_Name").GetLocalizedString();
        GemDecriptionText.text = new LocalizedString("SkillTable", content.SupportGemName + "_Desc").GetLocalizedString();
        // The required tags follow a localized hint prefix and are formatted by SkillSystem.
        GemRequireTagText.text = new LocalizedString("GameInfoTable", "TargetTagsHint").GetLocalizedString() +
            this.GetSystem<SkillSystem>().GetSkillTags(content.RequireTag);

        GemIcon.sprite = content.SupportGemIcon;

        // Reads the gem being picked without a null check; SupportPickEntry shows this tooltip
        // only when that gem is set.
        if (content.GemLevel > DragDisplay.instance.MouseData.SupportGemToPick.GemLevel)
        {
            GemRequireTip.SetActive(true);
            GemLevelRequireText.text = "<color=red>" + content.GemLevel.ToString() + "</color>";
        }
        else
        {
            GemRequireTip.SetActive(false);
        }
    }
}
