/*
 * Career talent tree that records a PlayerSpec and a TalentRevision number on top of the base
 * tree. When a tree is copied or deserialized, RefundOutdatedSelection compares the stored
 * revision with the start node. For older revisions whose start node is one of the listed IDs, it
 * wipes the unlocked nodes back to just the start node and refunds all used points. Fresh trees
 * and SwitchPlayerSpec stamp revision 4, so the refund never fires for them.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class CareerTalentTree : BaseTalentTree
{
    public PlayerSpec PlayerCareer;
    /// <summary>
    /// OptionalField lets saves without this field still deserialize; the field is then 0, so all
    /// three checks in RefundOutdatedSelection can match.
    /// </summary>
    [OptionalField] public int TalentRevision;

    public CareerTalentTree(int totalPoints)
        : base(totalPoints)
    {
        PlayerCareer = PlayerSpec.Warrior;
        TalentRevision = 4;
    }

    public CareerTalentTree() : this(0)
    {
    }

    public CareerTalentTree(CareerTalentTree other) : base(other)
    {
        StartNodeID = other.StartNodeID;
        PlayerCareer = other.PlayerCareer;
        TalentRevision = other.TalentRevision;
        RefundOutdatedSelection();
    }

    [OnDeserialized]
    private void OnLoaded(StreamingContext context)
    {
        RefundOutdatedSelection();
    }

    private void RefundOutdatedSelection()
    {
        // Example: TalentRevision 1 with StartNodeID 2150 makes mageAffix true; revision 3 with
        // StartNodeID 2103 matches only priestStart.
        bool mageAffix = TalentRevision < 2 && StartNodeID >= 2103 && StartNodeID <= 2248;
        bool warriorSkill = TalentRevision < 3 && (StartNodeID == 2120 || StartNodeID == 2131 || StartNodeID == 2159 ||
                                                   StartNodeID == 2170 || StartNodeID == 2198 || StartNodeID == 2209 ||
                                                   StartNodeID == 2237 || StartNodeID == 2248);
        bool priestStart = TalentRevision < 4 && (StartNodeID == 2103 || StartNodeID == 2142 || StartNodeID == 2181 ||
                                                  StartNodeID == 2220);
        if (mageAffix || warriorSkill || priestStart)
        {
            UnlockedNodeIDs.Clear();
            UnlockedNodeIDs.Add(StartNodeID);
            TotalPointsUsed = 0;
            TalentRevision = 4;
        }
    }

    public override bool IsDifferent(BaseTalentTree other)
    {
        if (other == null) return true;

        var otherCareerTree = other as CareerTalentTree;

        if (this.PlayerCareer != otherCareerTree.PlayerCareer ||
            this.TotalPointsUsed != otherCareerTree.TotalPointsUsed ||
            this.TotalPoints != otherCareerTree.TotalPoints ||
            this.UnlockedNodeIDs.Count != otherCareerTree.UnlockedNodeIDs.Count)
        {
            return true;
        }
        // Order matters: the same node IDs in a different order count as different.
        for (int i = 0; i < this.UnlockedNodeIDs.Count; i++)
        {
            if (this.UnlockedNodeIDs[i] != otherCareerTree.UnlockedNodeIDs[i])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds the new start node without clearing nodes already unlocked.
    /// </summary>
    public void SwitchPlayerSpec(int startNodeId, PlayerSpec spec)
    {
        StartNodeID = startNodeId;
        UnlockedNodeIDs.Add(startNodeId);
        PlayerCareer = spec;
        TalentRevision = 4;
    }
}
