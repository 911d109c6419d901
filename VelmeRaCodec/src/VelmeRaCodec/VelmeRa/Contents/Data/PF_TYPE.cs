namespace VelmeRaCodec.VelmeRa.Contents.Data;

using System;

/// <summary>
/// Values are whole codes that share bits. Straight contains Marker and Highlight, and RectErase
/// contains every bit. Compare with ==, not HasFlag. Free is 0.
/// </summary>
[Flags]
public enum PF_TYPE : byte
{
    /// <summary>
    /// フリーペン
    /// </summary>
    Free = 1 << 0 & 0,

    /// <summary>
    /// マーカーペン
    /// </summary>
    Marker = 1 << 0,

    /// <summary>
    /// ストレートペン
    /// </summary>
    Straight = 1 << 0 | 1 << 1,

    /// <summary>
    /// 蛍光ペン
    /// </summary>
    Highlight = 1 << 1,

    /// <summary>
    /// のこぎりペン
    /// </summary>
    Dotted = 1 << 0 | 1 << 2,

    /// <summary>
    /// ２重線
    /// </summary>
    Double = 1 << 2,

    /// <summary>
    /// 波線
    /// </summary>
    Wavy = 1 << 1 | 1 << 2,

    /// <summary>
    ///　四角線
    /// </summary>
    Rect = 1 << 4 | 1 << 0,

    /// <summary>
    /// 丸線
    /// </summary>
    Circle = 1 << 4 | 1 << 1,

    /// <summary>
    /// 四角(塗有)
    /// </summary>
    RectFill = 1 << 5 | 1 << 0,

    /// <summary>
    /// 丸(塗有)
    /// </summary>
    CircleFill = 1 << 5 | 1 << 1,

    /// <summary>
    /// とても小さな消し
    /// </summary>
    ExsmallEraser = 1 << 0 | 1 << 1 | 1 << 3 | 1 << 4 | 1 << 5 | 1 << 6 | 1 << 7,

    /// <summary>
    /// 消し
    /// </summary>
    Eraser = 1 << 1 | 1 << 2 | 1 << 3 | 1 << 4 | 1 << 5 | 1 << 6 | 1 << 7,
    /// <summary>
    /// 四角削除
    /// </summary>
    RectErase = 1 << 0 | 1 << 1 | 1 << 2 | 1 << 3 | 1 << 4 | 1 << 5 | 1 << 6 | 1 << 7,

    /// <summary>
    /// 全体
    /// </summary>
    EraseAll = 1 << 3 | 1 << 4 | 1 << 5 | 1 << 6 | 1 << 7,
}
