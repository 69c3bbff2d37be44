using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The skill jobs (issue 5), through the skill system and the battle as the game calls them. </summary>
public class SkillsTests : GameTest
{
    static SkillSystem Skills => Game.GetSystem<SkillSystem>();
    new static PlayerStats Stats => Game.GetModel<PlayerModel>().PlayerStats;

    static SkillInstance Stone(int slot, int skillId, SkillType type = SkillType.ActiveSkill, int level = 1)
    {
        var stone = new SkillStone { skill = new SkillInstance(skillId, level, type, false) };
        Hero.SkillInventory.Slots[slot].SetItem(stone, 1);
        return stone.skill;
    }

    static void Gem(SkillInstance skill, int gemId, int slot = 0) =>
        skill.SupportGems.Slots[slot].SetItem(new SupportGem { SupportGemID = gemId }, 1);

    static int DataSkill(string name) => Game.GetModel<GameDBModel>().SkillDB.Skills.First(s => s?.SkillName == name).SkillID;

    [Fact]
    public void SkillBar()
    {
        Stone(2, SkillDB.BloodBullet);
        Stone(5, SkillDB.FireEnhance);
        Skills.EquipSkill(2);
        Skills.EquipSkill(5);
        Assert.Equal(SkillDB.BloodBullet, Skills.GetSkillInstanceFromSequence(0).SkillID);
        Assert.Equal(2, Skills.GetUnEquipedSkillSlotCount());
        Skills.SwitchSkillCast(0, 1);
        Assert.Equal(SkillDB.FireEnhance, Skills.GetSkillInstanceFromSequence(0).SkillID);
        Skills.UnEquipeSkill(5);
        Assert.Null(Skills.GetSkillInstanceFromSequence(0));
        Assert.True(Skills.CanUseSkillInstance(Skills.GetSkillInstance(2)));
        Skills.ModifyLockedSkill(-1, 2);
        Assert.True(Skills.GetSkillInstance(2).IsLocked);
    }

    [Fact]
    public void CastTiming()
    {
        var skill = Stone(0, SkillDB.BloodBullet);
        float interval = Skills.GetAttackInterval(skill, 100);
        Assert.Equal(Skills.GetSkillConfig(SkillDB.BloodBullet).CastTime, interval, 3);
        Gem(skill, SupportGemDB.SpeedPhySup);
        Assert.Equal(interval / 1.15f, Skills.GetAttackInterval(skill, 100), 3);
        float cooldown = Skills.GetActualSkillCD(skill);
        Gem(skill, SupportGemDB.CoolDownSup, 1);
        Assert.Equal(cooldown * 0.7f, Skills.GetActualSkillCD(skill), 3);

        // A cast-sequence slot shows the cooldown the battle reports for its position.
        var go = new GameObject("SkillSlot");
        var slot = go.AddComponent<SkillSlotView>();
        SceneFill.FillReferences(go);
        slot.ViewType = SkillViewType.CastSequence;
        Game.SendEvent(new SkillCooldownModifyEvent(0, 0.4f));
        Assert.Equal(0.4f, slot.CoolDownDisplay.CooldownDisplay.fillAmount, 3);
    }

    [Fact]
    public void Cost()
    {
        var skill = Stone(0, SkillDB.BloodBullet);
        int mana = Skills.GetSkillCost(skill, Stats).ManaCost;
        Assert.True(mana > 0);
        Gem(skill, SupportGemDB.SaveManaSup);
        Assert.Equal(Mathf.RoundToInt(mana * 0.7f), Skills.GetSkillCost(skill, Stats).ManaCost);
        Assert.True(Skills.IsResEnough(skill));
        var summon = Stone(1, SkillDB.TrainingDummy);
        Stats.SetStatsValue(StatsType.SoulPoint, 0);
        Assert.False(Skills.IsResEnough(summon));
    }

    [Fact]
    public void EffectiveLevel()
    {
        var skill = Stone(0, SkillDB.FireEnhance, level: 3);
        Skills.CalSkillExtraLevel(skill);
        int level = skill.RealLevel;
        Gem(skill, SupportGemDB.FireSpecializationSup);
        Game.GetSystem<InfoSystem>().GetPlayerStats().SetStatsValue(StatsType.FireSkillLevel, 2);
        Skills.CalSkillExtraLevel(skill);
        Assert.Equal(level + 3, skill.RealLevel);
    }

