namespace VelmeRa {
    /// <summary>
    /// None comes last as the "neither" value; members take values by position.
    /// </summary>
    public enum TBCategory {
        /// <summary>
        /// TBOファイル
        /// </summary>
        TBO,
        /// <summary>
        /// TBCファイル
        /// </summary>
        TBC,

        /// <summary>
        /// Any member added after TBC would change None's value.
        /// </summary>
        None
    }
}
