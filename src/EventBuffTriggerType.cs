/// <summary>
/// Battle events that fire event-triggered buffs and remove buffs listed in BuffRemoveTriggerTypes.
/// </summary>
public enum EventBuffTriggerType
{
    Block,
    Critical,
    Death,
    TakeDamage,
    TakeNormalAtk,
    TakeActiveSkillAtk,
    CastActiveSkill,
    CastBaseAttack,
    PhysicsDmg,
    MagicalDmg,
    FireDamage,
    IceDamage,
    ThunderDamage,
    BleedDamage,
    IgniteDamage,
    TerrainDamage,
    CreateTerrain,
    ProjectilePenetrate,
    ExplodeTarget,
    ApplyFreezeBuff,
    ApplyThunderBuff,
    ReapplyThunderBuff,
    ApplyDarkBuff,
    ApplyIgniteBuff,
    ApplyCompleteArmorBreak,
    FrozeTarget,
}
