/*
 * Star map talent tree that adds a Level, built on StarMapExpFormula, to the base node and point
 * tracking. IsDifferent compares points, then ordered unlocked nodes, then level and experience;
 * the start node is not compared.
 */
using System;

[Serializable]
public class StarMapTree : BaseTalentTree
{
    public Level StarMapLevel;

    public StarMapTree(int totalPoint) : base(totalPoint)
    {
        StarMapLevel = new Level(new StarMapExpFormula());
    }

    public StarMapTree(StarMapTree starMapTree) : base(starMapTree)
    {
        StartNodeID = starMapTree.StartNodeID;
        // Builds a new Level from the source's current level and experience with its own formula
        // instance, so the copy levels independently.
        StarMapLevel = new Level(starMapTree.StarMapLevel.CurLevel, starMapTree.StarMapLevel.CurExp,
            new StarMapExpFormula());
    }

    public override bool IsDifferent(BaseTalentTree other)
    {
        if (other == null) return true;

        var otherStarMapTree = other as StarMapTree;

        if (this.TotalPointsUsed != otherStarMapTree.TotalPointsUsed)
            return true;

        if (this.TotalPoints != otherStarMapTree.TotalPoints)
            return true;

        if (this.UnlockedNodeIDs.Count != otherStarMapTree.UnlockedNodeIDs.Count)
            return true;
        for (int i = 0; i < this.UnlockedNodeIDs.Count; i++)
        {
            if (this.UnlockedNodeIDs[i] != otherStarMapTree.UnlockedNodeIDs[i])
            {
                return true;
            }
        }

        if (this.StarMapLevel.CurLevel != otherStarMapTree.StarMapLevel.CurLevel ||
            this.StarMapLevel.CurExp != otherStarMapTree.StarMapLevel.CurExp)
        {
            return true;
        }

        return false;
    }

    public void UnlockStarMap()
    {
        // Fixed start node for the star map; it is appended to whatever is already unlocked.
        StartNodeID = 2004;
        UnlockedNodeIDs.Add(StartNodeID);
    }
}
