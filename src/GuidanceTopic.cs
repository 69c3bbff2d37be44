/// <summary>
/// Guidance lessons recorded in GuidanceProgress. The battle topics follow the challenge types.
/// </summary>
public enum GuidanceTopic
{
    BattleClick,
    SkillEquip,
    SoulSkill,
    EggHatch,
    EquipmentCraft,
    PotionCraft,
    EggCraft,
    StoryBattle,
    AdventureBattle,
    AbyssBattle,
    DemonicAbyssBattle,
    BossBattle,
    MassacreBattle,
    SecretRealmBattle
}
