/*
 * An asset made from the editor menu that holds BuffSO entries; the list starts empty rather than
 * null.
 */
using System.Collections.Generic;
using UnityEngine;
using QFramework;

/// <summary>
/// Buff效果数据库
/// </summary>
[CreateAssetMenu(fileName = "New Buff Database", menuName = "ProjectRichDB/BuffDatabase")]
public class BuffDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<BuffSO> Buffs = new List<BuffSO>();
}
