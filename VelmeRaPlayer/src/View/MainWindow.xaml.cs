/*
 * Code-behind for the main player window. It sets a MainViewModel as DataContext and forwards most
 * window, mouse, drag-and-drop, key and routed-command events to it through the dynamic vm
 * property, so those calls are bound only at run time. Window_Loaded builds Settings from the
 * parsed command-line arguments and calls vm.StartUp before any startup file is opened; the option
 * dialogs later reuse that Settings object. Messenger registrations let the view model ask this
 * window for modal dialogs and message boxes. A static constructor uses reflection to keep menus
 * and popups opening in the standard direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Media;
using SharpDX;
using SharpDX.MediaFoundation;
using VelmeRaPlayer.Model;
using VelmeRaPlayer.ViewModel;
using Point = System.Windows.Point;
using WinForms = System.Windows.Forms;

namespace VelmeRaPlayer.View
{
    /// <summary>
    /// MainWindow.xaml に対する相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private string[] Args;

        /// <summary>
        /// Typed as dynamic, so members called on the view model are not checked by the compiler; a
        /// misnamed member fails only at run time with a binder exception.
        /// </summary>
        private dynamic vm
        {
            get { return this.DataContext; }
        }

        /// <summary>
        /// Assigned only in Window_Loaded, so it is null until the window has loaded.
        /// </summary>
        private XmlSettings Settings;
        /// <summary>
        /// Created in Window_Loaded; whether it is currently a child of mainGrid is the on/off
        /// state of scribble mode.
        /// </summary>
        private GraffitiControl Graffiti;

        /// <summary>
        /// Runs once before the first window is created. Subscribing to StaticPropertyChanged
        /// re-applies the alignment whenever any system parameter changes, for example when the
        /// user switches the handedness setting.
        /// </summary>
        static MainWindow()
        {
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += (sender, args) => EnsureStandardPopupAlignment();
        }

        /// <summary>
        /// When the system asks for right-aligned menu drops, writes false into the private static
        /// field through reflection. If the field was not found, MenuDropInfo is null and nothing
        /// changes. Static field initializers run before the static constructor body, so
        /// MenuDropInfo is already set on the first call.
        /// </summary>
        private static void EnsureStandardPopupAlignment()
        {
            if (SystemParameters.MenuDropAlignment && MenuDropInfo != null)
                MenuDropInfo.SetValue(null, false);
        }

        public MainWindow(string[] _args = null)
        {
            // Set before InitializeComponent so that bindings declared in XAML resolve against the
            // view model as they are created.
            this.DataContext = new MainViewModel();

            InitializeComponent();
            // Lets the user drag the window by any free area, but only while no capture selection
            // is drawn (empty screenArea bounds) and the window still has a border.
            this.MouseLeftButtonDown += (sender, args) =>
            {
                if (screenArea.Bounds == Rect.Empty && this.WindowStyle != WindowStyle.None)
                    DragMove();
            };

            // Gives the view model a way to close this window without holding a reference to it;
            // an action already set by the view model is kept.
            if (vm.CloseAction == null)
                vm.CloseAction = new Action(() => Close());

            Args = _args;

            // DialogMessenger writes the chosen button back into the same message object, so the
            // sender reads Result from it after sending.
            Messenger.Default.Register<DialogBoxMessage>(this, DialogMessenger);
            Messenger.Default.Register<WindowMessage>(this, WindowMessenger);
        }

        /// <summary>
        /// Maps each message type to a dialog owned by this window. Every case opens it modally,
        /// and types not listed do nothing. For Option, the view model reloads settings only when
        /// the dialog returns true.
        /// </summary>
        public void WindowMessenger(WindowMessage winMsg)
        {
            switch (winMsg.Type)
            {
                case WinMsgType.About:
                    {
                        var about = new AboutWindow();
                        about.Owner = this;
                        about.ShowDialog();
                        break;
                    }
                case WinMsgType.Infomation:
                    {
                        var win = new InfomationWindow();
                        win.Owner = this;
                        win.ShowDialog();
                        break;
                    }
                case WinMsgType.Option:
                    if (new OptionWindow(Settings) { Owner = this }.ShowDialog() == true)
                        vm.SettingUpdate();
                    break;
                case WinMsgType.Passwords:
                    var pw = new PasswordsWindow(winMsg.Context) { Owner = this };
                    pw.ShowDialog();
                    break;

                case WinMsgType.Updater:
                    var upd = new UpdateWindow(winMsg.Context) { Owner = this };
                    upd.ShowDialog();
                    break;
            }
        }

        public void DialogMessenger(DialogBoxMessage diagMsg)
        {
            diagMsg.Result = MessageBox.Show(
                diagMsg.Message,
                diagMsg.Caption,
                diagMsg.Button,
                diagMsg.Icon
            );
        }

        /// <summary>
        /// Minimum size is derived after layout, because the bars' ActualHeight is only known then.
        /// Example: a backImage MinWidth of 320 with 4-pixel vertical resize borders gives MinWidth
        /// 320 + 4 * 2 = 328.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.MinWidth = backImage.MinWidth + SystemParameters.ResizeFrameVerticalBorderWidth * 2;
            this.MinHeight = backImage.MinHeight + SystemParameters.ResizeFrameHorizontalBorderHeight * 2 +
                SystemParameters.CaptionHeight +
                menuBar.ActualHeight + controlBar.ActualHeight + statusBar.ActualHeight;
            
            vm.BackScroller = imgscroller;

            Graffiti = new GraffitiControl();
            // The eraser is a 32 by 32 square in device-independent units.
            graffitiCanvas.EraserShape = new RectangleStylusShape(32, 32);

            // Order matters: arguments are parsed, Settings is built from them, and StartUp
            // configures the view model before an optional startup file is opened.
            var tbpArgs = tbpArgsIdentify.GetArgsIdentify(Args);
            Settings = new XmlSettings(tbpArgs);
            vm.StartUp(Settings);

            if (!string.IsNullOrEmpty(tbpArgs.StartupPath))
            {
                vm.FileOpen(tbpArgs.StartupPath);
            }

        }

        /// <summary>
        /// A WPF Popup does not follow its owner when the window moves. Nudging HorizontalOffset up
        /// by one and back down forces it to recompute its position while leaving the net offset
        /// unchanged.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            if (resultPopup.IsOpen)
            {
                resultPopup.HorizontalOffset += 1.0;
                resultPopup.HorizontalOffset -= 1.0;
            }

            base.OnLocationChanged(e);
        }

        /// <summary>
        /// Shows the copy cursor only for file drops the view model accepts. Setting Handled stops
        /// child controls from overriding the chosen effect.
        /// </summary>
        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];

                if (vm.DragFileCheck(files))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // Only the first dropped path is opened; any further paths are ignored.
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];

            vm.FileOpen(files[0]);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            vm.PreviewKeyDown(sender, e);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reports the window rectangle in screen coordinates (Left, Top, actual size) before
            // forwarding the resize.
            vm.CaptureArea(new Rect(Left, Top, this.ActualWidth, this.ActualHeight));

            vm.window_SizeChanged(sender, e);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            vm.ShutDown();
        }

        /// <summary>
        /// The drag handler always runs on press. The general mouse handler runs on press in
        /// windowed mode, and on release instead (in mainGrid_PreviewMouseUp) when the window is
        /// borderless.
        /// </summary>
        private void mainGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            vm.PlayGrid_DragEvent(sender,e);
            if (this.WindowStyle != WindowStyle.None) { vm.PlayerGrid_MouseEvent(sender, e); }
        }

        private void mainGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowStyle == WindowStyle.None)
            {
                vm.PlayerGrid_MouseEvent(sender, e);
            }
        }

        private void urlGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => vm.ReferURL_IsVisibleChanged(sender);

        private void graffitiCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double click reaches the view model; single clicks are left to
            // the ink canvas.
            if (e.ButtonState== MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                vm.GraffitiCanvas_MouseEvent();
        }

        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.FileOpen(null);
        }

        private void ScreenCaptcha_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A maximized WPF window reports its restored position in Left and Top. So when
            // maximized, the area becomes the screen containing that point: its working area when
            // the window has a border, or its full bounds when borderless. The coordinates are
            // truncated to int for the WinForms lookup.
            var captureArea = new Rect(Left, Top, ActualWidth, ActualHeight);

            if (WindowState == WindowState.Maximized)
            {
                var screen = this.WindowStyle != WindowStyle.None ? WinForms.Screen.GetWorkingArea(new System.Drawing.Point((int)captureArea.X, (int)captureArea.Y)) : WinForms.Screen.GetBounds(new System.Drawing.Point((int)captureArea.X, (int)captureArea.Y));

                captureArea = new Rect(screen.X, screen.Y, screen.Width, screen.Height);
            }

            vm.CaptureArea(captureArea);

            vm.ScreenCapture(e.Parameter as string,
                new Size(graffitiCanvas.ActualWidth, graffitiCanvas.ActualHeight),
                screenArea);
        }

        private void CapturePath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The crosshair cursor appears only when the view model reports that a selection has
            // started.
            if (vm.capPath_MouseLeftButtonDown(sender, e)) this.Cursor = Cursors.Cross;
        }

        private void CapturePath_MouseMove(object sender, MouseEventArgs e)
        {
            vm.capPath_MouseMove(sender, e);
        }

        /// <summary>
        /// Restores the cursor and, when the view model returns two window-relative corner points,
        /// converts them to screen coordinates before capturing. The overlay geometry and the
        /// capture state are cleared whether or not a capture took place.
        /// </summary>
        private void CapturePath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Arrow;

            Point[] points;

            if ((points = vm.capPath_MouseLeftButtonUp(sender, e)) != null)
                vm.RectangleCapture(this.PointToScreen(points[0]), this.PointToScreen(points[1]));

            screenArea.Geometry1 = Geometry.Empty;
            screenArea.Geometry2 = Geometry.Empty;

            vm.ResetCapture();
        }

        private void PropertiesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes this window's native handle source to the view model. A null reader means there
            // is nothing to show.
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;

            var fileReader = vm.FileProperty(hwndSource);

            if (fileReader != null)
            {
                var infoWindow = new InfomationWindow(fileReader);
                infoWindow.Owner = this;
                infoWindow.ShowDialog();
            }
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void ControlView_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.BarIsChecked(e.Parameter as string);
        }

        private void FullScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.FullScreen();
        }

        private void PlayCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.PlayPause();
        }

        private void StopCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.Stop();
        }

        private void PreviousCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.PreviousBlock();
        }

        private void NextCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.NextBlock();
        }

        private void TopBlockCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.TopBlock();
        }

        private void LoopBlockCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.LoopBlockSwitch();
        }

        private void MuteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles mute by flipping the view model's current flag.
            vm.MuteONOFF = !vm.MuteONOFF;
        }
        /// <summary>
        /// Picks the first preset strictly above the current speed, so speeds between presets still
        /// step correctly. Example: 1.2 goes to 1.5 and 1.0 goes to 1.5. At 4.0 or above, nothing
        /// is found and the speed stays as it is.
        /// </summary>
        private void SpeedUpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var sprate = vm.PlaySpeed;
            int index = Array.FindIndex(speedRates, (double preset) => preset > sprate);
            if (index >= 0)
            {
                vm.PlaySpeed = speedRates[index];
            }
        }

        /// <summary>
        /// Picks the last preset strictly below the current speed. Example: 1.2 goes to 1.0. At 0.8
        /// or below, the speed is unchanged.
        /// </summary>
        private void SpeedDownCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var sprate = vm.PlaySpeed;
            int index = Array.FindLastIndex(speedRates, (double preset) => preset < sprate);
            if (index >= 0)
            {
                vm.PlaySpeed = speedRates[index];
            }
        }

        private void SpeedNormalCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.PlaySpeed = 1.0;
        }

        /// <summary>
        /// Same flow as the Option message: settings are reapplied only when the dialog is
        /// confirmed.
        /// </summary>
        private void OptionScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (new OptionWindow(Settings) { Owner = this }.ShowDialog() == true)
                vm.SettingUpdate();
        }

        #region コマンド

        public static readonly RoutedCommand ScreenCaptcha = new RoutedCommand();
        public static readonly RoutedCommand ControlView = new RoutedCommand();
        public static readonly RoutedCommand FullScreen = new RoutedCommand();
        public static readonly RoutedCommand MediaStop = new RoutedCommand();
        public static readonly RoutedCommand MediaTopBlock = new RoutedCommand();
        public static readonly RoutedCommand MediaLoopBlock = new RoutedCommand();
        public static readonly RoutedCommand MediaSpeedUp = new RoutedCommand();
        public static readonly RoutedCommand MediaSpeedDown = new RoutedCommand();
        public static readonly RoutedCommand MediaSpeedNormal = new RoutedCommand();
        /// <summary>
        /// Must stay sorted ascending, because the speed-up and speed-down handlers search it by
        /// order.
        /// </summary>
        private static readonly double[] speedRates = new double[] { 0.8, 1.0, 1.5, 2.0, 2.5, 3.0, 4.0 };
        public static readonly RoutedCommand OptionScreen = new RoutedCommand();
        public static readonly RoutedCommand ScribbleMode = new RoutedCommand();
        public static readonly RoutedCommand ComponentExtruct = new RoutedCommand();
        public static readonly RoutedCommand HomePage = new RoutedCommand();
        public static readonly RoutedCommand UpdateScreen = new RoutedCommand();
        public static readonly RoutedCommand AboutScreen = new RoutedCommand();
        /// <summary>
        /// Reflection handle to a private static field of SystemParameters; null if the field is
        /// not found.
        /// </summary>
        private static readonly FieldInfo MenuDropInfo = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// When turning off, the view model is notified before the overlay is removed from
        /// mainGrid. When turning on, the overlay is placed in column 1 and added before the view
        /// model is notified.
        /// </summary>
        private void ScribbleMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mainGrid.Children.Contains(Graffiti))
            {
                vm.ScribbleMode();
                mainGrid.Children.Remove(Graffiti);
            }
            else
            {
                Grid.SetColumn(Graffiti, 1);
                mainGrid.Children.Add(Graffiti);
                vm.ScribbleMode();
            }
        }

        /// <summary>
        /// The parameter is cast rather than converted with as, so a non-string parameter throws
        /// InvalidCastException instead of passing null.
        /// </summary>
        private void ComponentExtruct_Executed(object sender, ExecutedRoutedEventArgs e) => vm.ComponentOutput((string)e.Parameter);

        private void HelpCommand_Executed(object sender, ExecutedRoutedEventArgs e) => vm.HelpShow();

        #endregion

        /// <summary>
        /// Every command bound to this handler is always enabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Tries to open the address with the shell's default handler first, then by launching a
        /// browser executable directly, and finally through explorer. Each attempt runs only if the
        /// previous one threw.
        /// </summary>
        private void HomePage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/");
            }
            catch (Exception)
            {
                //すいません。Windows 10だとwww～だとfileが見つからないとエラー出るので対策です…
                try
                {
                    System.Diagnostics.Process.Start("iexplore.exe", "http://www.vendor.example/");
                }
                catch (Exception)
                {
                    System.Diagnostics.Process.Start("explorer.exe", "http://www.vendor.example/");
                }
            }
        }

        private void UpdateScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // After the modal update dialog closes, the main window closes itself if the model
            // reports IsUpdate.
            var model = new UpdateViewModel(false);
            var update = new UpdateWindow(model);
            update.Owner = this;
            update.ShowDialog();

            if (model.IsUpdate) this.Close();
        }

        private void AboutScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opened modeless here, unlike the About message in WindowMessenger, so the main
            // window stays usable while it is open.
            var about = new AboutWindow();
            about.Owner = this;
            about.Show();
        }
    }


}
