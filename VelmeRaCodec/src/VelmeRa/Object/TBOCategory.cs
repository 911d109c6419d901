namespace VelmeRa.Object {
    /// <summary>
    /// Members take values by position, with None last as "any or none".
    /// </summary>
    public enum TBOCategory {
        /// <summary>
        /// 共通オブジェクト
        /// </summary>
        Common,
        /// <summary>
        /// 授業内
        /// </summary>
        Local,
        /// <summary>
        /// 授業外
        /// </summary>
        Global,
        /// <summary>
        /// メディア
        /// </summary>
        Media,
        /// <summary>
        /// パッケージ
        /// </summary>
        Package,

        /// <summary>
        /// Any member added before None changes its value.
        /// </summary>
        None,
    }
}
