/*
 * An asset created from the ProjectRichDB editor menu that holds the list of unit config assets.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Unit Database", menuName = "ProjectRichDB/UnitDatabase")]
public class UnitDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<UnitConfigSO> Units = new List<UnitConfigSO>();
}
