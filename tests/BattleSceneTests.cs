using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The battle screen (issue 4, job 13): BattleManager and its views in the battle scene the start builds. </summary>
public class BattleSceneTests : GameTest
{
    [Fact]
    public void FirstBattleRunsOnTheScreen()
    {
        EngineLoop.RunFor(0.5f);
        Assert.Contains(Manager.EnemyUnitDisplays, d => d.GetUnitInstance() != null && d.UnitAnimCtr != null);
        EngineLoop.RunFor(29.5f);

        var stats = Game.GetModel<BattleStatsModel>();
        var dps = Game.GetModel<PlayerModel>().DPSStatisticsManager;
        var hero = Manager.GetBattleUnitDisplay(Game.GetSystem<BattleManageSystem>().GetPlayerUnit().BattlePosition);
        Assert.NotNull(hero.UnitAnimCtr);
        Assert.Equal(hero.GetUnitInstance().IsAlive, hero.HpBar.gameObject.activeSelf);
        Assert.True(stats.KilledEnemyAmount > 0 || GameCore.GameState.Value == GameStates.BattleEnd);
        Assert.True(dps.BattleTimer > 0);
        Assert.True(dps.GetCurTotalDamageDealt() > 0);
        Assert.True(dps.GetPlayerDealtDPS() > 0);
    }

    [Fact]
    public void LootIsPickedUp()
    {
        EngineLoop.RunFor(1);
        var hero = Game.SendQuery(new HeroSaveQuery());
        hero.IdleOptionInfo.AutoCollectRewards = true;
        var itemId = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c is EquipmentConfigSO).ItemID;
        var item = Game.GetSystem<ItemManageSystem>().GenerateItem(itemId, 1, 1);

        Game.SendEvent(new DropItemEvent(item, new Vector3(3, 0, 0)));
        EngineLoop.RunFor(1);

        Assert.Contains(hero.Inventory.Slots, s => s.Item == item);
    }

    [Fact]
    public void RepeatStoryStageOpensTheSceneAgain()
    {
        EngineLoop.RunFor(1);
        var first = Manager;

        first.RepeatStage();
        EngineLoop.RunFor(1);

        Assert.NotSame(first, Manager);
        Assert.False(first);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }

    [Fact]
    public void SecretRealmWaitsForTheRoundChoice()
    {
        EnterBattle(ChallengeType.SecretRealm);
        Assert.Equal(GameStates.PrepareBattle, GameCore.GameState.Value);
        Assert.True(Manager.SecretRealmSelectionViews[0].gameObject.activeSelf);

        Manager.SecretRealmSelectionViews[0].OnSelectSecretRealm();

        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        Assert.False(Manager.SecretRealmSelectionViews[0].gameObject.activeSelf);
        Assert.Single(Game.GetModel<BattleStatsModel>().SecretRealmModeInfo.NegativeEffects);
    }
}
