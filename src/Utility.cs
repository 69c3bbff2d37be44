using System.Collections.Generic;
using QFramework;
using UnityEngine;

/// <summary> General helpers: chance rolls, random picks and number formatting. </summary>
public class Utility : IUtility
{
    /// <summary> True with a chance of rate out of the range [min, max), e.g. rate 25 of 0..100 is 25%. </summary>
    public bool IsSuccessTrigger(int rate, int min = 0, int max = 100)
    {
        return Random.Range(min, max) < rate;
    }

    /// <summary> Up to amount distinct elements picked at random. </summary>
    public T[] GetMultiplyRandomFromArray<T>(int amount, List<T> source)
    {
        var pool = new List<T>(source);
        ShuffleList(pool);
        return pool.GetRange(0, Mathf.Clamp(amount, 0, pool.Count)).ToArray();
    }

    /// <summary>
    /// Picks an element whose index is not yet in usedIndexes and records the index; 1 on success, 0 when all are used.
    /// </summary>
    public int GetRandomTFromArray<T>(List<T> source, List<int> usedIndexes, out T value)
    {
        value = default;
        var free = new List<int>();
        for (int i = 0; i < source.Count; i++)
        {
            if (!usedIndexes.Contains(i)) free.Add(i);
        }
        if (free.Count == 0) return 0;
        int index = free[Random.Range(0, free.Count)];
        usedIndexes.Add(index);
        value = source[index];
        return 1;
    }

    public void ShuffleList<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    /// <summary> English style: 1234 stays, 12345 is 12.3K, then M, B, T, and e-notation beyond. </summary>
    public string GetSuperNumberString(SuperNumber number, SuperNumberShowType showType)
    {
        double value = number.ToDouble();
        double abs = System.Math.Abs(value);
        if (abs < 10000) return System.Math.Round(value).ToString("0");
        string[] units = { "K", "M", "B", "T" };
        for (int i = units.Length - 1; i >= 0; i--)
        {
            double scale = System.Math.Pow(1000, i + 1);
            if (abs >= scale) return abs >= scale * 1000 && i == units.Length - 1
                ? value.ToString("0.##e0")
                : (value / scale).ToString("0.#") + units[i];
        }
        return value.ToString("0");
    }
}
