/*
 * Returns the integer value of the stat type given at construction, read from the player stats
 * that InfoSystem provides.
 */
using QFramework;

public class PlayerStatsQuery : AbstractQuery<int>
{
    public StatsType QueryStats;

    public PlayerStatsQuery(StatsType statsType)
    {
        QueryStats = statsType;
    }
    
    protected override int OnDo()
    {
        return this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(QueryStats);

    }
}
