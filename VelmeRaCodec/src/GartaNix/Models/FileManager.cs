/*
 * Static file-system helpers: existence and lock checks, Windows Forms open, save and folder
 * dialogs, UTF-8 and Shift_JIS line reading and writing, an overwrite move, unique and temporary
 * path building, size formatting, byte-order conversion and a byte-pattern search inside a file.
 * The methods share no state and can be called in any order. Many of them report failure by
 * returning false, null, -1 or an empty string instead of throwing, some after writing the
 * exception to the console. The dialog methods block until the user closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Diagnostics;

using Microsoft.Win32;
using Forms = System.Windows.Forms;
using System.IO.Compression;

using System.Security.Cryptography;

namespace GartaNix.Models
{
    /// <summary>
    /// Every member is static and works only on its arguments and the file system.
    /// </summary>
    static class FileManager
    {
        /// <summary>
        /// ファイルか
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsFile(string path)
        {
            try
            {
                // File.Exists is already false for a directory path, so the attribute check below
                // is a second guard on the same rule.
                if (!File.Exists(path))
                    return false;

                FileAttributes attr = File.GetAttributes(path);
                if (attr.HasFlag(FileAttributes.Directory))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as an access error from GetAttributes, is logged to the
                // console and reported as not a file.
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// ディレクトリか
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsDirectory(string path)
        {
            try
            {
                // Directory.Exists already rejects plain files, and the attribute check repeats
                // that test through the Directory flag.
                if (!Directory.Exists(path))
                    return false;

                FileAttributes attr = File.GetAttributes(path);
                if (!attr.HasFlag(FileAttributes.Directory))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// ファイル存在チェック
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        internal static bool FileExists(string name, string dir)
        {
            // 名称なし
            if (string.IsNullOrEmpty(name))
                return false;

            // フルパス
            string fpath = name;
            // With no directory, name is checked as given, so a relative name resolves against the
            // current directory; with dir C:\x and name a.wav the path checked is C:\x\a.wav.
            if (!string.IsNullOrEmpty(dir))
                fpath = Path.Combine(dir, name);

            return FileExists(fpath);
        }

        /// <summary>
        /// ファイル存在チェック
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        internal static bool FileExists(string file)
        {
            // Null or empty input returns false before the file system is touched.
            if (string.IsNullOrEmpty(file))
                return false;

            return File.Exists(file);
        }

        /// <summary>
        /// ファイルがロックされているか
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        internal static bool IsFileLocked(string file)
        {
            FileStream? stream = null;
            try
            {
                // Opening for read-write with FileShare.None fails if any other handle is open on
                // the file, and finally closes the stream at once when it succeeds.
                stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch
            {
                // Every exception counts as locked, so a missing file, a directory path or missing
                // permissions also return true.
                return true;
            }
            finally
            {
                stream?.Close();
            }
            return false;
        }

        /// <summary>
        /// ファイルを開くダイアログを表示
        /// </summary>
        /// <param name="title"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        internal static string SelectFile(string title, string filter)
        {
            return SelectFile(title, filter, string.Empty);
        }

        /// <summary>
        /// ファイルを開くダイアログを表示
        /// </summary>
        /// <param name="title"></param>
        /// <param name="filter"></param>
        /// <param name="selected"></param>
        /// <returns></returns>
        internal static string SelectFile(string title, string filter, string selected)
        {
            Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();

            // ファイル指定ダイアログを開く
            ofd.Title = title;
            ofd.Filter = filter;

            // 選択中のを指定しておく
            if (!string.IsNullOrEmpty(selected))
            {
                ofd.FileName = selected;
            }

            // RestoreDirectory makes the dialog put the process's current directory back after it
            // closes, so choosing a file does not change how relative paths resolve afterward.
            ofd.RestoreDirectory = true;    // 最後に指定したディレクトリを開く
            ofd.Multiselect = false;   // 複数選択は無効

            // ファイルを開く
            if (ofd.ShowDialog() == Forms.DialogResult.OK)
                return ofd.FileName;

            // Cancel or close returns an empty string rather than null.
            return string.Empty;
        }

        /// <summary>
        /// ファイルを開くダイアログを表示
        /// </summary>
        /// <param name="title"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        internal static IEnumerable<string>? SelectFiles(string title, string filter)
        {
            return SelectFiles(title, filter, string.Empty);
        }

        /// <summary>
        /// ファイルを開くダイアログを表示
        /// </summary>
        /// <param name="title"></param>
        /// <param name="filter"></param>
        /// <param name="selected"></param>
        /// <returns></returns>
        internal static IEnumerable<string>? SelectFiles(string title, string filter, string selected)
        {
            Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();

            // ファイル指定ダイアログを開く
            ofd.Title = title;
            ofd.Filter = filter;

            // 選択中のを指定しておく
            if (!string.IsNullOrEmpty(selected))
            {
                ofd.FileName = selected;
            }

            ofd.RestoreDirectory = true;    // 最後に指定したディレクトリを開く
            ofd.Multiselect = true;   // 複数選択は有効

            // ファイルを開く
            if (ofd.ShowDialog() == Forms.DialogResult.OK)
                return ofd.FileNames;

            // Unlike SelectFile, cancelling here yields null, not an empty collection.
            return null;
        }

        /// <summary>
        /// 指定されたファイルを上書き移動する
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        /// <returns></returns>
        internal static bool OverwriteMove(string source, string dest)
        {
            // 移動元ファイルなし
            if (!File.Exists(source))
                return false;

            // 移動先のファイルが存在
            string reserve = Path.Combine(Path.GetDirectoryName(dest), Path.GetRandomFileName());

            // エラー発生時は、上書きしていたファイルを戻す
            try
            {
                // 移動先ファイルがあったら、一旦別のファイル名に移動する
                if (File.Exists(dest))
                    File.Move(dest, reserve);

                // 移動する
                var sinfo = new FileInfo(source);
                // If dest already existed it was first renamed to a random name in the same
                // directory, so this move targets a free path; the set-aside file is deleted only
                // after the move succeeds.
                sinfo.MoveTo(dest);

                // 一時的に名前を変えていたファイルがあれば削除する
                if (File.Exists(reserve))
                    File.Delete(reserve);

                return true;
            }
            catch (Exception ex)
            {
                // On failure the set-aside original is moved back to dest, so the destination
                // keeps its previous content.
                Console.WriteLine(ex);

                // 上書された場合、前に退避したファイルを戻す
                if (File.Exists(reserve))
                    File.Move(reserve, dest);

                return false;
            }
        }

        /// <summary>
        /// 保存先ファイルを選択
        /// </summary>
        /// <param name="title"></param>
        /// <param name="name"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        internal static string SaveAsFile(string title, string name, string folder, string filter = "")
        {
            // Folder and filter are applied only when non-empty, so otherwise the dialog keeps its
            // default directory and has no filter; name is always preset as the suggested file
            // name.
            Forms.SaveFileDialog sfd = new Forms.SaveFileDialog();

            // ファイル指定ダイアログを開く
            sfd.Title = title;

            // ディレクトリ指定が有効なら設定
            if (!string.IsNullOrEmpty(folder))
            {
                sfd.InitialDirectory = folder;
            }

            // フィルターがあったら設定
            if (!string.IsNullOrEmpty(filter))
            {
                sfd.Filter = filter;
            }

            // 名称
            sfd.FileName = name;

            // ファイルを開く
            if (sfd.ShowDialog() == Forms.DialogResult.OK)
                return sfd.FileName;

            // Cancel returns an empty string.
            return string.Empty;
        }

        /// <summary>
        /// UFT8でテキストファイルを読込
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static IEnumerable<string>? ReadLinesFile(string path)
        {
            // ファイルがない
            if (!File.Exists(path))
                return null;

            List<string> lines = new List<string>();
            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                 using (StreamReader sr = new StreamReader(fs, new UTF8Encoding(false)))
                 {
                     // The encoding is UTF-8 without BOM, but StreamReader still detects a byte
                     // order mark by default, so a file with a BOM is decoded by its mark.
                     while (!sr.EndOfStream)
                         lines.Add(sr.ReadLine()!);

                     return lines;
                 }
            }
            catch (Exception)
            {
                // A read or decode failure yields null, the same result as a missing file.
                return null;
            }

        }

        /// <summary>
        /// SJISでテキストファイル読込
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static IEnumerable<string>? ReadLinesFileSJIS(string path)
        {
            // ファイルがない
            if (!File.Exists(path))
                return null;

            List<string> lines = new List<string>();

            try
            {
                // With the default share mode this open fails, and the method returns null, when
                // another process holds the file open for writing.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                 using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.GetEncoding("shift_jis")))
                 {
                     while (!sr.EndOfStream)
                         lines.Add(sr.ReadLine()!);

                     return lines;
                 }
            }
            catch (Exception)
            {
                // Also reached if the shift_jis encoding cannot be obtained, because GetEncoding
                // runs inside the try.
                return null;
            }

        }

        /// <summary>
        /// UTF-8でテキストファイル書込
        /// </summary>
        /// <param name="path"></param>
        /// <param name="lines"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        internal static bool WriteLinesFile(string path, IEnumerable<string> lines, bool append)
        {
            try
            {
                FileMode mode;
                // Append adds lines after existing content and creates the file if it is missing;
                // Create truncates any existing file.
                if (append)
                    mode = FileMode.Append;
                else
                    mode = FileMode.Create;

                using (FileStream fs = new FileStream(path, mode))
                 using (StreamWriter sw = new StreamWriter(fs, new UTF8Encoding(false))) // BOMはつけない
                 {
                     // Each line is followed by the platform newline, so a non-empty list leaves a
                     // trailing newline at the end of the file.
                     foreach (var line in lines)
                         sw.WriteLine(line);
                 }
            }
            catch (Exception)
            {
                // A failure part way through can leave a partly written file, and the method only
                // reports false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// SJISでテキストファイル書込
        /// </summary>
        /// <param name="path"></param>
        /// <param name="lines"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        internal static bool WriteLinesFileSJIS(string path, IEnumerable<string> lines, bool append)
        {

            try
            {
                FileMode mode;
                if (append)
                    mode = FileMode.Append;
                else
                    mode = FileMode.Create;

                // Shift_JIS writes no preamble, so appending adds no marker bytes in the middle of
                // the file.
                using (FileStream fs = new FileStream(path, mode))
                 using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.GetEncoding("shift_jis")))
                 {
                     foreach (var line in lines)
                         sw.WriteLine(line);
                 }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ディレクトリの存在チェック
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        internal static bool DirectoryExists(string dir)
        {
            // Null or empty input returns false.
            if (string.IsNullOrEmpty(dir))
                return false;

            return Directory.Exists(dir);
        }

        /// <summary>
        /// ディレクトリ作成
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        internal static bool CreateDirectory(string dir)
        {
            // 存在する場合はスルー
            if (Directory.Exists(dir))
                return true;

            try
            {
                // 作成する
                return Directory.CreateDirectory(dir).Exists;
            }
            catch (Exception)
            {
                // Invalid paths or permission errors return false instead of throwing.
                return false;
            }
        }

        /// <summary>
        /// ディレクトリを開く
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        internal static bool OpenDirectory(string dir)
        {
            if (!Directory.Exists(dir))
                return false;

            try
            {
                // The directory path itself is handed to Process.Start; any exception from the
                // start attempt is logged and reported as false.
                Process.Start(dir);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// フォルダ選択ダイアログ
        /// </summary>
        /// <returns></returns>
        internal static string SelectDirectory()
        {
            return SelectDirectory(string.Empty, string.Empty);
        }

        /// <summary>
        /// フォルダ選択ダイアログ
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        internal static string SelectDirectory(string desc)
        {
            return SelectDirectory(desc, string.Empty);
        }

        /// <summary>
        /// フォルダ選択ダイアログ
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="selected"></param>
        /// <returns></returns>
        internal static string SelectDirectory(string desc, string selected)
        {
            Forms.FolderBrowserDialog fbd = new Forms.FolderBrowserDialog();
            fbd.Description = desc;
            // Description is set even when empty, while SelectedPath is preset only when one is
            // given.
            if (!string.IsNullOrEmpty(selected))
            {
                fbd.SelectedPath = selected;
            }
            if (fbd.ShowDialog() == Forms.DialogResult.OK)
                return fbd.SelectedPath;

            // Cancel returns an empty string.
            return string.Empty;
        }

        /// <summary>
        /// フォルダ内のファイル全削除
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        internal static bool ClearInDirectory(string dir)
        {
            // A missing directory counts as already cleared.
            if (!Directory.Exists(dir))
                return true;

            bool allDeleted = true;

            // Only files directly inside dir are deleted; subdirectories and their contents are
            // left in place.
            var files = new DirectoryInfo(dir).GetFiles();
            foreach (var file in files)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                    // A failed deletion does not stop the loop, so the remaining files are still
                    // tried and the overall result becomes false.
                    allDeleted = false;
                }
            }
            return allDeleted;
        }

        /// <summary>
        /// ファイルの属性を追加付与
        /// </summary>
        /// <param name="path"></param>
        /// <param name="att"></param>
        /// <returns></returns>
        internal static bool GrantFileAttributes(string path, FileAttributes att)
        {
            try
            {
                FileAttributes attributes = File.GetAttributes(path);
                // HasFlag is true only when every bit of att is already set, so a combined value
                // with one missing bit still leads to the write below.
                if (attributes.HasFlag(att))
                    return true;

                // OR-ing keeps every existing attribute; for example, a file marked Archive given
                // ReadOnly ends up Archive|ReadOnly.
                File.SetAttributes(path, attributes | att);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// 一意なファイル名
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static string GetUniquePath(string path)
        {
            var dir = Path.GetDirectoryName(path)!;
            var body = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);

            int count = 1;
            string dstPath = string.Empty;
            // Numbering starts at 1 and the unsuffixed path is never returned: for C:\a\song.wav
            // with song_1.wav present, song_1.wav is tried and then C:\a\song_2.wav is returned.
            // File.Exists ignores directories, so a folder with the candidate name does not count
            // as taken.
            while (true)
            {
                var dstName = $"{body}_{count}";
                dstPath = Path.Combine(dir, dstName + ext);
                if (!File.Exists(dstPath))
                    break;

                count++;
            }

            return dstPath;
        }

        /// <summary>
        /// 一意な数字を取得
        /// </summary>
        /// <param name="path"></param>
        /// <param name="initnum"></param>
        /// <returns></returns>
        internal static int GetUniqueNumber(string path, int initnum = 1)
        {
            var dir = Path.GetDirectoryName(path)!;
            var body = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);

            int count = initnum;
            string dstPath = string.Empty;
            while (true)
            {
                var dstName = $"{body}_{count}";
                dstPath = Path.Combine(dir, dstName + ext);
                if (!File.Exists(dstPath))
                    break;

                count++;
            }

            // Returns the first free suffix number counting from initnum, not the path; with
            // initnum 3 and song_3.wav absent, the result is 3.
            return count;
        }

        /// <summary>
        /// ファイル名として使えない名称かチェック
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal static bool CheckUnavailableFile(string name, bool isspace)
        {
            // nullや空白チェック
            if (string.IsNullOrEmpty(name))
                return false;

            // 半角スペースは除外
            if (isspace && name.Contains(" "))
                return false;

            // 使えない名称チェック
            return !Path.GetInvalidFileNameChars().ToList().
                Exists(invalidChar => name.Contains(invalidChar));
        }

        /// <summary>
        /// テンポラリーパスを取得
        /// </summary>
        /// <returns></returns>
        internal static string GetTempPath(string basepath = "")
        {
            // GetRandomFileName returns a random name with its own random extension and creates no
            // file.
            var rname = Path.GetRandomFileName();

            // 基本となるパスがあったら拡張子を合わせる
            if (!string.IsNullOrEmpty(basepath))
                rname = Path.ChangeExtension(rname, Path.GetExtension(basepath));

            // The name is placed in the user's temp folder; for basepath x.wav the result ends in
            // .wav.
            return Path.Combine(Path.GetTempPath(), rname);
        }

        /// <summary>
        /// リネーム後パスを取得
        /// </summary>
        /// <param name="basepath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        internal static string GetRenamePath(string basepath, string name)
        {
            string dir = Path.GetDirectoryName(basepath)!;
            string ext = Path.GetExtension(basepath);

            // The extension of basepath is appended to name, so GetRenamePath(C:\a\old.mp3, "new")
            // gives C:\a\new.mp3, while a name of new.wav would give new.wav.mp3.
            return Path.Combine(dir, name + ext);
        }

        /// <summary>
        /// Uses 1024-based units and stops at MB: 1023 gives "1023 B", 1536 gives "1.50 KB", and 3
        /// GiB gives "3,072.00 MB", because N2 adds group separators by the current culture.
        /// </summary>
        internal static string ByteToString(long bytes)
        {
            decimal kBytes = (decimal)bytes / 1024;
            if (kBytes < 1)
            {
                return string.Format("{0} B", bytes);
            }
            else
            {
                decimal mBytes = kBytes / 1024;
                if (mBytes < 1)
                {
                    return string.Format("{0} KB", kBytes.ToString("N2"));
                }
                else
                {
                    return string.Format("{0} MB", mBytes.ToString("N2"));
                }
            }
        }

        /// <summary>
        /// BitConverter.GetBytes(0x01020304) gives {04,03,02,01} on a little-endian host, and this
        /// returns a reversed copy {01,02,03,04}; on a big-endian host the input array itself is
        /// returned, not a copy.
        /// </summary>
        internal static byte[] GetBigEndian(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
                return bytes.Reverse().ToArray();

            else
                return bytes;
        }


        /// <summary>
        /// バイト列による検索
        /// </summary>
        /// <param name="fpath"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        internal static int SearchPattern(string fpath, byte[] pattern)
        {
            if (!File.Exists(fpath))
                return -1;

            // The whole file is loaded into memory before searching.
            byte[] targetBinary = File.ReadAllBytes(fpath);

            int candidate = -1;

            // The bound lets the last search start at Length, where Array.IndexOf is allowed and
            // returns -1, which ends the search.
            for (int i = 0; i <= targetBinary.Length; i++)
            {
                // パターンの先頭と一致するか
                candidate = Array.IndexOf(targetBinary, pattern[0], i);

                // 一致する箇所無し
                if (candidate < 0)
                    return -1;

                // Moving i to the candidate lets the loop's i++ restart the next search one byte
                // after it, so overlapping starts are still tried.
                i = candidate;

                // パターンが一致しているかのチェック
                var targetSeq = targetBinary.Skip(i).Take(pattern.Length);
                // Near the end of the file Take returns fewer bytes than the pattern, so
                // SequenceEqual fails. For file {1,2,1,2,3} and pattern {1,2,3}, candidate 0 fails
                // and candidate 2 matches, so the result is 2.
                if (pattern.SequenceEqual(targetSeq))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// 拡張子フィルター取得
        /// </summary>
        /// <param name="extlist"></param>
        /// <returns></returns>
        internal static string GetExtensionsFilter(params string[] extlist)
        {
            string filter = string.Empty;
            foreach (string ext in extlist)
            {
                filter += $@"*{ext};";
            }

            filter = filter.TrimEnd(';');
            // For ".wav" and ".mp3" the pattern is "*.wav;*.mp3" and the result is
            // "(*.wav;*.mp3)|*.wav;*.mp3", the description|pattern pair that dialog Filter
            // properties expect; each extension needs its leading dot.
            return $@"({filter})|{filter}";
        }
    }
}
