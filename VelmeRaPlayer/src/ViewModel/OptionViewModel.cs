/*
 * Backs the options dialog. It exposes update, view and five mouse-binding choices plus a language
 * list, loads and saves them through an XmlSettings object, and maintains the shell file
 * associations in the registry. OptionLoad must run before OptionSeve, because saving writes
 * through the settings object that loading stores. Choosing a language writes the culture name
 * straight to App.CultureName instead of going through the settings. RegistryCheck writes the
 * associations when running as administrator; otherwise it only verifies them and offers to
 * restart elevated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Globalization;
using System.Diagnostics;

using Microsoft.Win32;

namespace VelmeRaPlayer.ViewModel
{
    class OptionViewModel : ViewModelBase
    {
        private bool _startupdate;
        private bool _viewfit;
        private bool _seekview;
        /// <summary>
        /// Mouse01Index to Mouse05Index are saved under the Mouse keys LeftS, LeftD, Wheel, Side4Th
        /// and Side5Th, in that order.
        /// </summary>
        private int _mouse01index;
        private int _mouse02index;
        private int _mouse03index;
        private int _mouse04index;
        private int _mouse05index;
        /// <summary>
        /// Culture names kept parallel to LanguageCollection: entry i here belongs to display text
        /// i there, and LanguageIndex indexes both lists.
        /// </summary>
        private List<string> langnameList;
        private int _languageIndex;

        /// <summary>
        /// Assigned by OptionLoad and used by OptionSeve, so OptionSeve needs a prior OptionLoad or
        /// it dereferences null.
        /// </summary>
        private XmlSettings tbp_settings = null;

        public bool StartUpdate
        {
            get { return _startupdate; }
            set
            {
                _startupdate = value;
                RaisePropertyChanged("StartUpdate");
            }
        }

        public bool ViewFit
        {
            get { return _viewfit; }
            set
            {
                _viewfit = value;
                RaisePropertyChanged("ViewFit");
            }
        }

        public bool SeekView
        {
            get { return _seekview; }
            set
            {
                _seekview = value;
                RaisePropertyChanged("SeekView");
            }
        }

        public int Mouse01Index
        {
            get { return _mouse01index; }
            set
            {
                _mouse01index = value;
                RaisePropertyChanged("Mouse01Index");
            }
        }

        public int Mouse02Index
        {
            get { return _mouse02index; }
            set
            {
                _mouse02index = value;
                RaisePropertyChanged("Mouse02Index");
            }
        }

        public int Mouse03Index
        {
            get { return _mouse03index; }
            set
            {
                _mouse03index = value;
                RaisePropertyChanged("Mouse03Index");
            }
        }

        public int Mouse04Index
        {
            get { return _mouse04index; }
            set
            {
                _mouse04index = value;
                RaisePropertyChanged("Mouse04Index");
            }
        }

        public int Mouse05Index
        {
            get { return _mouse05index; }
            set
            {
                _mouse05index = value;
                RaisePropertyChanged("Mouse05Index");
            }
        }

        /// <summary>
        /// Copied from App.Supervisor once, in the constructor.
        /// </summary>
        public bool IsSystemView { get; private set; }

        public List<string> LanguageCollection { get; set; }
        /// <summary>
        /// The value must be a valid index into langnameList, or the indexer throws
        /// ArgumentOutOfRangeException after the change notification has already been raised.
        /// </summary>
        public int LanguageIndex
        {
            get { return _languageIndex; }
            set
            {
                _languageIndex = value;
                RaisePropertyChanged("LanguageIndex");

                // The compare skips rewriting App.CultureName when it already holds the selected
                // name, e.g. when GetlanguageData selects the current culture during construction.
                if (App.CultureName != langnameList[value])
                {
                    App.CultureName = langnameList[value];
                }
            }
        }

        public OptionViewModel()
        {
            // LanguageCollection must exist before GetlanguageData runs, because that method
            // appends to it and then sets LanguageIndex.
            LanguageCollection = new List<string>();
            IsSystemView = App.Supervisor;
            GetlanguageData();
        }

        private void GetlanguageData()
        {
            // en-US is always entry 0, so index 0 stays valid even when no language files are
            // found.
            langnameList = new List<string>();
            langnameList.Add("en-US");
            LanguageCollection.Add("Default (" + langnameList[0] + ")");

            try
            {
                // If listing the files throws, the outer catch ends the loop early; the entries
                // added so far remain, and the two lists are still aligned.
                var langFiles = Model.SettingManager.GetLanguageList();
                for (int i = 0; i < langFiles.Length; i++)
                {
                    var lang = Path.GetFileNameWithoutExtension(langFiles[i]);
                    try
                    {
                        // Keeps the native culture name up to its first space, e.g. de-DE has the
                        // native name "Deutsch (Deutschland)", so the entry reads "Deutsch
                        // (de-DE)".
                        var nativeName = CultureInfo.GetCultureInfo(lang).NativeName.Split(' ')[0];
                        langnameList.Add(lang);
                        LanguageCollection.Add(nativeName + " (" + lang + ")");
                    }
                    catch (Exception)
                    {
                        // When GetCultureInfo throws for a file name, the raw name is still added
                        // to both lists so their indexes stay aligned.
                        langnameList.Add(lang);
                        LanguageCollection.Add(lang);
                        continue;
                    } 
                }
            }
            catch (Exception)
            {
            }
            // 名称の特定
            bool done = false;
            var confname = App.CultureName;
            // Matching is by substring, and the first name that contains the configured name wins;
            // e.g. a configured "ja" selects the first entry containing it, such as ja-JP.
            for (int i = 0; i < langnameList.Count; i++)
            {
                if (langnameList[i].Contains(confname))
                {
                    LanguageIndex = i;
                    done = true;
                    break;
                }
            }
            // With no match, the en-US default at index 0 is selected.
            if (!done) LanguageIndex = 0;
        }

        public void OptionLoad(XmlSettings settings)
        {
            this.tbp_settings = settings;

            // Update always falls back to true. Every other key falls back to the property's
            // current value, so a missing key keeps the in-memory value.
            StartUpdate = Convert.ToBoolean(tbp_settings.GetSetting("Main", "Update", true.ToString()));
            ViewFit = Convert.ToBoolean(tbp_settings.GetSetting("View", "BGFit", ViewFit.ToString()));
            SeekView = Convert.ToBoolean(tbp_settings.GetSetting("View", "Seek", SeekView.ToString()));
            // A stored value that Convert cannot parse throws FormatException, and the properties
            // after it stay unread.
            Mouse01Index = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "LeftS", Mouse01Index.ToString()));
            Mouse02Index = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "LeftD", Mouse02Index.ToString()));
            Mouse03Index = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "Wheel", Mouse03Index.ToString()));
            Mouse04Index = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "Side4Th", Mouse04Index.ToString()));
            Mouse05Index = Convert.ToInt32(tbp_settings.GetSetting("Mouse", "Side5Th", Mouse05Index.ToString()));
        }

        public void OptionSeve()
        {
            // Writes the same section and key pairs that OptionLoad reads. The language is not
            // part of this save, because LanguageIndex stores it in App.CultureName directly.
            tbp_settings.SetSetting("Main", "Update", StartUpdate.ToString());
            tbp_settings.SetSetting("View", "BGFit", ViewFit.ToString());
            tbp_settings.SetSetting("View", "Seek", SeekView.ToString());
            tbp_settings.SetSetting("Mouse", "LeftS", Mouse01Index.ToString());
            tbp_settings.SetSetting("Mouse", "LeftD", Mouse02Index.ToString());
            tbp_settings.SetSetting("Mouse", "Wheel", Mouse03Index.ToString());
            tbp_settings.SetSetting("Mouse", "Side4Th", Mouse04Index.ToString());
            tbp_settings.SetSetting("Mouse", "Side5Th", Mouse05Index.ToString());

            // Values are only persisted by this call; the SetSetting calls above stage them in the
            // settings object.
            tbp_settings.SettingsSave();
        }

        /// <summary>
        /// Returns true when the associations were written (administrator) or found complete
        /// (non-administrator). Returns false when writing or checking throws, or when something is
        /// missing; in that case the user may be offered an elevated restart. Owner is passed
        /// through to RunElevated.
        /// </summary>
        public bool RegistryCheck(Window Owner = null)
        {
            // True: レジストリの更新確認.
            // False: 表示する必要なし.
            if (IsAdministrator())
            {
                // 管理者権限での実行
                try
                {
                    // ClassRoot runs first; if it throws, LocalMachine is skipped and false is
                    // returned.
                    ClassRoot();
                    LocalMachine();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                // 管理権限無し
                try
                {
                    // Both checks must pass, and && skips the machine-wide check once the
                    // class-root check fails.
                    if (ClassRoot_Check() && LocalMachine_Check())
                    {
                        return true;
                    }
                    else
                    {
                        // Asks using the "dadmin" resource text. Confirming starts an elevated
                        // copy, whose return value is not used here, and false is returned either
                        // way.
                        if (Model.tbpMessage.ShowQuestion(Application.Current.TryFindResource("dadmin") as string, ""))
                        {
                            // 再起動
                            RunElevated(Owner);
                        }
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private bool IsAdministrator()
        {
            // True when the current Windows token belongs to the built-in Administrators role.
            var id = System.Security.Principal.WindowsIdentity.GetCurrent();
            var princ = new System.Security.Principal.WindowsPrincipal(id);

            return princ.IsInRole(
                System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Read-only counterpart of ClassRoot. The application's ProgID key, its DefaultIcon subkey
        /// and its Shell\Open\Command subkey must each have a default value, and every extension in
        /// both lists must exist with a default value. Only presence is checked; the values are not
        /// compared to what ClassRoot would write.
        /// </summary>
        private bool ClassRoot_Check()
        {
            using (var classes = Registry.ClassesRoot)
            {
                using (var application_root = classes.OpenSubKey("VelmeRaPlayer"))
                {
                    // A missing ProgID key and a ProgID key without a default value both fail the
                    // check.
                    if (application_root == null || application_root.GetValue(null) == null)
                    {
                        return false;
                    }
                    else
                    {
                        using (var app_icon = application_root.OpenSubKey("DefaultIcon"))
                        {
                            if (app_icon == null || app_icon.GetValue(null) == null)
                            {
                                return false;
                            }
                        }

                        using (var app_cmd = application_root.OpenSubKey(@"Shell\Open\Command"))
                        {
                            if (app_cmd == null || app_cmd.GetValue(null) == null)
                            {
                                return false;
                            }
                        }
                    }
                }

                // The first extension key that is missing or has no default value fails the whole
                // check at once.
                foreach (var item in VelmeRa.Data.FileCommons.TB_REGISTEXTENSIONS)
                {
                    using (var registry = classes.OpenSubKey(item))
                    {
                        if (registry == null)
                        {
                            return false;
                        }
                        else
                        {
                            if (registry.GetValue(null) == null)
                            {
                                return false;
                            }
                        }
                    }
                }

                foreach (var item in VelmeRa.Contents.TBCCommons.TBC_EXTENSIONS)
                {
                    using (var registry = classes.OpenSubKey(item))
                    {
                        if (registry == null)
                        {
                            return false;
                        }
                        else
                        {
                            if (registry.GetValue(null) == null)
                            {
                                return false;
                            }
                        }
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// Read-only counterpart of LocalMachine. It requires the RegisteredApplications entry, the
        /// LocalizedString value, both Capabilities strings, and a FileAssociations value for every
        /// extension in both lists. It checks presence, not content.
        /// </summary>
        private bool LocalMachine_Check()
        {
            // RegistryView.Registry32 selects the 32-bit view, which on 64-bit Windows maps to
            // WOW6432Node; LocalMachine writes in the same view.
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var software_root = localMachine.OpenSubKey("SOFTWARE"))
                {
                    using (var registeredapp = software_root.OpenSubKey("RegisteredApplications"))
                    {
                        // The application's value under RegisteredApplications must exist; its
                        // path is not compared.
                        if (registeredapp == null || registeredapp.GetValue("VelmeRaPlayer", null) == null)
                        {
                            return false;
                        }
                    }

                    using (var appdatas = software_root.OpenSubKey(@"LORSARIX\VelmeRaPlayer"))
                    {
                        if (appdatas == null || appdatas.GetValue("LocalizedString", null) == null)
                        {
                            return false;
                        }

                        using (var capability = appdatas.OpenSubKey("Capabilities"))
                        {
                            if (capability == null || capability.GetValue("ApplicationDescription", null) == null)
                            {
                                return false;
                            }
                            if (capability.GetValue("ApplicationName", null) == null)
                            {
                                return false;
                            }

                            using (var pgids = capability.OpenSubKey("FileAssociations"))
                            {
                                if (pgids == null)
                                {
                                    return false;
                                }
                                // Each extension from both lists must have its own value name in
                                // FileAssociations.
                                foreach (var item in VelmeRa.Data.FileCommons.TB_REGISTEXTENSIONS)
                                {
                                    if (pgids.GetValue(item, null) == null)
                                    {
                                        return false;
                                    }
                                }
                                foreach (var item in VelmeRa.Contents.TBCCommons.TBC_EXTENSIONS)
                                {
                                    if (pgids.GetValue(item, null) == null)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }

                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Creates or updates the ProgID under HKEY_CLASSES_ROOT and points every extension in both
        /// lists at it. Values are written only when missing or different, so repeated runs leave a
        /// correct registry unchanged.
        /// </summary>
        private void ClassRoot()
        {
            using (var classes = Registry.ClassesRoot)
            {
                using (var application_root = classes.CreateSubKey("VelmeRaPlayer"))
                {
                    var value = application_root.GetValue(null);
                    var regtitle = Application.Current.TryFindResource("regtitle") as string;
                    // The title comes from the "regtitle" resource and is rewritten whenever it
                    // differs, so a change in that resource text takes effect on the next run.
                    if (value == null || (string)value != regtitle)
                    {
                        application_root.SetValue(null, regtitle, RegistryValueKind.String);
                    }

                    using (var app_icon = application_root.CreateSubKey("DefaultIcon"))
                    {
                        // The icon and the open command are only set when absent, so an existing
                        // entry is never replaced, even if the executable has moved since.
                        if (app_icon.GetValue(null) == null)
                        {
                            // Uses the executable path with icon index 0: a path P becomes "P,0".
                            app_icon.SetValue(null, Environment.GetCommandLineArgs()[0] + ",0", RegistryValueKind.String);
                        }
                    }

                    using (var app_cmd = application_root.CreateSubKey(@"Shell\Open\Command"))
                    {
                        if (app_cmd.GetValue(null) == null)
                        {
                            // Both the executable path and %1 are quoted so that paths containing
                            // spaces arrive as one argument each; the shell substitutes the opened
                            // file's path for %1.
                            app_cmd.SetValue(null, "\"" + Environment.GetCommandLineArgs()[0] + "\" \"%1\"", RegistryValueKind.String);
                        }
                    }
                }

                
                // Each extension key's default value names the ProgID, which links the extension
                // to the open command above.
                foreach (var item in VelmeRa.Data.FileCommons.TB_REGISTEXTENSIONS)
                {
                    using (var registry = classes.CreateSubKey(item))
                    {
                        var value = registry.GetValue(null);
                        if (value == null || (string)value != "VelmeRaPlayer")
                        {
                            registry.SetValue(null, "VelmeRaPlayer", RegistryValueKind.String);
                        }
                    }
                }

                foreach (var item in VelmeRa.Contents.TBCCommons.TBC_EXTENSIONS)
                {
                    using (var registry = classes.CreateSubKey(item))
                    {
                        var value = registry.GetValue(null);
                        if (value == null || (string)value != "VelmeRaPlayer")
                        {
                            registry.SetValue(null, "VelmeRaPlayer", RegistryValueKind.String);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the Default Programs registration in the 32-bit HKLM view. That covers the
        /// RegisteredApplications entry pointing at the Capabilities key, the LocalizedString, the
        /// description and name taken from resources, and a FileAssociations map from every
        /// extension to the ProgID.
        /// </summary>
        private void LocalMachine()
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Keys are opened writable. RegisteredApplications is opened rather than created,
                // so if it is absent, the resulting exception makes RegistryCheck return false.
                using (var software_root = localMachine.OpenSubKey("SOFTWARE", true))
                {
                    using (var registeredapp = software_root.OpenSubKey("RegisteredApplications", true))
                    {
                        var value = registeredapp.GetValue("VelmeRaPlayer", null);
                        // The stored path must equal the Capabilities key created below, so both
                        // strings have to change together.
                        if (value == null || (string)value != @"SOFTWARE\LORSARIX\VelmeRaPlayer\Capabilities")
                        {
                            registeredapp.SetValue("VelmeRaPlayer", @"SOFTWARE\LORSARIX\VelmeRaPlayer\Capabilities", RegistryValueKind.String);
                        }
                    }

                    // CreateSubKey opens the key when it exists and creates it otherwise, so this
                    // works on first and repeated runs.
                    using (var appdatas = software_root.CreateSubKey(@"LORSARIX\VelmeRaPlayer"))
                    {
                        if (appdatas.GetValue("LocalizedString", null) == null)
                        {
                            appdatas.SetValue("LocalizedString", "VelmeRaPlayer", RegistryValueKind.String);
                        }

                        using (var capability = appdatas.CreateSubKey("Capabilities"))
                        {
                            var value = capability.GetValue("ApplicationDescription", null);
                            // The description and the name are both compared with the current
                            // resource text, so a change in either resource updates the registry
                            // on the next administrator run.
                            var desc = Application.Current.TryFindResource("regdesc") as string;
                            if (value == null || (string)value != desc)
                            {
                                capability.SetValue("ApplicationDescription", desc, RegistryValueKind.String);
                            }

                            value = capability.GetValue("ApplicationName", null);
                            var title = Application.Current.TryFindResource("title") as string;
                            if (value == null || (string)value != title)
                            {
                                capability.SetValue("ApplicationName", title, RegistryValueKind.String);
                            }

                            // Value names are the extensions and their data is the ProgID,
                            // mirroring the class-root keys written by ClassRoot.
                            using (var pgids = capability.CreateSubKey("FileAssociations"))
                            {
                                foreach (var item in VelmeRa.Data.FileCommons.TB_REGISTEXTENSIONS)
                                {
                                    var progId = pgids.GetValue(item, null);
                                    if (progId == null || (string)progId != "VelmeRaPlayer")
                                    {
                                        pgids.SetValue(item, "VelmeRaPlayer", RegistryValueKind.String);
                                    }
                                }
                                foreach (var item in VelmeRa.Contents.TBCCommons.TBC_EXTENSIONS)
                                {
                                    var progId = pgids.GetValue(item, null);
                                    if (progId == null || (string)progId != "VelmeRaPlayer")
                                    {
                                        pgids.SetValue(item, "VelmeRaPlayer", RegistryValueKind.String);
                                    }
                                }
                            }
                        }

                    }

                }
            }
        }

        /// <summary>
        /// 管理者権限で再起動.
        /// </summary>
        private bool RunElevated(Window Owner = null, bool waitExit = false)
        {
            // Restarts the executable through the shell with the runas verb, which brings up the
            // elevation prompt, and passes the argument AdminOption. Returns false when the start
            // throws Win32Exception, as it does when the prompt is declined.
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = Environment.GetCommandLineArgs()[0];
            startInfo.UseShellExecute = true;
            startInfo.Verb = "runas";
            startInfo.Arguments = "AdminOption";
            try
            {
                // The using disposes only the Process handle; the started process keeps running.
                // With waitExit, this call blocks until the elevated copy exits.
                using (var process = Process.Start(startInfo))
                if (waitExit)
                {
                    process.WaitForExit();
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // error
                return false;
            }

            return true;
        }
    }
}
