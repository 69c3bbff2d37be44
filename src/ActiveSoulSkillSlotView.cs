using QFramework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One active soul skill in the soul skill list.
/// </summary>
public class ActiveSoulSkillSlotView : MonoBehaviour, IController
{
    public Image SkillIcon;
    public int SkillID;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void SetView(int skillId)
    {
        SkillID = skillId;
        SkillIcon.sprite = this.GetSystem<SkillSystem>().GetSkillConfig(skillId).SkillIcon;
    }
}
