/*
 * An asset created from the ProjectRichDB editor menu that holds the list of player spec assets.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Player Spec Database", menuName = "ProjectRichDB/Player Spec Database")]
public class PlayerSpecDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<PlayerSpecSO> Specs = new List<PlayerSpecSO>();
}
