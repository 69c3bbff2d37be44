/*
 * Drives a slider, an optional current/max label and an optional trailing buffer image for a
 * resource bar. Each SetValue overload stores the maximum and treats a maximum of zero as an empty
 * bar with the label hidden. Otherwise it sets the slider to the current-to-maximum ratio and
 * rewrites the label. Update then lets the buffer image drain toward the slider's fill each frame.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ResourceBar : MonoBehaviour, IController
{
    public Slider ResourceSlider;

    private SuperNumber ResourceMaxValue;

    public bool IsShowText = true;

    public Image ResourceBuffer;

    public TextMeshProUGUI ResourceText;

    public void SetValue(int curValue, int maxValue)
    {
        ResourceMaxValue = maxValue;

        // Returning here keeps the ratio below from dividing by zero.
        if (maxValue == 0)
        {
            ResourceSlider.value = 0;
            if (IsShowText)
            {
                ResourceText.gameObject.SetActive(false);
            }
            return;
        }

        if (IsShowText)
        {
            if (!ResourceText.gameObject.activeSelf)
            {
                ResourceText.gameObject.SetActive(true);
            }
        }

        // The float cast keeps the fraction: 30 of 120 gives 0.25 and the label "30/120".
        ResourceSlider.value = (float)curValue / maxValue;


        if (IsShowText)
        {
            ResourceText.text = curValue + "/" + ResourceMaxValue;
        }
    }

    public void SetValue(SuperNumber curValue, SuperNumber maxValue)
    {
        ResourceMaxValue = maxValue;

        if (maxValue == 0)
        {
            ResourceSlider.value = 0;
            if (IsShowText)
            {
                ResourceText.gameObject.SetActive(false);
            }
            return;
        }

        var utility = this.GetUtility<Utility>();

        // Both halves of the label are formatted with the SuperNumberShowType from the player's
        // saved settings.
        SuperNumberShowType showType = this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;

        if (IsShowText)
        {
            if (!ResourceText.gameObject.activeSelf)
            {
                ResourceText.gameObject.SetActive(true);
            }
        }


        ResourceSlider.value = (curValue / maxValue).ToFloat();


        if (IsShowText)
        {
            ResourceText.text = utility.GetSuperNumberString(curValue,showType) + "/" + utility.GetSuperNumberString(ResourceMaxValue,showType);
        }
    }


    public void SetValue(float curValue, float maxValue)
    {
        // Only the rounded maximum is kept. The label in this overload shows just the current
        // value with one decimal, so 12.34 displays as "12.3".
        ResourceMaxValue = Mathf.RoundToInt(maxValue);

        if (maxValue == 0)
        {
            ResourceSlider.value = 0;
            if (IsShowText)
            {
                ResourceText.gameObject.SetActive(false);
            }
            return;
        }

        if (IsShowText)
        {
            if (!ResourceText.gameObject.activeSelf)
            {
                ResourceText.gameObject.SetActive(true);
            }
        }

        ResourceSlider.value = curValue / maxValue;


        if (IsShowText)
        {
            ResourceText.text = curValue.ToString("N1");
        }
    }

    public void Update()
    {
        if (ResourceBuffer == null)
        {
            return;
        }

        // The buffer only shrinks here, by 0.0002 of its fill per frame, until it reaches the
        // slider's normalized value; nothing in this class raises it again.
        if (ResourceBuffer.fillAmount > ResourceSlider.value / ResourceSlider.maxValue)
        {
            ResourceBuffer.fillAmount -= 0.0002f;
        }

    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
