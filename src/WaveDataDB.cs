/// <summary>
/// Wave ids: index of each wave in the shipped wave database (Data/WaveDB.json).
/// </summary>
public static class WaveDataDB
{
    public const int StoryWave = 0;
    public const int Story_1_5 = 1;
    public const int Story_2_5 = 2;
    public const int Story_3_5 = 3;
    public const int Story_4_5 = 4;
    public const int Story_5_5 = 5;
    public const int MassRush1 = 6;
    public const int MassRush2 = 7;
    public const int MassRush3 = 8;
    public const int MassRush4 = 9;
    public const int MassRush5 = 10;
    public const int MassRush6 = 11;
    public const int MassRush7 = 12;
    public const int MassRush8 = 13;
    public const int MassRush9 = 14;
    public const int ForestEnemyWave = 15;
    public const int CaveEnemyWave = 16;
    public const int VolcanoEnemyWave = 17;
    public const int IceLandEnemyWave = 18;
    public const int DesertEnemyWave = 19;
    public const int TreasureBay = 20;
    public const int AbyssWave = 21;
    // One wave per secret realm stone, in stone order.
    public const int SecretRealm1 = 22;

    // Indexed by chapter * 5 + stage; the fifth stage of each chapter is its boss wave.
    public static readonly int[] StoryWaves =
    {
        StoryWave, StoryWave, StoryWave, StoryWave, Story_1_5,
        StoryWave, StoryWave, StoryWave, StoryWave, Story_2_5,
        StoryWave, StoryWave, StoryWave, StoryWave, Story_3_5,
        StoryWave, StoryWave, StoryWave, StoryWave, Story_4_5,
        StoryWave, StoryWave, StoryWave, StoryWave, Story_5_5,
    };

    public static readonly int[] AbyssWaves = { AbyssWave };
}
