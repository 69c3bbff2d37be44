/*
 * Talent tree whose nodes can carry an AttributeType choice, kept in AttributePicks by node ID.
 * Trees come from a career, from a copy, or from RawData decoded by TalentTreeSerializer, and
 * Export hands the tree back to that serializer. IsDifferent checks points, node order and picks,
 * and ResetNode also drops the pick on the reset node.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TalentTree : BaseTalentTree
{
    public Dictionary<int, AttributeType> AttributePicks;

    public TalentTree(PlayerSpec playerCareer) : base(0)
    {
        AttributePicks = new Dictionary<int, AttributeType>();
        // Integer division: a career value of 15 gives start node 2, which is also unlocked right
        // away.
        StartNodeID = (int)playerCareer / 7;
        UnlockedNodeIDs.Add((int)playerCareer / 7);
    }

    public TalentTree(TalentTree other) : base(other)
    {
        // New dictionary, so edits to either tree's picks do not reach the other.
        this.AttributePicks = new Dictionary<int, AttributeType>(other.AttributePicks);
        StartNodeID = other.StartNodeID;
    }

    /// <summary>
    /// Used by the serializer; the decoded node list and picks are assigned as new collections
    /// built from the decoded ones.
    /// </summary>
    internal TalentTree(RawData data) : base(data.TotalPoints)
    {
        StartNodeID = data.StartNodeID;
        TotalPointsUsed = data.TotalPointsUsed;
        UnlockedNodeIDs = new List<int>(data.UnlockedNodeIDs);
        AttributePicks = new Dictionary<int, AttributeType>(data.AttributePicks);
    }

    /// <summary>
    /// 导出本树为专精代码，由 <c>TalentTreeSerializer</c> 负责细节。
    /// </summary>
    public string Export() => TalentTreeSerializer.Export(this);

    public override bool IsDifferent(BaseTalentTree other)
    {
        if (other == null) return true;

        var otherTalend = other as TalentTree;

        if (this.TotalPointsUsed != otherTalend.TotalPointsUsed)
            return true;

        if (this.TotalPoints != otherTalend.TotalPoints)
            return true;

        if (this.UnlockedNodeIDs.Count != otherTalend.UnlockedNodeIDs.Count)
            return true;
        // Trees decoded from a code hold nodes in ascending order, so a tree with the same nodes
        // in another order reports a difference.
        for (int i = 0; i < this.UnlockedNodeIDs.Count; i++)
        {
            if (this.UnlockedNodeIDs[i] != otherTalend.UnlockedNodeIDs[i])
            {
                return true;
            }
        }

        // Two passes: first keys only in the other tree, then keys missing from the other tree or
        // mapped to another attribute.
        foreach (var key in otherTalend.AttributePicks.Keys)
        {
            if (!this.AttributePicks.ContainsKey(key))
            {
                return true;
            }
        }

        foreach (var key in this.AttributePicks.Keys)
        {
            if (!otherTalend.AttributePicks.ContainsKey(key))
            {
                return true;
            }
            else if (this.AttributePicks[key] != otherTalend.AttributePicks[key])
            {
                return true;
            }
        }

        return false;
    }

    public override void ResetNode(int nodeID)
    {
        base.ResetNode(nodeID);
        if (AttributePicks.ContainsKey(nodeID))
        {
            AttributePicks.Remove(nodeID);
        }
    }

    /// <summary>
    /// 解码后暂存的原始字段，用于构造天赋树。
    /// </summary>
    internal struct RawData
    {
        public int StartNodeID;
        public int TotalPoints;
        public int TotalPointsUsed;
        public List<int> UnlockedNodeIDs;
        public Dictionary<int, AttributeType> AttributePicks;
    }
}
