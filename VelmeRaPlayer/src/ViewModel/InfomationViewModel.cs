/*
 * Fills bindable text and visibility values that describe a loaded presentation file, for display
 * in an information view. Each InfomationLoaded overload returns at once on a null reader.
 * Otherwise it sets the title, the size in KB, the total duration, and the block count with the
 * 1-based numbers of pause blocks, then switches feature indicators to Visible. The TBC overload
 * has no member-only or reference checks, so FuncMemVisible and FuncReferVisible keep their
 * current values there. Indicators are only ever set to Visible and never back to Hidden, so a
 * second load into the same instance keeps earlier ones showing.
 */
using System.Linq;
using System.Windows;
using VelmeRa;
using VelmeRa.Decode;
using VelmeRa.Contents.Decode;
using System.IO;

namespace VelmeRaPlayer.ViewModel
{
    class InfomationViewModel : ViewModelBase
    {

        public string InfoTitle
        {
            get => _infotitle;
            set { _infotitle = value; RaisePropertyChanged("InfoTitle"); }
        }
        /// <summary>
        /// The text values start empty, so the view shows nothing until a file is loaded.
        /// </summary>
        private string _infotitle = string.Empty;

        public string InfoSize
        {
            get => _infosize;
            set { _infosize = value; RaisePropertyChanged("InfoSize"); }
        }
        private string _infosize = string.Empty;

        public string InfoTime
        {
            get => _infotime;
            set { _infotime = value; RaisePropertyChanged("InfoTime"); }
        }
        private string _infotime = string.Empty;

        public string InfoNumber
        {
            get => _infonumber;
            set { _infonumber = value; RaisePropertyChanged("InfoNumber"); }
        }
        private string _infonumber = string.Empty;

        public Visibility FuncPassVisible
        {
            get => _funcpassvisible;
            set { _funcpassvisible = value; RaisePropertyChanged("FuncPassVisible"); }
        }
        /// <summary>
        /// Every feature indicator starts Hidden, and only the load methods change it, always to
        /// Visible.
        /// </summary>
        private Visibility _funcpassvisible = Visibility.Hidden;

        public Visibility FuncPeriodVisible
        {
            get => _funcperiodvisible;
            set { _funcperiodvisible = value; RaisePropertyChanged("FuncPeriodVisible"); }
        }
        private Visibility _funcperiodvisible = Visibility.Hidden;

        public Visibility FuncChapVisible
        {
            get => _funcchapvisible;
            set { _funcchapvisible = value; RaisePropertyChanged("FuncChapVisible"); }
        }
        private Visibility _funcchapvisible = Visibility.Hidden;

        public Visibility FuncMemVisible
        {
            get => _funcmemvisible;
            set { _funcmemvisible = value; RaisePropertyChanged("FuncMemVisible"); }
        }
        private Visibility _funcmemvisible = Visibility.Hidden;

        public Visibility FuncLastVisible
        {
            get => _funclastvisible;
            set { _funclastvisible = value; RaisePropertyChanged("FuncLastVisible"); }
        }
        private Visibility _funclastvisible = Visibility.Hidden;

        public Visibility FuncReferVisible
        {
            get => _funcrefervisible;
            set { _funcrefervisible = value; RaisePropertyChanged("FuncReferVisible"); }
        }
        private Visibility _funcrefervisible = Visibility.Hidden;

        public Visibility FuncSpeedVisible
        {
            get => _funcspeedvisible;
            set { _funcspeedvisible = value; RaisePropertyChanged("FuncSpeedVisible"); }
        }
        private Visibility _funcspeedvisible = Visibility.Hidden;

        public Visibility FuncPlayVisible
        {
            get => _funcplayvisible;
            set { _funcplayvisible = value; RaisePropertyChanged("FuncPlayVisible"); }
        }
        Visibility _funcplayvisible = Visibility.Hidden;




