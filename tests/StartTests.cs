using System;
using System.IO;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The start (issue 8): a story battle from nothing to its end, saved, and a second start going on from it. </summary>
[Collection("GameCore")]
public class StartTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));

    public StartTests()
    {
        EngineLoop.Reset();
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    [Fact]
    public void StoryBattleIsPlayedSavedAndGoneOnFrom()
    {
        GameStart.Boot(_dir);
        int kills = 0;
        GameCore.Interface.RegisterEvent<KillEvent>(e => kills++);
        EngineLoop.RunFor(90);
        Assert.Equal("Victory", GameStart.BattleManager.EndText.text);
        GameStart.Leave();

        Assert.True(kills > 0);
        HeroSaveData saved = new SaveUtils().LoadGame().HeroSaveDatas[0];
        Assert.True(saved.HeroLevel.CurLevel > 1 || saved.HeroLevel.CurExp > 0);

        EngineLoop.Reset();
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
        GameStart.Boot(_dir);
        HeroSaveData loaded = GameCore.Interface.SendQuery(new HeroSaveQuery());
        Assert.Equal(saved.HeroLevel.CurLevel, loaded.HeroLevel.CurLevel);
        Assert.Equal(saved.HeroLevel.CurExp, loaded.HeroLevel.CurExp);
        EngineLoop.Step();
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }
}
