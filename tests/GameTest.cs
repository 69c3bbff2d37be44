using System;
using System.IO;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary>
/// The game as the start runs it: a fresh save folder, GameStart.Boot (the hero in slot 0, the battle scene) and the
/// first frame, in which BattleManager.Start starts the default story battle. Time goes on only through
/// EngineLoop.Step/RunFor, so BattleManager.Update drives the battle, the buffs and the timers.
/// </summary>
[Collection("GameCore")]
public abstract class GameTest : IDisposable
{
    protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Clear();
        // One seed for every test, so each plays out the same on every run.
        UnityEngine.Random.InitState(1);
        GameStart.Boot(SaveFolder);
        EngineLoop.Step();
    }

    public void Dispose()
    {
        Clear();
        if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
    }

    protected static void Clear()
    {
        EngineLoop.Reset();
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
    }

    protected static IArchitecture Game => GameCore.Interface;
    protected static BattleManager Manager => GameStart.BattleManager;
    protected static BattleManageSystem Battle => Game.GetSystem<BattleManageSystem>();
    protected static BattleStatsModel Stats => Game.GetModel<BattleStatsModel>();
    protected static HeroSaveData Hero => Game.SendQuery(new HeroSaveQuery());
    protected static BattleUnit Player => Battle.GetPlayerUnit();
    protected static BattleUnit[] Enemies => Stats.EnemyUnits.Where(u => u != null && u.IsAlive).ToArray();

    // Another challenge, as a challenge screen of the city opens it: the challenge is chosen, the battle scene
    // loads at the end of the frame, and its BattleManager starts the battle on the next.
    protected static void EnterBattle(ChallengeType challenge)
    {
        Stats.ChallengeType = challenge;
        ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.BattleScene);
        EngineLoop.Step();
        EngineLoop.Step();
    }

    // The battle screen's return button: the battle is concluded and saved, and the city opens.
    protected static void ReturnToCity()
    {
        Manager.ReturnCity();
        EngineLoop.Step();
    }

    // The running story wave is removed and the spawner paused, so only the test's own enemies are on the field.
    protected static void ClearWaves()
    {
        Battle.RemoveAllEnemy();
        Stats.CountDownTimerDict[CountDownType.SpawnEnemy].Pause();
    }
}
