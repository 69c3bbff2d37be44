using TMPro;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Tooltip for an item config (ItemConfigHelper): the item's name and icon.
/// </summary>
public class ItemConfigTooltip : CommonToolTip<ItemConfigSO>
{
    public TextMeshProUGUI ItemNameText;
    public Image ItemIcon;

    public override void SetContent(ItemConfigSO content)
    {
        ItemNameText.text = new LocalizedString("ItemTable", content.ItemName).GetLocalizedString();
        ItemIcon.sprite = content.Icon;
    }
}
