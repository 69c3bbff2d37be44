/// <summary> How a SuperNumber is written out (GameSettings.SuperNumberShowType). </summary>
public enum SuperNumberShowType
{
    English,
}