        public void InfomationLoaded(VelmeRaFileReader tbfile)
        {
            // A null reader leaves every value untouched. Otherwise the size is Length divided by
            // 1024 as a float, formatted with two decimals and group separators: 1536 bytes gives
            // "1.50 KB".
            if (tbfile == null)
            {
                return;
            }

            // ファイル名
            InfoTitle = Path.GetFileName(tbfile.FilePath);

            // ファイルサイズ
            InfoSize = (tbfile.Length / 1024f).ToString("N2") + " KB";
            
            // 演示時間
            var durationtimes = tbfile.GetDuration();
            // When GetDuration returns null, the text comes from the application resource
            // "pptnull". TryFindResource gives null if that key is absent, which leaves InfoTime
            // null.
            if (durationtimes == null)
            {
                InfoTime = Application.Current.TryFindResource("pptnull") as string;
            }
            else
            {
                // Sums every duration with Aggregate. A non-null but empty sequence makes
                // Aggregate throw InvalidOperationException. The hh format takes only the Hours
                // part, so 25 h 3 min shows as 01:03:00.
                InfoTime = durationtimes.Aggregate((t1, t2) => t1.Add(t2)).ToString(@"hh\:mm\:ss");
            }

            // Collects the 1-based numbers of pause blocks. With pauses at indexes 1 and 4 of 6
            // blocks, this builds "2, 5", and InfoNumber becomes "6 (2, 5)". With no pauses, only
            // "6" is shown.
            string pausenumber = string.Empty;
            for (int idx = 0; idx < tbfile.BlockCount; idx++)
            {
                if (tbfile.CheckPauseBlock(idx))
                {
                    // The first number is written bare and later ones get a ", " prefix, so no
                    // separator leads or trails.
                    if (!string.IsNullOrEmpty(pausenumber))
                    {
                        pausenumber += string.Format(", {0}", idx + 1);
                    }
                    else
                    {
                        pausenumber += (idx + 1).ToString();
                    }
                }
            }
            if (!string.IsNullOrEmpty(pausenumber))
            {
                pausenumber = " (" + pausenumber + ")";
            }

            // 演示ブロック数
            InfoNumber = tbfile.BlockCount.ToString() + pausenumber;

            // パスワード保護機能
            if (tbfile.IsPassword)
            {
                FuncPassVisible = Visibility.Visible;
            }
            // 有効期限機能
            if (tbfile.IsPeriod)
            {
                FuncPeriodVisible = Visibility.Visible;
            }
            // ファイル情報開示機能
            if (tbfile.IsChapter)
            {
                FuncChapVisible = Visibility.Visible;
            }
            // ビューア会員限定機能
            if (tbfile.IsMemberOnly)
            {
                FuncMemVisible = Visibility.Visible;
            }
            // 最終画像表示機能
            if (tbfile.IsFinalScreen)
            {
                FuncLastVisible = Visibility.Visible;
            }
            // 参考情報表示機能
            if (tbfile.IsReferURL && tbfile.GetReferencedData() != null)
            {
                // The reference indicator also needs GetReferencedData to return non-null; the
                // IsReferURL flag alone does not show it.
                FuncReferVisible = Visibility.Visible;
            }
            // 演示速度指定機能
            if (tbfile.IsSpeedPlay)
            {
                FuncSpeedVisible = Visibility.Visible;
            }
            // 連続演示機能
            if (tbfile.IsLoopPlay)
            {
                FuncPlayVisible = Visibility.Visible;
            }
        }


        /// <summary>
        /// Runs the same steps as the other overload for a TBC reader, but finds pause blocks
        /// through GetBlockCategory instead of CheckPauseBlock.
        /// </summary>
        public void InfomationLoaded(TBCFileReader tbfile)
        {
            if (tbfile == null)
            {
                return;
            }

            // ファイル名
            InfoTitle = Path.GetFileName(tbfile.FilePath);

            // ファイルサイズ
            InfoSize = (tbfile.Length / 1024f).ToString("N2") + " KB";
            
            // 演示時間
            var durationtimes = tbfile.GetDuration();
            if (durationtimes == null)
            {
                InfoTime = Application.Current.TryFindResource("pptnull") as string;
            }
            else
            {
                InfoTime = durationtimes.Aggregate((t1, t2) => t1.Add(t2)).ToString(@"hh\:mm\:ss");
            }

            string pausenumber = string.Empty;
            for (int idx = 0; idx < tbfile.BlockCount; idx++)
            {
                // Only BlockCategory.Pause adds a number. Every other category leaves the switch
                // with no effect.
                switch (tbfile.GetBlockCategory(idx))
                {
                    case BlockCategory.Pause:
                        if (!string.IsNullOrEmpty(pausenumber))
                        {
                            pausenumber += string.Format(", {0}", idx + 1);
                        }
                        else
                        {
                            pausenumber += (idx + 1).ToString();
                        }
                        break;
                }
            }
            if (!string.IsNullOrEmpty(pausenumber))
            {
                pausenumber = " (" + pausenumber + ")";
            }

            // 演示ブロック数
            InfoNumber = tbfile.BlockCount.ToString() + pausenumber;

            // パスワード保護機能
            if (tbfile.IsPassword)
            {
                FuncPassVisible = Visibility.Visible;
            }
            // 有効期限機能
            if (tbfile.IsPeriod)
            {
                FuncPeriodVisible = Visibility.Visible;
            }
            // ファイル情報開示機能
            if (tbfile.IsChapter)
            {
                FuncChapVisible = Visibility.Visible;
            }
            // 最終画像表示機能
            if (tbfile.IsFinalScreen)
            {
                // This overload checks no member-only flag before this point, so FuncMemVisible is
                // not changed here.
                FuncLastVisible = Visibility.Visible;
            }
            // 演示速度指定機能
            if (tbfile.IsSpeedPlay)
            {
                FuncSpeedVisible = Visibility.Visible;
            }
            // 連続演示機能
            if (tbfile.IsLoopPlay)
            {
                FuncPlayVisible = Visibility.Visible;
            }
        }

    }
}
