/*
 * Exercises the game's screens and views by driving them the way play does: pressing buttons,
 * invoking pointer handlers, sending events and commands, and stepping the engine loop. The
 * assertions then read back the views, the models and the save data. Each test starts from the
 * battle scene and reaches the city through the battle's return button, except the modal test and
 * the first half of the look test, which stay in the battle. A set of static helpers finds views
 * anywhere in the open scene, opens panels and reads fields by reflection. The constructor resets
 * the locale before every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QFramework;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

/// <summary> Screens and views: each job in the scenes the start builds, reached as the program reaches them. </summary>
public class ViewsTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts in English. This matters
    /// because one test switches locales, and the Text lookups and the on-screen labels must
    /// resolve in the same locale for their comparisons to hold.
    /// </summary>
    public ViewsTests()
    {
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
    }

    /// <summary>
    /// Resolves the key in the currently selected locale, so an expected string follows the same
    /// locale the views use.
    /// </summary>
    static string Text(string table, string key) => new LocalizedString(table, key).GetLocalizedString();

    // Back to the city through the battle's return button; the city's views start on the next frame.
    static void ToCity()
    {
        // Transform.Find returns null when there is no child named ReturnButton, and Press then
        // throws.
        Press(Manager.transform.Find("ReturnButton"));
        // Steps twice before returning, so the city's views have begun before the test reads them.
        EngineLoop.Step();
        EngineLoop.Step();
    }

    // The button on c's object is pressed.
    static void Press(Component c) => c.GetComponent<Button>().onClick.Invoke();

    // A view of the open scene, also one under a closed panel.
    static T View<T>(Func<T, bool> which = null) where T : Component =>
        UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null)
            .SelectMany(t => t.GetComponentsInChildren<T>(true)).First(v => which == null || which(v));

    // The panel's button opens it.
    static UIFunctionPanel OpenPanel(UIPanelType type)
    {
        // Activates the panel's object directly rather than through a button. It then steps one
        // frame, so work done in the frame's updates is visible to the caller.
        var panel = View<UIFunctionPanel>(p => p.PanelType == type);
        panel.gameObject.SetActive(true);
        EngineLoop.Step();
        return panel;
    }

    /// <summary>
    /// Reads a field of any visibility by name. A misspelt name yields a null FieldInfo and a
    /// NullReferenceException, and a field of another type throws InvalidCastException on the cast.
    /// </summary>
    static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

    /// <summary>
    /// FindObjectsByType excludes inactive objects by default, so only active scene roots are
    /// searched, though inactive children under them are included. First throws when nothing
    /// matches the filter.
    /// </summary>
    [Fact]
    public void ModalWindowAndTutorialPageAndPause()
    {
        // Reads the modal's private buttons by field name, so the test presses the same buttons a
        // player would.
        ModalWindowPanel modal = SystemManager.instance.ModalWindow;
        var confirm = Field<Button>(modal, "_ConfirmButton");
        var cancel = Field<Button>(modal, "_CancelButton");
        var alternative = Field<Button>(modal, "_AlternativeButton");
        var pressed = new List<string>();
        // The third button label is empty, and the assertion below shows that this keeps the
        // alternative button hidden. Cancel's callback is the modal's own ClosePanel, which is why
        // pressing cancel later closes the window.
        modal.ShowWindow("Header", "Body", null, "Yes", "No", "", () => pressed.Add("Yes"), modal.ClosePanel);
        Assert.True(modal.gameObject.activeSelf);
        Assert.Equal("Header", Field<TextMeshProUGUI>(modal, "_HeaderText").text);
        Assert.Equal("Body", Field<TextMeshProUGUI>(modal, "_ContentText").text);
        Assert.False(alternative.gameObject.activeSelf);
        // Confirm only runs its callback here. The window is closed by the cancel press that
        // follows, not by confirm.
        Press(confirm);
        Assert.Equal(new[] { "Yes" }, pressed);
        Press(cancel);
        Assert.False(modal.gameObject.activeSelf);
        // With "Other" as the third label the alternative button shows. Confirm and cancel get
        // null callbacks, so the window is closed by calling ClosePanel directly afterwards.
        modal.ShowWindow("", "Body", null, "Yes", "No", "Other", null, null, () => pressed.Add("Other"));
        Assert.True(alternative.gameObject.activeSelf);
        Press(alternative);
        Assert.Equal(new[] { "Yes", "Other" }, pressed);
        modal.ClosePanel();

        // The battle screen's help button pages through the battle tutorial, paused.
        Press(View<HelperBtn>());
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(GameStates.Pause, GameCore.GameState.Value);
        Assert.Equal(Text("GameInfoTable", "Tutorial"), Field<TextMeshProUGUI>(modal, "_HeaderText").text);
        Assert.Equal(Text("GameInfoTable", "BaseClick_Tutorial"), Field<TextMeshProUGUI>(modal, "_ContentText").text);
        // The confirm button, which pages backwards, is hidden on the first page.
        Assert.False(confirm.gameObject.activeSelf);
        // Cancel pages forward and confirm pages back. Traced from page 0: cancel gives page 1
        // (Skills), confirm returns to page 0, then two cancels reach page 2. There the cancel
        // label reads Complete, so this path shows three pages.
        Press(cancel);
        Assert.Equal(Text("GameInfoTable", "Skills_Tutorial"), Field<TextMeshProUGUI>(modal, "_ContentText").text);
        Press(confirm);
        Assert.Equal(Text("GameInfoTable", "BaseClick_Tutorial"), Field<TextMeshProUGUI>(modal, "_ContentText").text);
        Press(cancel);
        Press(cancel);
        Assert.Equal(Text("GameInfoTable", "Complete"), Field<TextMeshProUGUI>(modal, "_CancelText").text);
        // Cancel on the last page closes the window and undoes the pause, as the next three
        // assertions check.
        Press(cancel);

        Assert.False(modal.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }

    [Fact]
    public void GuidanceRecordsHintsAndPoints()
    {
        ToCity();
        var hint = View<GuidancePanelHint>();
        var guidance = View<GuidanceView>();
        var settings = View<GuidanceSettings>();
        var events = new List<GuidanceCompletedEvent>();
        // Collects every GuidanceCompletedEvent, so the Single call below fails if completing the
        // topic raises none or more than one.
        Game.RegisterEvent<GuidanceCompletedEvent>(e => events.Add(e));
        // Runs half a second so the guidance views can apply their settings before anything is
        // read.
        EngineLoop.RunFor(0.5f);

        // Hints and lessons show by the settings and the hero's mission.
        Assert.True(hint.Content.activeSelf);
        Assert.Equal(Text("GameInfoTable", "SkillPanelHint"), hint.HintText.text);
        // Only the first lesson button shows at this point; the second stays hidden.
        Assert.True(hint.LessonButtons[0].gameObject.activeSelf);
        Assert.False(hint.LessonButtons[1].gameObject.activeSelf);
        settings.PermanentHints = false;
        // Turning PermanentHints off hides the hint's content once time has run.
        EngineLoop.RunFor(0.5f);
        Assert.False(hint.Content.activeSelf);

        // A lesson points from its source to its target; completing the topic records it and closes the lesson.
        hint.LessonButtons[0].onClick.Invoke();
        EngineLoop.RunFor(0.1f);
        GuidancePointer pointer = guidance.Pointer;
        Assert.True(guidance.HelpPanel.activeSelf);
        Assert.True(pointer.Highlight.gameObject.activeSelf);
        // The highlight's anchored position must equal the topic target's world position, taken as
        // a Vector2.
        Assert.Equal((Vector2)settings.Find(GuidanceTopic.SkillEquip).Target.position, pointer.Highlight.anchoredPosition);
        Assert.True(pointer.Hand.gameObject.activeSelf);

        // Completion goes through the progress store. The checks that follow expect the topic in
        // the save data, one event, and the lesson's panel and highlight both closed.
        GuidanceProgressStore.Complete(GuidanceTopic.SkillEquip);
        EngineLoop.RunFor(0.1f);
        Assert.Contains(GuidanceTopic.SkillEquip, Game.GetModel<GameCoreModel>().GameSaveData.Guidance.Completed);
        Assert.Equal(GuidanceTopic.SkillEquip, events.Single().Topic);
        Assert.False(guidance.HelpPanel.activeSelf);
        Assert.False(pointer.Highlight.gameObject.activeSelf);

        // The skill panel's help button opens its help in the guidance panel.
        Press(View<HelperBtn>());
        Assert.True(guidance.HelpPanel.activeSelf);
        Assert.Equal(Text("GameInfoTable", "Guide_SkillEquip"), guidance.HelpText.text);
    }

    [Fact]
    public void TooltipsShowWhatIsHovered()
    {
        ToCity();
        var helper = View<HelperTooltip>();
        var item = View<ItemConfigTooltip>();
        var skill = View<SkillTooltip>();
        var gem = View<SupportGemTooltip>();
        Assert.False(helper.gameObject.activeSelf);

        var helpObject = View<HelperObject>();
        // The pointer handlers are called with null event data, so they must not read it.
        helpObject.OnPointerEnter(null);
        Assert.True(helper.gameObject.activeSelf);
        Assert.Equal(Text("GameInfoTable", "SoulPointHelp"), helper.DisplayText.text);
        helpObject.OnPointerExit(null);
        Assert.False(helper.gameObject.activeSelf);

        var itemHelper = View<ItemConfigHelper>();
        // First throws if the item database has no IronSword.
        itemHelper.ItemID = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c.ItemName == "IronSword").ItemID;
        itemHelper.OnPointerEnter(null);
        Assert.True(item.gameObject.activeSelf);
        Assert.Equal(Text("ItemTable", "IronSword"), item.ItemNameText.text);
        itemHelper.OnPointerExit(null);
        Assert.False(item.gameObject.activeSelf);

        // Fills the first skill slot without sending InventorySlotModifyEvent. The slot's tooltip
        // still shows the skill's name on hover.
        Hero.SkillInventory.Slots[0].SetItem(new SkillStone { skill = new SkillInstance(SkillDB.AbyssThunder, 1, SkillType.ActiveSkill, false) }, 1);
        var slot = View<SkillView>().SkillPanelSlotViews[0];
        slot.OnPointerEnter(null);
        Assert.True(skill.gameObject.activeSelf);
        Assert.Equal(Text("SkillTable", "AbyssThunder_Name"), Field<TMP_Text>(skill, "SkillNameText").text);
        slot.OnPointerExit(null);
        Assert.False(skill.gameObject.activeSelf);

        // The gem to pick starts with ID -1. The entry with SupportId 35 is the one whose tooltip
        // shows the fire specialization name, and its requirement tip stays hidden.
        DragDisplay.instance.MouseData.SupportGemToPick = new SupportGem { SupportGemID = -1, GemLevel = 1 };
        var entry = View<SupportPickEntry>(e => e.SupportId == 35);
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
        ToCity();
        var hero = Hero;
        var skills = Game.GetSystem<SkillSystem>();
        var bar = View<SkillView>();
        // At the start the main-hand base attack shows an icon, the off-hand attack object is
        // inactive and the first skill slot is empty.
        Assert.True(bar.MainHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>().SkillIcon.enabled);
        Assert.False(bar.OffHandBaseAttackSkill.activeSelf);
        Assert.False(bar.SkillPanelSlotViews[0].SkillIcon.enabled);

        hero.SkillInventory.Slots[0].SetItem(new SkillStone { skill = new SkillInstance(SkillDB.AbyssThunder, 1, SkillType.ActiveSkill, false) }, 1);
        // The modify event for skill-equip slot 0 is what refreshes the bar, so the icon and
        // sprite checks follow it.
        Game.SendEvent(new InventorySlotModifyEvent(InventoryType.SkillEquip, 0));
        Assert.True(bar.SkillPanelSlotViews[0].SkillIcon.enabled);
        Assert.Equal(skills.GetSkillConfig(SkillDB.AbyssThunder).SkillIcon, bar.SkillPanelSlotViews[0].SkillIcon.sprite);

        // Soul skills: a slot per active soul skill.
        var souls = View<ActiveSoulSkillView>();
        var soulStone = new SkillStone { skill = new SkillInstance(SkillDB.DeepCut, 1, SkillType.SoulSkill, false) };
        // The soul stone goes into slot 1, which is the index passed to TryActiveSoulSkill below.
        hero.SkillInventory.Slots[1].SetItem(soulStone, 1);
        var player = Game.GetModel<PlayerModel>();
        // 100 soul points is more than DeepCut's cost of 2, so the activation has points to spend.
        player.PlayerStats.SetStatsValue(StatsType.SoulPoint, 100);
        // Records bleed damage before activation, so the assertions compare the difference and not
        // an absolute value.
        int bleed = player.PlayerStats.GetStatsValue(StatsType.BleedDmg_Percent);
        Assert.True(skills.TryActiveSoulSkill(1));
        Assert.Equal(SkillDB.DeepCut, souls.ActiveSoulSkillDict[SkillDB.DeepCut].SkillID);
        Assert.True(souls.ActiveSoulSkillDict[SkillDB.DeepCut].gameObject.activeSelf);
        // DeepCut at level 1: bleed damage +(15 + 2 x 1) %, for its cost of 2 soul points.
        Assert.Equal(bleed + 17, player.PlayerStats.GetStatsValue(StatsType.BleedDmg_Percent));
        Assert.Equal(2, player.UsedSoulPoint);
        // Deactivation removes the view entry and returns both the stat and the used soul points
        // to their values before activation.
        skills.DeactiveSoulSkill(soulStone.skill);
        Assert.Empty(souls.ActiveSoulSkillDict);
        Assert.Equal(bleed, player.PlayerStats.GetStatsValue(StatsType.BleedDmg_Percent));
        Assert.Equal(0, player.UsedSoulPoint);

        // Gem picking: a click on an unpicked gem in the bag opens the pick view, which lists the gems, filtered by
        // tag, and the picked gem gets the support.
        var gemView = View<SupportGemView>();
        var filter = View<PickTagFilter>();
        var drag = DragDisplay.instance;
        var gem = new SupportGem { SupportGemID = -1, GemLevel = 1 };
        // Bag slot 3 gets a gem with ID -1, and the pick later sets it to 35.
        hero.Inventory.Slots[3].SetItem(gem, 1);
        var bagSlot = View<InventorySlotView>(v => v.SlotIdx == 3);
        Press(bagSlot);
        // Steps a frame after the press, before the pick view and mouse data are checked.
        EngineLoop.Step();
        Assert.True(gemView.gameObject.activeSelf);
        Assert.Same(gem, drag.MouseData.SupportGemToPick);
        Assert.True(drag.MouseData.IsPickingSkill);
        Assert.Same(bagSlot, drag.MouseData.InventorySlotViewMouseOver);
        // The first support gem toggle is on, and every entry is visible before any tag filter is
        // chosen.
        Assert.True(gemView.SupportGemToggles[0].isOn);
        var entries = filter.GetComponentsInChildren<SupportPickEntry>(true);
        Assert.All(entries, e => Assert.True(e.gameObject.activeSelf));
        Assert.Equal(Text("GameInfoTable", "AllTags"), filter.Tags.options[0].text);

        // Selecting the Fire tag's option index is expected to filter the entries once a frame has
        // passed. FindIndex returns -1 when no option matches.
        filter.Tags.value = filter.Tags.options.FindIndex(o => o.text == Text("SkillTable", "Fire_Tag"));
        EngineLoop.Step();
        // The expected set is computed from the configs: entries whose support gem requires the
        // Fire tag. The visible entries must equal that set in the same order.
        var fire = entries.Where(e => skills.GetSupportGemConfig(e.SupportId).RequireTag.Contains(SkillTag.Fire)).ToArray();
        Assert.Contains(fire, e => e.SupportId == 35);
        Assert.Equal(fire, entries.Where(e => e.gameObject.activeSelf));
        // The count label is TagMatches with {0} replaced by the number of fire entries. For
        // example, five fire gems make it read the template with 5 in place of {0}.
        Assert.Equal(Text("GameInfoTable", "TagMatches").Replace("{0}", fire.Length.ToString()), filter.Count.text);

        // Picking sets the gem's ID, shows its image in the bag slot, closes the pick view and
        // clears the picking state from the mouse data.
        fire.First(e => e.SupportId == 35).OnPick();
        Assert.Equal(35, gem.SupportGemID);
        Assert.True(bagSlot.ItemImage.enabled);
        Assert.False(gemView.gameObject.activeSelf);
        Assert.Null(drag.MouseData.SupportGemToPick);
        Assert.False(drag.MouseData.IsPickingSkill);
    }

    [Fact]
    public void CharacterScreenRowsBarsAndPanels()
    {
        ToCity();
        // Opening the character panel closes the main one.
        var main = View<UIFunctionPanel>(p => p.PanelType == UIPanelType.Main);
        // Opening the character panel deactivates the main panel and adds Character to the
        // player's active panel set.
        var character = OpenPanel(UIPanelType.Character);
        Assert.False(main.gameObject.activeSelf);
        Assert.Contains(UIPanelType.Character, Game.GetModel<PlayerModel>().ActivePanelSet);

        var stats = Game.GetModel<PlayerModel>().PlayerStats;
        var armor = View<StatsEntryView>(r => r.StatsType == StatsType.Armor);
        var damage = View<StatsEntryView>(r => r.StatsType == StatsType.AllDamage_Percent);
        Assert.Equal(Text("AttributeTable", "Armor"), armor.AttributeNameText.text);
        Assert.Equal(stats.GetStatsValue(StatsType.Armor).ToString(), armor.AttributeValueText.text);
        // SetUnitStats is called again for the percent row, and the row shows the value with a "%"
        // suffix.
        damage.SetUnitStats(stats, StatsType.AllDamage_Percent);
        Assert.Equal(stats.GetStatsValue(StatsType.AllDamage_Percent) + "%", damage.AttributeValueText.text);

        var tooltip = View<HelperTooltip>();
        armor.OnPointerEnter(null);
        // The armor tooltip formats the defence rate with "P1", one decimal as a percent under the
        // current culture; for example, 0.253 becomes 25.3% in en-US. The rate is computed from
        // current armor and the player's level.
        string rate = Game.GetSystem<BattleManageSystem>().CalculateCurrentDefenceRate(stats.GetStatsValue(StatsType.Armor), Game.SendQuery(new PlayerLevelQuery())).ToString("P1");
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Equal(Text("AttributeTable", "Armor_StatsDesc").Replace("{0}", rate), tooltip.DisplayText.text);
        armor.OnPointerExit(null);
        Assert.False(tooltip.gameObject.activeSelf);

        // Esc closes the last extra window first, then the panel.
        bool closed = false;
        var window = View<ExtraWindow>();
        window.OnClose.AddListener(() => closed = true);
        // The extra window is activated and given a frame before the first Escape, which closes
        // it, fires OnClose and leaves the panel open.
        window.gameObject.SetActive(true);
        EngineLoop.Step();
        Input.PressKey(KeyCode.Escape);
        EngineLoop.Step();
        Assert.True(closed);
        Assert.False(window.gameObject.activeSelf);
        Assert.True(character.gameObject.activeSelf);
        // A second Escape closes the character panel and removes it from the active panel set.
        Input.PressKey(KeyCode.Escape);
        EngineLoop.Step();
        Assert.False(character.gameObject.activeSelf);
        Assert.DoesNotContain(UIPanelType.Character, Game.GetModel<PlayerModel>().ActivePanelSet);
    }

    [Fact]
    public void SecretRealmChoicesAndChestsPay()
    {
        // From the city into a secret realm, as the city's challenge screen would send the hero.
        ToCity();
        // Picks stone 1 and adds one of it, the stone the realm spends; its count is 0 at the end.
        Game.SendCommand(new PickSecretRealmStoneCommand(SharedCurrencyType.SecretRealmStone1));
        Game.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.SecretRealmStone1, 1, true);
        EnterBattle(ChallengeType.SecretRealm);
        // Runs a second of game time; the realm then waits in PrepareBattle with its treasure
        // hidden.
        EngineLoop.RunFor(1);
        Assert.Equal(GameStates.PrepareBattle, GameCore.GameState.Value);
        Assert.False(Manager.SecretRealmTreasure.activeSelf);
        var choice = Manager.SecretRealmSelectionViews[0];
        // Choosing the first option starts the battle, hides that option and fills its texts from
        // the realm's info. The realm has exactly one negative effect, shown by its skill name.
        Press(choice);
        var realm = Stats.SecretRealmModeInfo;
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        Assert.False(choice.gameObject.activeSelf);
        Assert.Equal(Text("GameInfoTable", "SecretRealm_" + realm.ChallengeType), choice.SecretRealmChallengeTypeText.text);
        var negative = Assert.Single(realm.NegativeEffects);
        Assert.Equal(Text("GameInfoTable", Game.GetModel<GameDBModel>().SkillDB.Skills[negative.SecretRealmNagetiveEffectId].SkillName), choice.NegativeEffectText.text);

        // The last round's boss falls: the realm is won and its chest shows.
        ClearWaves();
        // Sets the round to 3 before the boss is generated, then runs past the story wave interval
        // so that exactly one boss is among the enemies.
        realm.Round = 3;
        Manager.GenerateBoss();
        EngineLoop.RunFor(BattleManager.STORYWAVEINTERVAL + 0.5f);
        var boss = Enemies.Single(u => u.UnitType == BattleUnitType.Boss);
        // Ten times the boss's max HP as physical damage, which is meant to kill it in one settle
        // and end the battle.
        Battle.SettleUnitDamage(Player, boss, Player.BaseAttackSkills[0], new Damage(new HashSet<ElementDamageType>(), new[] { DamageType.Physical }, boss.UnitStats.MaxHP * 10, false));
        Assert.Equal(GameStates.BattleEnd, GameCore.GameState.Value);
        var chest = Manager.SecretRealmTreasure;
        Assert.True(chest.activeSelf);

        // Its click drops three boss-level items and pays the realm: the level-one career points of realm level 1
        // (2 + 2), told in the modal window, the realm level recorded and the stone used.
        var drops = new List<DropItemEvent>();
        Game.RegisterEvent<DropItemEvent>(e => drops.Add(e));
        var career = Hero.LevelOneCareerTalentTree;
        int points = career.TotalPoints;
        // The rewards string is read before the chest clicks spend the stone, and the modal's
        // content must match it.
        string rewards = Game.GetSystem<TalentTreeSystem>().GetSecretRealmTalentRewardsString(SharedCurrencyType.SecretRealmStone1);
        // After these two clicks the checks expect exactly three drop events, the chest animator's
        // Open flag set, four more career points, realm level 1 unlocked and the stone spent.
        EngineLoop.Click(chest);
        EngineLoop.Click(chest);
        Assert.Equal(3, drops.Count);
        Assert.True(chest.GetComponent<TreasureView>().TressureAnimator.GetBool("Open"));
        Assert.Equal(points + 4, career.TotalPoints);
        Assert.Equal(1, Hero.UnlockedMaxSecretRealmLevel);
        Assert.Equal(0, Game.GetModel<GameCoreModel>().GameSaveData.SharedCurrencyDict[SharedCurrencyType.SecretRealmStone1]);
        var modal = SystemManager.instance.ModalWindow;
        Assert.Equal(rewards, Field<TextMeshProUGUI>(modal, "_ContentText").text);
        Press(Field<Button>(modal, "_ConfirmButton"));
        Assert.False(modal.gameObject.activeSelf);
    }

    [Fact]
    public void HeroLookFollowsGearLooksAndSettings()
    {
        // In the battle: the hero's unit plays its animations; the camera's shake and VFX switch and a particle
        // effect's rotation follow their settings.
        var unit = UnityEngine.Object.FindObjectsByType<UnitAnimController>(FindObjectsSortMode.None).First(u => u.CompareTag("Player"));
        unit.PlayNormalAttackAnimation();
        Assert.True(unit.IsAttacking && unit.UnitAnimator.GetBool("Attack"));
        unit.PlayDieAnimation();
        Assert.True(unit.UnitAnimator.GetBool("Die"));
        // Playing the death animation also disables the unit's collider.
        Assert.False(unit.UnitCollider.enabled);

        var camera = Camera.main;
        var start = camera.transform.localPosition;
        // Shortly after the shake starts the camera has moved, and about a second later it is back
        // at its starting local position.
        CameraShake.Instance.ShakeWithDecay(0.5f, 1f);
        EngineLoop.RunFor(0.1f);
        Assert.NotEqual(start, camera.transform.localPosition);
        EngineLoop.RunFor(1f);
        Assert.Equal(start, camera.transform.localPosition);

        // Layer 8 is the layer the VFX setting toggles. It starts in the culling mask, and SetVFX
        // removes it once IsBlockVFX is set.
        Assert.NotEqual(0, camera.cullingMask & (1 << 8));
        Game.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX = true;
        Game.GetSystem<InfoSystem>().SetVFX();
        Assert.Equal(0, camera.cullingMask & (1 << 8));

        var particles = new GameObject("Sparks").AddComponent<ParticleSystem>();
        particles.gameObject.AddComponent<ParticleRotationByDirection>();
        // One particle moving along +x. After one frame the rotation component is expected to set
        // its rotation to 270 degrees, compared to three decimal places.
        particles.SetParticles(new[] { new ParticleSystem.Particle { velocity = new Vector3(1, 0, 0) } }, 1);
        EngineLoop.Step();
        var read = new ParticleSystem.Particle[1];
        particles.GetParticles(read);
        Assert.Equal(270f, read[0].rotation, 3);

        // In the city: the character screen's rig wears the equipped gear, transmogs and looks.
        ToCity();
        var hero = Hero;
        var items = Game.GetSystem<ItemManageSystem>();
        OpenPanel(UIPanelType.Character);
        var outfit = View<PlayerOutfit>();
        // Before any gear is equipped the rig shows the Normal weapon label and Hair0.
        Assert.Equal("Normal", outfit.RightHandWeaponResolver.GetLabel());
        Assert.Equal("Hair0", outfit.FrontHairResolver.GetLabel());

        int swordId = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c.ItemName == "IronSword").ItemID;
        // Equipping the sword in the weapon slot changes the right-hand label and category, and
        // sets the OneHand animator layer to full weight.
        items.EquipItem((Equipment)items.GenerateItem(swordId, 1, 1), (EquipmentSlot)hero.EquippedInventory.Slots[(int)EquipmentSlotType.Weapon]);
        Assert.Equal("IronSword", outfit.RightHandWeaponResolver.GetLabel());
        Assert.Equal("wuqiL", outfit.RightHandWeaponResolver.GetCategory());
        var animator = outfit.PlayerAnimator;
        Assert.Equal(1f, animator.GetLayerWeight(animator.GetLayerIndex(WeaponWearType.OneHand.ToString())));

        Assert.Equal("Normal", outfit.ChestResolver.GetLabel());
        // Transmogs and looks are applied only when PlayerOutfitSetEvent or
        // PlayerAppearanceSetEvent is sent, so each change is followed by its event.
        hero.EquipTransmogDict[EquipmentSlotType.Chest] = new EquipTransmogInfo { ItemID = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c.ItemName == "LeatherVest").ItemID };
        Game.SendEvent(new PlayerOutfitSetEvent());
        Assert.Equal("LeatherVest", outfit.ChestResolver.GetLabel());
        // A transmog ID of -2 makes the weapon show the Normal label while the sword stays
        // equipped.
        hero.EquipTransmogDict[EquipmentSlotType.Weapon] = new EquipTransmogInfo { ItemID = -2 };
        Game.SendEvent(new PlayerOutfitSetEvent());
        Assert.Equal("Normal", outfit.RightHandWeaponResolver.GetLabel());
        hero.PlayerPartDict[PlayerPartType.Hair] = 2;
        hero.PlayerPartDict[PlayerPartType.HairColor] = 1;
        Game.SendEvent(new PlayerAppearanceSetEvent());
        Assert.Equal("Hair2", outfit.BackHairResolver.GetLabel());
        // Hair index 2 shows as Hair2 on the back hair, and hair color index 1 sets
        // MeimaoRenderer's color to HairColors[1].
        Assert.Equal(outfit.HairColors[1], outfit.MeimaoRenderer.color);
    }

    [Fact]
    public void AchievementsReachSteamAndReadBack()
    {
        ToCity();
        var steam = SystemManager.instance.steamAchievement;
        // Lets a fifth of a second pass before and after the calls, and the results are read back
        // through the Steamworks API.
        EngineLoop.RunFor(0.2f);
        steam.IncreaseEnemyKilled();
        steam.IncreaseEnemyKilled();
        steam.IncreaseQuestCnt();
        // Achievements are enum values offset from a base. Here story 1 + 2 is STORY_3_ADV and
        // goblin basic + 18 is HELL_EXPERT, as the assertions read back. STORY_1_ADV itself stays
        // locked.
        steam.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_STORY_1_ADV + 2);
        steam.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_BASIC + 18);
        EngineLoop.RunFor(0.2f);

        Assert.True(SteamUserStats.GetAchievement("ACHIEVEMENT_COMPLETE_STORY_3_ADV", out bool story) && story);
        Assert.True(SteamUserStats.GetAchievement("ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_HELL_EXPERT", out bool boss) && boss);
        SteamUserStats.GetAchievement("ACHIEVEMENT_COMPLETE_STORY_1_ADV", out bool first);
        Assert.False(first);
        Assert.True(SteamUserStats.GetStat("KILLCOUNT_ENEMY", out int kills));
        // Two kill increments give a kill stat of 2, and one quest increment gives a quest count
        // of 1.
        Assert.Equal(2, kills);
        SteamUserStats.GetStat("COMPLETE_QUESTCOUNT", out int quests);
        Assert.Equal(1, quests);
    }

    [Fact]
    public void LocalizedTextFollowsTheLocale()
    {
        ToCity();
        var label = View<LocalizedTmpText>().GetComponent<TextMeshProUGUI>();
        Assert.Equal("Tutorial", label.text);

        // The label is checked right after each locale change, with no engine step in between, so
        // it must update at once.
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("zh-Hans");
        Assert.Equal("教程", label.text);
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        Assert.Equal("Tutorial", label.text);
    }
}
