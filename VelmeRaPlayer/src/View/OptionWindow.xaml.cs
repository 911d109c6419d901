/*
 * Shows the options dialog: on load it hands a settings object to the view model, and it saves
 * through the view model only when the dialog closes with a true DialogResult. A button can open
 * the Windows default-programs page in Control Panel. The constructor that takes settings runs the
 * parameterless one first, then replaces the settings that one created with the caller's.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using VelmeRaPlayer.Model;
using VelmeRaPlayer.ViewModel;

namespace VelmeRaPlayer.View
{
	/// <summary>
	/// OptionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class OptionWindow : Window
	{
		/// <summary>設定クラス.</summary>
		private XmlSettings Settings;

		/// <summary>ViewModel への参照を返します.</summary>
		private dynamic viewmodel { get { return this.DataContext; } }

		/// <summary>コンストラクタ.</summary>
		public OptionWindow()
		{
			// DataContext is set before InitializeComponent so that bindings in the markup resolve
			// against this view model from the start.
			this.DataContext = new OptionViewModel();
			InitializeComponent();
			Settings = new XmlSettings(default(tbpArgs));
		}

		/// <summary>コンストラクタ.</summary>
		/// <param name="_settings">設定クラス</param>
		public OptionWindow(XmlSettings _settings):this()
		{
			// This replaces the settings built by the chained constructor. Window_Loaded later
			// passes whatever object is held here to the view model.
			Settings = _settings;
		}

		/// <summary>ウィンドウをロードしたときの処理.</summary>
		/// <param name="sender">イベント発生元</param>
		/// <param name="e">イベント情報</param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			viewmodel.OptionLoad(Settings);
		}

		/// <summary>
		/// 関連付けボタンが押された時の処理.
		/// </summary>
		/// <param name="sender">イベント発生元</param>
		/// <param name="e">イベント情報</param>
		private void AssociationButton_Click(object sender, RoutedEventArgs e)
		{
			// The default-programs page opens only when the view model's check returns true. Owner
			// is passed through unchanged.
			if (viewmodel.RegistryCheck(Owner))
			{
				//---既定のプログラムページを表示.
				Process.Start(Path.Combine(Environment.SystemDirectory,"control.exe"),"/name Microsoft.DefaultPrograms /page pageDefaultProgram");
			}
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// Window_Closing saves only when DialogResult is true, so any other way of closing the
			// dialog skips saving.
			DialogResult = true;
			Close();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// DialogResult is nullable. Closing from the title bar leaves it not true, so nothing
			// is saved.
			if (DialogResult == true)
			{
				viewmodel.OptionSeve();
			}
		}
	}
}
