/*
 * User control with no behaviour of its own beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelmeRaPlayer.View
{
    /// <summary>
    /// GraffitiControl.xaml の相互作用ロジック
    /// </summary>
    public partial class GraffitiControl : UserControl
    {
        public GraffitiControl()
        {
            this.InitializeComponent();
        }
    }
}
