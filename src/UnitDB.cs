/// <summary>
/// Unit ids: index of each unit in the shipped unit database (Data/UnitDB.json).
/// Ids 20-21 are the common enemies, 22 the pet unit and 23 the story wave boss, which the code never names.
/// </summary>
public static class UnitDB
{
    public const int Shadow = 0;
    public const int SummonBasicTurret = 1;
    public const int SummonFireTurret = 2;
    public const int SummonIceTurret = 3;
    public const int SummonThunderTurret = 4;
    public const int SummonRepairDrone = 5;
    public const int SummonShieldWall = 6;
    public const int SummonAncestorBanner = 7;
    public const int SummonDummy = 8;
    // Three gold chest sizes, consecutive from GoldChestson.
    public const int GoldChestson = 9;
    public const int GoblinKingZombie = 12;
    public const int WereWolfBoss = 13;
    public const int BossBoneDragon = 14;
    public const int BossFireDragon = 15;
    public const int BossMummyKing = 16;
    public const int FinalBoss_Body = 17;
    public const int FinalBoss_LeftHand = 18;
    public const int FinalBoss_RightHand = 19;
}
