/*
 * Base asset shared by every buff kind, pairing an icon with a BuffConfig.
 */
using UnityEngine;

/// <summary>
/// 增益类型。
/// </summary>
public class BuffSO : ScriptableObject
{
    public Sprite Icon;
    public BuffConfig Config = new BuffConfig();

}
