/*
 * Starts the WPF player. The constructor reads the saved language, and if the settings cannot be
 * read it deletes them and shuts down. OnStartup records the executable location, merges the
 * language dictionary and requires a framework release value in the registry. It then screens the
 * command-line arguments before creating and showing the main window. Some arguments run a one-off
 * task instead of the player, such as an association check or unpacking a package with an external
 * tool, and the app then exits. With user consent and a network connection, unhandled dispatcher
 * exceptions are written to a dump file, uploaded and deleted.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using VelmeRa.Decode;
using VelmeRa.Data;
using VelmeRa.Object;
using Microsoft.Win32;
using VelmeRaPlayer.Model;
using VelmeRaPlayer.View;
using VelmeRaPlayer.ViewModel;

namespace VelmeRaPlayer
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        public static bool Supervisor { get; set; }
        public static string ExePath { get; private set; }
        public static string ExeFile { get; private set; }
        /// <summary>
        /// Set only when a ModeMedia argument is reached before any argument that stops startup.
        /// </summary>
        public static bool MediaMode { get; private set; }
        /// <summary>
        /// Loaded from the AppLng setting in the constructor, applied in OnStartup, and saved back
        /// by the finalizer when not empty.
        /// </summary>
        public static string CultureName { get; set; }

        public App()
        {
            // Subscribed before anything else, so the dump handler covers every later dispatcher
            // exception.
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
            try
            {
                // A corrupt user settings file shows up as an exception at this read, which the
                // catch below handles.
                CultureName = VelmeRaPlayer.Properties.Settings.Default.AppLng;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                //message
                MessageBox.Show(
                    "The settings file may be corrupted. Initialize the settings and exit.",
                    "System error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                // The inner exception is expected to carry the path of the unreadable file; when
                // that file exists, only it is removed.
                var settingsFile = ((ConfigurationErrorsException)ex.InnerException).Filename;
                if (File.Exists(settingsFile))
                {
                    File.Delete(settingsFile);
                }
                else
                {
                    // ExeFile is assigned only in OnStartup, which has not run yet, so the name
                    // falls back to the first command-line element.
                    var exename = ExeFile ?? Path.GetFileName(Environment.GetCommandLineArgs()[0]);
                    // Every directory beside the app local folder whose name starts with the
                    // executable name is removed recursively; one that cannot be deleted is
                    // skipped so the rest are still tried.
                    foreach (var settingsDir in Directory.EnumerateDirectories(Path.GetDirectoryName(SettingManager.GetAppLocalFolder()),
                                                            exename + "*"))
                    {
                        try { Directory.Delete(settingsDir, true); }
                        catch (Exception) { }
                    }
                }
                // Exit is requested after cleanup, whichever branch ran.
                Shutdown();
            }

        }
        /// <summary>
        /// Saves only when a culture is set, so an empty value never overwrites the stored
        /// language.
        /// </summary>
        ~App()
        {
            if (!string.IsNullOrEmpty(CultureName))
            {
                VelmeRaPlayer.Properties.Settings.Default.AppLng = CultureName;
                VelmeRaPlayer.Properties.Settings.Default.Save();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Supervisor = false;
            // The first command-line element is resolved to a full path so ExePath is absolute;
            // ExePath later locates the unpacker.
            var myFullPath = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
            ExePath = Path.GetDirectoryName(myFullPath);
            ExeFile = Path.GetFileName(myFullPath);
            //Language
            SetLanguage(CultureName);

            // Below the threshold in CheckFor452DotVersion, a notice window is shown modally and
            // the app exits before arguments are read or any main window exists.
            if (!Check452FromRegistry())
            {
                new FrameworkWindow().ShowDialog();
                Shutdown();
                // The return is needed because Shutdown does not stop this method; without it a
                // main window would still be created.
                return;
            }

            if (e.Args.Length != 0)
            {
                // False means an argument was fully handled or cancelled, so nothing more should
                // open.
                if (!ArgsVerification(e.Args))
                {
                    Shutdown();
                    return;
                }
            }

            base.OnStartup(e);
            if (e.Args.Length != 0)
            {
                // The raw arguments are passed on, so the window also receives ModeMedia and any
                // non-package paths.
                MainWindow = new MainWindow(e.Args);
            }
            else
            {
                MainWindow = new MainWindow(null);
            }
            MainWindow.Show();
        }

        /// <summary>
        /// Creates and shows the main window from the arguments, passing null when there are none.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length != 0)
            {
                MainWindow = new MainWindow(e.Args);
            }
            else
            {
                MainWindow = new MainWindow(null);
            }
            MainWindow.Show();
        }
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }


        /// <summary>
        /// Walks the arguments in order and stops at the first one that decides the result.
        /// AdminOption returns false after reporting the registry check, ModeMedia returns true at
        /// once, and a handled package returns false. Any other argument is passed over. For
        /// example, [song, ModeMedia] returns true with MediaMode set, while [ModeMedia, package]
        /// returns true without examining the package.
        /// </summary>
        private bool ArgsVerification(string[] args)
        {
            //arg[0]: Parameter specification(ex. AdminOption)

            foreach (var opt in args)
            {
                switch (opt)
                {
                    case "AdminOption":
                        //special option
                        var optionViewModel = new OptionViewModel();
                        // Success or failure only chooses which resource message is shown.
                        if (optionViewModel.RegistryCheck(null))
                        {
                            tbpMessage.ShowInfomation((Current.TryFindResource("dassociateok") as string), "");
                        }
                        else
                        {
                            tbpMessage.ShowError((Current.TryFindResource("dassociateng") as string), "");
                        }
                        // Returning false ends the app after the message, so this option never
                        // opens the player.
                        return false;
                    case "ModeMedia":
                        MediaMode = true;
                        return true;
                    default:
                        // True means the argument was a package, or an error occurred, and it has
                        // been dealt with, so startup stops; false lets the loop continue.
                        if(VelmeRaPackageDecomp(opt)==true)
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;//not treatment
        }
        /// <summary>
        /// Returns false only when the argument is not identified as a package. A cancelled folder
        /// choice, a finished unpack whatever its result, and any exception all return true.
        /// </summary>
        private bool VelmeRaPackageDecomp(string argpath)
        {
            try
            {
                //Package
                if (VelmeRaFileReader.FileIdentify(argpath) == TBOCategory.Package)
                {
                    // A null or empty folder means the dialog was cancelled; true is still
                    // returned so the app exits without opening.
                    var folder = tbpFileManager.UnpackSave_Dialog("");
                    if (string.IsNullOrEmpty(folder))
                    {
                        return true;
                    }
                    ProcessStartInfo psInfo = new ProcessStartInfo();
                    // The unpacker is expected beside the executable, which is why ExePath must be
                    // set before arguments are checked.
                    psInfo.FileName = Path.Combine(ExePath, tbpCommon.UNTBPK_EXE);
                    // Both paths are wrapped in double quotes so spaces inside them do not split
                    // the arguments.
                    psInfo.Arguments = "\"" + argpath + "\" \"" + folder + "\"";

                    psInfo.CreateNoWindow = true;
                    psInfo.UseShellExecute = false;

                    Process unpacker = Process.Start(psInfo);

                    // Blocks the startup thread until the unpacker exits; exit code 0 counts as
                    // success and any other code as failure.
                    unpacker.WaitForExit();

                    if (unpacker.ExitCode == 0)
                    {
                        tbpMessage.ShowMessage((Current.TryFindResource("dpackok") as string), "");
                    }
                    else
                    {
                        tbpMessage.ShowError((Current.TryFindResource("dpackng") as string), "");
                    }
                    unpacker.Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unidentifiable file or an unpacker that cannot start, is
                // shown as raw text and treated as handled.
                MessageBox.Show(ex.Message);
                return true;
            }
        }
        /// <summary>
        /// Returns early when a merged dictionary's file name without extension parses as a culture
        /// whose Name equals cultureName. A dictionary without a Source, or one whose name is not a
        /// culture, throws and is skipped. Otherwise the path SettingManager gives for that culture
        /// is merged; a null or empty path leaves resources unchanged. For example, a merged
        /// en-US.xaml with cultureName en-US adds nothing.
        /// </summary>
        private static void SetLanguage(string cultureName)
        {
            //まずはカレントディレクトリLanguageのリソースを見る。
            foreach (var dic in Application.Current.Resources.MergedDictionaries)
                try
                {
                    //dicに読み込んでいる言語("ja-JP" or "en-US")が、
                    //cultureInfo.DisplayNameと同じだったら何もしない。
                    //ファイル名を/で区切り、最後の要素(=ファイル名)を取り出し、拡張子を<""に置換して
                    //System.Globalization.CultureInfoオブジェクトを生成しそのプロパティ"Name"でファイル名を取得
                    //言語の設定を同じだったら、対象ファイルを中断する
                    if (System.Globalization.CultureInfo.GetCultureInfo(Path.GetFileNameWithoutExtension(dic.Source.OriginalString)).Name.Equals(cultureName))
                        return;
                }
                catch (Exception)
                {
                }
            //もしLanguageフォルダの言語ファイルを読み込んでいなければ、
            //アプリケーションのLanguageフォルダを読み込む。
            //最初に見つかった言語ファイルを読み込む。1つしか見つからない前提。
            var path = SettingManager.GetLanguagePath(cultureName);
            if (!string.IsNullOrEmpty(path))
            {
                var res = new ResourceDictionary();
                res.Source = new Uri(path);
                // Added after the existing merged dictionaries, so its keys take precedence over
                // earlier ones with the same key.
                Application.Current.Resources.MergedDictionaries.Add(res);
            }
        }

        /// <summary>
        /// Reads Release from the 32-bit view of the local machine hive. A missing key or value
        /// returns false; otherwise the value is cast to int and compared.
        /// </summary>
        bool Check452FromRegistry()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey ndpKey = baseKey.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (ndpKey == null || ndpKey.GetValue("Release") == null)
                {
                    return false;
                }
                return CheckFor452DotVersion((int)ndpKey.GetValue("Release"));
            }
        }

        // Checking the version using >= will enable forward compatibility.
        bool CheckFor452DotVersion(int releaseKey)
        {
            // Any value at or above 379893 returns true; for example, 393295 passes the first
            // test, 380000 the second, and 379000 fails both.
            if (releaseKey >= 393295)
            {
                return true;
            }
            if (releaseKey >= 379893)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Asks the user only when a network connection is reported. The dump holds the assembly
        /// version on its first line, followed by the full exception text. It is deleted after the
        /// upload attempt whether or not the upload succeeded, and any failure along the way is
        /// swallowed.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.Exception.Message);
            if (PlayerUpdate.IsNetworkConnecting() &&
                tbpMessage.ShowQuestion((Current.TryFindResource("duhexeption") as string), "")
                )
            {
                try
                {
                    //send execption...
                    exeAssembly = Assembly.GetExecutingAssembly();
                    var dumpPath = GetDumpPath();
                    if (CreateDumpPath(dumpPath))
                    {
                        var dumptext = exeAssembly.GetName().Version.ToString() + Environment.NewLine + e.Exception.ToString();
                        File.WriteAllText(dumpPath, dumptext);
                        SendDump(dumpPath);
                        File.Delete(dumpPath);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Assigned only in the exception handler, so it is null until the first reported
        /// exception.
        /// </summary>
        Assembly exeAssembly;

        /// <summary>
        /// Uploads with a client timeout of 5000; any exception yields false, and the caller does
        /// not check the result.
        /// </summary>
        private bool SendDump(string dumpfile)
        {
            try
            {
                using (var client = new ExWebClient())
                {
                    client.Timeout = 5000;
                    client.UploadFile(UpdateCommons.URL_DUMP, dumpfile);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the dump file's folder already exists or was created, and false when
        /// creation throws.
        /// </summary>
        private bool CreateDumpPath(string dmpPath)
        {
            var dmpFolder = Path.GetDirectoryName(dmpPath);
            if (Directory.Exists(dmpFolder))
            {
                return true;
            }

            try
            {
                Directory.CreateDirectory(dmpFolder);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The folder is ApplicationData, then the assembly's company, then its title.
        /// </summary>
        private string GetDumpFolder()
        {
            var appfolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AssemblyTitleAttribute titleAttribute = Attribute.GetCustomAttribute(exeAssembly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
            AssemblyCompanyAttribute companyAttribute = Attribute.GetCustomAttribute(exeAssembly, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
            return Path.Combine(appfolder, companyAttribute.Company, titleAttribute.Title);
        }
        private string GetDumpPath()
        {
            var dmpFolder = GetDumpFolder();
            // Names the file with local time to the second as fourteen digits, so dumps from
            // different seconds never share a name.
            string dmpfile = string.Format("UnhandledException_{0}.dmp", DateTime.Now.ToString("yyyyMMddHHmmss"));
            return Path.Combine(dmpFolder, dmpfile);
        }
    }
}
