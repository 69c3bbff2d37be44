using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The start (issue 8): a story battle from nothing to its end, saved, and a second start going on from it. </summary>
public class StartTests : GameTest
{
    [Fact]
    public void StoryBattleIsPlayedSavedAndGoneOnFrom()
    {
        int kills = 0;
        Game.RegisterEvent<KillEvent>(e => kills++);
        EngineLoop.RunFor(90);
        Assert.Equal("Victory", Manager.EndText.text);
        GameStart.Leave();

        Assert.True(kills > 0);
        HeroSaveData saved = new SaveUtils().LoadGame().HeroSaveDatas[0];
        Assert.True(saved.HeroLevel.CurLevel > 1 || saved.HeroLevel.CurExp > 0);

        Clear();
        GameStart.Boot(SaveFolder);
        Assert.Equal(saved.HeroLevel.CurLevel, Hero.HeroLevel.CurLevel);
        Assert.Equal(saved.HeroLevel.CurExp, Hero.HeroLevel.CurExp);
        EngineLoop.Step();
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
    }
}
