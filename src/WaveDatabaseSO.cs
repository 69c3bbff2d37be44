/*
 * Asset listing every wave config; GameDBModel loads it under the Addressables key "WaveDB".
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Wave Database", menuName = "ProjectRichDB/WaveDatabase")]
public class WaveDatabaseSO : ScriptableObject
{
    [SerializeField] public List<WaveDataConfigSO> WaveDataConfigs = new List<WaveDataConfigSO>();

}
