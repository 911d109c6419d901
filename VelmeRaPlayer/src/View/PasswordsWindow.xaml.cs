/*
 * Asks for a password using a view model supplied by the caller and reports the outcome through
 * the view model's Result property. OK closes the window only if the view model accepts the
 * entered password. NG sets Result to false and closes. A left-button press anywhere on the window
 * lets the user drag it.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace VelmeRaPlayer.View
{
	/// <summary>
	/// PasswordsWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class PasswordsWindow : Window
	{
		#region プロパティ.

		/// <summary>ViewModel への参照を返します.</summary>
		private dynamic vm { get { return this.DataContext; } }

		#endregion

		#region コンストラクタ.

		/// <summary>クラスの新しいインスタンスを初期化します.</summary>
		/// <param name="context">ViewModel</param>
		public PasswordsWindow(object context)
		{
			// The context is typed as object and reached through the dynamic vm property, so a
			// missing ToPlaying or Result member fails only at runtime.
			this.DataContext = context;
			InitializeComponent();

			MouseLeftButtonDown += (sender, args) => { this.DragMove(); };
		}
		#endregion

		#region windowイベント.

		/// <summary>ウィンドウを閉じるときの処理.</summary>
		/// <param name="sender">イベント発生元</param>
		/// <param name="e">イベント情報</param>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
		}

		/// <summary>OKが押された時の処理.</summary>
		/// <param name="sender">イベント発生元</param>
		/// <param name="e">イベント情報</param>
		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// If the password is rejected, the window stays open and Result is left unchanged, so
			// the user can try again.
			if (vm.ToPlaying(passText.Password))
			{
				vm.Result = true;
				Close();
			}
		}

		/// <summary>NGが押された時の処理.</summary>
		/// <param name="sender">イベント発生元</param>
		/// <param name="e">イベント情報</param>
		private void ngButton_Click(object sender, RoutedEventArgs e)
		{
			vm.Result = false;
			Close();
		}
		#endregion
	}
}