    [Fact]
    public void SoulSkills()
    {
        Stone(3, SkillDB.DeepCut, SkillType.SoulSkill, 3);
        Stats.SetStatsValue(StatsType.SoulPoint, 5);
        int bleed = Stats.GetStatsValue(StatsType.BleedDmg_Percent);
        Assert.True(Skills.TryActiveSoulSkill(3));
        Assert.True(Skills.IsSoulSkillActive(SkillDB.DeepCut));
        Assert.Equal(bleed + 21, Stats.GetStatsValue(StatsType.BleedDmg_Percent));
        Assert.Equal(2, Game.GetModel<PlayerModel>().UsedSoulPoint);
        Skills.DeactiveSoulSkill(Skills.GetSkillInstance(3));
        Assert.False(Skills.IsSoulSkillActive(SkillDB.DeepCut));
        Assert.Equal(bleed, Stats.GetStatsValue(StatsType.BleedDmg_Percent));
        Assert.Equal(0, Game.GetModel<PlayerModel>().UsedSoulPoint);

        // An auto-cast soul skill: the linked active skill is locked and released by the soul skill.
        var bullet = Stone(0, SkillDB.BloodBullet);
        var echo = Stone(4, DataSkill("EchoStrike"), SkillType.SoulSkill);
        Skills.SetSoulAutoCastSkillInstance(4, bullet);
        Assert.True(bullet.IsLocked && bullet.IsAutoRelease);
        Assert.True(Skills.TryActiveSoulSkill(4));
        Assert.Same(bullet, Game.GetModel<PlayerModel>().AutoCastSkillInstances[echo.SkillID].AutoCastSkill);
    }

    [Fact]
    public void SupportGems()
    {
        var skill = Stone(0, SkillDB.BloodBullet);
        Assert.True(Skills.CanEquipSpportGem(SupportGemDB.DodgeWindSup, skill));
        Gem(skill, SupportGemDB.DodgeWindSup);
        Skills.CalSkillGemsEffect(skill);
        Assert.True(Game.GetModel<PlayerModel>().GemsEffectDict[SkillDB.BloodBullet].ContainsKey(SupportGemDB.DodgeWindSup));
        skill.SupportGems.Slots[0].SetItem(null, 0);
        Skills.CalGemEffect(skill, SupportGemDB.DodgeWindSup);
        Assert.False(Game.GetModel<PlayerModel>().GemsEffectDict[SkillDB.BloodBullet].ContainsKey(SupportGemDB.DodgeWindSup));
    }

    // A battle running; each cast goes at a fresh enemy in the back slot.
    static void Cast(string name, float seconds)
    {
        var battle = Game.GetSystem<BattleManageSystem>();
        if (Target() == null || !Target().IsAlive)
        {
            battle.SpawnUnit(20, 15, BattleUnitType.Enemy, 20);
            EngineLoop.RunFor(0.2f);
        }
        battle.CastSkill(battle.GetPlayerUnit(), Target().BattlePosition, new SkillInstance(DataSkill(name), 1, SkillType.ExtraSkill, true));
        EngineLoop.RunFor(seconds);
    }

    static BattleUnit Target() => Game.GetModel<BattleStatsModel>().EnemyUnits[15];

    [Fact]
    public void Casting()
    {
        EngineLoop.RunFor(1);
        var dps = Game.GetModel<PlayerModel>().DPSStatisticsManager;
        Cast("Rupture", 0.5f);
        Assert.True(dps.GetSkillTotalDamage(DataSkill("Rupture")) > 0);
        Assert.True(!Target().IsAlive || Target().UnitBuffs.HasBuff(BuffDB.BleedBuff));
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        var gold = save.GetSharedCurrency(SharedCurrencyType.Gold);
        Cast("GoldRush", 0.5f);
        Assert.True(save.GetSharedCurrency(SharedCurrencyType.Gold) >= gold + 15);
    }

    [Fact]
    public void ProjectilesAndBeams()
    {
        EngineLoop.RunFor(1);
        var dps = Game.GetModel<PlayerModel>().DPSStatisticsManager;
        foreach (var name in new[] { "FrostBeam", "ArcaneBolt" })
        {
            Cast(name, 4f);
            Assert.True(dps.GetSkillTotalDamage(DataSkill(name)) > 0, name + " " + GameCore.GameState.Value + " " + Target()?.IsAlive + " " + Game.GetSystem<BattleManageSystem>().GetPlayerUnit()?.IsAlive + " " + Time.time);
            // Projectiles and beams go back to the pool once they have hit or run out.
            Assert.NotEmpty(SkillEffectPoolManager.Instance.SkillEffectPoolDict[DataSkill(name)]);
        }
    }
}
