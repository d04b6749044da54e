/*
 * Holds dodge weights for one triggering condition across three group sizes, indexed by Alone,
 * Small and Large. The constructor sets a default Range for the Closing and TooClose conditions
 * and makes count zeroed rows of three weights. SetWeights fills one row per dodge and adds it
 * into Totals. GetChanceIndex maps a count onto the three columns.
 */
using System.Collections.Generic;

public class ShipDodgeChances
{
    public const int Alone = 0;
    public const int Small = 1;
    public const int Large = 2;
    public enum ConditionEnum : byte {
        Facing, FacingNoShields,
        Closing, ClosingNoShields,
        TooClose, TooCloseNoShields,
        Firing, FiringNoShields,
        Targeting, TargetingNoShields,
        Covering, CoveringNoShields,
        Tag, TagNoShields
    };

    public ConditionEnum Condition;
    public List<int[]> Weights;
    public int[] Chances = new int[3];
    public int[] Totals = new int[3];
    public string Tag;
    public float Range; // For the Closing and TooClose criteria

    public ShipDodgeChances(ConditionEnum c, int[] chances, int count)
    {
        Condition = c;
        // This replaces the three-element initialiser with the caller's array, which is kept by
        // reference.
        Chances = chances;

        switch (c)
        {
            case ConditionEnum.TooClose:
            case ConditionEnum.TooCloseNoShields:
                // Closing gets 20 and TooClose gets 7; every other condition leaves Range at 0.
                Range = 7f;
                break;
            case ConditionEnum.Closing:
            case ConditionEnum.ClosingNoShields:
                Range = 20f;
                break;
        }

        for (int i = 0; i < 3; ++i)
            Totals[i] = 0;

        Weights = new List<int[]>(count);
        for (int i = 0; i < count; ++i)
        {
            int[] w = new int[3];
            for (int j = 0; j < 3; ++j)
                w[j] = 0;
            Weights.Add(w);
        }
    }
    /// <summary>
    /// Arrays other than length three are ignored, and dodge must be below the constructor's count.
    /// Totals only accumulate here, so they sum every row set so far.
    /// </summary>
    public void SetWeights(int dodge, int[] chances)
    {
        if (chances == null || chances.Length != 3)
            return;

        for (int i = 0; i < 3; ++i)
        {
            Weights[dodge][i] = chances[i];
            Totals[i] += chances[i];
        }
    }

    /// <summary>
    /// 0 or 1 maps to Alone, 2 or 3 maps to Small and 4 or more maps to Large; a count of 3 gives
    /// 1.
    /// </summary>
    public static int GetChanceIndex(int count)
    {
        return (count > 3 ? 2 : (count > 1 ? 1 : 0));
    }
}
