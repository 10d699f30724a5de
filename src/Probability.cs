using UnityEngine;

/// <summary>
/// 確率判定
/// </summary>
public static class Probability
{
    /// <summary>
    /// True with the given chance in percent: 0 or less never, 100 or more always.
    /// </summary>
    public static bool DetectFromPercent(float percent)
    {
        return Random.Range(0f, 100f) < percent;
    }
}
