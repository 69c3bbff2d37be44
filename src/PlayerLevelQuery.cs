/*
 * Returns HeroLevel.CurLevel from the hero save of the selected slot.
 */
using QFramework;

public class PlayerLevelQuery : AbstractQuery<int>
{
    protected override int OnDo()
    {
        return this.SendQuery(new HeroSaveQuery()).HeroLevel.CurLevel;
    }
}
