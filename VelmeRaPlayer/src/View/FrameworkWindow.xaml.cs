/*
 * Dialog window with an OK button that closes it and hyperlinks that open outside the application.
 * A link is first handed to the shell, with iexplore.exe and then explorer.exe tried as fallbacks.
 */
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;

namespace VelmeRaPlayer.View
{
    /// <summary>
    /// FrameworkWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FrameworkWindow : Window
    {
        public FrameworkWindow()
        {
            this.InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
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
            // Marking the event handled stops it from routing further once a process has been
            // started.
            e.Handled = true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
