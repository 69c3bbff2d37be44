using UnityEngine;

/// <summary>
/// An entry of the skill pick list, standing for skill SkillId.
/// </summary>
public class SkillPickEntry : MonoBehaviour
{
    public int SkillId;
}
