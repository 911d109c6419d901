/*
 * File and image helpers used by the settings and player code. It shows file and folder dialogs
 * and reads or writes text files line by line as UTF-8. It creates directories, merges bitmap
 * layers into one image and saves PNG captures. It also opens the shell property sheet and the chm
 * help. Dialogs return an empty string on cancel. File methods turn exceptions into null or false,
 * so callers must check results rather than catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// tbpFileManagerクラス
    /// TBP独自ファイルの取り扱いを管理する
    /// </summary>
    internal static class tbpFileManager
    {
        /// <summary>
        /// ファイルのプロパティ参照
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern bool SHObjectProperties(
            IntPtr hwnd, uint shopObjectType, string pszObjectName, string pszPropertyPage);

        /// <summary>
        /// Object-type values for SHObjectProperties; only SHOP_FILEPATH is passed here.
        /// </summary>
        private const uint SHOP_PRINTERNAME = 1;
        private const uint SHOP_FILEPATH = 2;
        private const uint SHOP_VOLUMEGUID = 4;

        /// <summary>
        /// ファイルパスを参照する
        /// </summary>
        /// <returns>選択したファイルパス</returns>
        public static string SelectFile(string title, string filter, string defpath)
        {
            var ofd = new System.Windows.Forms.OpenFileDialog
            {
                Title = title,
                Filter = filter
            };

            if (!string.IsNullOrEmpty(defpath))
            {
                ofd.InitialDirectory = defpath;
            }

            ofd.Multiselect = false;

            // Any result other than OK, including cancel, gives an empty string, not null.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return ofd.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// テキストファイルを読み込んで取得する
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns></returns>
        internal static IEnumerable<string> ReadLinesFile(string path)
        {
            // A missing file gives null rather than an empty sequence.
            if (!File.Exists(path))
            {
                return null;
            }

            var lines = new List<string>();
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // A leading byte order mark is still recognized when reading; line terminators
                    // are stripped from each entry.
                    using (var reader = new StreamReader(fs, new UTF8Encoding(false)))
                    {
                        while (!reader.EndOfStream)
                        {
                            lines.Add(reader.ReadLine());
                        }
                        return lines;
                    }
                }
            }
            catch (Exception)
            {
                // Any read error also gives null, the same as a missing file.
                return null;
            }
        }

        /// <summary>
        /// テキストファイルに指定した行を書き込む
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="lines">書き込む内容</param>
        /// <param name="append">追加(true)・上書き(false)</param>
        /// <returns></returns>
        internal static bool WriteLinesFile(string path, IEnumerable<string> lines, bool append)
        {
            // Append adds to the end or creates the file; Create truncates an existing file.
            FileMode mode = append ? FileMode.Append : FileMode.Create;
            try
            {
                using (var fs = new FileStream(path, mode))
                {
                    // Written as UTF-8 without a byte order mark, with each line ending in the
                    // platform newline.
                    using (var writer = new StreamWriter(fs, new UTF8Encoding(false)))
                    {
                        foreach (string line in lines)
                        {
                            writer.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Open or write errors give false; lines already flushed before the error may
                // remain in the file.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定ディレクトリの作成を試みる
        /// </summary>
        /// <param name="dir">作成先のディレクトリ名</param>
        /// <returns>成功（true）/失敗（false）</returns>
        internal static bool CreateDirectory(string dir)
        {
            //ディレクトリが存在してたら作らない
            if (Directory.Exists(dir))
            {
                // An existing directory returns true without any change.
                return true;
            }

            //ディレクトリが無ければ作る
            try
            {
                // The result is the Exists flag of the returned DirectoryInfo; any exception gives
                // false.
                return Directory.CreateDirectory(dir).Exists;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// PACKファイルのUNPACKING先のファイル出力先を取得する
        /// </summary>
        /// <returns>UNPACK先のフォルダ</returns>
        public static string UnpackSave_Dialog(string rootpath = "")
        {
            // The description comes from the WPF resource key "dsave" and is null if the key is
            // not found.
            var fbd = new System.Windows.Forms.FolderBrowserDialog
            {
                // ダイアログの説明文を指定
                Description = System.Windows.Application.Current.TryFindResource("dsave") as string,
                // 最初に選択するフォルダを指定
                SelectedPath = rootpath
            };

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // 選択したフォルダのパスを返する
                return fbd.SelectedPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// レイヤを指定して画像を重ね合わせて1つの画像にマージする
        /// </summary>
        internal static BitmapSource BitmapMerge(int pixcelWidth, int pixcelHeight, double dpi, params BitmapSource[] layers)
        {
            // Width and Height are in device-independent units: 1920 pixels at dpi 192 gives Width
            // 960, so the rect always spans the whole bitmap.
            var rtb = new RenderTargetBitmap(pixcelWidth, pixcelHeight, dpi, dpi, PixelFormats.Pbgra32);
            Rect rect = new Rect(0, 0, rtb.Width, rtb.Height);

            var drawingVisual = new DrawingVisual();
            using (var dc = drawingVisual.RenderOpen())
            {
                foreach (var layer in layers)
                {
                    // Each layer is stretched to fill the whole rect, and later layers are drawn
                    // over earlier ones.
                    dc.DrawImage(layer, rect);
                }
            }

            rtb.Render(drawingVisual);
            return rtb;
        }

        /// <summary>
        /// 画像ファイルを出力する
        /// </summary>
        /// <returns></returns>
        internal static bool OutputImageFile(string path, BitmapSource image)
        {
            try
            {
                // The name has a timestamp to the second, so two captures in the same second go to
                // the same file, and FileMode.Create overwrites it.
                using (FileStream stream = new FileStream(
                           Path.Combine(path, string.Format("CaptureImage_{0}.{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), "png")), FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(stream);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The error is only written to the console; the caller sees false.
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// VelmeRaファイルのプロパティを参照する
        /// </summary>
        /// <param name="filePath">対象のファイルパス</param>
        /// <param name="source">アプリケーションのウィンドウハンドル</param>
        public static void FileInfo_Show(string filePath, System.Windows.Interop.HwndSource source)
        {
            // The window from the given HwndSource owns the sheet; an empty page name opens the
            // default page.
            SHObjectProperties(source.Handle, SHOP_FILEPATH, filePath, string.Empty);
        }

        public static bool HelpFile_Show()
        {
            // Looks next to the Windows Forms StartupPath; returns false without showing anything
            // when the file is missing.
            var fname = Path.Combine(System.Windows.Forms.Application.StartupPath, SettngCommons.TBP_HELP);
            if (File.Exists(fname))
            {
                System.Windows.Forms.Help.ShowHelp(null, fname);
                return true;
            }
            return false;
        }
    }
}
