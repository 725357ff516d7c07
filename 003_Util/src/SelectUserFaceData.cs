using UnityEngine;

/// <summary>
/// 顔データ
/// </summary>
public struct SelectUserFaceData
{
    /// <summary>
    /// ID
    /// </summary>
    public short Id;

    /// <summary>
    /// 立ち絵
    /// </summary>
    public Sprite Face;

    /// <summary>
    /// Pairs an id with its portrait sprite and stores both without checking.
    /// </summary>
    public SelectUserFaceData(short id, Sprite face)
    {
        Id = id;
        Face = face;
    }
}
