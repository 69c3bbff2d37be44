/*
 * Exercises the skill system on the game GameTest boots. Helpers put skill stones into the hero's
 * skill inventory and support gems into a skill's gem slots. Each fact then either calls
 * SkillSystem directly or casts in the running battle. The battle facts share one pattern:
 * ClearWaves empties the field, Sturdy spawns an enemy that cannot die and has no armor, Cast
 * fires a fresh level-1 extra skill at it, and EngineLoop.RunFor advances time so the damage lands
 * in the DPS records that Record reads. Expected numbers come from each skill's damage rule and
 * the gem multipliers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> The skill jobs, through the skill system and the battle as the game calls them. </summary>
public class SkillsTests : GameTest
{
    static SkillSystem Skills => Game.GetSystem<SkillSystem>();
    /// <summary>
    /// Hides GameTest.Stats, the battle's BattleStatsModel, with the player's stats. That is why
    /// Sturdy and Target fetch BattleStatsModel explicitly instead of using Stats.
    /// </summary>
    new static PlayerStats Stats => Game.GetModel<PlayerModel>().PlayerStats;

    /// <summary>
    /// Returns the very instance the stone in the inventory holds, so gems added and levels
    /// recalculated later act on the object the inventory keeps.
    /// </summary>
    static SkillInstance Stone(int slot, int skillId, SkillType type = SkillType.ActiveSkill, int level = 1)
    {
        var stone = new SkillStone { skill = new SkillInstance(skillId, level, type, false) };
        Hero.SkillInventory.Slots[slot].SetItem(stone, 1);
        return stone.skill;
    }

    /// <summary>
    /// The slot defaults to 0, so a second gem must name another slot to sit beside the first, as
    /// CastTiming does with slot 1.
    /// </summary>
    static void Gem(SkillInstance skill, int gemId, int slot = 0) =>
        skill.SupportGems.Slots[slot].SetItem(new SupportGem { SupportGemID = gemId }, 1);

    /// <summary>
    /// Finds a skill's ID by its name for skills without a SkillDB constant. The null check skips
    /// empty entries, and First throws if no skill has that name.
    /// </summary>
    static int DataSkill(string name) => Game.GetModel<GameDBModel>().SkillDB.Skills.First(s => s?.SkillName == name).SkillID;

    [Fact]
    public void SkillBar()
    {
        // Slot 2 is equipped before slot 5, so its skill takes bar position 0.
        Stone(2, SkillDB.BloodBullet);
        Stone(5, SkillDB.FireEnhance);
        Skills.EquipSkill(2);
        Skills.EquipSkill(5);
        Assert.Equal(SkillDB.BloodBullet, Skills.GetSkillInstanceFromSequence(0).SkillID);
        Assert.Equal(2, Skills.GetUnEquipedSkillSlotCount());
        // After the swap, inventory slot 5's skill holds position 0. Unequipping it leaves
        // position 0 empty, so the bar does not close the gap.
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
        // At attack speed 100 with no gems, the interval is the configured cast time. SpeedPhySup
        // divides it by 1.15, so a 1.0 s cast becomes about 0.870 s. CoolDownSup in the second gem
        // slot cuts the cooldown to 70%.
        var skill = Stone(0, SkillDB.BloodBullet);
        float interval = Skills.GetAttackInterval(skill, 100);
        Assert.Equal(Skills.GetSkillConfig(SkillDB.BloodBullet).CastTime, interval, 3);
        Gem(skill, SupportGemDB.SpeedPhySup);
        Assert.Equal(interval / 1.15f, Skills.GetAttackInterval(skill, 100), 3);
        float cooldown = Skills.GetActualSkillCD(skill);
        Gem(skill, SupportGemDB.CoolDownSup, 1);
        Assert.Equal(cooldown * 0.7f, Skills.GetActualSkillCD(skill), 3);
    }

    [Fact]
    public void Cost()
    {
        // SaveManaSup scales mana cost by 0.7, rounded to the nearest integer: for example, 10
        // mana becomes 7.
        var skill = Stone(0, SkillDB.BloodBullet);
        int mana = Skills.GetSkillCost(skill, Stats).ManaCost;
        Assert.True(mana > 0);
        Gem(skill, SupportGemDB.SaveManaSup);
        Assert.Equal(Mathf.RoundToInt(mana * 0.7f), Skills.GetSkillCost(skill, Stats).ManaCost);
        Assert.True(Skills.IsResEnough(skill));
        // The summon is expected to need soul points: with them set to 0, IsResEnough fails for
        // it, while the mana skill above still passed.
        var summon = Stone(1, SkillDB.TrainingDummy);
        Stats.SetStatsValue(StatsType.SoulPoint, 0);
        Assert.False(Skills.IsResEnough(summon));
    }

    [Fact]
    public void EffectiveLevel()
    {
        // CalSkillExtraLevel runs once before the gem and stat are added, so the baseline already
        // includes every other extra. FireSpecializationSup plus a FireSkillLevel stat of 2 are
        // then expected to add 3 levels together, and only after the second recalculation.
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
        // The hero gets 5 soul points before the soul skill in inventory slot 4 is tried.
        Stats.SetStatsValue(StatsType.SoulPoint, 5);
        // An auto-cast soul skill: the linked active skill is locked and released by the soul skill.
        var bullet = Stone(0, SkillDB.BloodBullet);
        var echo = Stone(4, DataSkill("EchoStrike"), SkillType.SoulSkill);
        // Linking the bullet to the soul skill marks it locked and auto-released. After
        // activation, the player model's auto-cast table, keyed by the soul skill's ID, holds that
        // same bullet object.
        Skills.SetSoulAutoCastSkillInstance(4, bullet);
        Assert.True(bullet.IsLocked && bullet.IsAutoRelease);
        Assert.True(Skills.TryActiveSoulSkill(4));
        Assert.Same(bullet, Game.GetModel<PlayerModel>().AutoCastSkillInstances[echo.SkillID].AutoCastSkill);
    }

    [Fact]
    public void SupportGems()
    {
        // CalSkillGemsEffect builds the skill's gem-effect table from its slots. After the gem is
        // cleared from slot 0, recalculating that one gem ID is expected to remove its entry while
        // the skill's table itself remains.
        var skill = Stone(0, SkillDB.BloodBullet);
        Assert.True(Skills.CanEquipSpportGem(SupportGemDB.DodgeWindSup, skill));
        Gem(skill, SupportGemDB.DodgeWindSup);
        Skills.CalSkillGemsEffect(skill);
        Assert.True(Game.GetModel<PlayerModel>().GemsEffectDict[SkillDB.BloodBullet].ContainsKey(SupportGemDB.DodgeWindSup));
        skill.SupportGems.Slots[0].SetItem(null, 0);
        Skills.CalGemEffect(skill, SupportGemDB.DodgeWindSup);
        Assert.False(Game.GetModel<PlayerModel>().GemsEffectDict[SkillDB.BloodBullet].ContainsKey(SupportGemDB.DodgeWindSup));
    }

    // The battle with the field cleared; each cast goes at a sturdy, bare enemy in the back slot, from a hero who
    // never crits, so every hit deals just what its skill's rule gives.
    static void Cast(string name, float seconds)
    {
        // The enemy in slot 15 is reused when present, so every cast in one test hits the same
        // target and adds to the same records. Seconds sets how long the battle runs after the
        // cast.
        if (Target() == null) Sturdy(15);
        Player.UnitStats.SetStatsValue(StatsType.CriticalRate_Percent, 0);
        Battle.CastSkill(Player, Target().BattlePosition, new SkillInstance(DataSkill(name), 1, SkillType.ExtraSkill, true));
        EngineLoop.RunFor(seconds);
    }

    static BattleUnit Sturdy(int slot)
    {
        // Current and max HP of 1e12 keep the enemy alive through every cast, and 0 armor leaves
        // each hit unreduced, which the exact damage asserts depend on.
        Battle.SpawnUnit(20, slot, BattleUnitType.Enemy, 20);
        var enemy = Game.GetModel<BattleStatsModel>().EnemyUnits[slot];
        enemy.UnitStats.MaxHP = enemy.CurHp = (SuperNumber)1e12;
        enemy.UnitStats.SetStatsValue(StatsType.Armor, 0);
        return enemy;
    }

    static BattleUnit Target() => Game.GetModel<BattleStatsModel>().EnemyUnits[15];
    /// <summary>
    /// The current battle's record for the named skill, with its total SkillDamage and HitCnt.
    /// </summary>
    static BattleRecord Record(string name) => Game.GetModel<PlayerModel>().DPSStatisticsManager.GetCurrentSkillDamage()[DataSkill(name)];

    [Fact]
    public void Casting()
    {
        ClearWaves();
        // Attack power is read before any cast, since expected damage is a multiple of it: for
        // example, 100 attack gives 110 for one Rupture hit.
        int attack = Player.UnitStats.AttackPower;
        Cast("Rupture", 0.5f);
        // Rupture: 1 + 0.1 of the attack power, and the bleed stays on the living target.
        Assert.Equal(attack * 1.1f, Record("Rupture").SkillDamage.ToFloat(), 3);
        Assert.True(Target().UnitBuffs.HasBuff(BuffDB.BleedBuff));
        var save = Game.GetModel<GameCoreModel>().GameSaveData;
        var gold = save.GetSharedCurrency(SharedCurrencyType.Gold);
        Cast("GoldRush", 0.5f);
        // 10 gold and 5 a level.
        Assert.Equal(gold + 15, save.GetSharedCurrency(SharedCurrencyType.Gold));

        // ShieldBlast spending 20% of the max shield (40% of a half-full shield) hits the first enemy and the four
        // cells beside it, not the others.
        Battle.RemoveAllEnemy();
        foreach (var slot in new[] { 5, 6, 7, 9, 10 }) Sturdy(slot);
        var hit = new List<int>();
        // Slots 7 and 10 are filled too, so their absence from the list matters. Only
        // UnitCastEvents of the separate TempleShieldBlastDamage skill are counted, and a single
        // Step is enough for all of them. The shield math: 50 minus 20% of the 100 max leaves 30.
        Game.RegisterEvent<UnitCastEvent>(e => { if (e.SkillInstance.SkillID == SkillDB.TempleShieldBlastDamage) hit.Add(e.TargetPosition.Position); });
        Player.UnitStats.MaxShield = (SuperNumber)100;
        Player.CurShield = (SuperNumber)50;
        Battle.CastSkill(Player, Game.GetModel<BattleStatsModel>().EnemyUnits[5].BattlePosition, new SkillInstance(DataSkill("TempleShieldBlast"), 1, SkillType.ExtraSkill, true));
        EngineLoop.Step();
        Assert.Equal(new[] { 5, 6, 9 }, hit.OrderBy(p => p));
        Assert.Equal(30, Player.CurShield.ToIntClamped());
    }

    [Fact]
    public void ProjectilesAndBeams()
    {
        ClearWaves();
        int attack = Player.UnitStats.AttackPower;
        // The beam flies right through the target and turns back, mirrored, on the frame after it meets the field's
        // right border (x = 10; the beam is 0.1 wide).
        Cast("FrostBeam", 0.1f);
        var beam = UnityEngine.Object.FindFirstObjectByType<ConsistentProjectile>();
        var path = new List<(float x, Vector3 direction)>();
        // Samples the beam's x and direction every frame. The loop ends once the beam is disabled
        // on going back to its pool.
        while (beam.isActiveAndEnabled) { path.Add((beam.transform.position.x, beam.Direction)); EngineLoop.Step(); }
        // turn is the first frame moving left. It must come at least two frames in: the frame
        // before it has the right edge at or past 10, and the frame before that is still short of
        // it.
        int turn = path.FindIndex(p => p.direction.x < 0);
        Assert.True(path[turn - 1].x + 0.1f >= 10 && path[turn - 2].x + 0.1f < 10);
        // Only x is mirrored: for example, (1, 0.2) becomes (-1, 0.2). The Vector3 == operator
        // tolerates tiny float error.
        Assert.True(new Vector3(-path[0].direction.x, path[0].direction.y) == path[turn].direction);
        // Each hit: 0.4 + 0.1 of the attack power.
        Assert.Equal(Record("FrostBeam").HitCnt * attack * 0.5f, Record("FrostBeam").SkillDamage.ToFloat(), 3);
        // Each bolt hit: 5 and 1.2 + 0.1 of the attack power.
        Cast("ArcaneBolt", 4f);
        // With 100 attack, each bolt hit is 5 + 130 = 135, and each FrostBeam hit above is 50.
        Assert.Equal(Record("ArcaneBolt").HitCnt * (5 + attack * 1.3f), Record("ArcaneBolt").SkillDamage.ToFloat(), 3);
        // Projectiles and beams go back to the pool once they have hit or run out.
        Assert.NotEmpty(SkillEffectPoolManager.Instance.SkillEffectPoolDict[DataSkill("FrostBeam")]);
        Assert.NotEmpty(SkillEffectPoolManager.Instance.SkillEffectPoolDict[DataSkill("ArcaneBolt")]);
    }

    [Fact]
    public void AStoryBattleWithArcaneBoltLogsNoError()
    {
        // Only lines starting with [Error] are kept, and only while the 30-second battle runs, so
        // anything logged while returning to the city or loading the battle is ignored. The bolt
        // is equipped in the city before the battle loads, and a non-null record shows it was
        // actually cast.
        var errors = new List<string>();
        void Log(string line) { if (line.StartsWith("[Error]")) errors.Add(line); }
        ReturnToCity();
        Stone(0, DataSkill("ArcaneBolt"));
        Skills.EquipSkill(0);
        EnterBattle(ChallengeType.Story);
        Debug.Logged += Log;
        EngineLoop.RunFor(30);
        Debug.Logged -= Log;
        Assert.NotNull(Record("ArcaneBolt"));
        Assert.Empty(errors);
    }
}
