namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// UpdateCommonsクラス
    /// 
    /// 外部通信を行うアップデータ用
    /// </summary>
    internal abstract class UpdateCommons
    {
        /// <summary>
        /// 外部URL情報
        /// </summary>
        public static readonly string URL_CHECKER
            = "http://www.vendor-site.example/DL/TBP_Update/check.php";
        /// <summary>
        /// Used by the updater together with the check and dump addresses.
        /// </summary>
        public static readonly string URL_DOWNLOAD
            = "http://www.vendor-site.example/DL/TBP_Update/down.php";
        public static readonly string URL_DUMP
            = "http://www.vendor-site.example/DL/TBP_Update/dump.php";

        /// <summary>
        /// エラー発生時にログ出力するテキスト名
        /// </summary>
        public static readonly string UPDATE_LOG = "update.log";

        /// <summary>
        /// ネットワーク状態の確認を行う際の接続先URLを指定
        /// </summary>
        public static readonly string URL_CONNECT = "http://www.vendor-site.example/";
    }
}
