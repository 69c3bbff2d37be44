using System;
using System.Collections.Generic;

/// <summary>
/// Common part of the hero's talent trees: the start node (free) and the unlocked nodes, each
/// other node costing one point.
/// </summary>
[Serializable]
public abstract class BaseTalentTree
{
    public int StartNodeID;
    public int TotalPoints;
    public int TotalPointsUsed;
    public List<int> UnlockedNodeIDs;

    protected BaseTalentTree(int totalPoints)
    {
        TotalPoints = totalPoints;
        UnlockedNodeIDs = new List<int>();
    }

    /// <summary>
    /// Copies points and nodes; the derived copy sets StartNodeID.
    /// </summary>
    protected BaseTalentTree(BaseTalentTree other)
    {
        TotalPoints = other.TotalPoints;
        TotalPointsUsed = other.TotalPointsUsed;
        UnlockedNodeIDs = new List<int>(other.UnlockedNodeIDs);
    }

    public abstract bool IsDifferent(BaseTalentTree other);

    public bool IsNodeUnlocked(int nodeID) => UnlockedNodeIDs.Contains(nodeID);

    public void UnlockNode(int nodeID)
    {
        UnlockedNodeIDs.Add(nodeID);
        TotalPointsUsed++;
    }

    public virtual void ResetNode(int nodeID)
    {
        if (UnlockedNodeIDs.Remove(nodeID))
            TotalPointsUsed--;
    }

    public void AddPoints(int points)
    {
        TotalPoints += points;
    }
}
