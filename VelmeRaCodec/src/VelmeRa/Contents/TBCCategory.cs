namespace VelmeRa.Contents {
    /// <summary>
    /// Contentの種類
    /// </summary>
    public enum TBCCategory {
        /// <summary>
        /// コンテンツ
        /// </summary>
        Content,
        /// <summary>
        /// テスト用コンテンツ
        /// </summary>
        Test,
        /// <summary>
        /// 動画ファイル
        /// </summary>
        Movie,
        /// <summary>
        /// テスト用の動画ファイル
        /// </summary>
        TestMovie,
        /// <summary>
        /// 全体
        /// </summary>
        None
    }
}
