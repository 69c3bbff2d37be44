/*
 * Tests the talent system on the booted hero, whom the constructor first takes back to the city.
 * Points are granted per tree type, and InitTalentTree rebuilds the working tree before nodes are
 * learned by ID. SetTalentTree commits the working tree so its stat gains appear, while
 * RevertTalentTree drops uncommitted learning. The facts cover adjacency and point limits, reset
 * cascades, presets, share codes, careers and their start nodes, the star map, and the career
 * hooks the battle frame ticks. Node IDs and stat gains such as +5 Strength for node 10 come from
 * the shipped talent data.
 */
using System.Linq;
using QFramework;
using UnityEngine;
using Xunit;

/// <summary> Talent trees, careers and the star map for the start's new Warrior hero, on the shipped talent data. </summary>
[Collection("GameCore")]
public class TalentsTests : GameTest
{
    // The talent screens are the city's: from the start's battle the hero goes back to the city.
    public TalentsTests() => ReturnToCity();

    static TalentTreeSystem Talents => Game.GetSystem<TalentTreeSystem>();
    static PlayerModel PlayerModel => Game.GetModel<PlayerModel>();
    /// <summary>
    /// Reads a stat from the player's PlayerStats, which committed trees feed. Reading it before
    /// and after a commit measures one node's gain.
    /// </summary>
    static int Stat(StatsType type) => PlayerModel.PlayerStats.GetStatsValue(type);

    /// <summary>
    /// InitTalentTree follows AddTalentPoints so the tree being edited has the new total before any
    /// LearnTalent call.
    /// </summary>
    static void GrantCommon(int points)
    {
        Talents.AddTalentPoints(points, TalentTreeType.common);
        Talents.InitTalentTree(TalentTreeType.common);
    }

    // Berserker: the level-one career whose tree starts at node 2103.
    static void BecomeBerserker()
    {
        // Secret realm level 1 is what allows the level-one careers, as
        // CareersSwitchResetAndUnlock shows. The two career points and the rebuild let career
        // nodes such as 2104 and 2114 be learned.
        Hero.UnlockedMaxSecretRealmLevel = 1;
        Talents.SwitchPlayerSpec(PlayerSpec.Berserker);
        Talents.AddTalentPoints(2, TalentTreeType.LevelOneCareer);
        Talents.InitTalentTree(TalentTreeType.LevelOneCareer);
    }

    [Fact]
    public void LearningFollowsAdjacencyGroupsAndPoints()
    {
        // With 3 points, node 12 is refused until 10 is unlocked. Node 13 is refused even with
        // points left. Node 11 takes an attribute pick and the third point, so 14 then fails for
        // lack of points.
        GrantCommon(3);
        Talents.LearnTalent(12, TalentTreeType.common);
        Assert.False(PlayerModel.TalentTree.IsNodeUnlocked(12));
        Talents.LearnTalent(10, TalentTreeType.common);
        Talents.LearnTalent(12, TalentTreeType.common);
        Talents.LearnTalent(13, TalentTreeType.common);
        Assert.False(PlayerModel.TalentTree.IsNodeUnlocked(13));
        Talents.LearnTalent(11, TalentTreeType.common, AttributeType.Dexterity);
        Assert.Equal(AttributeType.Dexterity, Talents.GetAttributeType(11));
        Assert.Equal(3, PlayerModel.TalentTree.TotalPointsUsed);
        Talents.LearnTalent(14, TalentTreeType.common);
        Assert.False(PlayerModel.TalentTree.IsNodeUnlocked(14));
        EnterBattle(ChallengeType.Story);   // the adjust gate: no reset during a battle
        // EnterBattle loads the battle scene first, and that is what keeps node 11 unlocked when
        // the reset is tried.
        Talents.ResetTalent(11, TalentTreeType.common);
        Assert.True(PlayerModel.TalentTree.IsNodeUnlocked(11));
    }

    [Fact]
    public void ResetCascadesAndDropsPicks()
    {
        // Resetting 10 is expected to drop 12 and 15 with it but keep 11, leaving start node 0 and
        // node 11 with one point used. Clearing only 11's attribute pick then frees that point, so
        // a pick holds a point of its own.
        GrantCommon(4);
        foreach (var id in new[] { 10, 12, 15 }) Talents.LearnTalent(id, TalentTreeType.common);
        Talents.LearnTalent(11, TalentTreeType.common, AttributeType.Strength);
        Talents.ResetTalent(10, TalentTreeType.common);
        Assert.Equal(new[] { 0, 11 }, PlayerModel.TalentTree.UnlockedNodeIDs);
        Assert.Equal(1, PlayerModel.TalentTree.TotalPointsUsed);
        Talents.ResetAttributePick(11, TalentTreeType.common);
        Assert.Equal(AttributeType.None, Talents.GetAttributeType(11));
        Assert.Equal(0, PlayerModel.TalentTree.TotalPointsUsed);
    }

