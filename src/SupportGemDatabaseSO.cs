/*
 * An asset created from the ProjectRichDB editor menu that holds the list of support gem assets.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Support Gem Database", menuName = "ProjectRichDB/SupportGemDatabase")]
public class SupportGemDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<SupportGemConfigSO> SupportGemConfigs = new List<SupportGemConfigSO>();
}
