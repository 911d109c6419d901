/*
 * Builds per-user folder paths under LocalApplicationData and ApplicationData from the executing
 * assembly's Company and Title attributes, and checks for or creates those folders. It reads,
 * appends to and deletes files in the roaming folder, passing the file work to tbpFileManager. It
 * also finds language XAML files in the Language folder next to App.ExePath, merges one into a
 * ResourceDictionary, and opens the chm help file. Each call recomputes its folder path, and
 * nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// SettingManagementクラス
    /// システムに関する環境設定の管理を行う
    /// </summary>
    internal static class SettingManager
    {
        /* ☆外部メソッド☆ *********************************************** */

        /* パラメータ */
        /// <summary>
        /// アプリケーション用の共通フォルダ（ローカル）を取得する
        /// </summary>
        /// <returns>アプリケーション用の共通フォルダパス</returns>
        internal static string GetAppLocalFolder()
        {
            // Both attributes must be present on the executing assembly, because their values are
            // used without a null check.
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            // Assemblyからアプリケーション名を取得
            var titattr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(executingAssembly, typeof(AssemblyTitleAttribute));
            // Assemblyから会社名を取得
            var comattr = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(executingAssembly, typeof(AssemblyCompanyAttribute));

            // With Company "C" and Title "T" the result is LocalApplicationData\C\T; the folder is
            // not created here.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), comattr.Company, titattr.Title);
        }

        /// <summary>
        /// アプリケーション用の共通フォルダ（ローミング）を取得する
        /// </summary>
        /// <returns>アプリケーション用の共通フォルダパス</returns>
        internal static string GetAppRomingFolder()
        {
            // Same as the local lookup; only the base special folder differs, using
            // ApplicationData (the roaming profile).
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            // Assemblyからアプリケーション名を取得
            var titattr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(executingAssembly, typeof(AssemblyTitleAttribute));
            // Assemblyから会社名を取得
            var comattr = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(executingAssembly, typeof(AssemblyCompanyAttribute));

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), comattr.Company, titattr.Title);
        }

        /* フォルダ */
        /// <summary>
        /// アプリケーション用の共通フォルダを作成する（ローカル）
        /// 既にある場合は作成しない
        /// </summary>
        /// <returns>作成/取得（true）/失敗（false）</returns>
        internal static bool CreateAppLocal(out string local)
        {
            // The out path is set before creation is attempted, so the caller has the path even
            // when this returns false.
            local = GetAppLocalFolder();

            // Returns true as well when the folder already existed.
            return tbpFileManager.CreateDirectory(local);
        }

        /// <summary>
        /// アプリケーション用の共通フォルダの有無を確認する（ローカル）
        /// </summary>
        /// <returns>有無確認（true）/ 無し（false）</returns>
        internal static bool CheckAppLocal(out string local)
        {
            local = GetAppLocalFolder();

            // Only checks for the folder and never creates it.
            return Directory.Exists(local);
        }

        /// <summary>
        /// アプリケーション用の共通フォルダを作成する（ローミング）
        /// 既にある場合は作成しない
        /// </summary>
        /// <returns>作成/取得（true）/失敗（false）</returns>
        internal static bool CreateAppRoming(out string roming)
        {
            roming = GetAppRomingFolder();

            return tbpFileManager.CreateDirectory(roming);
        }

        /// <summary>
        /// アプリケーション用の共通フォルダの有無を確認する（ローミング）
        /// </summary>
        /// <returns>有無確認（true）/ 無し（false）</returns>
        internal static bool CheckAppRoming(out string roming)
        {
            roming = GetAppRomingFolder();

            return Directory.Exists(roming);
        }

        /* 共通ファイル */
        /// <summary>
        /// ローミングフォルダ内にあるファイルを取得する
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns></returns>
        public static string GetAppRomingFile(string filename)
        {
            // Returns null both when the folder is missing and when the file is missing, so the
            // caller cannot tell the two apart.
            if (!CheckAppRoming(out string roming))
            {
                return null;
            }

            string filepath = Path.Combine(roming, filename);
            if (File.Exists(filepath))
            {
                return filepath;
            }
            return null;
        }

        /// <summary>
        /// ローミングフォルダ内にあるファイルを削除する
        /// </summary>
        /// <returns>削除成功の場合はtrue、失敗の場合はfalseをそれぞれ返す</returns>
        internal static bool DeleteAppRoming(string name)
        {
            // ローミングフォルダの有無を確認
            if (!CheckAppRoming(out string roming))
            {
                // A missing roaming folder counts as success, since there is nothing to delete.
                return true;
            }

            // File.Delete does not throw for a file that does not exist, so that case also returns
            // true.
            try
            {
                // 指定のファイルがあれば削除を試みる
                File.Delete(Path.Combine(roming, name));
                return true;
            }
            catch (Exception)
            {
                // Errors such as access denied, a locked file or an invalid name become false.
                return false;
            }
        }

        /// <summary>
        /// ローミングフォルダ内にあるファイルを取得する
        /// </summary>
        /// <returns>ファイルから取得した各行の文字列 取得できなかった場合はnullを返却</returns>
        internal static IEnumerable<string> GetAppRoming(string name)
        {
            // ローミングフォルダの有無を確認
            if (!CheckAppRoming(out string roming))
            {
                // Null is also returned when ReadLinesFile fails or the file is absent.
                return null;
            }

            return tbpFileManager.ReadLinesFile(Path.Combine(roming, name));
        }

        /// <summary>
        /// ローミングフォルダのアプリケーションで扱うファイルに書き込みをする
        /// </summary>
        /// <returns>書き込み成功の場合はtrue、失敗の場合はfalseをそれぞれ返す</returns>
        internal static bool PutAppRoming(string name, params string[] content)
        {
            // ローミングフォルダの作成
            if (!CreateAppRoming(out string roming))
            {
                // Reached only when the roaming folder cannot be created. Otherwise the lines are
                // appended (append is true), and the file is created if it does not exist.
                return false;
            }

            // 指定ディレクトリにファイルの書き込みを実行
            return tbpFileManager.WriteLinesFile(Path.Combine(roming, name), content, true);
        }

        /// <summary>
        /// 言語ファイルを取得する
        /// </summary>
        /// <returns>言語ファイルのストリーム 無い場合はnullを返却</returns>
        internal static Stream GetLanguage(string cultureName)
        {
            // For culture name "ja-JP" this looks for Language\ja-JP.xaml under App.ExePath.
            string path = Path.Combine(App.ExePath, SettngCommons.LANGPATH);

            if (File.Exists(Path.Combine(path, cultureName + ".xaml")))
            {
                // The caller owns the open stream and must dispose it; SetAppLanguage does this
                // with using.
                return new FileStream(Path.Combine(path, cultureName + ".xaml"), FileMode.Open, FileAccess.Read);
            }
            return null;
        }

        /// <summary>
        /// 言語ファイルを取得する
        /// </summary>
        /// <returns>言語ファイルのパス 無い場合はnullを返却</returns>
        internal static string GetLanguagePath(string cultureName)
        {
            // Same lookup as GetLanguage, but returns the path without opening the file.
            string path = Path.Combine(App.ExePath, SettngCommons.LANGPATH);

            if (File.Exists(Path.Combine(path, cultureName + ".xaml")))
            {
                return Path.Combine(path, cultureName + ".xaml");
            }
            return null;
        }

        /// <summary>
        /// 言語フォルダ材の.xamlを全て取得する
        /// </summary>
        /// <returns></returns>
        internal static string[] GetLanguageList()
        {
            // Returns full paths. DirectoryNotFoundException propagates if the Language folder
            // does not exist.
            return Directory.GetFiles(Path.Combine(App.ExePath, SettngCommons.LANGPATH), "*.xaml", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// アプリケーションの言語を設定する。
        /// </summary>
        internal static void SetAppLanguage(string culname, ResourceDictionary appresouces)
        {
            // At least one merged dictionary must already exist, or index - 1 is out of range.
            int index = appresouces.MergedDictionaries.Count;
            // A dictionary built by XamlReader.Load below has no Source, so a language loaded
            // earlier is removed here and replaced rather than stacked. Dictionaries loaded by URI
            // stay.
            if (appresouces.MergedDictionaries[index - 1].Source == null)
            {
                appresouces.MergedDictionaries.RemoveAt(index - 1);
            }

            // カルチャに応じたリソースを追加する
            using (var languageStream = GetLanguage(culname))
            if (languageStream != null)
            {
                // The file's root element must be a ResourceDictionary, or the cast throws.
                var resouce = (ResourceDictionary)XamlReader.Load(languageStream);
                appresouces.MergedDictionaries.Add(resouce);
            }
        }

        /// <summary>
        /// ヘルプファイル（chm）を開く
        /// </summary>
        /// <returns></returns>
        internal static bool HelpFileOpen()
        {
            // Resolved against App.ExePath, whereas tbpFileManager.HelpFile_Show resolves against
            // the Windows Forms StartupPath.
            var file = Path.Combine(App.ExePath, SettngCommons.TBP_HELP);

            if (!File.Exists(file))
            {
                return false;
            }

            // Opens the help with no parent control; returns true as soon as the call is made.
            System.Windows.Forms.Help.ShowHelp(null, file);
            return true;
        }
    }
}
