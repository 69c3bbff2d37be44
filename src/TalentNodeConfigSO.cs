/*
 * An asset for one talent node: its id, type, linked stat modifier id, exclusive group,
 * connections and connect lines.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TalentNodeConfigSO : ScriptableObject
{
    public int NodeID;
    public NodeType NodeType;
    public int StatsModifierID;
    public int ExclusiveGroup;

    public List<int> Connections;
    public List<int> ConnectLines;
}
