/// <summary>
/// Legacy tutorials. The value indexes GameSaveData.IsTutorialUsed (14 entries).
/// </summary>
public enum TutorialType
{
    BattleTutorial,
    SkillTutorial,
    PetTutorial,
    StoryTutorial,
    AdventureTutorial,
    SecretRealmTutorial,
    MassacreTutorial,
    BossFightTutorial,
    AbyssTutorial,
    SkillStoneTutorial,
    SupportGemTutorial,
    SoulSkillTutorial,
    PetFusionTutorial,
    DemonAbyssTutorial
}
