using System;

/// <summary> Ticket for the massacre (timed kill) challenge: which monsters and at what level. </summary>
[Serializable]
public class MassarceTicket : Item
{
    public MonsterType MonsterType;
    public int EnemyLevel = 1;

    public MassarceTicket()
    {
    }

    public MassarceTicket(MassarceTicket other)
    {
        ItemID = other.ItemID;
        ItemName = other.ItemName;
        Price = other.Price;
        IsChaos = other.IsChaos;
        MonsterType = other.MonsterType;
        EnemyLevel = other.EnemyLevel;
    }
}
