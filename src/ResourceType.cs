/// <summary> Resources a unit or the hero spends and regains. </summary>
public enum ResourceType
{
    HP,
    MP,
    Shield,
    SoulPoint,
    SummonLifeTime,
    EXP,
}
