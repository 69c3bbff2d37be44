using System;
using System.Collections.Generic;
using QFramework;

/// <summary>
/// Cell maths on a square battle grid of width x width cells (4 for enemies, 3 for the player side),
/// index = row * width + column, row 0 in front. The returned cells exclude the centre cell.
/// </summary>
public class BattleUtils : IUtility
{
    /// <summary> Cells within radius rows and columns of the centre. </summary>
    public int[] GetExplodeIdxs(int width, int center, int radius)
    {
        int row = center / width, col = center % width;
        var result = new List<int>();
        for (int r = 0; r < width; r++)
        for (int c = 0; c < width; c++)
        {
            int idx = r * width + c;
            if (idx != center && Math.Abs(r - row) <= radius && Math.Abs(c - col) <= radius) result.Add(idx);
        }
        return result.ToArray();
    }

    /// <summary> The nearest count cells in the centre's row, nearer first (right before left at a tie). </summary>
    public int[] GetSweepIdxs(int width, int center, int count)
    {
        int row = center / width, col = center % width;
        var result = new List<int>();
        for (int d = 1; d < width && result.Count < count; d++)
        {
            if (col + d < width) result.Add(row * width + col + d);
            if (col - d >= 0 && result.Count < count) result.Add(row * width + col - d);
        }
        return result.ToArray();
    }

    /// <summary>
    /// A band splashWidth columns wide around the centre column (one to the left, the rest to the right),
    /// from the centre's row back through range rows.
    /// </summary>
    public int[] GetSplashIdxs(int width, int center, int splashWidth, int range, bool isEnemy)
    {
        int row = center / width, col = center % width;
        var result = new List<int>();
        for (int r = row; r < Math.Min(width, row + range); r++)
        for (int c = col - 1; c < col - 1 + splashWidth; c++)
        {
            int idx = r * width + c;
            if (c >= 0 && c < width && idx != center) result.Add(idx);
        }
        return result.ToArray();
    }
}
