namespace VelmeRaCodec.VelmeRa.Contents.Data;

using System;

/// <summary>
/// Magic evaluates to 0, so HasFlag(Magic) is always true; compare values with ==.
/// </summary>
[Flags]
public enum PC_TYPE : byte
{
    /// <summary>
    /// マジックスクリーン
    /// </summary>
    Magic = 1 << 0 & 0,

    /// <summary>
    /// チョーク
    /// </summary>
    Chalk = 1 << 0,

    /// <summary>
    /// 矢印
    /// </summary>
    Arrow = 1 << 1,
}
