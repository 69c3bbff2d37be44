using System;

/// <summary> Experience formula: the exp needed to go from level to level + 1. </summary>
public interface IExpFormula
{
    int CalculateExpForLevel(int level);
}

/// <summary> A level starting at 1 with experience toward the next level. </summary>
[Serializable]
public class Level
{
    public int CurLevel;
    public int CurExp;
    public IExpFormula ExpFormula;
    [NonSerialized]
    public Action OnLevelUp;

    public Level(IExpFormula expFormula) : this(1, 0, expFormula)
    {
    }

    public Level(int curLevel, int curExp, IExpFormula expFormula)
    {
        CurLevel = curLevel;
        CurExp = curExp;
        ExpFormula = expFormula;
    }

    public int GetRequiredExp() => ExpFormula.CalculateExpForLevel(CurLevel);

    /// <summary> Adds experience and levels up as often as it reaches the formula's need, calling OnLevelUp each time. </summary>
    public void AddExp(int exp)
    {
        if (exp <= 0) return;
        CurExp = (int)Math.Min(int.MaxValue, (long)CurExp + exp);
        while (CurExp >= GetRequiredExp())
        {
            CurExp -= GetRequiredExp();
            CurLevel++;
            OnLevelUp?.Invoke();
        }
    }
}
