/*
 * Code-behind for a WPF player control. It exposes dependency properties that the markup binds to
 * for times, seek position, chapters, speed, loop, mute and volume, and it forwards mouse and drag
 * events to the DataContext through late-bound dynamic calls. The DataContext must therefore
 * provide the named methods at runtime. The seek slider shows a time popup whose text comes from
 * the view model's SeekSlider_ToolPopup. On Loaded, both slider thumbs are hooked so that a thumb
 * begins dragging when the pointer enters it with the left button already held; if the templates
 * are not ready yet, one delayed retry runs on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

namespace VelmeRaPlayer.View
{
    /// <summary>
    /// PlayerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PlayerControl : UserControl
    {
        /// <summary>
        /// Registered with a default of Visible, so the controls are shown until something sets or
        /// binds this property.
        /// </summary>
        public static readonly DependencyProperty ControlVisibleProperty = DependencyProperty.Register(
            "ControlVisible", typeof(System.Windows.Visibility), typeof(PlayerControl),
            new FrameworkPropertyMetadata(Visibility.Visible));
        public Visibility ControlVisible
        {
            get { return (Visibility)GetValue(ControlVisibleProperty); }
            set { SetValue(ControlVisibleProperty, value); }
        }

        /// <summary>
        /// The default "Current" is placeholder text that is shown until a time string is set or
        /// bound; DurationTime and BlockCounter below follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register(
            "CurrentTime", typeof(string), typeof(PlayerControl),
            new FrameworkPropertyMetadata("Current"));
        public string CurrentTime
        {
            get { return (string)GetValue(CurrentTimeProperty); }
            set { SetValue(CurrentTimeProperty, value); }
        }

        public static readonly DependencyProperty DurationTimeProperty = DependencyProperty.Register(
            "DurationTime", typeof(string), typeof(PlayerControl),
            new FrameworkPropertyMetadata("Duration"));
        public string DurationTime
        {
            get { return (string)GetValue(DurationTimeProperty); }
            set { SetValue(DurationTimeProperty, value); }
        }

        public static readonly DependencyProperty BlockCounterProperty = DependencyProperty.Register(
            "BlockCounter", typeof(string), typeof(PlayerControl),
            new FrameworkPropertyMetadata("Block"));
        public string BlockCounter
        {
            get { return (string)GetValue(BlockCounterProperty); }
            set { SetValue(BlockCounterProperty, value); }
        }

        /// <summary>
        /// The seek range defaults to 10000.0, and SeekValue below starts at 0.0.
        /// </summary>
        public static readonly DependencyProperty SeekMaximumProperty = DependencyProperty.Register(
            "SeekMaximum", typeof(double), typeof(PlayerControl),
            new FrameworkPropertyMetadata(10000.0));
        public double SeekMaximum
        {
            get { return (double)GetValue(SeekMaximumProperty); }
            set { SetValue(SeekMaximumProperty, value); }
        }

        public static readonly DependencyProperty SeekValueProperty = DependencyProperty.Register(
            "SeekValue", typeof(double), typeof(PlayerControl),
            new FrameworkPropertyMetadata(0.0));
        public double SeekValue
        {
            get { return (double)GetValue(SeekValueProperty); }
            set { SetValue(SeekValueProperty, value); }
        }

        public static readonly DependencyProperty PlayPauseImageProperty = DependencyProperty.Register(
            "PlayPauseImage", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(PlayerControl),
            new FrameworkPropertyMetadata(null));
        public BitmapSource PlayPauseImage
        {
            get { return (BitmapSource)GetValue(PlayPauseImageProperty); }
            set { SetValue(PlayPauseImageProperty, value); }
        }

        /// <summary>
        /// Defaults to Collapsed, so the chapter UI stays hidden until this property is set to
        /// Visible.
        /// </summary>
        public static readonly DependencyProperty ChapterVisibleProperty = DependencyProperty.Register(
            "ChapterVisible", typeof(System.Windows.Visibility), typeof(PlayerControl),
            new FrameworkPropertyMetadata(Visibility.Collapsed));
        public Visibility ChapterVisible
        {
            get { return (Visibility)GetValue(ChapterVisibleProperty); }
            set { SetValue(ChapterVisibleProperty, value); }
        }

        /// <summary>
        /// Typed as a plain Array with a null default, so any element type can be bound and a null
        /// list is the starting state.
        /// </summary>
        public static readonly DependencyProperty ChapterListProperty = DependencyProperty.Register(
            "ChapterList", typeof(System.Array), typeof(PlayerControl),
            new FrameworkPropertyMetadata(null));
        public Array ChapterList
        {
            get { return (Array)GetValue(ChapterListProperty); }
            set { SetValue(ChapterListProperty, value); }
        }

        public static readonly DependencyProperty ChapterIndexProperty = DependencyProperty.Register(
            "ChapterIndex", typeof(int), typeof(PlayerControl),
            new FrameworkPropertyMetadata(0));
        public int ChapterIndex
        {
            get { return (int)GetValue(ChapterIndexProperty); }
            set { SetValue(ChapterIndexProperty, value); }
        }

        /// <summary>
        /// The speed defaults to 1.0 and the volume (PlayVolume below) defaults to 100.0.
        /// </summary>
        public static readonly DependencyProperty PlaySpeedProperty = DependencyProperty.Register(
            "PlaySpeed", typeof(double), typeof(PlayerControl),
            new FrameworkPropertyMetadata(1.0));
        public double PlaySpeed
        {
            get { return (double)GetValue(PlaySpeedProperty); }
            set { SetValue(PlaySpeedProperty, value); }
        }

        public static readonly DependencyProperty LoopONOFFProperty = DependencyProperty.Register(
            "LoopONOFF", typeof(bool), typeof(PlayerControl),
            new FrameworkPropertyMetadata(false));
        public bool LoopONOFF
        {
            get { return (bool)GetValue(LoopONOFFProperty); }
            set { SetValue(LoopONOFFProperty, value); }
        }

        public static readonly DependencyProperty LoopImageProperty = DependencyProperty.Register(
            "LoopImage", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(PlayerControl),
            new FrameworkPropertyMetadata(null));
        public BitmapSource LoopImage
        {
            get { return (BitmapSource)GetValue(LoopImageProperty); }
            set { SetValue(LoopImageProperty, value); }
        }

        public static readonly DependencyProperty MuteONOFFProperty = DependencyProperty.Register(
            "MuteONOFF", typeof(bool), typeof(PlayerControl),
            new FrameworkPropertyMetadata(false));
        public bool MuteONOFF
        {
            get { return (bool)GetValue(MuteONOFFProperty); }
            set { SetValue(MuteONOFFProperty, value); }
        }

        public static readonly DependencyProperty MuteImageProperty = DependencyProperty.Register(
            "MuteImage", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(PlayerControl),
            new FrameworkPropertyMetadata(null));
        public BitmapSource MuteImage
        {
            get { return (BitmapSource)GetValue(MuteImageProperty); }
            set { SetValue(MuteImageProperty, value); }
        }

        public static readonly DependencyProperty PlayVolumeProperty = DependencyProperty.Register(
            "PlayVolume", typeof(double), typeof(PlayerControl),
            new FrameworkPropertyMetadata(100.0));
        public double PlayVolume
        {
            get { return (double)GetValue(PlayVolumeProperty); }
            set { SetValue(PlayVolumeProperty, value); }
        }

        /// <summary>
        /// Set in speedPopup_Closed and consumed in speedButton_Click so that a click that closes
        /// the speed popup does not reopen it straight away.
        /// </summary>
        private bool closedByButton;

        /// <summary>
        /// Every view-model call in this class goes through dynamic dispatch on this value, so a
        /// null DataContext or a missing method raises a runtime binder exception at the call.
        /// </summary>
        private object viewmodel { get { return DataContext; } }

        private TaskScheduler uiScheduler;
        private bool retryQueued;
        public PlayerControl()
        {
            InitializeComponent();

            // Captured in the constructor, which runs on the UI thread, so the delayed retry in
            // UserControl_Loaded runs its continuation on that thread and can touch the sliders.
            this.uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // This flag is never reset, so at most one retry is ever queued during the control's
            // lifetime, even if Loaded fires again later.
            this.retryQueued = false;
        }

        /// <summary>
        /// The slider templates may not be applied yet when Loaded fires, so FindName can return
        /// null and the cast or the Thumb access then throws. The catch schedules one retry only,
        /// guarded by retryQueued. If that retry also fails, the thumbs stay unhooked.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the template or PART_Track is missing, the as-cast gives null and the .Thumb
                // access throws, which sends control to the catch below.
                Thumb volumeThumb = (this.volumeSlider.Template.FindName("PART_Track", this.volumeSlider) as System.Windows.Controls.Primitives.Track).Thumb;
                // Removing the handler before adding it keeps exactly one subscription when Loaded
                // runs more than once or the retry runs.
                volumeThumb.MouseEnter -= Thumb_MouseEnter;
                volumeThumb.MouseEnter += Thumb_MouseEnter;

                Thumb seekThumb = (this.seekingSlider.Template.FindName("PART_Track", this.seekingSlider) as System.Windows.Controls.Primitives.Track).Thumb;
                seekThumb.MouseEnter -= Thumb_MouseEnter;
                seekThumb.MouseEnter += Thumb_MouseEnter;
            }
            catch (Exception)
            {
                if (!this.retryQueued)
                {
                    this.retryQueued = true;
                    // Waits one second, then reruns this handler on the UI scheduler with null
                    // arguments, which the handler does not read.
                    Task.Delay(1000).ContinueWith(task =>
                    {
                        this.UserControl_Loaded(null, null);
                    }, this.uiScheduler);
                }
            }
        }

        /// <summary>
        /// Walks the visual tree below parent depth first, recursing into each child; at each level
        /// it stops scanning the remaining children when it meets a Thumb, and it does not descend
        /// into that Thumb.
        /// </summary>
        private void GetTypeTree(System.Windows.DependencyObject parent, string indent = "")
        {
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                if (child is System.Windows.Controls.Primitives.Thumb)
                {
                    break;
                }

                this.GetTypeTree(child, indent + " ");
            }
        }

        /// <summary>
        /// Passes the sender on to the view model's PlayerControl_MouseEnter; the MouseLeave
        /// handler below does the same with PlayerControl_MouseLeave.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            ((dynamic)viewmodel).PlayerControl_MouseEnter(sender);
        }
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            ((dynamic)viewmodel).PlayerControl_MouseLeave(sender);
        }



        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        { // Slider上のマウスボタンの左クリックを検知して、コントロールの値を移動させる
            // Acts only when the left button is already down and nothing holds mouse capture,
            // which means the press began off the thumb; while the thumb is already dragging it
            // holds capture, so the handler does nothing.
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseDevice.Captured == null)
            {
                // Builds a left-button-down event that reuses the real mouse device and timestamp
                // and raises it on the thumb, so the thumb starts its drag as if it had been
                // pressed directly; RaiseEvent requires RoutedEvent to be set first.
                MouseButtonEventArgs mEvent = new MouseButtonEventArgs(
                     e.MouseDevice, e.Timestamp, MouseButton.Left);
                mEvent.RoutedEvent = MouseLeftButtonDownEvent;
                (sender as Thumb).RaiseEvent(mEvent);
            }
        }


        private void seekSlider_MouseMove(object sender, MouseEventArgs e)
        {
            string strtime;
            // The view model returns the time text for the pointer position; a null or empty
            // result means no popup should be shown.
            strtime = ((dynamic)viewmodel).SeekSlider_ToolPopup(sender, e);
            if (string.IsNullOrEmpty(strtime))
            {
                if (this.seekPopup.IsOpen)
                {
                    this.seekPopup.IsOpen = false;
                }
            }
            else
            {
                // Assigns the text only when it has changed, so mouse moves over the same time
                // leave the TextBlock untouched.
                if (strtime != this.seekTime.Text)
                {
                    this.seekTime.Text = strtime;
                }
                if (!seekPopup.IsOpen)
                {
                    this.seekPopup.IsOpen = true;
                }
                // The position is taken relative to the slider, so the popup follows the pointer
                // along the track.
                System.Windows.Point pnt = e.GetPosition(sender as Slider);
                // Centres the popup on the pointer; for example, with X = 200 and a border 60
                // wide, the offset is 170.
                this.seekPopup.HorizontalOffset = pnt.X - (this.seekBorder.ActualWidth / 2);
                // Moves the popup up by the border's own height relative to its placement target.
                this.seekPopup.VerticalOffset = 0 - this.seekBorder.ActualHeight;
            }
        }

        private void seekSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.seekPopup.IsOpen)
            {
                this.seekPopup.IsOpen = false;
            }
        }

        private void seekSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            ((dynamic)viewmodel).SeekSlider_DragStarted(sender);
        }

        private void seekSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            ((dynamic)viewmodel).SeekSlider_DragCompleted(sender);
            // Closes the time popup once the seek drag ends, after the view model has handled the
            // drag completion.
            if (this.seekPopup.IsOpen)
            {
                this.seekPopup.IsOpen = false;
            }
        }

        private void speedButton_Click(object sender, RoutedEventArgs e)
        {
            // A true flag means this click already closed the popup, so the flag is cleared and
            // the popup stays closed, which lets the button act as a toggle.
            if (closedByButton)
            {
                closedByButton = false;
            }
            else
            {
                this.speedPopup.IsOpen = true;
            }
        }

        private void speedPopup_Closed(object sender, EventArgs e)
        {
            // If the button holds mouse capture while the popup closes, the close came from
            // pressing the button, and the Click that follows must not reopen the popup.
            this.closedByButton = Mouse.Captured == this.speedButton;
        }

        /// <summary>
        /// Speed-slider drag start and completion are both forwarded to the view model, the same
        /// way as the seek slider's drag events.
        /// </summary>
        private void speedSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            ((dynamic)viewmodel).SpeedSlider_DragStarted(sender);
        }

        private void speedSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            ((dynamic)viewmodel).SpeedSlider_DragCompleted(sender);
        }



    }
}
