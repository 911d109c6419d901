namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// UpdateCommonsクラス
    /// 
    /// 外部通信を行うアップデータ用
    /// </summary>
    internal abstract partial class UpdateCommons
    {
        /// <summary>
        /// Used by the updater together with the check and download addresses.
        /// </summary>
        public static readonly string URL_DUMP
            = "http://www.vendor-site.example/DL/TBP_Update/dump.php";
    }
}