    [Fact]
    public void CommitRevertAndStatRebuild()
    {
        // Node 10's +5 Strength shows only after SetTalentTree, which also stores the tree in the
        // selected preset. Node 11, learned after the commit, is undone by the revert, and
        // Strength stays at +5.
        int strength = Stat(StatsType.Strength);
        GrantCommon(2);
        Talents.LearnTalent(10, TalentTreeType.common);
        Talents.SetTalentTree(TalentTreeType.common);
        Assert.Equal(strength + 5, Stat(StatsType.Strength));
        Assert.True(Talents.GetSelectedPresetTree().IsNodeUnlocked(10));
        Talents.LearnTalent(11, TalentTreeType.common);
        Talents.RevertTalentTree(TalentTreeType.common);
        Assert.False(PlayerModel.TalentTree.IsNodeUnlocked(11));
        Assert.Equal(strength + 5, Stat(StatsType.Strength));
    }

    [Fact]
    public void TalentPointsGoToTheRightTree()
    {
        // The extra preset shows that common points reach every preset. Career and star-map points
        // go to their own trees, and the player model's working tree is expected to stay at 0
        // points.
        Hero.PresetTalents.Add(new PresetTalent { TreeName = "Second", TalentTree = new TalentTree(PlayerSpec.Warrior) });
        Talents.AddTalentPoints(2, TalentTreeType.common);
        Assert.All(Hero.PresetTalents, p => Assert.Equal(2, p.TalentTree.TotalPoints));
        Talents.AddTalentPoints(3, TalentTreeType.LevelOneCareer);
        Assert.Equal(3, Hero.LevelOneCareerTalentTree.TotalPoints);
        Talents.AddTalentPoints(1, TalentTreeType.StarMap);
        Assert.Equal(1, Game.GetModel<GameCoreModel>().GameSaveData.StarMap.TotalPoints);
        Assert.Equal(0, PlayerModel.TalentTree.TotalPoints);
    }

    [Fact]
    public void PresetsAreMadeAndLoaded()
    {
        // With no presets, GetSelectedPresetTree is expected to build a single preset from
        // Hero.TalentTree. LoadPresetTree(1) then selects the added preset, copies it into the
        // working tree and applies its stats: here, node 10's +5 Strength.
        Hero.PresetTalents = null;
        Hero.TalentTree = new TalentTree(PlayerSpec.Warrior) { TotalPoints = 1 };
        Assert.Equal(1, Talents.GetSelectedPresetTree().TotalPoints);
        Assert.Single(Hero.PresetTalents);
        var other = new TalentTree(PlayerSpec.Warrior) { TotalPoints = 2 };
        other.UnlockNode(10);
        Hero.PresetTalents.Add(new PresetTalent { TreeName = "Other", TalentTree = other });
        int strength = Stat(StatsType.Strength);
        Talents.LoadPresetTree(1);
        Assert.Equal(1, Hero.SelectPresetTreeIndex);
        Assert.True(PlayerModel.TalentTree.IsNodeUnlocked(10));
        Assert.Equal(strength + 5, Stat(StatsType.Strength));
    }

    [Fact]
    public void ShareCodeRoundTrip()
    {
        // The code survives two resets: importing it restores nodes 10, 11 and 12 and 11's
        // Intelligence pick. The TT: prefix decides which error a bad code gives: with the prefix
        // it is ShareCodeError, without it ShareCodeFormatError.
        GrantCommon(3);
        foreach (var id in new[] { 10, 12 }) Talents.LearnTalent(id, TalentTreeType.common);
        Talents.LearnTalent(11, TalentTreeType.common, AttributeType.Intelligence);
        string code = PlayerModel.TalentTree.Export();
        Assert.StartsWith("TT:", code);
        Talents.ResetTalent(10, TalentTreeType.common);
        Talents.ResetTalent(11, TalentTreeType.common);
        Assert.True(Talents.ImportTalentTree(code, out var error));
        Assert.Null(error);
        Assert.Equal(new[] { 0, 10, 11, 12 }, PlayerModel.TalentTree.UnlockedNodeIDs.OrderBy(i => i));
        Assert.Equal(AttributeType.Intelligence, Talents.GetAttributeType(11));
        Assert.False(Talents.ImportTalentTree("TT:AA", out error));
        Assert.Equal("ShareCodeError", error);
        Assert.False(Talents.ImportTalentTree("XX", out error));
        Assert.Equal("ShareCodeFormatError", error);
    }

