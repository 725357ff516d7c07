/*
 * One line of a story scene, parsed from a CSV row in StoryColumn order. It holds the text, three
 * image paths and a frame type. Text substitutes the current save's user name for <UserName> on
 * each read. The constructor leaves the Sprite fields null.
 */
using System.Collections.Generic;
using UnityEngine;
using static ConstValue;
using static StoryData;

public class StoryData
{
    /// <summary>
    /// Member order gives the column index the constructor reads.
    /// </summary>
    public enum StoryColumn
    {
        StoryId,
        Index,

        /// <summary>表示する会話テキスト</summary>
        Text,

        LeftImage,
        CenterImage,
        RightImage,

        /// <summary>フレームタイプ</summary>
        FrameType,
    }

    /// <summary>演出データのCSVパス</summary>
    public const string CSVPath = "CSV/StoryData";

    #region データベースのカラム

    /// <summary>演出ID</summary>
    public readonly short StoryId;

    /// <summary>演出の番号</summary>
    public readonly byte Index;

    public readonly string BaseText;

    public readonly string LeftImagePath;
    public readonly string CenterImagePath;
    public readonly string RightImagePath;

    public Sprite LeftImage;
    public Sprite CenterImage;
    public Sprite RightImage;

    public FrameType _FrameType;

    /// <summary>名前が置き換わったテキスト</summary>
    public string Text => BaseText.Replace("<UserName>", SaveData.Instance.UserName);

    #endregion データベースのカラム

    /// <summary>
    /// StoryId, Index and FrameType are parsed without fallbacks, so an empty cell in any of them
    /// throws. An Index above 255 makes byte.Parse throw OverflowException.
    /// </summary>
    public StoryData(List<string> row)
    {
        StoryId = short.Parse(row[(int)StoryColumn.StoryId]);
        Index = byte.Parse(row[(int)StoryColumn.Index]);
        BaseText = row[(int)StoryColumn.Text];
        LeftImagePath = row[(int)StoryColumn.LeftImage];
        CenterImagePath = row[(int)StoryColumn.CenterImage];
        RightImagePath = row[(int)StoryColumn.RightImage];
        // The cast accepts any byte, including values outside the defined range of 1 to 4.
        _FrameType = (FrameType)byte.Parse(row[(int)StoryColumn.FrameType]);
    }

    /// <summary>
    /// フレームタイプ
    /// </summary>
    public enum FrameType : byte
    {
        /// <summary>
        /// 左側に表示
        /// </summary>
        Left = 1,

        /// <summary>
        /// フレームなしで表示
        /// </summary>
        None = 2,

        /// <summary>
        /// 右側に表示
        /// </summary>
        Right = 3,

        /// <summary>
        /// 両方に表示される
        /// </summary>
        Both = 4,
    }
}
