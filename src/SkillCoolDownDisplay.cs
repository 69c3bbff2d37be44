/*
 * Shows a skill's cooldown as a UI Image fill amount, clamped to the 0–1 range.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillCoolDownDisplay : MonoBehaviour
{
    public Image CooldownDisplay;

    public void SetCooldown(float cooldown)
    {
        //确保冷却时间在0到1之间。  
        cooldown = Mathf.Clamp01(cooldown);
        // 更新UI的填充量来表示当前的冷却状态  
        CooldownDisplay.fillAmount = cooldown;
    }

}
