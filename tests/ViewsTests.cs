using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QFramework;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.U2D.Animation;
using UnityEngine.UI;
using Xunit;

/// <summary> Screens and views (issue 9): each job in the main scene the start builds, with the views placed as a scene would place them. </summary>
[Collection("GameCore")]
public class ViewsTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "views-tests-" + Guid.NewGuid().ToString("N"));

    public ViewsTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = _dir;
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        Game.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[0] = new HeroSaveData(PlayerSpec.Warrior, "Hero", false, new Dictionary<PlayerPartType, int>());
        Game.GetModel<PlayerModel>().SelectSaveIdx = 0;
        Game.SendCommand(new InitCharacterCommand());
        GameCore.GameState.Value = GameStates.MainScreen;
        GameStart.OpenMainScene();
        EngineLoop.Step();
        // The modal window waits hidden in the scene until something shows it.
        Modal.ClosePanel();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        GameCore.GameState.Value = GameStates.StartScreen;
        GameCore.ResetArchitecture();
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    static IArchitecture Game => GameCore.Interface;

    static string Text(string table, string key) => new LocalizedString(table, key).GetLocalizedString();

    // A view placed in the scene: its serialized references filled as the scene would hold them.
    static T Place<T>(string name, Action<T> setup = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (typeof(T) != typeof(RectTransform)) go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent, false);
        var view = go.AddComponent<T>();
        setup?.Invoke(view);
        SceneFill.FillReferences(go);
        go.SetActive(true);
        return view;
    }

    static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

    static ModalWindowPanel Modal => SystemManager.instance.ModalWindow;

    [Fact]
    public void ModalWindowAndTutorialPageAndPause()
    {
        ModalWindowPanel modal = Modal;
        bool confirmed = false;
        modal.ShowWindow("Header", "Body", null, "Yes", "No", "", () => confirmed = true, modal.ClosePanel);
        Assert.True(modal.gameObject.activeSelf);
        Assert.Equal("Header", Field<TextMeshProUGUI>(modal, "_HeaderText").text);
        Assert.Equal("Body", Field<TextMeshProUGUI>(modal, "_ContentText").text);
        Assert.False(Field<Button>(modal, "_AlternativeButton").gameObject.activeSelf);
        modal.Confirm();
        Assert.True(confirmed);
        modal.Cancel();
        Assert.False(modal.gameObject.activeSelf);

        SystemManager.instance.TutotialManager.BattleTutorialImages = new[] { new Sprite(), new Sprite(), new Sprite() };
        GameCore.GameState.Value = GameStates.Battle;
        var button = Place<HelperBtn>("HelpButton", b => b.TutorialType = TutorialType.BattleTutorial);
        button.ShouTut();

        Assert.Equal(0, Time.timeScale);
        Assert.Equal(GameStates.Pause, GameCore.GameState.Value);
        Assert.Equal(Text("GameInfoTable", "Tutorial"), Field<TextMeshProUGUI>(modal, "_HeaderText").text);
        Assert.Equal(Text("GameInfoTable", "BaseClick_Tutorial"), Field<TextMeshProUGUI>(modal, "_ContentText").text);
        Assert.False(Field<Button>(modal, "_ConfirmButton").gameObject.activeSelf);
        modal.Cancel();
        Assert.Equal(Text("GameInfoTable", "Skills_Tutorial"), Field<TextMeshProUGUI>(modal, "_ContentText").text);
        modal.Confirm();
        Assert.Equal(Text("GameInfoTable", "BaseClick_Tutorial"), Field<TextMeshProUGUI>(modal, "_ContentText").text);
        modal.Cancel();
        modal.Cancel();
        Assert.Equal(Text("GameInfoTable", "Complete"), Field<TextMeshProUGUI>(modal, "_CancelText").text);
        modal.Cancel();

        Assert.False(modal.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }

    [Fact]
    public void GuidanceRecordsHintsAndPoints()
    {
        var root = Place<RectTransform>("Canvas", r => r.sizeDelta = new Vector2(1920, 1080));
        var source = Place<RectTransform>("Stone", r => r.sizeDelta = new Vector2(50, 50), root);
        var target = Place<RectTransform>("Slot", r => { r.sizeDelta = new Vector2(60, 40); r.anchoredPosition = new Vector2(300, 100); }, root);
        var settings = Place<GuidanceSettings>("GuidanceSettings", s => s.Lessons = new List<GuidanceLesson>
        {
            new GuidanceLesson { Topic = GuidanceTopic.SkillEquip, Source = source, Target = target },
            new GuidanceLesson { Topic = GuidanceTopic.EggCraft, Source = source, Target = target }
        });
        var pointer = Place<GuidancePointer>("Pointer", p => { ((RectTransform)p.transform).sizeDelta = new Vector2(1920, 1080); p.Dashes = new RectTransform[0]; p.Ghost = (RectTransform)Place<Image>("Ghost", null, p.transform).transform; }, root);
        var guidance = Place<GuidanceView>("GuidanceView", g => g.Pointer = pointer);
        var hint = Place<GuidancePanelHint>("SkillPanel", h =>
        {
            h.HintKey = "SkillPanelHint";
            h.Topics = new[] { GuidanceTopic.SkillEquip, GuidanceTopic.EggCraft };
            h.LessonButtons = new[] { new GameObject("SkillLesson").AddComponent<Button>(), new GameObject("EggLesson").AddComponent<Button>() };
        });
        Game.SendQuery(new HeroSaveQuery()).CurrentMission = new Mission { MissionEnum = MissionEnum.StoryStage14 };
        var events = new List<GuidanceCompletedEvent>();
        Game.RegisterEvent<GuidanceCompletedEvent>(e => events.Add(e));
        EngineLoop.RunFor(0.5f);

        // Hints and lessons show by the settings and the hero's mission.
        Assert.True(hint.Content.activeSelf);
        Assert.Equal(Text("GameInfoTable", "SkillPanelHint"), hint.HintText.text);
        Assert.True(hint.LessonButtons[0].gameObject.activeSelf);
        Assert.False(hint.LessonButtons[1].gameObject.activeSelf);
        settings.PermanentHints = false;
        EngineLoop.RunFor(0.5f);
        Assert.False(hint.Content.activeSelf);

        // A lesson points from its source to its target; completing the topic records it and closes the lesson.
        hint.LessonButtons[0].onClick.Invoke();
        EngineLoop.RunFor(0.1f);
        Assert.True(guidance.HelpPanel.activeSelf);
        Assert.True(pointer.Highlight.gameObject.activeSelf);
        Assert.Equal(target.anchoredPosition, pointer.Highlight.anchoredPosition);
        Assert.True(pointer.Hand.gameObject.activeSelf);

        GuidanceProgressStore.Complete(GuidanceTopic.SkillEquip);
        EngineLoop.RunFor(0.1f);
        Assert.Contains(GuidanceTopic.SkillEquip, Game.GetModel<GameCoreModel>().GameSaveData.Guidance.Completed);
        Assert.Equal(GuidanceTopic.SkillEquip, events.Single().Topic);
        Assert.False(guidance.HelpPanel.activeSelf);
        Assert.False(pointer.Highlight.gameObject.activeSelf);
    }

    [Fact]
    public void TooltipsShowWhatIsHovered()
    {
        var canvas = Place<Canvas>("Canvas");
        var helper = Place<HelperTooltip>("HelperTooltip", t => t.Canvas = canvas, canvas.transform);
        var item = Place<ItemConfigTooltip>("ItemTooltip", t => t.Canvas = canvas, canvas.transform);
        var skill = Place<SkillTooltip>("SkillTooltip", t => t.Canvas = canvas, canvas.transform);
        var gem = Place<SupportGemTooltip>("GemTooltip", t => t.Canvas = canvas, canvas.transform);
        var drag = Place<DragDisplay>("DragDisplay");
        EngineLoop.Step();
        Assert.False(helper.gameObject.activeSelf);

        var helpObject = Place<HelperObject>("SoulPoints", h => h.ObjectString = "SoulPointHelp");
        helpObject.OnPointerEnter(null);
        Assert.True(helper.gameObject.activeSelf);
        Assert.Equal(Text("GameInfoTable", "SoulPointHelp"), helper.DisplayText.text);
        helpObject.OnPointerExit(null);
        Assert.False(helper.gameObject.activeSelf);

        int swordId = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c.ItemName == "IronSword").ItemID;
        var itemHelper = Place<ItemConfigHelper>("Sword", h => h.ItemID = swordId);
        itemHelper.OnPointerEnter(null);
        Assert.True(item.gameObject.activeSelf);
        Assert.Equal(Text("ItemTable", "IronSword"), item.ItemNameText.text);
        itemHelper.OnPointerExit(null);
        Assert.False(item.gameObject.activeSelf);

        CommonToolTip<SkillInstruction>.ShowToolTip(new SkillInstruction { SkillInstance = new SkillInstance(SkillDB.AbyssThunder, 1, SkillType.ActiveSkill) });
        Assert.True(skill.gameObject.activeSelf);
        Assert.Equal(Text("SkillTable", "AbyssThunder_Name"), Field<TMP_Text>(skill, "SkillNameText").text);
        CommonToolTip<SkillInstruction>.HideToolTip();
        Assert.False(skill.gameObject.activeSelf);

        drag.MouseData.SupportGemToPick = new SupportGem { SupportGemID = -1, GemLevel = 1 };
        var entry = Place<SupportPickEntry>("Gem", e => e.SupportId = 35);
        entry.OnPointerEnter(null);
        Assert.True(gem.gameObject.activeSelf);
        Assert.Equal(Text("SkillTable", "FireSpecializationSup_Name"), gem.GemNameText.text);
        Assert.False(gem.GemRequireTip.activeSelf);
        entry.OnPointerExit(null);
        Assert.False(gem.gameObject.activeSelf);
    }

    [Fact]
    public void SkillBarSoulSkillsAndGemPicking()
    {
        var hero = Game.SendQuery(new HeroSaveQuery());
        var skills = Game.GetSystem<SkillSystem>();
        var bar = Place<SkillView>("SkillBar", v =>
        {
            v.SkillViewType = SkillViewType.SkillEquip;
            v.SkillPanelSlotViews = Enumerable.Range(0, 3).Select(i => new GameObject("Slot" + i).AddComponent<SkillSlotView>()).ToArray();
            foreach (var slot in v.SkillPanelSlotViews) slot.transform.SetParent(v.transform, false);
            v.MainHandBaseAttackSkill = new GameObject("MainHand");
            v.MainHandBaseAttackSkill.AddComponent<SkillSlotView>().ViewType = SkillViewType.MainHand;
            v.OffHandBaseAttackSkill = new GameObject("OffHand");
            v.OffHandBaseAttackSkill.AddComponent<SkillSlotView>().ViewType = SkillViewType.OffHand;
            v.ClickSkill = new GameObject("Click");
            v.ClickSkill.AddComponent<SkillSlotView>().ViewType = SkillViewType.Click;
            foreach (var go in new[] { v.MainHandBaseAttackSkill, v.OffHandBaseAttackSkill, v.ClickSkill }) go.transform.SetParent(v.transform, false);
        });
        EngineLoop.Step();
        Assert.True(bar.MainHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>().SkillIcon.enabled);
        Assert.False(bar.OffHandBaseAttackSkill.activeSelf);
        Assert.False(bar.SkillPanelSlotViews[0].SkillIcon.enabled);

        hero.SkillInventory.Slots[0].SetItem(new SkillStone { skill = new SkillInstance(SkillDB.AbyssThunder, 1, SkillType.ActiveSkill, false) }, 1);
        Game.SendEvent(new InventorySlotModifyEvent(InventoryType.SkillEquip, 0));
        Assert.True(bar.SkillPanelSlotViews[0].SkillIcon.enabled);
        Assert.Equal(skills.GetSkillConfig(SkillDB.AbyssThunder).SkillIcon, bar.SkillPanelSlotViews[0].SkillIcon.sprite);

        // Soul skills: a slot per active soul skill.
        var template = new GameObject("SoulSkillSlot");
        template.AddComponent<ActiveSoulSkillSlotView>().SkillIcon = template.AddComponent<Image>();
        var souls = Place<ActiveSoulSkillView>("SoulSkills", v => v.SoulSkillPrefab = template);
        EngineLoop.Step();
        var soulStone = new SkillStone { skill = new SkillInstance(SkillDB.DeepCut, 1, SkillType.SoulSkill, false) };
        hero.SkillInventory.Slots[1].SetItem(soulStone, 1);
        Game.GetModel<PlayerModel>().PlayerStats.SetStatsValue(StatsType.SoulPoint, 100);
        Assert.True(skills.TryActiveSoulSkill(1));
        Assert.Equal(SkillDB.DeepCut, souls.ActiveSoulSkillDict[SkillDB.DeepCut].SkillID);
        Assert.True(souls.ActiveSoulSkillDict[SkillDB.DeepCut].gameObject.activeSelf);
        skills.DeactiveSoulSkill(soulStone.skill);
        Assert.Empty(souls.ActiveSoulSkillDict);

        // Gem picking: the pick view lists the gems, filtered by tag, and the picked gem gets the support.
        var drag = Place<DragDisplay>("DragDisplay");
        var gemView = Place<SupportGemView>("SupportGemView", v => v.SupportGemToggles = new[] { new GameObject("Level1").AddComponent<Toggle>() });
        Place<ExtraPanelManager>("ExtraPanels", m => m.SkillPickViews = new[] { gemView.gameObject });
        var filter = Place<PickTagFilter>("GemFilter", f =>
        {
            f.Count = Place<TextMeshProUGUI>("Count", null, f.transform);
            foreach (int id in new[] { 35, 50, 11 })
                Place<SupportPickEntry>("Gem" + id, e => e.SupportId = id, f.transform);
        });
        var slotView = Place<InventorySlotView>("GemSlot", v => v.InventoryType = InventoryType.Inventory);
        var gem = new SupportGem { SupportGemID = -1, GemLevel = 1 };
        drag.MouseData.SupportGemToPick = gem;
        drag.MouseData.InventorySlotViewMouseOver = slotView;
        gemView.ShowPickView();
        EngineLoop.Step();
        Assert.True(gemView.gameObject.activeSelf);
        var entries = filter.GetComponentsInChildren<SupportPickEntry>(true);
        Assert.Equal(3, entries.Count(e => e.gameObject.activeSelf));
        Assert.Equal(Text("GameInfoTable", "AllTags"), filter.Tags.options[0].text);

        filter.Tags.value = filter.Tags.options.FindIndex(o => o.text == Text("SkillTable", "Fire_Tag"));
        EngineLoop.Step();
        Assert.Equal(new[] { 35 }, entries.Where(e => e.gameObject.activeSelf).Select(e => e.SupportId));
        Assert.Equal(Text("GameInfoTable", "TagMatches").Replace("{0}", "1"), filter.Count.text);

        entries.First(e => e.SupportId == 35).OnPick();
        Assert.Equal(35, gem.SupportGemID);
        Assert.False(gemView.gameObject.activeSelf);
        Assert.Null(drag.MouseData.SupportGemToPick);
    }

    [Fact]
    public void CharacterScreenRowsBarsAndPanels()
    {
        var canvas = Place<Canvas>("Canvas");
        var tooltip = Place<HelperTooltip>("HelperTooltip", t => t.Canvas = canvas, canvas.transform);
        var stats = Game.GetModel<PlayerModel>().PlayerStats;
        var armor = Place<StatsEntryView>("Armor", r => { r.StatsType = StatsType.Armor; r.IsRefreshBySelf = true; });
        var crit = Place<StatsEntryView>("Crit", r => r.StatsType = StatsType.AllDamage_Percent);
        EngineLoop.Step();
        Assert.Equal(Text("AttributeTable", "Armor"), armor.AttributeNameText.text);
        Assert.Equal(stats.GetStatsValue(StatsType.Armor).ToString(), armor.AttributeValueText.text);
        crit.SetUnitStats(stats, StatsType.AllDamage_Percent);
        Assert.Equal(stats.GetStatsValue(StatsType.AllDamage_Percent) + "%", crit.AttributeValueText.text);

        armor.OnPointerEnter(null);
        string rate = Game.GetSystem<BattleManageSystem>().CalculateCurrentDefenceRate(stats.GetStatsValue(StatsType.Armor), Game.SendQuery(new PlayerLevelQuery())).ToString("P1");
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Equal(Text("AttributeTable", "Armor_StatsDesc").Replace("{0}", rate), tooltip.DisplayText.text);
        armor.OnPointerExit(null);
        Assert.False(tooltip.gameObject.activeSelf);

        var bar = Place<ResourceBar>("HpBar");
        bar.SetValue(30, 100);
        Assert.Equal(0.3f, bar.ResourceSlider.value, 3);
        Assert.Equal("30/100", bar.ResourceText.text);

        // Panels: opening another closes the open one; Esc closes the last extra window first, then the panel.
        var main = Place<UIFunctionPanel>("MainPanel", p => p.PanelType = UIPanelType.Main);
        var character = Place<UIFunctionPanel>("CharacterPanel", p => p.PanelType = UIPanelType.Character);
        EngineLoop.Step();
        main.gameObject.SetActive(false);
        main.gameObject.SetActive(true);
        EngineLoop.Step();
        Assert.False(character.gameObject.activeSelf);
        character.gameObject.SetActive(true);
        EngineLoop.Step();
        Assert.False(main.gameObject.activeSelf);
        Assert.Contains(UIPanelType.Character, Game.GetModel<PlayerModel>().ActivePanelSet);

        bool closed = false;
        var window = Place<ExtraWindow>("Window", w => w.OnClose = new UnityEngine.Events.UnityEvent(), character.transform);
        window.OnClose.AddListener(() => closed = true);
        EngineLoop.Step();
        Input.PressKey(KeyCode.Escape);
        EngineLoop.Step();
        Assert.True(closed);
        Assert.False(window.gameObject.activeSelf);
        Assert.True(character.gameObject.activeSelf);
        Input.PressKey(KeyCode.Escape);
        EngineLoop.Step();
        Assert.False(character.gameObject.activeSelf);
        Assert.DoesNotContain(UIPanelType.Character, Game.GetModel<PlayerModel>().ActivePanelSet);
    }

    [Fact]
    public void SecretRealmChoicesAndChestsPay()
    {
        EngineLoop.Reset();
        Game.GetModel<BattleStatsModel>().ChallengeType = ChallengeType.SecretRealm;
        Game.SendCommand(new PickSecretRealmStoneCommand(SharedCurrencyType.SecretRealmStone1));
        Game.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.SecretRealmStone1, 1, true);
        GameStart.OpenBattleScene();
        EngineLoop.RunFor(1);
        var choice = GameStart.BattleManager.SecretRealmSelectionViews[0];
        Assert.Contains(choice.SecretRealmChallengeTypeText.text, new[] { "Survive", "Challenge", "Massacre", "Elite", "Hunt" }.Select(n => Text("GameInfoTable", "SecretRealm_" + n)));
        Assert.Contains(choice.NegativeEffectText.text, new[] { "Weak", "BothSidesSuffer", "SuperDefense", "SuperResistance", "SuperRage" }.Select(n => Text("GameInfoTable", "SecretRealm" + n)));
        choice.OnSelectSecretRealm();
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);

        var drops = new List<DropItemEvent>();
        Game.RegisterEvent<DropItemEvent>(e => drops.Add(e));
        int gold = Game.GetModel<GameCoreModel>().GameSaveData.SharedCurrencyDict[SharedCurrencyType.Gold];
        var chest = Place<TreasureView>("Chest2", t => t.TreasureIndex = 2);
        EngineLoop.Click(chest.gameObject);
        EngineLoop.Click(chest.gameObject);
        Assert.Equal(5, drops.Count);
        Assert.True(chest.TressureAnimator.GetBool("Open"));
        Assert.True(Game.GetModel<GameCoreModel>().GameSaveData.SharedCurrencyDict[SharedCurrencyType.Gold] > gold);
        // A secret realm chest also concludes the realm: its level is recorded and the stone used.
        Assert.Equal(1, Game.SendQuery(new HeroSaveQuery()).UnlockedMaxSecretRealmLevel);
        Assert.Equal(0, Game.GetModel<GameCoreModel>().GameSaveData.SharedCurrencyDict[SharedCurrencyType.SecretRealmStone1]);
    }

    [Fact]
    public void HeroLookFollowsGearLooksAndSettings()
    {
        var hero = Game.SendQuery(new HeroSaveQuery());
        var items = Game.GetSystem<ItemManageSystem>();
        var animator = new GameObject("Rig").AddComponent<Animator>();
        animator.layers.AddRange(Enum.GetNames(typeof(WeaponWearType)));
        var outfit = Place<PlayerOutfit>("Hero", o =>
        {
            o.PlayerAnimator = animator;
            o.HairColors = new[] { new Color(0, 0, 0, 1), new Color(1, 0, 0, 1) };
            o.FrontHairResolver = Place<SpriteRenderer>("FrontHair", null, o.transform).gameObject.AddComponent<SpriteResolver>();
            o.BackHairResolver = Place<SpriteRenderer>("BackHair", null, o.transform).gameObject.AddComponent<SpriteResolver>();
        });
        EngineLoop.Step();
        Assert.Equal("Normal", outfit.RightHandWeaponResolver.GetLabel());
        Assert.Equal("Hair0", outfit.FrontHairResolver.GetLabel());

        int swordId = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c.ItemName == "IronSword").ItemID;
        var sword = (Equipment)items.GenerateItem(swordId, 1, 1);
        items.EquipItem(sword, (EquipmentSlot)hero.EquippedInventory.Slots[(int)EquipmentSlotType.Weapon]);
        Assert.Equal("IronSword", outfit.RightHandWeaponResolver.GetLabel());
        Assert.Equal("wuqiL", outfit.RightHandWeaponResolver.GetCategory());
        Assert.Equal(1f, animator.GetLayerWeight(animator.GetLayerIndex(WeaponWearType.OneHand.ToString())));

        Assert.Equal("Normal", outfit.ChestResolver.GetLabel());
        hero.EquipTransmogDict[EquipmentSlotType.Chest] = new EquipTransmogInfo { ItemID = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c.ItemName == "LeatherVest").ItemID };
        Game.SendEvent(new PlayerOutfitSetEvent());
        Assert.Equal("LeatherVest", outfit.ChestResolver.GetLabel());
        hero.PlayerPartDict[PlayerPartType.Hair] = 2;
        hero.PlayerPartDict[PlayerPartType.HairColor] = 1;
        Game.SendEvent(new PlayerAppearanceSetEvent());
        Assert.Equal("Hair2", outfit.BackHairResolver.GetLabel());
        Assert.Equal(new Color(1, 0, 0, 1), outfit.MeimaoRenderer.color);

        var unit = Place<UnitAnimController>("Unit", u => u.UnitAnimator = animator);
        unit.PlayNormalAttackAnimation();
        Assert.True(unit.IsAttacking && animator.GetBool("Attack"));
        unit.PlayDieAnimation();
        Assert.True(animator.GetBool("Die"));
        Assert.False(unit.UnitCollider.enabled);

        var camera = Camera.main;
        var start = camera.transform.localPosition;
        var shake = Place<CameraShake>("CameraShake", c => { c.ShakeDuration = 0.5f; c.ShakeMagnitude = 1f; });
        shake.ShakeWithDecay();
        EngineLoop.RunFor(0.1f);
        Assert.NotEqual(start, camera.transform.localPosition);
        EngineLoop.RunFor(1f);
        Assert.Equal(start, camera.transform.localPosition);

        var vfx = Place<VFXVisibilityController>("VFX", v => { v.targetCamera = camera; v.vfxLayerMask = new LayerMask { m_Mask = 1 << 8 }; });
        EngineLoop.Step();
        Assert.NotEqual(0, camera.cullingMask & (1 << 8));
        Game.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX = true;
        Game.GetSystem<InfoSystem>().SetVFX();
        Assert.Equal(0, camera.cullingMask & (1 << 8));

        var particles = new GameObject("Sparks").AddComponent<ParticleSystem>();
        particles.gameObject.AddComponent<ParticleRotationByDirection>();
        particles.SetParticles(new[] { new ParticleSystem.Particle { velocity = new Vector3(1, 0, 0) } }, 1);
        EngineLoop.Step();
        var read = new ParticleSystem.Particle[1];
        particles.GetParticles(read);
        Assert.Equal(270f, read[0].rotation, 3);
    }

    [Fact]
    public void AchievementsReachSteamAndReadBack()
    {
        var steam = SystemManager.instance.steamAchievement;
        EngineLoop.RunFor(0.2f);
        steam.IncreaseEnemyKilled();
        steam.IncreaseEnemyKilled();
        steam.IncreaseQuestCnt();
        steam.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_STORY_1_ADV + 2);
        steam.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_BASIC + 18);
        EngineLoop.RunFor(0.2f);

        Assert.True(SteamUserStats.GetAchievement("ACHIEVEMENT_COMPLETE_STORY_3_ADV", out bool story) && story);
        Assert.True(SteamUserStats.GetAchievement("ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_HELL_EXPERT", out bool boss) && boss);
        SteamUserStats.GetAchievement("ACHIEVEMENT_COMPLETE_STORY_1_ADV", out bool first);
        Assert.False(first);
        Assert.True(SteamUserStats.GetStat("KILLCOUNT_ENEMY", out int kills));
        Assert.Equal(2, kills);
        SteamUserStats.GetStat("COMPLETE_QUESTCOUNT", out int quests);
        Assert.Equal(1, quests);
    }

    [Fact]
    public void LocalizedTextFollowsTheLocale()
    {
        var go = new GameObject("Title");
        go.SetActive(false);
        go.AddComponent<TextMeshProUGUI>();
        var label = go.AddComponent<LocalizedTmpText>();
        label.EntryKey = "Tutorial";
        go.SetActive(true);
        string changed = null;
        var next = new LocalizedString("GameInfoTable", "Next");
        next.StringChanged += s => changed = s;
        Assert.Equal("Tutorial", go.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Next", changed);

        LocalizationSettings.SelectedLocale = Locale.CreateLocale("zh-Hans");
        Assert.Equal("教程", go.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("下一页", changed);
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        Assert.Equal("Tutorial", go.GetComponent<TextMeshProUGUI>().text);
    }
}
