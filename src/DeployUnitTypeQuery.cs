/*
 * Finds which deploy slot of the selected hero save holds the given position and returns that
 * slot's index as a DeployUnitType, or None when no slot matches.
 */
using QFramework;

public class DeployUnitTypeQuery : AbstractQuery<DeployUnitType>
{
    public int DeployPosition;

    public DeployUnitTypeQuery(int deployPosition)
    {
        DeployPosition = deployPosition;
    }
    protected override DeployUnitType OnDo()
    {
        var deployPositions = this.SendQuery(new HeroSaveQuery()).DeployPositions;
        
        // The first match wins: with DeployPositions {4, 2, 2} and DeployPosition 2, the result is
        // (DeployUnitType)1.
        for (var i = 0; i < deployPositions.Length; i++)
        {
            if (deployPositions[i] == DeployPosition)
            {
                return (DeployUnitType)i;
            }
        }
        return DeployUnitType.None;
    }
}
