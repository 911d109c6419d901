using System;

namespace VelmeRa {
    /// <summary>
    /// ブロック形態の値を規定
    /// </summary>
    [Flags]
    public enum BlockCategory : byte {
        /// <summary>
        /// Bit 3 is unused. Common is zero, so HasFlag(Common) is always true. None sets every bit,
        /// so it also matches every flag.
        /// </summary>
        Common = 0,

        /// <summary>
        /// 段落
        /// </summary>
        Pause = 1 << 0,

        /// <summary>
        /// 章
        /// </summary>
        Chapter = 1 << 1,

        /// <summary>
        /// Link
        /// </summary>
        Link = 1 << 2,

        /// <summary>
        /// 問題
        /// </summary>
        Test = 1 << 4,

        /// <summary>
        /// 選択肢
        /// </summary>
        Answer = 1 << 5,

        /// <summary>
        /// 全体
        /// </summary>
        None = 255,
    }
}
