/*
 * An asset for one support gem: its id, level, name, icon and the skill tags it requires.
 */
using System.Collections.Generic;
using UnityEngine;

public class SupportGemConfigSO : ScriptableObject
{
    public int SupportGemID;
    public int GemLevel;
    public string SupportGemName;
    public Sprite SupportGemIcon;

    public List<SkillTag> RequireTag;
}
