/*
 * Supplies hero stats to callers and sends display-setting change events through QFramework.
 */
using QFramework;
using UnityEngine;

/// <summary>
/// 信息系统
/// </summary>
public class InfoSystem : AbstractSystem
{
    // 初始化
    protected override void OnInit() { }

    #region HeroStatsArea 数据方法

    /// <summary> 获取当前英雄属性 </summary>
    /// <returns> 返回英雄属性 </returns>
    public PlayerStats GetPlayerStats()
    {
        // Battle and BattleEnd both read the battle stats model, so the end-of-battle state still
        // returns battle stats rather than the player model's stats.
        if (GameCore.GameState.Value == GameStates.Battle || GameCore.GameState.Value == GameStates.BattleEnd)
        {
            return this.GetModel<BattleStatsModel>().PlayerBattleStats;
        }
        return this.GetModel<PlayerModel>().PlayerStats;
    }

    #endregion

    #region ChangeArea 更改方法

    /// <summary> VFX更改 </summary>
    public void SetVFX()
    {
        // The event is sent with default field values.
        this.SendEvent(default(VFXChangeEvent));

    }

    /// <summary> 稀有度切換 </summary>
    public void SetHideTier()
    {
        this.SendEvent(default(TierHideEvent));

    }

    #endregion


}
