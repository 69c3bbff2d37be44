using System.Collections.Generic;
using System.Linq;
using ProjectM.Database;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> Class mechanics: the rules BattleStatsModel keeps act once their special effect is on. </summary>
[Collection("GameCore")]
public class ClassMechanicsTests : GameTest
{
    // In the city the hero learns a talent carrying the effects; the next battle builds its stats from the hero's.
    static void Learn(params SpecialEffectType[] effects)
    {
        ReturnToCity();
        foreach (var effect in effects)
        {
            Game.GetModel<PlayerModel>().PlayerStats.AddTalentStats(new StatsModifierConfigSO
                { StatsModifierID = 1, statsModifierConfig = new List<StatsModifierConfig>(), SpecialEffect = effect });
        }
        EnterBattle(ChallengeType.Story);
    }

    [Fact]
    public void MonkComboCountsHitsAndFormsSwitchWithoutStacking()
    {
        Learn(SpecialEffectType.MonkCombo, SpecialEffectType.MonkForms);
        Assert.True(Game.GetSystem<ItemManageSystem>().IsMartialMonkStyle());
        int attack = Player.UnitStats.GetStatsValue(StatsType.AttackPower);
        int accuracy = Player.UnitStats.GetStatsValue(StatsType.Accuracy);
        foreach (var enemy in Enemies) enemy.CurHp = (SuperNumber)1e9f;
        Player.UnitStats.SetStatsValue(StatsType.CriticalRate_Percent, 100);
        EngineLoop.RunFor(3);
        // Every base attack lands on the same target inside the window: the count grows and the combo buff is on.
        Assert.True(Stats.MonkComboHits >= 2);
        Assert.True(Player.UnitBuffs.HasBuff(BuffDB.MonkCombo));
        // A crit takes the Tiger form: more attack.
        Assert.Equal(MonkForm.Tiger, Stats.CurrentMonkForm);
        Assert.True(Player.UnitStats.GetStatsValue(StatsType.AttackPower) > attack);
        // A kill takes the Snake form: Tiger's attack is gone, accuracy comes instead.
        foreach (var enemy in Enemies) enemy.CurHp = (SuperNumber)1f;
        EngineLoop.RunFor(2);
        Assert.Equal(MonkForm.Snake, Stats.CurrentMonkForm);
        Assert.Equal(attack, Player.UnitStats.GetStatsValue(StatsType.AttackPower));
        Assert.True(Player.UnitStats.GetStatsValue(StatsType.Accuracy) > accuracy);
    }

    [Fact]
    public void EngineerTurretIsBuiltLinkedAndRebuiltFiveSecondsAfterItsLoss()
    {
        Learn(SpecialEffectType.EngineerTurret, SpecialEffectType.EngineerTurretLink);
        int regen = Player.UnitStats.GetStatsValue(StatsType.ShieldRegenSpeedUp_Percent);
        BattleUnit[] Turrets() => Battle.GetAlivePlayerSummon().Where(u => u.IsEngineerTurret).ToArray();
        EngineLoop.RunFor(0.5f);
        var turret = Assert.Single(Turrets());
        Assert.Equal(UnitDB.SummonBasicTurret, turret.UnitId);
        // The link speeds the hero's shield regen by 8% per turret.
        Assert.Equal(regen + 8, Player.UnitStats.GetStatsValue(StatsType.ShieldRegenSpeedUp_Percent));
        Battle.RemoveUnit(turret);
        EngineLoop.RunFor(4);
        Assert.Empty(Turrets());
        Assert.Equal(regen, Player.UnitStats.GetStatsValue(StatsType.ShieldRegenSpeedUp_Percent));
        EngineLoop.RunFor(1.5f);
        Assert.Single(Turrets());
    }

    [Fact]
    public void MechArmorFillsOnlyFromChargeDrainsAndReturnsAfterItsCooldown()
    {
        Learn(SpecialEffectType.ArtificerArmorForm);
        ClearWaves();
        Player.UnitStats.MaxShield = (SuperNumber)1000f;
        var max = Player.UnitStats.MaxShield;
        Player.CurShield = (SuperNumber)0f;
        // Shield gains on an empty mech shield only charge it; a full charge brings the whole shield at once.
        Battle.UnitRegen(Player, max * 0.4f, ResourceType.Shield);
        Assert.True(Player.CurShield == (SuperNumber)0f);
        Assert.True(Stats.MechCharge == max * 0.4f);
        Battle.UnitRegen(Player, max * 0.6f, ResourceType.Shield);
        Assert.True(Player.CurShield == max);
        Assert.True(Stats.MechCharge == (SuperNumber)0f);
        // The mech shield never regenerates: it drains 1% a second.
        EngineLoop.RunFor(2);
        Assert.InRange((Player.CurShield / max).ToFloat(), 0.975f, 0.985f);
        // Its break starts a 30 s cooldown in which no charge brings it back; the charge banked meanwhile refills it after.
        Battle.DealResourceModifyValueToUnit(Player, ResourceType.Shield, -Player.CurShield);
        Battle.UnitRegen(Player, max, ResourceType.Shield);
        EngineLoop.RunFor(29);
        Assert.True(Player.CurShield == (SuperNumber)0f);
        EngineLoop.RunFor(2);
        Assert.InRange((Player.CurShield / max).ToFloat(), 0.98f, 1f);
    }
}
