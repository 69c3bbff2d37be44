using QFramework;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// The start: the default story battle from nothing to its end (five waves, then the boss), saved, and a
/// second start going on from it, the Steam counters too.
/// </summary>
public class StartTests : GameTest
{
    [Fact]
    public void StoryBattleIsPlayedSavedAndGoneOnFrom()
    {
        int bosses = 0, kills = 0;
        float progress = 0;
        Game.RegisterEvent<KillEvent>(e => { if (e.Target.UnitType == BattleUnitType.Boss) bosses++; else if (CountedKill(e.Target)) kills++; });
        Game.RegisterEvent<BattleProgressModifyEvent>(e => progress = e.Progress);
        EngineLoop.RunFor(90);
        Assert.Equal(5, progress);
        Assert.Equal(1, bosses);
        Assert.Equal("Victory", Manager.EndText.text);
        var dps = Game.GetModel<PlayerModel>().DPSStatisticsManager;
        Assert.Equal(dps.GetCurTotalDamageDealt() / (double)dps.BattleTimer, dps.GetPlayerDealtDPS());
        var (level, exp) = (Hero.HeroLevel.CurLevel, Hero.HeroLevel.CurExp);
        GameStart.Leave();

        HeroSaveData saved = new SaveUtils().LoadGame().HeroSaveDatas[0];
        Assert.Equal((level, exp), (saved.HeroLevel.CurLevel, saved.HeroLevel.CurExp));
        Assert.True(SteamUserStats.GetStat("KILLCOUNT_ENEMY", out int stored));
        Assert.Equal(kills, stored);

        Clear();
        GameStart.Boot(SaveFolder);
        Assert.Equal((level, exp), (Hero.HeroLevel.CurLevel, Hero.HeroLevel.CurExp));
        EngineLoop.Step();
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        kills = 0;
        Game.RegisterEvent<KillEvent>(e => kills += CountedKill(e.Target) ? 1 : 0);
        EngineLoop.RunFor(20);
        Assert.True(SteamUserStats.GetStat("KILLCOUNT_ENEMY", out int goneOn));
        Assert.Equal(stored + kills, goneOn);
    }

    // The kills Steam's enemy counter takes: the enemy side's, less the boss.
    static bool CountedKill(BattleUnit unit) => unit.UnitType is BattleUnitType.Enemy or BattleUnitType.EnhanceEnemy or BattleUnitType.EnemySummon;
}
