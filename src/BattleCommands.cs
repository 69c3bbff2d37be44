using System.Linq;
using QFramework;
using UnityEngine;

/// <summary>
/// Readies the battle model for a new battle scene: the player's battle stats are rebuilt from
/// the base stats and the field is cleared. The challenge and its mode info are kept.
/// </summary>
public class InitBattleStatsCommand : AbstractCommand
{
    protected override void OnExecute()
    {
        var battleStatsModel = this.GetModel<BattleStatsModel>();
        battleStatsModel.PlayerBattleStats = new PlayerStats(this.GetModel<PlayerModel>().PlayerStats);
        battleStatsModel.PlayerUnits = new BattleUnit[9];
        battleStatsModel.EnemyUnits = new BattleUnit[16];
        battleStatsModel.DummyUnit = null;
        foreach (var terrains in battleStatsModel.TerrainEffectInstances) terrains.Clear();
        battleStatsModel.CountDownTimerDict.Clear();
        battleStatsModel.PetReviveCountDownTimers.Clear();
        battleStatsModel.BattleProgress = 0;
        battleStatsModel.CurrentEnemyAmount = 0;
        battleStatsModel.KilledEnemyAmount = 0;
        battleStatsModel.PlayerSummonedUnitAmount = 0;
        battleStatsModel.GoldGainedThisBattle = 0;
    }
}

/// <summary>
/// Pays the gold for a killed enemy: 2 per level, 3 for an enhanced enemy, 10 for a boss, scaled
/// by the player's gold gain.
/// </summary>
public class KillEnemyCalculateCommand : AbstractCommand
{
    private readonly BattleUnit _Enemy;

    public KillEnemyCalculateCommand(BattleUnit enemy)
    {
        _Enemy = enemy;
    }

    protected override void OnExecute()
    {
        int perLevel = _Enemy.UnitType == BattleUnitType.Boss ? 10 : _Enemy.UnitType == BattleUnitType.EnhanceEnemy ? 3 : 2;
        var battleStatsModel = this.GetModel<BattleStatsModel>();
        int gold = Mathf.RoundToInt(perLevel * Mathf.Max(1, _Enemy.Level)
                                    * battleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.GoldGain_Percent) * 0.01f);
        if (gold <= 0) return;
        this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, gold, true);
        battleStatsModel.GoldGainedThisBattle += gold;
    }
}

/// <summary>
/// Drops one piece of gear or a skill stone of the given level where the unit stood: always for a boss, 25% for an
/// enhanced enemy and 10% for any other. A gold chest drops gold instead.
/// </summary>
public class DropItemCommand : AbstractCommand
{
    private readonly Vector3 _Position;
    private readonly BattleUnitType _UnitType;
    private readonly int _Level;
    private readonly int _UnitId;

    public DropItemCommand(Vector3 position, BattleUnitType unitType, int level, int unitId = -1)
    {
        _Position = position;
        _UnitType = unitType;
        _Level = level;
        _UnitId = unitId;
    }

    protected override void OnExecute()
    {
        if (_UnitId >= UnitDB.GoldChestson && _UnitId <= UnitDB.GoldChestson + 2)
        {
            this.SendCommand(new GoldChestDropCommand(_Position, _Level * (_UnitId - UnitDB.GoldChestson + 1)));
            return;
        }
        int chance = _UnitType == BattleUnitType.Boss ? 100 : _UnitType == BattleUnitType.EnhanceEnemy ? 25 : 10;
        if (Random.Range(0, 100) >= chance) return;
        var ids = this.GetModel<GameDBModel>().ItemDB.Items
            .Where(c => c is SkillStoneConfigSO || c is EquipmentConfigSO equipment && !(c is PotionConfigSO) && !equipment.IsLegendary && equipment.EquipmentType != EquipmentType.Cloak)
            .Select(c => c.ItemID).ToList();
        if (ids.Count == 0) return;
        var item = this.GetSystem<ItemManageSystem>().GenerateItem(ids[Random.Range(0, ids.Count)], 1, Mathf.Max(1, _Level));
        this.SendEvent(new DropItemEvent(item, _Position));
    }
}

/// <summary>
/// A gold chest pays 20 gold per level at once, scaled by the player's gold gain.
/// </summary>
public class GoldChestDropCommand : AbstractCommand
{
    private readonly Vector3 _Position;
    private readonly int _Level;

    public GoldChestDropCommand(Vector3 position, int level)
    {
        _Position = position;
        _Level = level;
    }

    protected override void OnExecute()
    {
        var battleStatsModel = this.GetModel<BattleStatsModel>();
        int gold = Mathf.RoundToInt(20 * Mathf.Max(1, _Level) * battleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.GoldGain_Percent) * 0.01f);
        if (gold <= 0) return;
        this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, gold, true);
        battleStatsModel.GoldGainedThisBattle += gold;
    }
}