    [Fact]
    public void CareersSwitchResetAndUnlock()
    {
        // Secret realm level gates the careers: at 0 not even Berserker is allowed, at 1 Berserker
        // but not FrenzyLord, and at 4 FrenzyLord but not Warmaster. The achievement is read only
        // after a 0.2 s run following the switch.
        EngineLoop.RunFor(0.2f);
        Assert.False(Talents.CanSwitchToCareer(PlayerSpec.Berserker));
        Assert.Contains("4", Talents.GetSecretRealmTalentRewardsString(SharedCurrencyType.SecretRealmStone1));
        Hero.UnlockedMaxSecretRealmLevel = 1;
        Assert.True(Talents.CanSwitchToCareer(PlayerSpec.Berserker));
        Assert.False(Talents.CanSwitchToCareer(PlayerSpec.FrenzyLord));
        BecomeBerserker();
        Assert.Equal(PlayerSpec.Berserker, Hero.Career);
        EngineLoop.RunFor(0.2f);
        Assert.True(Steamworks.SteamUserStats.GetAchievement("ACHIEVEMENT_COMPLETE_1CHANGECLASS", out bool changed) && changed);
        Assert.Equal(2103, Hero.LevelOneCareerTalentTree.StartNodeID);
        Hero.UnlockedMaxSecretRealmLevel = 4;
        Assert.True(Talents.CanSwitchToCareer(PlayerSpec.FrenzyLord));
        Assert.False(Talents.CanSwitchToCareer(PlayerSpec.Warmaster));
        Assert.True(Talents.CanResetCareerTalentTree(TalentTreeType.LevelOneCareer));
        // Resetting the level-one career tree returns the hero to Warrior but keeps the 2 points
        // BecomeBerserker granted. Spartan maps back to Warrior as its base spec and to Guardian
        // as its level-one spec.
        Talents.ResetTalentTree(TalentTreeType.LevelOneCareer);
        Assert.Equal(PlayerSpec.Warrior, Hero.Career);
        Assert.Equal(2, Hero.LevelOneCareerTalentTree.TotalPoints);
        Assert.Equal(PlayerSpec.Warrior, Talents.GetBaseSpec(PlayerSpec.Spartan));
        Assert.Equal(PlayerSpec.Guardian, Talents.GetLevelOneSpec(PlayerSpec.Spartan));
    }

    [Fact]
    public void StarMapUnlocksLearnsAndLevels()
    {
        // The guild unlock is expected to open only node 2004. One point, a rebuild, node 2005 and
        // a commit then give +50 max HP and star map level 1.
        Game.SendCommand(new GuildEntryUnlockCommand(GuildEntryUnlockType.StarMap));
        Assert.Equal(new[] { 2004 }, Game.GetModel<GameCoreModel>().GameSaveData.StarMap.UnlockedNodeIDs);
        Talents.AddTalentPoints(1, TalentTreeType.StarMap);
        Talents.InitTalentTree(TalentTreeType.StarMap);
        int hp = PlayerModel.PlayerStats.MaxHP.ToIntClamped();
        Talents.LearnTalent(2005, TalentTreeType.StarMap);
        Talents.SetTalentTree(TalentTreeType.StarMap);
        Assert.Equal(hp + 50, PlayerModel.PlayerStats.MaxHP.ToIntClamped());
        Assert.Equal(1, PlayerModel.StarMapTree.StarMapLevel.CurLevel);
    }

