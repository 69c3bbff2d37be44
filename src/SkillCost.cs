/// <summary>
/// What one cast costs; the default is free.
/// </summary>
public struct SkillCost
{
    public int HpCost;
    public int ManaCost;
    public int GoldCost;
    public int SoulPointCost;

    public SkillCost(int hpCost, int manaCost, int goldCost, int soulPointCost)
    {
        HpCost = hpCost;
        ManaCost = manaCost;
        GoldCost = goldCost;
        SoulPointCost = soulPointCost;
    }
}
