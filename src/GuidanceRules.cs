/// <summary>
/// Maps the game's modes and legacy tutorials onto guidance topics.
/// </summary>
public static class GuidanceRules
{
    /// <summary>
    /// The selected hero, or null on the start screen.
    /// </summary>
    public static HeroSaveData Hero => GameCore.GameState.Value == GameStates.StartScreen
        ? null
        : GameCore.Interface.SendQuery(new HeroSaveQuery());

    /// <summary>
    /// Clicking, skills and the story are taught at once; the other lessons wait until the hero's
    /// missions are done.
    /// </summary>
    public static bool MissionAllows(GuidanceTopic topic, MissionEnum? mission)
    {
        // These three topics skip the mission gate, so their lessons can run before any mission is
        // finished.
        if (topic == GuidanceTopic.BattleClick || topic == GuidanceTopic.SkillEquip || topic == GuidanceTopic.StoryBattle)
        {
            return true;
        }

        // A null mission counts as finished; otherwise only MaxMission passes. For example,
        // StoryStage14 ranks below MaxMission, so EggHatch is refused while the hero still stands
        // at that mission.
        return mission == null || mission >= MissionEnum.MaxMission;
    }

    /// <summary>
    /// Each challenge mode gets its own battle topic.
    /// </summary>
    public static GuidanceTopic FromChallenge(ChallengeType challengeType)
    {
        switch (challengeType)
        {
            case ChallengeType.Adventure: return GuidanceTopic.AdventureBattle;
            case ChallengeType.Abyss: return GuidanceTopic.AbyssBattle;
            case ChallengeType.DemonicAbyss: return GuidanceTopic.DemonicAbyssBattle;
            case ChallengeType.BossChanllenge: return GuidanceTopic.BossBattle;
            case ChallengeType.LimitTimeKill: return GuidanceTopic.MassacreBattle;
            case ChallengeType.SecretRealm: return GuidanceTopic.SecretRealmBattle;
            // Any challenge type not listed above falls back to StoryBattle, which MissionAllows
            // always lets through.
            default: return GuidanceTopic.StoryBattle;
        }
    }

    /// <summary>
    /// Lets progress from the legacy tutorial windows be recorded under the guidance topics.
    /// </summary>
    public static GuidanceTopic FromLegacy(TutorialType tutorialType)
    {
        switch (tutorialType)
        {
            case TutorialType.StoryTutorial: return GuidanceTopic.StoryBattle;
            case TutorialType.AdventureTutorial: return GuidanceTopic.AdventureBattle;
            case TutorialType.AbyssTutorial: return GuidanceTopic.AbyssBattle;
            case TutorialType.DemonAbyssTutorial: return GuidanceTopic.DemonicAbyssBattle;
            case TutorialType.BossFightTutorial: return GuidanceTopic.BossBattle;
            case TutorialType.MassacreTutorial: return GuidanceTopic.MassacreBattle;
            case TutorialType.SecretRealmTutorial: return GuidanceTopic.SecretRealmBattle;
            // The three skill-related tutorials share SkillEquip, so seeing any one of them marks
            // the same topic.
            case TutorialType.SkillTutorial:
            case TutorialType.SkillStoneTutorial:
            case TutorialType.SupportGemTutorial: return GuidanceTopic.SkillEquip;
            case TutorialType.SoulSkillTutorial: return GuidanceTopic.SoulSkill;
            // The two pet tutorials map to the egg topics: hatching for the first, crafting for
            // fusion.
            case TutorialType.PetTutorial: return GuidanceTopic.EggHatch;
            case TutorialType.PetFusionTutorial: return GuidanceTopic.EggCraft;
            // Any other tutorial type becomes BattleClick, a topic that MissionAllows never gates.
            default: return GuidanceTopic.BattleClick;
        }
    }
}
