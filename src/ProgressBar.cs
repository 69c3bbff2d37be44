using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A timer bar: the slider fills with the elapsed time (its maxValue is the timer's length) and the
/// text shows the seconds left.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    public Slider ProgressSlider;
    public TextMeshProUGUI TimeLeftText;

    public void SetCountDownValue(float progress, float timeLeft)
    {
        ProgressSlider.value = progress;
        TimeLeftText.text = timeLeft.ToString("N1");
    }
}
