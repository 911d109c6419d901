using System.Windows;
using System.Windows.Controls;

namespace VelmeRaPlayer.View
{
    /// <summary>
    /// ContextDictionary.xaml の相互作用ロジック
    /// </summary>
    public partial class ContextDictionary : ResourceDictionary
    {
    }
}
