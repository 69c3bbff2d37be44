/// <summary>
/// A named saved common talent tree.
/// </summary>
[System.Serializable]
public class PresetTalent
{
    public string TreeName;
    public TalentTree TalentTree;
}
