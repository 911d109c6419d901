/*
 * Checks a web server for a newer program version and downloads the update installer to the temp
 * folder. Both check paths first probe connectivity with a short request, then compare the local
 * executable's file version with a version string from the server. The instance check runs on a
 * pool thread and reports through Checked on the UI thread, using the scheduler captured in the
 * constructor, so the object must be created on a thread with a synchronization context. Download
 * reports progress and completion through events and logs the saved path so DeleteUpdateLog can
 * remove it later.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// アップデート対象情報
    /// </summary>
    internal class PlayerUpdate : UpdateCommons
    {
        /// <summary>
        /// UIスレッドのタスクスケジューラー
        /// </summary>
        private TaskScheduler uiScheduler;
        /// <summary>
        /// アップデートファイルの一時フォルダ保存パス
        /// </summary>
        private string tempPath;

        /// <summary>
        /// アップデートチェックプログレス
        /// </summary>
        public Progress UpdateProgress { get; private set; }

        /// <summary>
        /// アップデートチェック終了時に呼び出されるイベント
        /// </summary>
        public event EventHandler<CheckArgs> Checked;
        /// <summary>
        /// アップデートダウンロード開始時に呼び出されるイベント
        /// </summary>
        public event EventHandler<DownloadingArgs> Downloading;
        /// <summary>
        /// アップデートダウンロード完了時に呼び出されるイベント
        /// </summary>
        public event EventHandler<DownloadedArgs> Downloaded;

        /// <summary>
        /// アップデートチェックに完了した場合に呼び出し
        /// </summary>
        /// <param name="e">アップデートチェック情報</param>
        protected virtual void OnChecked(CheckArgs e)
        {
            // With no subscribers, nothing happens; being protected virtual, these raisers let
            // subclasses intercept each event.
            Checked?.Invoke(this, e);
        }
        /// <summary>
        /// アップデートダウンロード中に呼び出し
        /// </summary>
        /// <param name="e">アップデートダウンロード情報</param>
        protected virtual void OnDownloading(DownloadingArgs e)
        {
            Downloading?.Invoke(this, e);
        }
        /// <summary>
        /// アップデートダウンロードに完了した場合に呼び出し
        /// </summary>
        /// <param name="e">アップデートダウンロード情報</param>
        protected virtual void OnDownloaded(DownloadedArgs e)
        {
            Downloaded?.Invoke(this, e);
        }

        /// <summary>
        /// アップデートクラスのコンストラクタ
        /// </summary>
        public PlayerUpdate()
        {
            //UIスレッドのタスクスケジューラーを取得
            uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            //アップデートファイルの一時フォルダ保存パスを初期化
            tempPath = string.Empty;
            //アップデートチェックプログレスを初期化
            UpdateProgress = Progress.None;
        }

        /// <summary>
        /// アップデート用の操作をしたログを削除
        /// </summary>
        public static void DeleteUpdateLog()
        {
            //アップデートログを読む
            var logs = SettingManager.GetAppRoming(UpdateCommons.UPDATE_LOG);
            // With no log entry there is nothing to delete, and the setting is left untouched.
            if (logs == null) { return; }
            // Each delete is tried separately and its errors are ignored, so one locked file does
            // not stop the rest. The log entry is removed even if some files remain.
            foreach (var log in logs)
            {
                //各種ファイルを削除を試みる
                try { File.Delete(log); }
                catch (Exception) { }
            }
            //アプリケーション情報から削除
            SettingManager.DeleteAppRoming(UpdateCommons.UPDATE_LOG);
        }

        /// <summary>
        /// ネットワーク接続されているか調べる
        /// </summary>
        /// <returns></returns>
        public static bool IsNetworkConnecting()
        {
            // Any failure, including a timeout, name resolution error or HTTP error status, counts
            // as offline.
            try
            {
                //アップデートチェック先に5000ミリ秒以内に接続する
                ServicePointManager.Expect100Continue = false;
                // Expect100Continue, set just above, is process-wide and affects every later
                // request.
                using (var wc = new ExWebClient())
                {
                    wc.Timeout = 5000;
                    // Only opening the response matters; the stream is closed at once without
                    // being read.
                    using (wc.OpenRead(UpdateCommons.URL_CONNECT)) { return true; }
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// メッセージボックスを使用しないアップデートチェック
        /// </summary>
        /// <returns></returns>
        public static bool UpdateCheck()
        {
            // Runs synchronously on the caller's thread, so the probe and the version request
            // together can block it for several seconds.
            if (!IsNetworkConnecting()) { return false; }
            //Webサーバーからアップデート情報を取得
            string latestVersion = string.Empty;
            try
            {
                //アップデートチェック先に5000ミリ秒以内に接続する
                ServicePointManager.Expect100Continue = false;
                using (var wc = new ExWebClient())
                {
                    wc.Timeout = 5000;
                    byte[] resByte = wc.UploadValues(UpdateCommons.URL_CHECKER, new NameValueCollection());
                    // Trailing whitespace is trimmed, so a body of 1.2.4 followed by a line break
                    // parses as 1.2.4.
                    latestVersion = Encoding.UTF8.GetString(resByte).TrimEnd();
                }
            }
            //エラー時はアップデート無し扱いにする
            catch (Exception) { return false; }
            //バージョン情報取得
            Version localVersion = new Version(FileVersionInfo.
                GetVersionInfo(Path.Combine(App.ExePath, App.ExeFile)).FileVersion);
            if (!Version.TryParse(latestVersion, out Version remoteVersion)) { return false; }
            //サーバー情報の方が大きければアップデート有り
            return localVersion < remoteVersion;
        }

        /// <summary>
        /// アップデートチェック
        /// </summary>
        public void UpdateCheckTask()
        {
            //新しいスレッド（メインスレッド以外）でアップデートチェックを開始
            Task.Run(() =>
            {
                //ネットワークに接続されていない場合はやめる
                if (!IsNetworkConnecting())
                {
                    // Progress records why the check ended: Connecting when offline, Request when
                    // the reply fails or cannot be parsed, and Complete otherwise. It is written
                    // here on the pool thread and read by the continuation.
                    UpdateProgress = Progress.Connecting;
                    return false;
                }
                //Webサーバーからアップデート情報を取得
                string latestVersion = string.Empty;
                try
                {
                    //アップデートチェック先に10秒以内に接続する
                    ServicePointManager.Expect100Continue = false;
                    using (var wc = new ExWebClient())
                    {
                        // This request allows 10000 ms, twice the synchronous check's limit.
                        wc.Timeout = 10000;
                        byte[] resByte = wc.UploadValues(UpdateCommons.URL_CHECKER, new NameValueCollection());
                        latestVersion = Encoding.UTF8.GetString(resByte).TrimEnd();
                    }
                }
                //エラー時はアップデート無し扱いにする
                catch (Exception ex)
                {
                    // The exception is only written to the console; the Checked event still fires
                    // with a false result.
                    Console.WriteLine(ex);
                    UpdateProgress = Progress.Request;
                    return false;
                }
                // Complete is set as soon as a reply arrives, before parsing, and a parse failure
                // below overwrites it with Request.
                UpdateProgress = Progress.Complete;
                //バージョン情報取得
                Version localVersion = new Version(FileVersionInfo.
                    GetVersionInfo(Path.Combine(App.ExePath, App.ExeFile)).FileVersion);
                if (!Version.TryParse(latestVersion, out Version remoteVersion))
                {
                    UpdateProgress = Progress.Request;
                    return false;
                }
                //サーバー情報の方が大きければアップデート有り
                return localVersion < remoteVersion;
            })
            //アップデートチェック終了時にメインスレッドに情報を渡す
            .ContinueWith(chk => { OnChecked(new CheckArgs(chk.Result, UpdateProgress)); }, uiScheduler);
        }

        /// <summary>
        /// ダウンロード
        /// </summary>
        public void Download()
        {
            //ネットワークに接続されていない場合はやめる
            if(!IsNetworkConnecting()){ OnDownloaded(new DownloadedArgs(false)); return; }
            //Webサーバーからアップデート先に接続
            try
            {
                // Expect100Continue is cleared process-wide before the request, as in the checks.
                ServicePointManager.Expect100Continue = false;
                // A new client is created for each download. Its events are raised through the
                // synchronization context that is current when DownloadFileAsync is called, so
                // calling Download on the UI thread delivers them there.
                ExWebClient wc = new ExWebClient();
                wc.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                wc.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                // The file gets a random name with an .exe extension in the temp folder. The path
                // is kept in a field because the completion handler needs it, so a second Download
                // before the first completes replaces it.
                tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");
                // Returns at once; the outcome arrives through DownloadFileCompleted, and only
                // setup errors reach the catch below.
                wc.DownloadFileAsync(new Uri(UpdateCommons.URL_DOWNLOAD), tempPath);
            }
            //エラー時は処理を終了
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Setup failures report a failed download synchronously, before any progress
                // event.
                OnDownloaded(new DownloadedArgs(false));
                return;
            }
        }

        /// <summary>
        /// アップデートファイルダウンロード中
        /// </summary>
        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            //情報を渡してメインスレッドにイベント発行
            OnDownloading(new DownloadingArgs(
                e.ProgressPercentage, e.BytesReceived, e.TotalBytesToReceive));
        }

        /// <summary>
        /// アップデートファイルダウンロード完了
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            //ダウンロード完了後にファイル操作が必要な場合、アプリケーション情報に保存する
            SettingManager.PutAppRoming(UpdateCommons.UPDATE_LOG, new[] { tempPath });
            // The path is logged before the outcome is checked, so even a cancelled or failed
            // partial file is listed for DeleteUpdateLog. Cancellation or any error reports false
            // with no path.
            if (e.Cancelled || e.Error != null) { OnDownloaded(new DownloadedArgs(false)); return; }
            // On success the listeners receive the saved installer path.
            OnDownloaded(new DownloadedArgs(true, tempPath));
        }
    }
}
