using System.Collections.Generic;

/// <summary>
/// One threshold and probability pair; the same shape serves the growth, growth mastery and
/// conceive tables.
/// </summary>
public struct ProbabilityData
{
    /// <summary>成長データのCSVパス</summary>
    public const string GrowthDataPath = "CSV/GrowthData";

    /// <summary>成長特性データのCSVパス</summary>
    public const string GrowthMasteryDataPath = "CSV/GrowthMasteryData";

    /// <summary>
    /// ソウルコンシーブ発動確率データのCSVパス
    /// </summary>
    public const string ConceiveProbabilityPath = "CSV/ConceiveProbability";

    public enum ProbabilityColumn
    {
        Threshold,
        Probability,
    }

    /// <summary>
    /// Both columns are parsed with float.Parse in the invariant culture, so the decimal
    /// separator is a period whatever the device's culture.
    /// </summary>
    public ProbabilityData(List<string> row)
    {
        Threshold = float.Parse(row[(int)ProbabilityColumn.Threshold], System.Globalization.CultureInfo.InvariantCulture);
        Probability = float.Parse(row[(int)ProbabilityColumn.Probability], System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 有効閾値
    /// <para>0.0f～1.0f</para>
    /// </summary>
    public readonly float Threshold;

    /// <summary>
    /// 確率
    /// </summary>
    public readonly float Probability;
}
