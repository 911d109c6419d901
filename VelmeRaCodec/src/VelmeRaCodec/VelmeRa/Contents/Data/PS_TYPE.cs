namespace VelmeRaCodec.VelmeRa.Contents.Data;

using System;

/// <summary>
/// Float includes Press's bit, so HasFlag(Press) is true for both; compare with ==.
/// </summary>
[Flags]
public enum PS_TYPE : byte
{
    /// <summary>
    /// フローティングタッチ
    /// </summary>
    Float = 1 << 0 | 1 << 1,

    /// <summary>
    /// プレスドタッチ
    /// </summary>
    Press = 1 << 0,
}
