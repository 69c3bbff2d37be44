/*
 * Two event payloads, each pairing a battle position with a terrain instance: one for a terrain
 * trigger and one for a terrain ending.
 */
using UnityEngine;

public struct TerrainTriggerEvent
{
    public BattlePosition Position;
    public TerrainInstance TerrainIns;

    public TerrainTriggerEvent(BattlePosition position, TerrainInstance terrainIns)
    {
        Position = position;
        TerrainIns = terrainIns;
    }
}

public struct TerrainEndEvent
{
    public BattlePosition Position;
    public TerrainInstance TerrainIns;
    public TerrainEndEvent(BattlePosition position, TerrainInstance terrainIns)
    {
        Position = position;
        TerrainIns = terrainIns;
    }
}
