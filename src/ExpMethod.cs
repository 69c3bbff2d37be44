/*
 * Three IExpFormula curves, for pets, players and the star map, each mapping a level to the
 * experience it requires.
 */
using UnityEngine;

[System.Serializable]
public class PetExpFormula : IExpFormula
{
    public int CalculateExpForLevel(int level)
    {
        // The cast truncates the power before multiplying, so level 2 gives 5 × 100 = 500.
        return (int)Mathf.Pow(level, 2.5f) * 100;
    }
}

[System.Serializable]
public class PlayerExpFormula : IExpFormula
{
    public int CalculateExpForLevel(int level)
    {
        int addedExp = 0;
        if (level >= 90)
        {
            addedExp = Mathf.CeilToInt(Mathf.Pow(level,4));
        }
        // Level 2 gives 565.7 + 5.66, rounded up to 572. From level 90, level^4 is added.
        return Mathf.Clamp(Mathf.CeilToInt(Mathf.Pow(level,2.5f) * 100 + 0.5f * Mathf.Pow(level, 3.5f)) + addedExp, 0, int.MaxValue);
    }
}

    [System.Serializable]
public class StarMapExpFormula : IExpFormula
{
    public int CalculateExpForLevel(int level)
    {
        return 1;
    }
}
