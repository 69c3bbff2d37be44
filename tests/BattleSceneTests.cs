/*
 * Drives the battle scene through its UI and checks the state behind it: buttons are invoked,
 * enemy views are clicked, and the engine loop is stepped or run for seconds. The game state,
 * Stats and the view values are then read back. PlayToTheEnd advances one second at a time and
 * checks that the end screen stays hidden until the state turns BattleEnd. Press invokes a button
 * and steps two frames, so that the replacement scene's Manager is live. The first test chains the
 * two: a story battle is played out, and then its repeat or next-stage button starts the following
 * battle on a new Manager.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The battle screen: BattleManager and its views in the battle scene the start builds, reached
/// through its buttons and clicks.
/// </summary>
public class BattleSceneTests : GameTest
{
    // The story battle played to its end; till then the end panel, its buttons and hints stay hidden, and the story
    // progress bar follows the waves.
    static void PlayToTheEnd()
    {
        // These are all the objects the end screen shows, and each must stay inactive for as long
        // as the battle runs.
        var endObjects = new[] { Manager.BattleEndObject, Manager.ReturnHint, Manager.NextStageButton.gameObject, Manager.RepeatStageButton.gameObject, Manager.SetAutoNextButton, Manager.SetAutoRepeatButton, Manager.AutoEnterNextStageHint };
        // The loop is capped at 120 one-second runs, so a battle that never ends fails the
        // assertion below instead of looping forever.
        for (int i = 0; i < 120 && GameCore.GameState.Value != GameStates.BattleEnd; i++)
        {
            Assert.All(endObjects, o => Assert.False(o.activeSelf));
            // The value and the maximum are compared as one tuple, so a failure shows both numbers
            // at once.
            Assert.Equal((Stats.BattleProgress, 5f), (Manager.StoryBattleProgress.value, Manager.StoryBattleProgress.maxValue));
            EngineLoop.RunFor(1);
        }
        // This only passes if the loop stopped on the state change and not on the cap.
        Assert.Equal(GameStates.BattleEnd, GameCore.GameState.Value);
    }

    // A new battle scene opens at the end of the frame and its battle starts on the next.
    static void Press(Button button)
    {
        button.onClick.Invoke();
        // Callers read Manager right after Press returns, so both steps must run first.
        EngineLoop.Step();
        EngineLoop.Step();
    }

    [Fact]
    public void StoryBattleEndsWithItsButtonsWhichTakeTheSameOrTheNextStage()
    {
        // The boss alert is off at the start of the story battle.
        Assert.False(Manager.BossAlert.activeSelf);
        PlayToTheEnd();
        Assert.Equal("Victory", Manager.EndText.text);
        Assert.True(Manager.BattleEndObject.activeSelf);
        Assert.True(Manager.ReturnHint.activeSelf);
        Assert.True(Manager.NextStageButton.gameObject.activeSelf);
        Assert.True(Manager.RepeatStageButton.gameObject.activeSelf);
        // The hero's bars are ResourceBars: its HP as share and as "current/max".
        var hero = Manager.GetBattleUnitDisplay(Player.BattlePosition).HpBar;
        var utility = Game.GetUtility<Utility>();
        var showType = Game.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;
        // The slider shows HP over max HP, converted from SuperNumber to float; for example, 30 of
        // 60 gives 0.5.
        Assert.Equal((Player.CurHp / Player.UnitStats.MaxHP).ToFloat(), hero.ResourceSlider.value);
        // The expected text is built with the same utility and the save's show-type setting, so
        // the check holds whatever number format is chosen.
        Assert.Equal(utility.GetSuperNumberString(Player.CurHp, showType) + "/" + utility.GetSuperNumberString(Player.UnitStats.MaxHP, showType), hero.ResourceText.text);

        var first = Manager;
        Press(Manager.RepeatStageButton);
        // A destroyed Unity object converts to false, so this checks that the old Manager was
        // destroyed when the stage was repeated.
        Assert.False(first);
        // Repeating keeps the story at chapter 0, stage 0.
        Assert.Equal((0, 0), (Stats.StoryModeInfo.CurrentStoryChapter, Stats.StoryModeInfo.CurrentStoryStage));
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);

        PlayToTheEnd();
        Press(Manager.NextStageButton);
        // The next-stage button moves to stage 1 and loads the matching story wave config.
        Assert.Equal((0, 1), (Stats.StoryModeInfo.CurrentStoryChapter, Stats.StoryModeInfo.CurrentStoryStage));
        Assert.Equal(WaveDataDB.StoryWaves[1], Stats.WaveDataConfig.WaveID);
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }

    [Fact]
    public void ClickOnAnEnemyCastsTheClickSkillAndTheCastBarFollowsTheCooldowns()
    {
        // A skill stone in the first place of the cast sequence; the battle is fought again with it.
        Hero.SkillInventory.Slots[0].SetItem(new SkillStone { skill = new SkillInstance(SkillDB.AbyssThunder, 1, SkillType.ActiveSkill, false) }, 1);
        Game.GetSystem<SkillSystem>().SetSkill(0, 0);
        Press(Manager.RepeatStageButton);
        // Half a second gives the rebuilt battle time to fill its enemy displays before one is
        // picked.
        EngineLoop.RunFor(0.5f);

        // Some enemy displays may hold no unit, so the first display that holds one is the target.
        var display = Manager.EnemyUnitDisplays.First(d => d.GetUnitInstance() != null);
        var casts = new List<UnitCastEvent>();
        // The listener is registered just before the click, so the one cast recorded must be the
        // click's own.
        Game.RegisterEvent<UnitCastEvent>(casts.Add);
        EngineLoop.Click(display.gameObject);
        var cast = Assert.Single(casts);
        Assert.Same(Player, cast.Caster);
        Assert.Equal(display.BattlePosition, cast.TargetPosition);
        Assert.Equal(SkillDB.ClickAttack, cast.SkillInstance.SkillID);
        // The click also makes the clicked enemy the hero's target.
        Assert.Same(display.GetUnitInstance(), Player.Target);

        var slots = Object.FindObjectsByType<SkillSlotView>(FindObjectsSortMode.None);
        var click = slots.Single(s => s.ViewType == SkillViewType.Click);
        var first = slots.Single(s => s.ViewType == SkillViewType.CastSequence && s.SlotIdx == 0);
        var skills = Game.GetSystem<SkillSystem>();
        // One step lets the slot views refresh their fill from the cooldown the click just
        // started.
        EngineLoop.Step();
        // The fill is the remaining cooldown over the actual cooldown; for example, 0.5 s left of
        // 2 s shows 0.25.
        Assert.Equal(Stats.ClickSkill.CurrentCooldown / skills.GetActualSkillCD(Stats.ClickSkill), click.CoolDownDisplay.CooldownDisplay.fillAmount);

        var thunder = Player.ActiveSkills[0];
        Assert.Equal(SkillDB.AbyssThunder, thunder.SkillID);
        // This steps until thunder's cooldown turns positive, which means it has been cast, with a
        // cap of 300 frames.
        for (int i = 0; i < 300 && thunder.CurrentCooldown <= 0; i++) EngineLoop.Step();
        EngineLoop.RunFor(1);
        Assert.Contains(casts, c => c.SkillInstance.SkillID == SkillDB.AbyssThunder);
        // Unlike the click slot's fill, the cast-sequence fill is clamped to the range 0..1.
        Assert.Equal(Mathf.Clamp01(thunder.CurrentCooldown / skills.GetActualSkillCD(thunder, Player.UnitStats, false)), first.CoolDownDisplay.CooldownDisplay.fillAmount);
    }

    [Fact]
    public void IdlePanelSwitchesSetWhatFollowsTheBattle()
    {
        EnterBattle(ChallengeType.Adventure);
        Assert.False(Manager.IdlePanel.activeSelf);
        // The button is invoked directly, and the panel opens within the same frame.
        Manager.IdleBtn.Button.onClick.Invoke();
        Assert.True(Manager.IdlePanel.activeSelf);
        var options = Hero.IdleOptionInfo;
        var switches = Manager.IdlePanel.GetComponentsInChildren<Toggle>();
        // The toggles are found by object name, and setting isOn writes at once into the hero's
        // idle options.
        switches.Single(t => t.name == "AutoNext").isOn = true;
        Assert.Equal(BattleEndOperation.AutoNext, options.BattleEndOperation);
        var repeat = switches.Single(t => t.name == "AutoRepeat");
        repeat.isOn = true;
        Assert.Equal(BattleEndOperation.AutoRepeat, options.BattleEndOperation);
        // Turning AutoRepeat off leaves None, not the AutoNext that was set earlier.
        repeat.isOn = false;
        Assert.Equal(BattleEndOperation.None, options.BattleEndOperation);
    }

    [Fact]
    public void LootIsPickedUp()
    {
        EngineLoop.RunFor(1);
        var hero = Game.SendQuery(new HeroSaveQuery());
        // Auto-collect is on before the drop, so the item is taken without a click.
        hero.IdleOptionInfo.AutoCollectRewards = true;
        var itemId = Game.GetModel<GameDBModel>().ItemDB.Items.First(c => c is EquipmentConfigSO).ItemID;
        var item = Game.GetSystem<ItemManageSystem>().GenerateItem(itemId, 1, 1);

        // The item is dropped at x = 3, and one second of running is enough for it to reach the
        // bag.
        Game.SendEvent(new DropItemEvent(item, new Vector3(3, 0, 0)));
        EngineLoop.RunFor(1);

        Assert.Contains(hero.Inventory.Slots, s => s.Item == item);
    }
}
