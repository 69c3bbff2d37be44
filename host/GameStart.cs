using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.U2D.Animation;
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
        if (BattleManager) BattleManager.transform.Find("ReturnButton").GetComponent<Button>().onClick.Invoke();
        EngineLoop.Step();
        EngineLoop.Quit();
    }

    // The battle scene: the scene singletons, the cast bar, and BattleManager with one unit display per slot of the
    // battle's arrays, the secret realm's chest, the return button and the idle panel's auto switches; what BattleManager
    // shows when its moment comes starts hidden, and the buttons are wired as the inspector wires them.
    public static void OpenBattleScene()
    {
        OpenCommonObjects();
        var hud = new GameObject("SkillPanel");
        hud.SetActive(false);
        SkillBar(hud.AddComponent<RectTransform>(), SkillViewType.CastSequence, GameCore.Interface.SendQuery(new HeroSaveQuery()).SkillCastSequence.Length);
        SceneFill.FillReferences(hud);
        hud.SetActive(true);
        var battle = GameCore.Interface.GetModel<BattleStatsModel>();
        var go = new GameObject("BattleManager");
        go.SetActive(false);
        BattleManager = go.AddComponent<BattleManager>();
        BattleManager.PlayerUnitDisplays = Enumerable.Range(0, battle.PlayerUnits.Length).Select(i => Display("Player" + i, -2 - i % 3 * 2, i / 3 * 2)).ToArray();
        BattleManager.EnemyUnitDisplays = Enumerable.Range(0, battle.EnemyUnits.Length).Select(i => Display("Enemy" + i, 2 + i % 4 * 2, i / 4 * 2 - 1)).ToArray();
        BattleManager.DummyUnitDisplays = Display("Dummy", 4, -2);
        // The field's Border at x = 0 and x = 10, around the enemies: the trigger edges of two circles too wide to show
        // their bend.
        foreach (var x in new[] { -1e3f, 10 + 1e3f })
        {
            var edge = new GameObject("Border") { tag = "Border" }.AddComponent<CircleCollider2D>();
            (edge.offset, edge.radius, edge.isTrigger) = (new Vector2(x, 2), 1e3f, true);
        }
        BattleManager.PlayerPrefab = AssetFiles.Load<GameObject>("Prefabs/Player");
        BattleManager.DropItemPrefab = AssetFiles.Load<GameObject>("Prefabs/DropItem");
        BattleManager.EnemySpawnEffect = AssetFiles.Load<GameObject>("Prefabs/EnemySpawnEffect");
        BattleManager.LevelUpEffect = AssetFiles.Load<GameObject>("Prefabs/LevelUpEffect");
        BattleManager.TreasureChests = Enumerable.Range(0, 3).Select(i => Chest(i)).ToArray();
        BattleManager.SecretRealmTreasure = Chest(0, "SecretRealmTreasure");
        BattleManager.TreasureIcons = Enumerable.Range(0, 3).Select(i => new GameObject("Icon" + i).AddComponent<Image>()).ToArray();
        BattleManager.SecretRealmSelectionViews = Enumerable.Range(0, 2).Select(i => Open<SecretRealmSelectionView>("Choice" + i)).ToArray();
        BattleManager.AbyssEffectSlots = Enum.GetValues(typeof(AbyssEffectType)).Cast<AbyssEffectType>().Select(e => Open<AbyssEffectSlotView>("AbyssEffect" + e)).ToArray();
        var help = Open<HelperBtn>("HelpButton");   // the battle screen's help: TutorialType.BattleTutorial
        OnClick(help, help.ShouTut);
        SceneFill.FillReferences(go);
        // What BattleManager shows when its moment comes starts hidden, as the scene holds it.
        BattleManager m = BattleManager;
        var shownLater = new Component[] { m.NextStageButton, m.RepeatStageButton, m.BattleProgress, m.AbyssModeCountDownSlider, m.CountDownText, m.AdventureTimer }
            .Concat(m.SecretRealmSelectionViews).Concat(m.AbyssEffectSlots).Select(c => c.gameObject);
        foreach (var shown in shownLater.Concat(new[] { m.BattleEndObject, m.ReturnHint, m.BossAlert, m.LimitTimeFinishButton, m.AutoEnterNextStageHint, m.SetAutoRepeatButton, m.SetAutoNextButton, m.IdlePanel, m.StoryModeUI, m.TreasureIconsRoot, m.DemonAbyssEffect }))
            shown.SetActive(false);
        // Each of these texts and sprites is part of the object that shows it.
        foreach (var (part, whole) in new (Component, GameObject)[] { (m.EndText, m.BattleEndObject), (m.BossIncomingText, m.BossAlert), (m.BossIncomingSprite, m.BossAlert), (m.AutoEnterNextStageLeftTimeHint, m.AutoEnterNextStageHint), (m.AutoNextStageHintText, m.AutoEnterNextStageHint) })
            part.transform.SetParent(whole.transform, false);
        m.StoryBattleProgress.maxValue = 5;   // a story stage's waves before its boss
        OnClick(m.NextStageButton, m.EnterNextStage);
        OnClick(m.RepeatStageButton, m.RepeatStage);
        OnClick(Add<Button>(go.transform, "ReturnButton"), m.ReturnCity);
        OnClick(m.IdleBtn.Button, m.IdleBtn.Switch);
        foreach (var choice in m.SecretRealmSelectionViews) OnClick(choice, choice.OnSelectSecretRealm);
        var system = GameCore.Interface.GetSystem<BattleManageSystem>();
        Add<Toggle>(m.IdlePanel.transform, "AutoNext").onValueChanged.AddListener(system.ModifyAutoNextStage);
        Add<Toggle>(m.IdlePanel.transform, "AutoRepeat").onValueChanged.AddListener(system.ModifyAutoRepeatStage);
        go.SetActive(true);
    }

    // The main (city) scene: the scene singletons, then one canvas with the city's panels. The skill panel stays on
    // screen (the skill bar answers gear changes made in the character panel): skill bar, soul skills, their help and
    // hint. The main panel holds the bag (a click on an unpicked support gem opens the pick view); the character panel
    // (closed until opened) the hero's rig, a stats row per StatsType and an extra window; over them the support gem
    // pick view, the tooltips, the mouse's held data and the guidance.
    public static void OpenMainScene()
    {
        GameCore.GameState.Value = GameStates.MainScreen;   // what the missing city screen marks on entering
        OpenCommonObjects();
        IArchitecture game = GameCore.Interface;
        HeroSaveData hero = game.SendQuery(new HeroSaveQuery());
        var root = new GameObject("Canvas");
        root.SetActive(false);
        root.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        var canvas = root.AddComponent<Canvas>();
        Transform city = root.transform;

        Transform skills = Add<RectTransform>(city, "SkillPanel");
        var bar = SkillBar(skills, SkillViewType.SkillEquip, hero.SkillInventory.Slots.Length);
        var souls = Add<ActiveSoulSkillView>(skills, "SoulSkills", v => v.SoulSkillPrefab = AssetFiles.Load<GameObject>("Prefabs/SoulSkillSlot"));
        Add<HelperObject>(skills, "SoulPoints", h => h.ObjectString = "SoulPointHelp");
        var help = Add<HelperBtn>(skills, "HelpButton", b => b.TutorialType = TutorialType.SkillTutorial);
        OnClick(help, help.ShouTut);
        Add<TextMeshProUGUI>(help.transform, "Label").gameObject.AddComponent<LocalizedTmpText>().EntryKey = "Tutorial";
        Add<GuidancePanelHint>(skills, "SkillPanelHint", h =>
        {
            h.HintKey = "SkillPanelHint";
            h.Topics = new[] { GuidanceTopic.SkillEquip, GuidanceTopic.SoulSkill };
            h.LessonButtons = h.Topics.Select(t => Add<Button>(h.transform, t + "Lesson")).ToArray();
        });

        Transform main = Add<UIFunctionPanel>(city, "MainPanel", p => p.PanelType = UIPanelType.Main).transform;
        Add<ItemConfigHelper>(main, "MissionReward");
        var bag = hero.Inventory.Slots.Select((s, i) => Add<InventorySlotView>(main, "Bag" + i, v => { v.InventoryType = InventoryType.Inventory; v.SlotIdx = i; OnClick(v, v.OnClick); })).ToArray();

        var character = Add<UIFunctionPanel>(city, "CharacterPanel", p => p.PanelType = UIPanelType.Character).gameObject;
        Add<PlayerOutfit>(character.transform, "Hero", o =>
        {
            o.PlayerAnimator = Add<Animator>(o.transform, "Rig", a => a.layers.AddRange(Enum.GetNames(typeof(WeaponWearType))));
            o.HairColors = new[] { new Color(0, 0, 0, 1), new Color(1, 0, 0, 1) };
        });
        foreach (StatsType type in Enum.GetValues(typeof(StatsType)))
            if (type != StatsType.None) Add<StatsEntryView>(character.transform, type.ToString(), r => { r.StatsType = type; r.IsRefreshBySelf = true; });
        Add<ExtraWindow>(character.transform, "ExtraWindow", w => w.OnClose = new UnityEvent()).gameObject.SetActive(false);
        character.SetActive(false);

        var gemConfigs = game.GetModel<GameDBModel>().SupportGemDB.SupportGemConfigs.Where(c => c != null).ToList();
        var gems = Add<SupportGemView>(city, "SupportGemView", v => v.SupportGemToggles = Enumerable.Range(1, gemConfigs.Max(c => c.GemLevel)).Select(l => Add<Toggle>(v.transform, "Level" + l)).ToArray());
        var filter = Add<PickTagFilter>(gems.transform, "GemFilter", f => f.Count = Add<TextMeshProUGUI>(f.transform, "Count"));
        foreach (var gem in gemConfigs)
            Add<SupportPickEntry>(filter.transform, gem.SupportGemName, e => e.SupportId = gem.SupportGemID);
        Add<ExtraPanelManager>(city, "ExtraPanels", m => m.SkillPickViews = new[] { gems.gameObject });
        Add<DragDisplay>(city, "DragDisplay");
        Add<HelperTooltip>(city, "HelperTooltip", t => t.Canvas = canvas);
        Add<ItemConfigTooltip>(city, "ItemTooltip", t => t.Canvas = canvas);
        Add<SkillTooltip>(city, "SkillTooltip", t => t.Canvas = canvas);
        Add<SupportGemTooltip>(city, "GemTooltip", t => t.Canvas = canvas);
        var guidance = Add<GuidanceView>(city, "GuidanceView", g => g.Pointer = Add<GuidancePointer>(g.transform, "Pointer", p =>
        {
            Rect(p).sizeDelta = Rect(canvas).sizeDelta;
            p.Ghost = Rect(Add<Image>(p.transform, "Ghost"));
        }));
        Add<GuidanceSettings>(city, "GuidanceSettings", s => s.Lessons = new List<GuidanceLesson>
        {
            new GuidanceLesson { Topic = GuidanceTopic.SkillEquip, Source = Rect(bag[0]), Target = Rect(bar.SkillPanelSlotViews[0]) },
            new GuidanceLesson { Topic = GuidanceTopic.SoulSkill, Source = Rect(bag[0]), Target = Rect(souls) },
        });

        SceneFill.FillReferences(root);
        guidance.HelpPanel.SetActive(false);
        guidance.Pointer.Card.gameObject.SetActive(false);
        // A sprite resolver swaps the sprite of the renderer beside it.
        foreach (var resolver in root.GetComponentsInChildren<SpriteResolver>(true)) resolver.gameObject.AddComponent<SpriteRenderer>();
        root.SetActive(true);
    }

    // A UI object of the city under parent, holding T; its references are filled once the whole canvas is built.
    static T Add<T>(Transform parent, string name, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        var view = go.GetComponent<T>() ?? go.AddComponent<T>();
        setup?.Invoke(view);
        return view;
    }

    static RectTransform Rect(Component c) => (RectTransform)c.transform;

    // A skill bar: a slot per index (the skill inventory's, or the cast sequence's), the hand slots and the click slot.
    static SkillView SkillBar(Transform parent, SkillViewType type, int slots) => Add<SkillView>(parent, "SkillBar", v =>
    {
        v.SkillViewType = type;
        v.SkillPanelSlotViews = Enumerable.Range(0, slots).Select(i => Add<SkillSlotView>(v.transform, "Slot" + i, x => Rect(x).anchoredPosition = new Vector2(-450 + 100 * i, -450))).ToArray();
        v.MainHandBaseAttackSkill = Add<SkillSlotView>(v.transform, "MainHand", x => x.ViewType = SkillViewType.MainHand).gameObject;
        v.OffHandBaseAttackSkill = Add<SkillSlotView>(v.transform, "OffHand", x => x.ViewType = SkillViewType.OffHand).gameObject;
        v.ClickSkill = Add<SkillSlotView>(v.transform, "Click", x => x.ViewType = SkillViewType.Click).gameObject;
    });

    // The button on c's object runs action when pressed, as the inspector wires it.
    static void OnClick(Component c, UnityAction action) => (c.GetComponent<Button>() ?? c.gameObject.AddComponent<Button>()).onClick.AddListener(action);

    static void OpenCommonObjects()
    {
        // The camera, with its shake and the switch that hides the effects' layer (8).
        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraShake>();
        camera.AddComponent<VFXVisibilityController>().vfxLayerMask = new LayerMask { m_Mask = 1 << 8 };
        var system = Open<SystemManager>("SystemManager");
        var modal = system.ModalWindow;
        modal.gameObject.SetActive(false);
        OnClick(modal.transform.Find("_ConfirmButton"), modal.Confirm);
        OnClick(modal.transform.Find("_CancelButton"), modal.Cancel);
        OnClick(modal.transform.Find("_AlternativeButton"), modal.Alternative);
        system.TutotialManager.BattleTutorialImages = Blank(3);
        system.TutotialManager.SkillTutorialImages = Blank(7);
        system.TutotialManager.PetTutorialImages = Blank(2);
        Open<SkillEffectPoolManager>("SkillEffectPoolManager");
        Open<SoundManager>("SoundManager");
        Open<ScreenSwitchManager>("ScreenSwitchManager");
    }

    static T Open<T>(string name) where T : Component
    {
        // Built inactive and woken once its references are filled, as a loaded scene's objects are.
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        SceneFill.FillReferences(go);
        go.SetActive(true);
        return component;
    }

    static Sprite[] Blank(int count) => Enumerable.Range(0, count).Select(i => new Sprite()).ToArray();

    static GameObject Chest(int index, string name = null)
    {
        var chest = Open<TreasureView>(name ?? "Chest" + index);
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