    [Fact]
    public void CareerTalentsInCombat()
    {
        // With 2104 committed, CostMultiplier is expected to give 0.9 for AfterShock, which is a
        // 10% cost cut.
        BecomeBerserker();
        Talents.LearnTalent(2104, TalentTreeType.LevelOneCareer);
        Talents.LearnTalent(2114, TalentTreeType.LevelOneCareer);   // D(11): rhythm lasts 12 s, not 8
        Talents.SetTalentTree(TalentTreeType.LevelOneCareer);
        var careers = Game.GetSystem<CareerTalentSystem>();
        Assert.True(careers.Has(2104));
        Assert.Equal(0.9f, careers.CostMultiplier(new SkillInstance(SkillDB.AfterShock, 1, SkillType.ActiveSkill, false)), 3);

        // The battle's frame ticks the career talents: the rhythm shows as a buff on the hero.
        EnterBattle(ChallengeType.Story);
        // Rhythm is set directly and lasts 5 s past Time.time, so the next frame shows buff 267
        // with 2 layers. Setting Rhythm to 0 clears the buff on the frame after.
        careers.Rhythm = 2;
        careers.RhythmUntil = Time.time + 5;
        EngineLoop.Step();
        Assert.Equal(2, Player.UnitBuffs.GetBuffLayer(267));
        careers.Rhythm = 0;
        EngineLoop.Step();
        Assert.False(Player.UnitBuffs.HasBuff(267));

        // A normal hit that kills raises the rhythm like any other, for the 12 s D(11) gives.
        ClearWaves();
        // A one-HP enemy alone in slot 0 dies to the hero's first normal hit within 2 s. killedAt
        // holds the time of the last die event, and RhythmUntil is expected 12 s after it: for
        // example, a kill at 3.4 s gives 15.4.
        Battle.SpawnUnit(20, 0, BattleUnitType.Enemy, 1);
        Stats.EnemyUnits[0].CurHp = (SuperNumber)1;
        float killedAt = 0;
        Game.RegisterEvent<BattleUnitDieEvent>(e => killedAt = Time.time);
        EngineLoop.RunFor(2);
        Assert.Equal(1, careers.Rhythm);
        Assert.Equal(killedAt + 12, careers.RhythmUntil, 3);
    }

    // Every career a hero can switch to puts its start node into its tree; in the twelve trees the combat hooks
    // test, a node a hook tests is learned from there and the hooks see it.
    [Fact]
    public void EveryCareerStartsOnItsNode()
    {
        var careers = Game.GetSystem<CareerTalentSystem>();
        // Each entry is a career, its start node and one node a combat hook tests. A hook of -1
        // means only the start node is checked. Switching here calls SwitchPlayerSpec directly,
        // without the secret realm gate.
        foreach (var (spec, start, hook) in new[]
        {
            (PlayerSpec.Berserker, 2103, 2119), (PlayerSpec.FrenzyLord, 2120, 2130), (PlayerSpec.BloodmarchChampion, 2131, 2137),
            (PlayerSpec.Guardian, 2220, 2236), (PlayerSpec.Warmaster, 2248, 2258), (PlayerSpec.Spartan, 2237, 2247),
            (PlayerSpec.Hunter, 2259, -1), (PlayerSpec.Deadeye, 2260, -1), (PlayerSpec.Beastmaster, 2261, -1),
            (PlayerSpec.Rogue, 2142, 2158), (PlayerSpec.VenomMaster, 2159, 2169), (PlayerSpec.Assassin, 2170, 2180),
            (PlayerSpec.Elementalist, 2181, 2193), (PlayerSpec.ArcaneFusionMage, 2198, 2207), (PlayerSpec.Spellblade, 2209, 2219),
            (PlayerSpec.Warlock, 2262, -1), (PlayerSpec.Necromancer, 2263, -1), (PlayerSpec.Lich, 2264, -1),
        })
        {
            // The career's spec level picks the tree: level-one careers use LevelOneCareer, all
            // others LevelTwoCareer.
            var type = Talents.GetSpecLevel(spec) == 1 ? TalentTreeType.LevelOneCareer : TalentTreeType.LevelTwoCareer;
            Talents.SwitchPlayerSpec(spec);
            Assert.Equal(start, Talents.GetTalentTree(type).StartNodeID);
            Assert.True(careers.Has(start));
            if (hook < 0) continue;
            // One point, a rebuild, the hook node and a commit, the same order the other facts
            // use, make Has report the hook.
            Talents.AddTalentPoints(1, type);
            Talents.InitTalentTree(type);
            Talents.LearnTalent(hook, type);
            Talents.SetTalentTree(type);
            Assert.True(careers.Has(hook));
        }
    }

    [Fact]
    public void ExtraPetOpensPetSlots()
    {
        // The star map is unlocked and given 2 points on the save data directly, not through the
        // guild command. Nodes 2005 and 2006 are committed, and pet deploy slots 0 and 1 are
        // expected open while slot 2 stays closed.
        var starMap = Game.GetModel<GameCoreModel>().GameSaveData.StarMap;
        starMap.UnlockStarMap();
        starMap.AddPoints(2);
        Talents.InitTalentTree(TalentTreeType.StarMap);
        Talents.LearnTalent(2005, TalentTreeType.StarMap);
        Talents.LearnTalent(2006, TalentTreeType.StarMap);
        Talents.SetTalentTree(TalentTreeType.StarMap);
        var slots = Hero.PetDeployInventory.Slots;
        Assert.True(slots[0].IsAvaliable && slots[1].IsAvaliable);
        Assert.False(slots[2].IsAvaliable);
    }
}
