/*
 * Information dialog for a decoded file. The constructor accepts either a VelmeRaFileReader or a
 * TBCFileReader and keeps it in the matching field. When the window loads, that reader is passed
 * to the view model's InfomationLoaded.
 */
using VelmeRa.Decode;
using System.Windows;

namespace VelmeRaPlayer.View
{
    /// <summary>
    /// InfomationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class InfomationWindow : Window
    {
        private VelmeRaFileReader tboReader;
        private VelmeRa.Contents.Decode.TBCFileReader tbcFReader;
        /// <summary>
        /// Dynamic, so the matching InfomationLoaded overload is chosen at runtime from the
        /// reader's actual type.
        /// </summary>
        private dynamic viewmodel { get { return this.DataContext; } }

        /// <summary>
        /// Leaves DataContext unset and both readers null, so Window_Loaded does nothing.
        /// </summary>
        public InfomationWindow()
        {
            this.InitializeComponent();
            tboReader = null;
            tbcFReader = null;
        }

        public InfomationWindow(object fileReader)
        {
            // Set before InitializeComponent so elements created from XAML already inherit this
            // view model.
            this.DataContext = new ViewModel.InfomationViewModel();
            this.InitializeComponent();

            tboReader = null;
            tbcFReader = null;

            // Any other argument type, including null, leaves both fields null.
            if(fileReader is VelmeRaFileReader)
            {
                tboReader = fileReader as VelmeRaFileReader;
            }
            else if(fileReader is VelmeRa.Contents.Decode.TBCFileReader)
            {
                tbcFReader = fileReader as VelmeRa.Contents.Decode.TBCFileReader;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(tboReader != null)
            {
                viewmodel.InfomationLoaded(tboReader);
            }
            else if(tbcFReader != null)
            {
                viewmodel.InfomationLoaded(tbcFReader);
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
