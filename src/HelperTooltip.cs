/*
 * The string tooltip, which writes the given content into its TextMeshPro text.
 */
using TMPro;


public class HelperTooltip : CommonToolTip<string>
{
    public TextMeshProUGUI DisplayText;

    public override void SetContent(string content)
    {
        DisplayText.text = content;
    }
}
