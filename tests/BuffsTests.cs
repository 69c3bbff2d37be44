/*
 * Exercises BuffSystem's add, refresh, stack, layer removal, expiry, tick, aura, event trigger and
 * damage-charge paths on the shipped buff data. Each test replaces the story wave with two spawned
 * enemies, adds buffs directly, and runs the engine loop wherever time matters. Results are read
 * from UnitBuffs, unit stats, the buff views, or the UnitCastEvents gathered in _casts. The
 * GameCore collection keeps these tests from running in parallel with the other tests in that
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The buff jobs in the battle the start runs, on the shipped buff data. </summary>
[Collection("GameCore")]
public class BuffsTests : GameTest
{
    /// <summary>
    /// This holds every UnitCastEvent raised after the constructor, and tests filter it by skill
    /// and target position.
    /// </summary>
    readonly List<UnitCastEvent> _casts = new List<UnitCastEvent>();

    // The story wave gives way to two enemies of the test's own, sturdy enough to outlast the hero's blows for a
    // few seconds; the hero strikes the one in slot 0 first.
    public BuffsTests()
    {
        ClearWaves();
        Battle.SpawnUnit(20, 0, BattleUnitType.Enemy, 10);
        Battle.SpawnUnit(20, 1, BattleUnitType.Enemy, 10);
        // xUnit builds a new instance for each test, so each test gets a fresh list and a fresh
        // listener.
        Game.RegisterEvent<UnitCastEvent>(e => _casts.Add(e));
    }

    static BuffSystem Buffs => Game.GetSystem<BuffSystem>();
    /// <summary>
    /// The tests treat indices 0 and 1 as the two enemies spawned above.
    /// </summary>
    static BattleUnit Enemy(int i) => Stats.EnemyUnits[i];

    [Fact]
    public void AddingRefreshesStacksOrIsRefused()
    {
        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        Assert.True(Enemy(0).UnitBuffs.HasBuff(BuffDB.StunBuff));
        EngineLoop.RunFor(1);
        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        // The stun lasts 2 s: one second later 1 s is left, and adding it again resets it to 2
        // rather than summing to 3. The check is to two decimal places.
        Assert.Equal(2f, Enemy(0).UnitBuffs.GetBuffInstance(BuffDB.StunBuff).CurrentDuration, 2);

        Buffs.AddBuff(Player, Player, BuffDB.MoraleBuff);
        Buffs.AddBuff(Player, Player, BuffDB.MoraleBuff);
        // A second Morale add lengthens the buff, so more than 15 s are left.
        Assert.True(Player.UnitBuffs.GetBuffInstance(BuffDB.MoraleBuff).CurrentDuration > 15);

        Buffs.AddBuff(Player, Player, BuffDB.RageBuff);
        Buffs.AddBuff(Player, Player, BuffDB.RageBuff);
        // Rage stacks instead of refreshing: two adds give two layers.
        Assert.Equal(2, Player.UnitBuffs.GetBuffLayer(BuffDB.RageBuff));

        Buffs.AddBuff(Player, Player, BuffDB.FinalHope);
        Buffs.RemoveBuff(Player, BuffDB.FinalHope);
        Buffs.AddBuff(Player, Player, BuffDB.FinalHope);
        // Once FinalHope has been added and removed, adding it again is refused.
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.FinalHope));
    }

    [Fact]
    public void RemovingLayersAndExpiry()
    {
        Buffs.AddBuff(Player, Player, BuffDB.RageBuff, layer: 3);
        Buffs.RemoveBuffLayers(Player, BuffDB.RageBuff, 1);
        // Removing one layer of three leaves two, and RemoveBuff then drops the rest at once.
        Assert.Equal(2, Player.UnitBuffs.GetBuffLayer(BuffDB.RageBuff));
        Buffs.RemoveBuff(Player, BuffDB.RageBuff);
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.RageBuff));

        var stunned = Enemy(1);
        Buffs.AddBuff(Player, stunned, BuffDB.StunBuff);
        Buffs.AddBuff(Player, Player, BuffDB.WarIntent, layer: 2);
        // 3.5 s outlasts the stun and one WarIntent layer but not the second layer; another 3.5 s
        // ends the buff.
        EngineLoop.RunFor(3.5f);
        // The stunned enemy is checked to be alive, so the missing stun comes from expiry and not
        // from death.
        Assert.True(stunned.IsAlive);
        Assert.False(stunned.UnitBuffs.HasBuff(BuffDB.StunBuff));
        Assert.Equal(1, Player.UnitBuffs.GetBuffLayer(BuffDB.WarIntent));
        EngineLoop.RunFor(3.5f);
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.WarIntent));
    }

    [Fact]
    public void PerFrameUpdateTicksDamageOverTime()
    {
        var bleeding = Enemy(1);
        Buffs.AddBuff(Player, bleeding, BuffDB.BleedBuff, null, 0, 1, 40);
        EngineLoop.RunFor(2.5f);
        // Bleed ticks appear as Bleed casts aimed at the bleeding unit's position, and 2.5 s gives
        // exactly two of them, each carrying a positive value.
        var ticks = _casts.Where(c => c.SkillInstance.SkillID == SkillDB.Bleed && c.TargetPosition == bleeding.BattlePosition).ToList();
        Assert.Equal(2, ticks.Count);
        Assert.True(ticks[0].ExtraValue > 0);
        // Three more seconds outlast the bleed.
        EngineLoop.RunFor(3);
        Assert.False(bleeding.UnitBuffs.HasBuff(BuffDB.BleedBuff));
    }

    [Fact]
    public void StatBuffsChangeStatsWhileTheyLast()
    {
        int speed = Player.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent);
        Buffs.AddBuff(Player, Player, BuffDB.RageBuff, layer: 2);
        // The stat is read before the buff, so the check is relative: two Rage layers add 4 to the
        // attack speed percent.
        Assert.Equal(speed + 4, Player.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));
        // Nine seconds outlast Rage, and the stat returns to exactly its old value.
        EngineLoop.RunFor(9);
        Assert.Equal(speed, Player.UnitStats.GetStatsValue(StatsType.AttackSpeed_Percent));
    }

    // The abyss's Strong effect and a secret realm's negative effect put their buffs on each enemy, and the buffs
    // change the stats they name.
    [Fact]
    public void AbyssAndRealmBuffsChangeTheEnemiesStats()
    {
        Stats.ActiveAbyssEffectTypes.Add(AbyssEffectType.StrongBuff);   // as if the abyss had rolled it
        EnterBattle(ChallengeType.Abyss);
        Assert.NotEmpty(Enemies);
        // The Strong effect raises each enemy's AllDamage_Percent from 100 to 150.
        Assert.All(Enemies, e => Assert.Equal(100 + 50, e.UnitStats.GetStatsValue(StatsType.AllDamage_Percent)));

        // The realm stone is picked before entering the battle, and the negative is chosen after,
        // once the enemies exist.
        Game.SendCommand(new PickSecretRealmStoneCommand(SharedCurrencyType.SecretRealmStone1));
        EnterBattle(ChallengeType.SecretRealm);
        Game.SendCommand(new SelectSecretRealmChallengeCommand(SecretRealmChallengeType.Survive, new SecretRealmNegative(false, SkillDB.SecretRealmSuperDefense)));
        Assert.NotEmpty(Enemies);
        // Super defense doubles each enemy's armor over its base value.
        Assert.All(Enemies, e => Assert.Equal(2 * e.UnitStats.GetStat(StatsType.Armor).BaseValue, e.UnitStats.GetStatsValue(StatsType.Armor)));
    }

    [Fact]
    public void AurasReachTheOwnersSide()
    {
        // An enemy's aura on itself reaches the other enemy but not the hero, and removing the
        // aura takes the buff off again.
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
        // A Critical event from the hero puts CritWeak on the enemy that was hit.
        Buffs.TriggerBuffEvent(Player, Enemy(0), EventBuffTriggerType.Critical);
        Assert.True(Enemy(0).UnitBuffs.HasBuff(BuffDB.CritWeak));

        Buffs.AddBuff(Player, Player, BuffDB.ThunderStunTrigger);
        Buffs.AddBuff(Player, Enemy(0), BuffDB.ThunderBuff);
        // With ThunderStunTrigger on the hero, putting Thunder on an enemy raises a SmashStun cast
        // at that enemy.
        Assert.Contains(_casts, c => c.SkillInstance.SkillID == SkillDB.SmashStun && c.TargetPosition == Enemy(0).BattlePosition);

        Buffs.AddBuff(Player, Enemy(0), BuffDB.TempleStunLink);
        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        // With the link and a stun on enemy 0, a TakeDamage event on enemy 0 spreads the link to
        // enemy 1.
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
        // The first 300 damage is absorbed whole; of the next 500 only 200 gets through. The buff
        // then ends, and a StoreEnergy cast with a positive value is raised.
        Assert.True(damage == 200);
        Assert.False(Player.UnitBuffs.HasBuff(BuffDB.StoreEnergy));
        Assert.Contains(_casts, c => c.SkillInstance.SkillID == SkillDB.StoreEnergy && c.ExtraValue > 0);
    }

    [Fact]
    public void UnitBuffsManagerShowsBuffs()
    {
        // The views are taken once, so the same pool is checked after both the add and the remove.
        var views = Manager.GetBattleUnitDisplay(Enemy(0).BattlePosition).UnitBuffsManager.BuffViews;
        Buffs.AddBuff(Player, Enemy(0), BuffDB.StunBuff);
        var shown = views.Single(v => v.gameObject.activeSelf);
        Assert.Equal(BuffDB.StunBuff, shown.BuffId);
        // The icon's sprite name matches the buff's name, which ties the view to the shipped art.
        Assert.Equal("StunBuff", shown.BuffIcon.sprite.name);

        Buffs.RemoveBuff(Enemy(0), BuffDB.StunBuff);
        Assert.DoesNotContain(views, v => v.gameObject.activeSelf);
    }
}
