using System;
using System.IO;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// アップデートのチェック
    /// </summary>
    partial class UpdateCommons
    {
        /// <summary>
        /// アップデートログファイル名
        /// </summary>
        public const string UPDATE_LOG = nameof(UPDATE_LOG);

        /// <summary>
        /// アップデートチェック用URL
        /// </summary>
        public const string URL_CONNECT = "http://update.example/dl/update/";
        /// <summary>
        /// バージョン取得用URL
        /// </summary>
        public const string URL_CHECKER = URL_CONNECT + "tbp_checker.php";
        /// <summary>
        /// 最新ファイルダウンロード用URL
        /// </summary>
        public const string URL_DOWNLOAD = URL_CONNECT + "files/tbpplayer.exe";
    }

    /// <summary>
    /// アップデートチェック終了時に渡す情報
    /// </summary>
    public class CheckArgs : EventArgs
    {
        /// <summary>
        /// アップデートチェック結果
        /// </summary>
        public bool Result { get; private set; }
        /// <summary>
        /// プログレス情報
        /// </summary>
        public Progress Progress { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="res">チェック結果</param>
        /// <param name="prog">プログレス情報</param>
        public CheckArgs(bool res, Progress prog)
        {
            Result = res;
            Progress = prog;
        }
    }

    /// <summary>
    /// アップデートダウンロード中に渡す情報
    /// </summary>
    public class DownloadingArgs : EventArgs
    {
        /// <summary>
        /// 進捗度
        /// </summary>
        public int Percentage { get; private set; }
        /// <summary>
        /// 受信バイト数
        /// </summary>
        public long ReceiveByte { get; private set; }
        /// <summary>
        /// 全受信バイト数
        /// </summary>
        public long TotalByte { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="percent">進捗度</param>
        /// <param name="receive">受信バイト数</param>
        /// <param name="total">全受信バイト数</param>
        public DownloadingArgs(int percent, long receive, long total)
        {
            Percentage = percent;
            ReceiveByte = receive;
            TotalByte = total;
        }
    }

    /// <summary>
    /// アップデートダウンロード完了時に渡す情報
    /// </summary>
    public class DownloadedArgs : EventArgs
    {
        /// <summary>
        /// 結果
        /// </summary>
        public bool Result { get; private set; }
        /// <summary>
        /// 保存先
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="res">結果</param>
        /// <param name="path">保存先</param>
        public DownloadedArgs(bool res, string path = "")
        {
            Result = res;
            Path = path;
        }
    }
}
