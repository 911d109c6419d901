namespace VelmeRaCodec.VelmeRa.Contents.Data;

using System;

/// <summary>
/// These are codes, not free flags: VC_STOP is PLAY|PAUSE and IC_ENMOVE is STMOVE|MOVEING, SC_BOTH is LEFT|TOP. Compare
/// with ==, since HasFlag(VC_PLAY) is also true for VC_STOP.
/// </summary>
[Flags]
public enum BCE_TYPE : byte
{
    /// <summary>
    /// 不明
    /// </summary>
    BC_NONE = 0,

    /// <summary>
    /// 動画再生
    /// </summary>
    VC_PLAY = 1 << 0,

    /// <summary>
    /// 動画一時停止
    /// </summary>
    VC_PAUSE = 1 << 1,

    /// <summary>
    /// 動画停止
    /// </summary>
    VC_STOP = 1 << 0 | 1 << 1,

    /// <summary>
    /// 動画シーク
    /// </summary>
    VC_SEEK = 1 << 2,

    /// <summary>
    /// 画像転送開始
    /// </summary>
    IC_STMOVE = 1 << 4,

    /// <summary>
    /// 画像転送中
    /// </summary>
    IC_MOVEING = 1 << 5,

    /// <summary>
    /// 画像転送終了
    /// </summary>
    IC_ENMOVE = 1 << 4 | 1 << 5,

    /// <summary>
    /// 横スクロール
    /// </summary>
    SC_LEFT = 1 << 6,

    /// <summary>
    /// 縦スクロール
    /// </summary>
    SC_TOP = 1 << 7,

    /// <summary>
    /// 縦横スクロール
    /// </summary>
    SC_BOTH = 1 << 6 | 1 << 7,
}
