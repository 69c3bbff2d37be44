/// <summary> Top-level state of the game (GameCore.GameState); StartScreen is the default. </summary>
public enum GameStates
{
    StartScreen,
    MainScreen,
    PrepareBattle,
    Battle,
    BattleEnd,
    Pause,
}

/// <summary> Pet slots 0..2 are the pet deploy slots; Player is index 3. </summary>
public enum DeployUnitType
{
    Pet0,
    Pet1,
    Pet2,
    Player,
    None,
}

/// <summary>
/// The first five values index HeroSaveData.UnlockedDifficultyLevels (Easy and Normal open from the start);
/// the world difficulties compared with &gt;= rise from Hard to Disaster.
/// </summary>
public enum Difficulty
{
    Easy,
    Normal,
    Adept,
    Gladiator,
    Abyss,
    Hard,
    Expert,
    Torture,
    Disaster,
}

public enum GuildEntryUnlockType
{
    ItemFilter,
    PetExpedition,
    StarMap,
    AutoUsePotion,
}

public enum QuestType
{
    PolishItem,
    LearnTalent,
    CompleteStory,
    CompleteAdventure,
    CompleteAbyss,
}

public enum MissionEnum
{
    StoryStage14,
    MaxMission,
}

public enum PetProperty
{
    KillBossMoreExp,
    PlayerBattleMoreExp,
}
