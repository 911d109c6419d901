/*
 * Shows the application's about dialog. The constructor reads the executing assembly's file
 * version resource into PlayerVersionInfo, copies its FileVersion string into SystemVersion, and
 * then makes the window its own DataContext so XAML bindings can read both. Hyperlink clicks open
 * the link in an external process, and the OK button closes the dialog.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace VelmeRaPlayer.View
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Backs SystemVersion, a plain property without change notification, so bindings only see
        /// the value it holds when DataContext is assigned.
        /// </summary>
        private string _systemversion = null;

        public static readonly DependencyProperty PlayerVersionInfoProperty =
            DependencyProperty.Register(
                nameof(PlayerVersionInfo), typeof(FileVersionInfo), typeof(AboutWindow),
                new UIPropertyMetadata(null));

        public FileVersionInfo PlayerVersionInfo
        {
            get { return (FileVersionInfo)GetValue(PlayerVersionInfoProperty); }
            set { SetValue(PlayerVersionInfoProperty, value); }
        }

        public string SystemVersion
        {
            get { return _systemversion; }
            set { _systemversion = value; }
        }

        public AboutWindow()
        {
            this.InitializeComponent();

            // アセンブリ読込み
            PlayerVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // FileVersion can be null when the assembly carries no version resource.
            SystemVersion = PlayerVersionInfo.FileVersion;

            // Assigned last so bindings resolve against values that are already filled in.
            this.DataContext = this;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Tries the shell's default handler first, then iexplore.exe, then explorer.exe; an
            // exception from the final attempt is not caught here.
            try
            {
                Process.Start(e.Uri.ToString());
            }
            catch (System.Exception)
            {
                try
                {
                    Process.Start("iexplore.exe", e.Uri.ToString());
                }
                catch (System.Exception)
                {
                    Process.Start("explorer.exe", e.Uri.ToString());
                }
            }
            e.Handled = true;
        }
    }
}
