using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary> The battle screen (issue 4, job 13): BattleManager and its views in a battle scene run frame by frame. </summary>
[Collection("GameCore")]
public class BattleSceneTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "battle-scene-tests-" + Guid.NewGuid().ToString("N"));
    static BattleManager _Manager;

    public BattleSceneTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = _dir;
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
        Game.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[0] = new HeroSaveData(PlayerSpec.Warrior, "Hero", false, new Dictionary<PlayerPartType, int>());
        Game.GetModel<PlayerModel>().SelectSaveIdx = 0;
        Game.SendCommand(new InitCharacterCommand());
        SceneManager.Register("BattleScene", OpenBattleScene);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        GameCore.GameState.Value = GameStates.StartScreen;
        GameCore.ResetArchitecture();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    static IArchitecture Game => GameCore.Interface;

    // The battle scene as Unity would load it: the scene singletons, BattleManager with one display per slot.
    static void OpenBattleScene()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        Single<SystemManager>("SystemManager");
        Single<SkillEffectPoolManager>("SkillEffectPoolManager");
        Single<SoundManager>("SoundManager");
        Single<ScreenSwitchManager>("ScreenSwitchManager");
        var go = new GameObject("BattleManager");
        _Manager = go.AddComponent<BattleManager>();
        _Manager.PlayerUnitDisplays = Enumerable.Range(0, 9).Select(i => Display(-2 - i % 3 * 2, i / 3 * 2)).ToArray();
        _Manager.EnemyUnitDisplays = Enumerable.Range(0, 16).Select(i => Display(2 + i % 4 * 2, i / 4 * 2)).ToArray();
        _Manager.DummyUnitDisplays = Display(4, -2);
        _Manager.PlayerPrefab = AssetFiles.Load<GameObject>("Prefabs/Player");
        _Manager.DropItemPrefab = AssetFiles.Load<GameObject>("Prefabs/DropItem");
        _Manager.EnemySpawnEffect = AssetFiles.Load<GameObject>("Prefabs/EnemySpawnEffect");
        _Manager.LevelUpEffect = AssetFiles.Load<GameObject>("Prefabs/LevelUpEffect");
        _Manager.TreasureChests = Enumerable.Range(0, 3).Select(i => new GameObject("Chest" + i)).ToArray();
        _Manager.TreasureIcons = Enumerable.Range(0, 3).Select(i => new GameObject("Icon" + i).AddComponent<Image>()).ToArray();
        _Manager.SecretRealmSelectionViews = Enumerable.Range(0, 2).Select(i => Single<SecretRealmSelectionView>("Choice" + i)).ToArray();
        _Manager.AbyssEffectSlots = Enumerable.Range(0, Enum.GetValues(typeof(AbyssEffectType)).Length).Select(i => Single<AbyssEffectSlotView>("AbyssEffect" + i)).ToArray();
        SceneFill.FillReferences(go);
    }

    static T Single<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        var component = go.AddComponent<T>();
        SceneFill.FillReferences(go);
        return component;
    }

    static BattleUnitDisplay Display(float x, float y)
    {
        var display = UnityEngine.Object.Instantiate(AssetFiles.Load<GameObject>("Prefabs/BattleUnitDisplay")).GetComponent<BattleUnitDisplay>();
        display.transform.position = new Vector3(x, y, 0);
        return display;
    }

    [Fact]
    public void FirstBattleRunsOnTheScreen()
    {
        OpenBattleScene();
        EngineLoop.RunFor(30);

        var stats = Game.GetModel<BattleStatsModel>();
        var dps = Game.GetModel<PlayerModel>().DPSStatisticsManager;
        var hero = _Manager.GetBattleUnitDisplay(Game.GetSystem<BattleManageSystem>().GetPlayerUnit().BattlePosition);
        Assert.NotNull(hero.UnitAnimCtr);
        Assert.Equal(hero.GetUnitInstance().IsAlive, hero.HpBar.gameObject.activeSelf);
        Assert.True(stats.KilledEnemyAmount > 0 || GameCore.GameState.Value == GameStates.BattleEnd);
        Assert.True(dps.BattleTimer > 0);
        Assert.True(dps.GetCurTotalDamageDealt() > 0);
        Assert.True(dps.GetPlayerDealtDPS() > 0);
        Assert.Contains(_Manager.EnemyUnitDisplays, d => d.GetUnitInstance() != null && d.UnitAnimCtr != null);
    }

    [Fact]
    public void LootIsPickedUp()
    {
        OpenBattleScene();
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
        OpenBattleScene();
        EngineLoop.RunFor(1);
        var first = _Manager;

        first.RepeatStage();
        EngineLoop.RunFor(1);

        Assert.NotSame(first, _Manager);
        Assert.False(first);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }

    [Fact]
    public void SecretRealmWaitsForTheRoundChoice()
    {
        Game.GetModel<BattleStatsModel>().ChallengeType = ChallengeType.SecretRealm;
        OpenBattleScene();
        EngineLoop.RunFor(1);
        Assert.Equal(GameStates.PrepareBattle, GameCore.GameState.Value);
        Assert.True(_Manager.SecretRealmSelectionViews[0].gameObject.activeSelf);

        _Manager.SecretRealmSelectionViews[0].OnSelectSecretRealm();

        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        Assert.False(_Manager.SecretRealmSelectionViews[0].gameObject.activeSelf);
        Assert.Single(Game.GetModel<BattleStatsModel>().SecretRealmModeInfo.NegativeEffects);
    }
}
