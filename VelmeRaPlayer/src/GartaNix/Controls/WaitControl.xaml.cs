/*
 * Shows a wait state either as a spinning ring when the work is indeterminate or as a progress
 * bar, with a message text beside either. Four dependency properties carry the state, and each
 * change callback pushes the new value straight into a named element: barRoot and ringRoot for the
 * mode, waitText for the message, waitBar for the value and maximum. The constructor sets the
 * first visibility itself, because callbacks run only when a value changes.
 */
using System.Linq;

using System.Windows;

namespace GartaNix.Controls
{
    /// <summary>
    /// WaitControl.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Each property forwards changes to the named template element; the callbacks assume the
        /// sender is a WaitControl.
        /// </summary>
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(WaitControl),
            new PropertyMetadata(false, (sender, e) => (sender as WaitControl).OnIsIndeterminatePropertyChanged(sender, e)));

        /// <summary>
        /// An empty string is the default, so setting an empty message before any other raises no
        /// callback and leaves waitText as it is.
        /// </summary>
        public static readonly DependencyProperty WaitMessageProperty =
            DependencyProperty.Register("WaitMessage", typeof(string), typeof(WaitControl),
            new PropertyMetadata(string.Empty, (sender, e) => (sender as WaitControl).OnWaitMessagePropertyChanged(sender, e)));

        /// <summary>
        /// Registered as float; values set through the property must be float, not double.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(System.Single), typeof(WaitControl),
            new PropertyMetadata((System.Single)0,(sender, e) => (sender as WaitControl).OnProgressPropertyChanged(sender, e)));

        /// <summary>
        /// The default of 100 is held here, but waitBar.Maximum is only written when this value
        /// changes away from it.
        /// </summary>
        public static readonly DependencyProperty MaxProgressProperty =
            DependencyProperty.Register("MaxProgress", typeof(float), typeof(WaitControl),
            new PropertyMetadata((System.Single)100, (sender, e) => (sender as WaitControl).OnMaxProgressPropertyChanged(sender, e)));

        /// <summary>
        /// Bindings, styles and animations set the value without calling these accessors, so any
        /// reaction to a change must live in the callbacks, not here.
        /// </summary>
        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        public string WaitMessage
        {
            get { return (string)GetValue(WaitMessageProperty); }
            set { SetValue(WaitMessageProperty, value); }
        }
        public System.Single Progress
        {
            get { return (System.Single)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
        public System.Single MaxProgress
        {
            get { return (System.Single)GetValue(MaxProgressProperty); }
            set { SetValue(MaxProgressProperty, value); }
        }

        /// <summary>
        /// Dependency properties still hold their defaults here, so this sets the initial view to
        /// the progress bar. Later changes go through the callback.
        /// </summary>
        public WaitControl()
        {
            InitializeComponent();
            if (IsIndeterminate)
            {
                barRoot.Visibility = Visibility.Collapsed;
                ringRoot.Visibility = Visibility.Visible;
            }
            else
            {
                ringRoot.Visibility = Visibility.Collapsed;
                barRoot.Visibility = Visibility.Visible;
            }
        }

        private void OnIsIndeterminatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Exactly one root is visible after this; Collapsed rather than Hidden keeps the
            // unused one from taking layout space.
            if ((bool)e.NewValue)
            {
                barRoot.Visibility = Visibility.Collapsed;
                ringRoot.Visibility = Visibility.Visible;
            }
            else
            {
                ringRoot.Visibility = Visibility.Collapsed;
                barRoot.Visibility = Visibility.Visible;

            }
        }

        private void OnWaitMessagePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The null-conditional keeps a null message from throwing in ToString.
            waitText.Text = e.NewValue?.ToString();
        }

        private void OnProgressPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Unboxes as float, matching the registered type, and widens to the ProgressBar
            // double.
            waitBar.Value = (float)e.NewValue;
        }

        private void OnMaxProgressPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // If the new maximum is below the current value, the ProgressBar coerces its Value
            // down to that maximum.
            waitBar.Maximum = (float)e.NewValue;
        }
    }
}
