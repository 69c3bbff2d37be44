/*
 * Serialized settings for one wave; BattleStatsModel keeps the current one in WaveDataConfig.
 */
using UnityEngine;

public class WaveDataConfigSO : ScriptableObject
{
    public int WaveID;
    public string WaveName;
    public int WaveEnemyUpperLimit;
    public int WaveEnemyLowerLimit;
    public int WaveEnemyLevel;
    public int[] WaveEnemyPool;
    public int WaveBoss;
}
