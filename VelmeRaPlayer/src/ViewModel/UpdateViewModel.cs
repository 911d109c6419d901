/*
 * Drives the update dialog from PlayerUpdate events. The constructor subscribes to the check,
 * progress and completion events and starts a check unless a newer version is already known. A
 * check result picks the status text and enables retry after a connection or request failure.
 * Download progress fills in the percentage and byte counts scaled to B, KB or MB. A successful
 * download runs the installer silently and closes through CClose, which unsubscribes the handlers
 * before calling CloseAction.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;

using VelmeRaPlayer.Model;

namespace VelmeRaPlayer.ViewModel
{
    class UpdateViewModel : ViewModelBase
    {
        private string _progressState;
        private bool _indeterminate;
        private double _nowProgress;
        private double _maxProgress;
        private double _nowBytes;
        private double _maxBytes;
        private string _byteRate;
        private bool _isNewer;
        private bool _isRetry;

        private PlayerUpdate playerUpdate;

        /// <summary>
        /// Failure paths set this flag and the retry command clears it. The retry's 250 ms timer
        /// hides the retry button only if no failure set the flag again in between.
        /// </summary>
        private bool delayReverse;

        /// <summary>
        /// Divisor for the byte counts, chosen by GetByteRate as 1, 1024 or 1048576; it is reset to
        /// 1 after each download.
        /// </summary>
        private int rateweight;

        public string UpdateTitle { get; set; }
        public string ProgressState
        {
            get { return _progressState; }
            set
            {
                _progressState = value;
                RaisePropertyChanged("ProgressState");
            }
        }

        public bool Indeterminate
        {
            get { return _indeterminate; }
            set
            {
                _indeterminate = value;
                RaisePropertyChanged("Indeterminate");
            }
        }

        public double NowProgress
        {
            get { return _nowProgress; }
            set
            {
                _nowProgress = value;
                RaisePropertyChanged("NowProgress");
            }
        }

        public double MaxProgress
        {
            get { return _maxProgress; }
            set
            {
                _maxProgress = value;
                RaisePropertyChanged("MaxProgress");
            }
        }

        public double NowBytes
        {
            get { return _nowBytes; }
            set
            {
                _nowBytes = value;
                RaisePropertyChanged("NowBytes");
            }
        }
        
        public double MaxBytes
        {
            get { return _maxBytes; }
            set
            {
                _maxBytes = value;
                RaisePropertyChanged("MaxBytes");
            }
        }

        public string ByteRate
        {
            get { return _byteRate; }
            set
            {
                _byteRate = value;
                RaisePropertyChanged("ByteRate");
            }
        }

        public string RetryButton { get; set; }

        public string DownloadButton { get; set; }

        public string CloseButton { get; set; }

        /// <summary>
        /// True only after a download has reported success.
        /// </summary>
        public bool IsUpdate { get; private set; }

        public bool IsNewer
        {
            get { return _isNewer; }
            set
            {
                _isNewer = value;
                RaisePropertyChanged("IsNewer");
            }
        }

        public bool IsRetry
        {
            get { return _isRetry; }
            set
            {
                _isRetry = value;
                RaisePropertyChanged("IsRetry");
            }
        }

        /// <summary>
        /// Supplied by the view. CClose calls it directly, so it must be set before closing.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// upchecked true means a newer version is already known: no check starts, the progress bar
        /// is determinate, and download is offered. The handlers are attached before
        /// UpdateCheckTask is called.
        /// </summary>
        public UpdateViewModel(bool upchecked)
        {
            ProgressState = string.Empty;
            Indeterminate = !upchecked;
            NowProgress = 0;
            MaxProgress = 100;
            NowBytes = 0;
            MaxBytes = 0;
            ByteRate = string.Empty;
            IsNewer = upchecked;

            IsUpdate = false;

            IsRetry = false;

            rateweight = 1;
            delayReverse = false;

            playerUpdate = new PlayerUpdate();
            playerUpdate.Checked += Update_Checked;
            playerUpdate.Downloading += Update_Downloading;
            playerUpdate.Downloaded += Update_Downloaded;

            if (upchecked)
            {
                ProgressState = Application.Current.TryFindResource("unewer") as string;
            }
            else
            {
                ProgressState = Application.Current.TryFindResource("ucheck") as string;
                playerUpdate.UpdateCheckTask();
            }
        }

        #region [event] Checked

        /// <summary>
        /// A newer version sets IsNewer and the "unewer" text. Otherwise the Progress stage the
        /// check ended in picks the text, and only Connecting and Request enable retry. Any other
        /// stage leaves the status empty.
        /// </summary>
        private void Update_Checked(object sender, CheckArgs e)
        {
            Indeterminate = false;
            IsNewer = e.Result;

            if (IsNewer)
            {
                ProgressState = Application.Current.TryFindResource("unewer") as string;
            }
            else
            {
                // Marks this result so that a pending 250 ms timer from a retry leaves IsRetry
                // alone.
                delayReverse = true;
                string pstate = string.Empty;
                switch (e.Progress)
                {
                    case Progress.Connecting:
                        pstate = Application.Current.TryFindResource("uconfailed") as string;
                        IsRetry = true;
                        break;

                    case Progress.Request:
                        pstate = Application.Current.TryFindResource("ureqfailed") as string;
                        IsRetry = true;
                        break;

                    case Progress.Complete:
                        pstate = Application.Current.TryFindResource("ulatest") as string;
                        break;
                }

                ProgressState = pstate;
            }
        }

        #endregion

        #region [event] Downloading

        /// <summary>
        /// The unit and divisor are fixed by the first progress event, detected by ByteRate still
        /// being empty; later events only rescale the received count. Example: TotalByte 5,242,880
        /// gives MB with rate 1048576, so MaxBytes is 5, and 2,621,440 received bytes show as 2.5.
        /// </summary>
        void Update_Downloading(object sender, DownloadingArgs e)
        {
            NowProgress = e.Percentage;
            if(string.IsNullOrEmpty(ByteRate))
            {
                ByteRate = GetByteRate(e.TotalByte, out rateweight);
                MaxBytes = (double)e.TotalByte / rateweight;
            }
            NowBytes = (double)e.ReceiveByte / rateweight;
        }

        #endregion

        #region [method] GetByteRate

        /// <summary>
        /// Picks the largest unit up to MB under which the size is at least 1. Below 1024 bytes is
        /// B (rate 1), below 1,048,576 bytes is KB (rate 1024), and anything larger is MB (rate
        /// 1048576). Example: 2048 bytes gives 2 in KB units, so the result is KB.
        /// </summary>
        private string GetByteRate(long bytes, out int rate)
        {
            // Ext B KB MB
            rate = 1;
            // Decimal division keeps the fraction, so the threshold is exact: 1023 bytes gives
            // 0.999 and stays B.
            decimal byterate = ((decimal)bytes) / 1024;
            if(byterate < decimal.One)
            {
                //B
                return "B";
            }
            else
            {
                rate = rate * 1024;
                if((byterate / 1024) < decimal.One)
                {
                    //KB
                    return "KB";
                }
                else
                {
                    rate = rate * 1024;
                    //MB
                    return "MB";
                }
            }

        }

        #endregion

        #region [event] Downloaded

        /// <summary>
        /// ダウンロード完了.
        /// </summary>
        private void Update_Downloaded(object sender, DownloadedArgs e)
        {
            // Progress values and the unit are reset, so the next download recomputes them in
            // Update_Downloading.
            NowProgress = 0;
            NowBytes = 0;
            MaxBytes = 0;
            ByteRate = string.Empty;
            rateweight = 1;

            IsUpdate = e.Result;

            if (IsUpdate)
            {
                // 正常に終了、インストーラの実行.
                Process.Start(e.Path, "/SILENT");
                // Closes through the command so the handlers are detached before CloseAction runs;
                // the installer started just above keeps running.
                CClose.Execute(null);
            }
            else
            {
                // エラー
                delayReverse = true;
                // A failed download offers retry, and delayReverse keeps the retry timer from
                // hiding the button.
                ProgressState = Application.Current.TryFindResource("udownfailed") as string;
                IsRetry = true;
            }
        }

        #endregion

        #region 終了

        private void UpdateCleanup()
        {
            // Detaches the three handlers added in the constructor, so playerUpdate no longer
            // calls into this instance.
            playerUpdate.Checked -= Update_Checked;
            playerUpdate.Downloading -= Update_Downloading;
            playerUpdate.Downloaded -= Update_Downloaded;
        }

        #endregion

        #region DoEvents

        private void DoEvents()
        {
            // Runs pending dispatcher work above Background priority by pushing a nested frame. A
            // Background-priority callback ends the frame by setting Continue to false.
            DispatcherFrame df = new DispatcherFrame();
            DispatcherOperationCallback exitFrameCallback =
                new DispatcherOperationCallback(delegate(object obj)
                {
                    ((DispatcherFrame)obj).Continue = false;
                    return null;
                });

            Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Background,
                exitFrameCallback,
                df);

            Dispatcher.PushFrame(df);
        }

        #endregion

        #region Commands

        #region [SubCommand] Close

        private RelayCommand _cClose;

        public RelayCommand CClose
        {
            get
            {
                // Created on first access and reused afterwards; cleanup runs before CloseAction,
                // so the handlers are removed before the view closes.
                if (_cClose == null)
                {
                    _cClose = new RelayCommand(
                        e =>
                        {
                            UpdateCleanup();
                            CloseAction();
                        });
                }

                return _cClose;
            }
        }

        #endregion

        #region [SubCommand] Retry

        private RelayCommand _cRetry;

        public RelayCommand CRetry
        {
            get
            {
                if (_cRetry == null)
                {
                    // Retry branches on IsNewer: it downloads when an update is known, and
                    // otherwise starts a fresh indeterminate check.
                    _cRetry = new RelayCommand(
                        e =>
                        {
                            // 250ミリ秒後に値を元に戻す.
                            delayReverse = false;

                            if (IsNewer)
                            {
                                // ダウンロード.
                                ProgressState = Application.Current.TryFindResource("udownload") as string;
                                playerUpdate.Download();
                            }
                            else
                            {
                                // チェック.
                                Indeterminate = true;
                                ProgressState = Application.Current.TryFindResource("ucheck") as string;
                                playerUpdate.UpdateCheckTask();
                            }
                            // The continuation runs on the thread pool after 250 ms. If a Checked
                            // or Downloaded failure arrived in that time, it set delayReverse and
                            // the button stays; otherwise IsRetry is cleared.
                            Task.Delay(250).ContinueWith(o =>
                            {
                                if (!delayReverse)
                                {
                                    IsRetry = false;
                                }
                            });
                        });
                }

                return _cRetry;
            }
        }

        #endregion

        #region [subCommand] Download

        private RelayCommand _cDownload;

        public RelayCommand CDownload
        {
            get
            {
                if (_cDownload == null)
                {
                    _cDownload = new RelayCommand(
                        e =>
                        {
                            // Does nothing unless a newer version is known.
                            if (IsNewer)
                            {
                                ProgressState = Application.Current.TryFindResource("udownload") as string;
                                playerUpdate.Download();
                            }
                        });
                }

                return _cDownload;
            }
        }

        #endregion

        #endregion
    }
}
