/// <summary>
/// Event payload pairing an EnvironmentEffectType with a BattlePosition; the constructor sets both
/// fields.
/// </summary>
public struct EnvironmentEffectEvent
{
    public EnvironmentEffectType EnvironmentType;
    public BattlePosition BattlePosition;

    public EnvironmentEffectEvent(EnvironmentEffectType type, BattlePosition battlePosition)
    {
        EnvironmentType = type;
        BattlePosition = battlePosition;
    }
}
