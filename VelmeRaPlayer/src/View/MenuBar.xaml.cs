/*
 * A menu-bar user control whose MenuVisible dependency property, a Visibility that defaults to
 * Visible, can be set or bound from XAML to show or hide the menu.
 */
using System.Windows;
using System.Windows.Controls;
 
namespace VelmeRaPlayer.View
{
	/// <summary>
	/// MenuBar.xaml の相互作用ロジック
	/// </summary>
	public partial class MenuBar : UserControl
	{
		#region プロパティ.

		/// <summary>ViewModel への参照を返します.</summary>
		private dynamic viewmodel { get { return this.DataContext; } }

		/// <summary>メニューの表示状態.</summary>
		public static readonly DependencyProperty MenuVisibleProperty = DependencyProperty.Register(
			"MenuVisible", typeof(Visibility),
			typeof(MenuBar), new FrameworkPropertyMetadata(Visibility.Visible));

		/// <summary>メニューの表示状態.</summary>
		public Visibility MenuVisible { get { return (Visibility)GetValue(MenuVisibleProperty); } set { SetValue(MenuVisibleProperty, value); } }

		#endregion

		public MenuBar()
		{
			// Builds the control tree from the XAML markup; named elements in it are null until
			// this runs.
			InitializeComponent();
		}
	}
}
