using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All skills, indexed by SkillID.
/// </summary>
[CreateAssetMenu(fileName = "New Skill Database", menuName = "ProjectRichDB/SkillDatabase")]
public class SkillConfigDatabaseSO : ScriptableObject
{
    public List<SkillConfigSO> Skills = new List<SkillConfigSO>();
}
