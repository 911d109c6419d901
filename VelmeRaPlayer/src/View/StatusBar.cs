/*
 * A WPF user control with five dependency properties: one visibility value and four text values
 * for progress state, special state, connect time and total time. Bindings, styles and code can
 * all target these properties. Each CLR property is a thin wrapper over GetValue and SetValue, so
 * code and bindings see the same value. Until something assigns them, the text properties show
 * their registered placeholder words rather than empty text.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelmeRaPlayer.View
{
    /// <summary>
    /// 提供播放时播放状态。
    /// </summary>
    public partial class StatusBar : UserControl
    {
        /// <summary>
        /// 标识 StatusVisible 依赖属性。
        /// </summary>
        public static readonly DependencyProperty StatusVisibleProperty =
            DependencyProperty.Register("StatusVisible", typeof(Visibility), typeof(StatusBar),
                new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// 标识 ProgressState 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ProgressStateProperty =
            DependencyProperty.Register("ProgressState", typeof(string), typeof(StatusBar),
                new FrameworkPropertyMetadata("Progress"));

        /// <summary>
        /// 标识 SpecialState 依赖属性。
        /// </summary>
        public static readonly DependencyProperty SpecialStateProperty =
            DependencyProperty.Register("SpecialState", typeof(string), typeof(StatusBar),
                new FrameworkPropertyMetadata("Special"));

        /// <summary>
        /// 标识 ConnectTime 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ConnectTimeProperty =
            DependencyProperty.Register("ConnectTime", typeof(string), typeof(StatusBar),
                new FrameworkPropertyMetadata("Connect"));

        /// <summary>
        /// 标识 TotalTime 依赖属性。
        /// </summary>
        public static readonly DependencyProperty TotalTimeProperty =
            DependencyProperty.Register("TotalTime", typeof(string), typeof(StatusBar),
                new FrameworkPropertyMetadata("Total"));

        public StatusBar()
        {
            // The dependency properties are registered in static fields, so they exist before this
            // instance loads its markup.
            InitializeComponent();
        }

        /// <summary>
        /// 获取／设置状态栏显示状态。
        /// </summary>
        public Visibility StatusVisible
        {
            // The cast holds because the property is registered with typeof(Visibility), and WPF
            // rejects values of any other type in SetValue.
            get => (Visibility)GetValue(StatusVisibleProperty);
            set => SetValue(StatusVisibleProperty, value);
        }

        /// <summary>
        /// 获取／设置播放状态。
        /// </summary>
        public string ProgressState
        {
            // Keep these accessors free of extra logic. WPF bindings read and write the dependency
            // property directly and do not pass through the wrapper.
            get => (string)GetValue(ProgressStateProperty);
            set => SetValue(ProgressStateProperty, value);
        }

        /// <summary>
        /// 获取／设置操作状态
        /// </summary>
        public string SpecialState
        {
            get => (string)GetValue(SpecialStateProperty);
            set => SetValue(SpecialStateProperty, value);
        }

        /// <summary>
        /// 获取／设置连接时间。
        /// </summary>
        public string ConnectTime
        {
            get => (string)GetValue(ConnectTimeProperty);
            set => SetValue(ConnectTimeProperty, value);
        }

        /// <summary>
        /// 获取／设置演示总时长。
        /// </summary>
        public string TotalTime
        {
            get => (string)GetValue(TotalTimeProperty);
            set => SetValue(TotalTimeProperty, value);
        }

    }
}
