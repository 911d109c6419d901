namespace VelmeRa.Contents {
    /// <summary>
    /// Contentの種類
    /// </summary>
    public enum FileCategory {
        /// <summary>
        /// コンテンツ・ライブラリ
        /// </summary>
        Content,
        /// <summary>
        /// テストのライブラリ
        /// </summary>
        Test,
        /// <summary>
        /// 動画ライブラリ
        /// </summary>
        Movie,
        /// <summary>
        /// テスト用動画ライブラリ
        /// </summary>
        TestMovie,

        /// <summary>
        /// 全体
        /// </summary>
        None
    }
}
