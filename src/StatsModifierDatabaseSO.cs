/*
 * An asset created from the ProjectRichDB editor menu that holds the list of stat modifier assets.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StatsModifier Database", menuName = "ProjectRichDB/StatsModifierDatabase")]
public class StatsModifierDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<StatsModifierConfigSO> StatsModifiers = new List<StatsModifierConfigSO>();
}
