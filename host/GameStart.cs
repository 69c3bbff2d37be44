using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// What the Unity player and the screens missing from the first commit do before the game's own code runs:
/// chooses the save folder, makes a hero where the title and hero-creation screens would, builds the scenes as
/// Unity would load them, and shows the screen as plain text in place of the renderer.
/// </summary>
public static class GameStart
{
    public static BattleManager BattleManager { get; private set; }

    public static void Boot(string saveFolder)
    {
        Application.persistentDataPath = saveFolder;
        SceneManager.Register(SceneType.BattleScene.ToString(), OpenBattleScene);
        SceneManager.Register(SceneType.MainScene.ToString(), OpenMainScene);
        IArchitecture game = GameCore.Interface;
        HeroSaveData[] heroes = game.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas;
        heroes[0] ??= new HeroSaveData(PlayerSpec.Warrior, "Hero", false, new Dictionary<PlayerPartType, int>());
        game.GetModel<PlayerModel>().SelectSaveIdx = 0;
        game.SendCommand(new InitCharacterCommand());
        OpenBattleScene();
    }

    // The player ends the session: back to the city (the battle screen's return button, which saves), then quits.
    public static void Leave()
    {
        if (BattleManager) BattleManager.ReturnCity();
        EngineLoop.Step();
        EngineLoop.Quit();
    }

    // The battle scene: the scene singletons, and BattleManager with one unit display per slot of the battle's arrays.
    public static void OpenBattleScene()
    {
        OpenCommonObjects();
        var battle = GameCore.Interface.GetModel<BattleStatsModel>();
        var go = new GameObject("BattleManager");
        BattleManager = go.AddComponent<BattleManager>();
        BattleManager.PlayerUnitDisplays = Enumerable.Range(0, battle.PlayerUnits.Length).Select(i => Display("Player" + i, -2 - i % 3 * 2, i / 3 * 2)).ToArray();
        BattleManager.EnemyUnitDisplays = Enumerable.Range(0, battle.EnemyUnits.Length).Select(i => Display("Enemy" + i, 2 + i % 4 * 2, i / 4 * 2)).ToArray();
        BattleManager.DummyUnitDisplays = Display("Dummy", 4, -2);
        BattleManager.PlayerPrefab = AssetFiles.Load<GameObject>("Prefabs/Player");
        BattleManager.DropItemPrefab = AssetFiles.Load<GameObject>("Prefabs/DropItem");
        BattleManager.EnemySpawnEffect = AssetFiles.Load<GameObject>("Prefabs/EnemySpawnEffect");
        BattleManager.LevelUpEffect = AssetFiles.Load<GameObject>("Prefabs/LevelUpEffect");
        BattleManager.TreasureChests = Enumerable.Range(0, 3).Select(i => Chest(i)).ToArray();
        BattleManager.TreasureIcons = Enumerable.Range(0, 3).Select(i => new GameObject("Icon" + i).AddComponent<Image>()).ToArray();
        BattleManager.SecretRealmSelectionViews = Enumerable.Range(0, 2).Select(i => Open<SecretRealmSelectionView>("Choice" + i)).ToArray();
        BattleManager.AbyssEffectSlots = Enum.GetValues(typeof(AbyssEffectType)).Cast<AbyssEffectType>().Select(e => Open<AbyssEffectSlotView>("AbyssEffect" + e)).ToArray();
        SceneFill.FillReferences(go);
    }

    // The main (city) scene: the scene singletons and the city's panels.
    public static void OpenMainScene()
    {
        OpenCommonObjects();
    }

    static void OpenCommonObjects()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        var system = Open<SystemManager>("SystemManager");
        system.ModalWindow.gameObject.SetActive(false);
        system.TutotialManager.BattleTutorialImages = Blank(3);
        system.TutotialManager.SkillTutorialImages = Blank(7);
        system.TutotialManager.PetTutorialImages = Blank(2);
        Open<SkillEffectPoolManager>("SkillEffectPoolManager");
        Open<SoundManager>("SoundManager");
        Open<ScreenSwitchManager>("ScreenSwitchManager");
    }

    static T Open<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        var component = go.AddComponent<T>();
        SceneFill.FillReferences(go);
        return component;
    }

    static Sprite[] Blank(int count) => Enumerable.Range(0, count).Select(i => new Sprite()).ToArray();

    static GameObject Chest(int index)
    {
        var chest = Open<TreasureView>("Chest" + index);
        chest.TreasureIndex = index;
        chest.gameObject.SetActive(false);
        return chest.gameObject;
    }

    static BattleUnitDisplay Display(string name, float x, float y)
    {
        var display = UnityEngine.Object.Instantiate(AssetFiles.Load<GameObject>("Prefabs/BattleUnitDisplay")).GetComponent<BattleUnitDisplay>();
        display.name = name;
        display.transform.position = new Vector3(x, y, 0);
        return display;
    }

    // The screen as text: the hero's bar (level, experience, gold, stage, enemies left), then every active text and
    // bar, by its place in the scene.
    public static string Screen()
    {
        IArchitecture game = GameCore.Interface;
        HeroSaveData hero = game.SendQuery(new HeroSaveQuery());
        BattleStatsModel battle = game.GetModel<BattleStatsModel>();
        var text = new StringBuilder();
        text.AppendLine($"Hero {hero.PlayerName}: level {hero.HeroLevel.CurLevel}, experience {hero.HeroLevel.CurExp} / {hero.HeroLevel.GetRequiredExp()}, gold {game.SendQuery(new SharedCurrencyAmountQuery(SharedCurrencyType.Gold))}");
        text.AppendLine($"Story chapter {battle.StoryModeInfo.CurrentStoryChapter}, stage {battle.StoryModeInfo.CurrentStoryStage}; enemies left {battle.EnemyUnits?.Count(u => u != null && u.IsAlive) ?? 0}");
        foreach (var go in UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None).Where(g => g.transform.parent == null))
            Describe(go.transform, go.name, text);
        return text.ToString();
    }

    static void Describe(Transform t, string path, StringBuilder text)
    {
        if (!t.gameObject.activeSelf) return;
        var label = t.GetComponent<TMP_Text>();
        if (label != null && !string.IsNullOrEmpty(label.text)) text.AppendLine($"{path}: {label.text}");
        var bar = t.GetComponent<Slider>();
        if (bar != null) text.AppendLine($"{path}: {bar.value:0.##} / {bar.maxValue:0.##}");
        for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), path + "/" + t.GetChild(i).name, text);
    }
}
