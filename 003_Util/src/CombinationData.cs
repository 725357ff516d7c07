/*
 * Describes one combination read from a CSV row and decides whether it triggers. The constructor
 * maps columns by enum index and fills defaults for blank cells. TurnText and DataText format the
 * turn window and stat effects for display. Both IsInvocation overloads count matching allies in
 * TargetMembers the same way, and the battle one adds turn, boss and probability checks.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// コンビネイション
/// </summary>
public class CombinationData
{


    #region 定数
    /// <summary>
    /// 閃き条件データ
    /// </summary>
    public const string CombinationMemberPath = "CSV/CombinationMemberData";

    /// <summary>
    /// 条件
    /// </summary>
    public enum CombinationColumn
    {
        /// <summary>
        /// Member order must match the CSV column order, because the constructor casts each member
        /// to a column index.
        /// </summary>
        CombinationId,
        Name,
        InvocationMemberCount,
        IsAllMember,
        IsBoss,
        StartTurn,
        EndTurn,
        Probability,
        Conceive,
        STR,
        DEX,
        AGI,
        VIT,
        WIL,
        LUC,
        Comment,
    }

    /// <summary>
    /// 閃き
    /// </summary>
    public enum CombinationMamberColumn
    {
        /// <summary>
        /// Column indices for rows of the file at CombinationMemberPath: a combination id and one
        /// ally id.
        /// </summary>
        CombinationId,
        AllyId,
    }

    /// <summary>
    /// コンビネイションを発動する条件
    /// </summary>
    public enum ConditionType
    {
        IsAllMember,
        IsBoss,
    }
    #endregion



    #region プロパティ
    /// <summary>
    /// ターン 解析用の文字列
    /// </summary>
    public string TurnText
    {
        // An EndTurn of short.MaxValue means no upper limit and prints nothing, e.g. 3 to MaxValue
        // gives "3～" while 3 to 5 gives "3～5".
        get => string.Format("{0}～{1}",
                                StartTurn,
                                EndTurn == short.MaxValue ? "" : EndTurn.ToString());
    }

    /// <summary>
    /// 条件文
    /// </summary>
    public string DataText
    {
        get
        {
            return string.Join(" ", CombinationDescription);
        }
    }
    
    /// <summary>
    /// 条件一覧
    /// </summary>
    IEnumerable<string> CombinationDescription
    {
        get
        {
            // Zero values are omitted, and negative stats are printed as positive numbers in the
            // down style, e.g. STR -10 prints 10% as a decrease. Conceive appears only when
            // positive.
            if (0 < Conceive)
                yield return ConstValue.StatusUp(string.Format("▲閃きやすさ({0}%)", Conceive));

            if (0 < STR)
                yield return ConstValue.StatusUp(string.Format("▲ちから({0}%)", STR));
            else if (STR < 0)
                yield return ConstValue.StatusDown(string.Format("▼ちから({0}%)", -STR));

            if (0 < DEX)
                yield return ConstValue.StatusUp(string.Format("▲器用さ({0}%)", DEX));
            else if (DEX < 0)
                yield return ConstValue.StatusDown(string.Format("▼器用さ({0}%)", -DEX));

            if (0 < AGI)
                yield return ConstValue.StatusUp(string.Format("▲素早さ({0}%)", AGI));
            else if (AGI < 0)
                yield return ConstValue.StatusDown(string.Format("▼素早さ({0}%)", -AGI));

            if (0 < VIT)
                yield return ConstValue.StatusUp(string.Format("▲体力({0}%)", VIT));
            else if (VIT < 0)
                yield return ConstValue.StatusDown(string.Format("▼体力({0}%)", -VIT));

            if (0 < WIL)
                yield return ConstValue.StatusUp(string.Format("▲精神力({0}%)", WIL));
            else if (WIL < 0)
                yield return ConstValue.StatusDown(string.Format("▼精神力({0}%)", -WIL));

            if (0 < LUC)
                yield return ConstValue.StatusUp(string.Format("▲うん({0}%)", LUC));
            else if (LUC < 0)
                yield return ConstValue.StatusDown(string.Format("▼うん({0}%)", -LUC));
        }
    }
    #endregion


    #region フィールド
    public readonly short CombinationId;
    public readonly string Name;
    public readonly byte InvocationMemberCount;
    public readonly List<ConditionType> Conditions;
    public readonly short StartTurn;
    public readonly short EndTurn;
    public readonly float Probability;
    public readonly short Conceive;
    public readonly short STR;
    public readonly short DEX;
    public readonly short AGI;
    public readonly short VIT;
    public readonly short WIL;
    public readonly short LUC;
    public readonly string Comment;
    #endregion

    public readonly List<short> TargetMembers;


    /// <summary>
    /// CSVから取り込むコンストラクタ
    /// </summary>
    /// <param name="row"></param>
    public CombinationData(List<string> row)
    {
        CombinationId = short.Parse(row[(int)CombinationColumn.CombinationId]);
        Name = row[(int)CombinationColumn.Name];
        // A blank member count stays 0, which switches IsInvocation to its distinct-member rule.
        if (!string.IsNullOrEmpty(row[(int)CombinationColumn.InvocationMemberCount]))
            InvocationMemberCount = byte.Parse(row[(int)CombinationColumn.InvocationMemberCount]);
        Conditions = new List<ConditionType>();
        // Any non-blank text in a flag column, including "0", adds the condition.
        if (!string.IsNullOrEmpty(row[(int)CombinationColumn.IsAllMember]))
            Conditions.Add(ConditionType.IsAllMember);
        if (!string.IsNullOrEmpty(row[(int)CombinationColumn.IsBoss]))
            Conditions.Add(ConditionType.IsBoss);
        // Blank turn cells default to 1 and short.MaxValue, giving an open-ended window from the
        // first turn.
        StartTurn = string.IsNullOrEmpty(row[(int)CombinationColumn.StartTurn]) ? (short)1 : short.Parse(row[(int)CombinationColumn.StartTurn]);
        EndTurn = string.IsNullOrEmpty(row[(int)CombinationColumn.EndTurn]) ? short.MaxValue : short.Parse(row[(int)CombinationColumn.EndTurn]);
        // Invariant culture makes a value like 0.25 parse the same under any locale. The stat
        // columns below have no default and throw FormatException when blank.
        Probability = float.Parse(row[(int)CombinationColumn.Probability], System.Globalization.CultureInfo.InvariantCulture);
        Conceive = short.Parse(row[(int)CombinationColumn.Conceive]);
        STR = short.Parse(row[(int)CombinationColumn.STR]);
        DEX = short.Parse(row[(int)CombinationColumn.DEX]);
        AGI = short.Parse(row[(int)CombinationColumn.AGI]);
        VIT = short.Parse(row[(int)CombinationColumn.VIT]);
        WIL = short.Parse(row[(int)CombinationColumn.WIL]);
        LUC = short.Parse(row[(int)CombinationColumn.LUC]);
        Comment = row[(int)CombinationColumn.Comment];
        // Starts empty, and both IsInvocation overloads count only allies whose id is listed here.
        TargetMembers = new List<short>();
    }


    /// <summary>
    /// ゲーム開始前の閃きチェック
    /// </summary>
    /// <param name="partys">編成一覧</param>
    /// <returns>true：発動</returns>
    public bool IsInvocation(AllyData[] partys)
    {
        // Null party slots are skipped. With a fixed member count, every matching slot counts,
        // duplicates included. With count 0, each ally id counts once.
        var invocMember = new List<short>();
        foreach (var data in partys)
        {
            if (data != null)
            {
                if (TargetMembers.Contains(data.AllyId))
                {
                    // 発動メンバ数が指定されている または 未追加
                    if (0 < InvocationMemberCount || !invocMember.Contains(data.AllyId))
                        invocMember.Add(data.AllyId);
                }
            }
        }


        // 発動条件から最低編成メンバーが何人かチェック
        if (invocMember.Count < InvocationMemberCount ||
            (InvocationMemberCount == 0 && (Conditions.Contains(CombinationData.ConditionType.IsAllMember) ? invocMember.Count < TargetMembers.Count : invocMember.Count < 2)))
            // メンバーが不足している
            return false;

        // Reached only when the member check passes. With a fixed count, fewer matches fail. With
        // count 0, IsAllMember needs every listed member; otherwise two distinct members suffice.
        // For example, targets {1,2,3} with party {1,2} pass without IsAllMember but fail with it.
        return true;
    }


    /// <summary>
    /// バトル中の閃きチェック
    /// </summary>
    /// <param name="turn"></param>
    /// <param name="isBoss"></param>
    /// <param name="allys"></param>
    /// <returns>true：発動</returns>
    public bool IsInvocation(short turn, bool isBoss, Ally[] allys)
    {
        // ターンの条件チェック
        if (turn < StartTurn || EndTurn < turn)
            return false;
        else if (Conditions.Contains(CombinationData.ConditionType.IsBoss) && !isBoss)
            // ボス線限定
            return false;


        // Reached only when turn lies within the inclusive StartTurn to EndTurn window and, for
        // boss-only combinations, isBoss is true. After the member check, a Random.Range(0, 1f)
        // roll, which includes both ends, fires when it is at most Probability, so 0.3 fires about
        // 30% of the time.
        var invocMember = new List<short>();
        // Uses the same counting as the party check, but dead allies are left out and every array
        // element must be non-null.
        foreach (var chara in allys)
        {
            if (!chara.IsDead)
            {
                if (TargetMembers.Contains(chara._AllyData.AllyId))
                {
                    if (0 < InvocationMemberCount || !invocMember.Contains(chara._AllyData.AllyId))
                        invocMember.Add(chara._AllyData.AllyId);
                }
            }
        }


        // 発動条件から最低編成メンバーが何人かチェック
        if (invocMember.Count < InvocationMemberCount ||
            (InvocationMemberCount == 0 && (Conditions.Contains(CombinationData.ConditionType.IsAllMember) ? invocMember.Count < TargetMembers.Count : invocMember.Count < 2)))
            // メンバーが不足している
            return false;


        // 閃いた確率
        return UnityEngine.Random.Range(0, 1f) <= Probability;
    }



    /// <summary>
    /// 技閃き
    /// </summary>
    public static string CombinationPath = "CSV/CombinationData";
}
