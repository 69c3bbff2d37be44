using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The buff jobs (issue 6) in a battle started the way the battle screen starts it, on the shipped buff data. </summary>
[Collection("GameCore")]
public class BuffsTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "buffs-tests-" + Guid.NewGuid().ToString("N"));
    readonly List<UnitCastEvent> _casts = new List<UnitCastEvent>();

    public BuffsTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = _dir;
        GameCore.ResetArchitecture();
        GameCore.GameState.Value = GameStates.StartScreen;
        var manager = new GameObject("SystemManager").AddComponent<SystemManager>();
        manager.steamAchievement = manager.gameObject.AddComponent<SteamAchievement>();
        EngineLoop.Step();
        Game.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[0] = new HeroSaveData(PlayerSpec.Warrior, "Hero", false, new Dictionary<PlayerPartType, int>());
        Game.SendCommand(new InitCharacterCommand());
        Game.SendCommand(new InitBattleStatsCommand());
        Battle.InitPlayerUnits();
        GameCore.GameState.Value = GameStates.Battle;
        Battle.SpawnUnit(20, 0, BattleUnitType.Enemy, 1);
        Battle.SpawnUnit(20, 1, BattleUnitType.Enemy, 1);
        Game.RegisterEvent<UnitCastEvent>(e => _casts.Add(e));
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        GameCore.GameState.Value = GameStates.StartScreen;
        GameCore.ResetArchitecture();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    static IArchitecture Game => GameCore.Interface;
    static BattleManageSystem Battle => Game.GetSystem<BattleManageSystem>();
    static BuffSystem Buffs => Game.GetSystem<BuffSystem>();
    static BattleUnit Player => Battle.GetPlayerUnit();
    static BattleUnit Enemy(int i) => Game.GetModel<BattleStatsModel>().EnemyUnits[i];

    // What BattleManager.Update does for buffs, frame by frame.
    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += EngineLoop.FrameTime)
        {
            EngineLoop.Step();
            Buffs.UpdateBuffStatusPerFrame(Time.deltaTime);
        }
    }

    [Fact]
    public void AddingRefreshesStacksOrIsRefused()
    {
        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        Assert.True(Enemy(0).UnitBuffs.HasBuff(BuffDB.StunBuff));
        Run(1);
        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        Assert.Equal(2f, Enemy(0).UnitBuffs.GetBuffInstance(BuffDB.StunBuff).CurrentDuration, 2);

        Buffs.AddBuff(Player, Player, BuffDB.MoraleBuff);
        Buffs.AddBuff(Player, Player, BuffDB.MoraleBuff);
        Assert.True(Player.UnitBuffs.GetBuffInstance(BuffDB.MoraleBuff).CurrentDuration > 15);

        Buffs.AddBuff(Player, Player, BuffDB.RageBuff);
        Buffs.AddBuff(Player, Player, BuffDB.RageBuff);
        Assert.Equal(2, Player.UnitBuffs.GetBuffLayer(BuffDB.RageBuff));

        Buffs.AddBuff(Player, Player, BuffDB.FinalHope);
        Buffs.RemoveBuff(Player, BuffDB.FinalHope);
        Buffs.AddBuff(Player, Player, BuffDB.FinalHope);
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.FinalHope));
    }

    [Fact]
    public void RemovingLayersAndExpiry()
    {
        Buffs.AddBuff(Player, Player, BuffDB.RageBuff, layer: 3);
        Buffs.RemoveBuffLayers(Player, BuffDB.RageBuff, 1);
        Assert.Equal(2, Player.UnitBuffs.GetBuffLayer(BuffDB.RageBuff));
        Buffs.RemoveBuff(Player, BuffDB.RageBuff);
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.RageBuff));

        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        Buffs.AddBuff(Player, Player, BuffDB.WarIntent, layer: 2);
        Run(3.5f);
        Assert.False(Enemy(0).UnitBuffs.HasBuff(BuffDB.StunBuff));
        Assert.Equal(1, Player.UnitBuffs.GetBuffLayer(BuffDB.WarIntent));
        Run(3.5f);
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.WarIntent));
    }

    [Fact]
    public void PerFrameUpdateTicksDamageOverTime()
    {
        Buffs.AddBuff(Player, Enemy(0), BuffDB.BleedBuff, null, 0, 1, 40);
        Run(2.5f);
        var ticks = _casts.Where(c => c.SkillInstance.SkillID == SkillDB.Bleed).ToList();
        Assert.Equal(2, ticks.Count);
        Assert.True(ticks[0].ExtraValue > 0);
        Run(3);
        Assert.False(Enemy(0).UnitBuffs.HasBuff(BuffDB.BleedBuff));
    }

    [Fact]
    public void StatBuffsChangeStatsWhileTheyLast()
    {
        int speed = Player.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent);
        Buffs.AddBuff(Player, Player, BuffDB.RageBuff, layer: 2);
        Assert.Equal(speed + 4, Player.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));
        Run(9);
        Assert.Equal(speed, Player.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));
    }

    [Fact]
    public void AurasReachTheOwnersSide()
    {
        Buffs.AddBuff(Enemy(0), Enemy(0), BuffDB.AllUnitSpdUpAura);
        Assert.True(Enemy(1).UnitBuffs.HasBuff(BuffDB.AllUnitSpdUp));
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.AllUnitSpdUp));
        Buffs.RemoveBuff(Enemy(0), BuffDB.AllUnitSpdUpAura);
        Assert.False(Enemy(1).UnitBuffs.HasBuff(BuffDB.AllUnitSpdUp));
    }

    [Fact]
    public void EventTriggeredBuffsFire()
    {
        Buffs.AddBuff(Player, Player, BuffDB.CritWeakTrigger);
        Buffs.TriggerBuffEvent(Player, Enemy(0), EventBuffTriggerType.Critical);
        Assert.True(Enemy(0).UnitBuffs.HasBuff(BuffDB.CritWeak));

        Buffs.AddBuff(Player, Player, BuffDB.ThunderStunTrigger);
        Buffs.AddBuff(Player, Enemy(0), BuffDB.ThunderBuff);
        Assert.Contains(_casts, c => c.SkillInstance.SkillID == SkillDB.SmashStun && c.TargetPosition == Enemy(0).BattlePosition);

        Buffs.AddBuff(Player, Enemy(0), BuffDB.TempleStunLink);
        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        Buffs.TriggerBuffEvent(Enemy(0), Player, EventBuffTriggerType.TakeDamage);
        Assert.True(Enemy(1).UnitBuffs.HasBuff(BuffDB.TempleStunLink));
    }

    [Fact]
    public void DamageChargeStoresAndReleases()
    {
        Buffs.AddBuff(Player, Player, BuffDB.StoreEnergy, new SkillInstance(SkillDB.StoreEnergy, 1, SkillType.ActiveSkill, false));
        SuperNumber damage = 300;
        Buffs.CalculateDmgCharge(Player, ref damage, Enemy(0));
        Assert.True(damage == 0);
        damage = 500;
        Buffs.CalculateDmgCharge(Player, ref damage, Enemy(0));
        Assert.True(damage == 200);
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.StoreEnergy));
        Assert.Contains(_casts, c => c.SkillInstance.SkillID == SkillDB.StoreEnergy && c.ExtraValue > 0);
    }

    [Fact]
    public void UnitBuffsManagerShowsBuffs()
    {
        var display = UnityEngine.Object.Instantiate(AssetFiles.Load<GameObject>("Prefabs/BattleUnitDisplay")).GetComponent<BattleUnitDisplay>();
        display.BattlePosition = Enemy(0).BattlePosition;
        EngineLoop.Step();
        var views = display.UnitBuffsManager.BuffViews;

        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        var shown = views.Single(v => v.gameObject.activeSelf);
        Assert.Equal(BuffDB.StunBuff, shown.BuffId);
        Assert.Equal("StunBuff", shown.BuffIcon.sprite.name);

        Buffs.RemoveBuff(Enemy(0), BuffDB.StunBuff);
        Assert.DoesNotContain(views, v => v.gameObject.activeSelf);
    }
}
