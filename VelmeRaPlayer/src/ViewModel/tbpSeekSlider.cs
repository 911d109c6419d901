/*
 * Extends Slider so the automatic drag tooltip shows custom text. It reaches Slider's private
 * tooltip through reflection. On drag start and on every drag step, it replaces the tooltip's
 * content with AutoToolTipSetValue when that is set. When AutoToolTipFormat is set, it then reads
 * the content as milliseconds and rewrites it as a formatted TimeSpan.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VelmeRaPlayer.ViewModel
{
    class tbpSeekSlider : Slider
    {
        private string _autoToolTipFormat;
        private string _autoToolTipSetValue;
        private ToolTip _autoToolTip;

        public string AutoToolTipFormat
        {
            get { return _autoToolTipFormat; }
            set
            {
                _autoToolTipFormat = value;
            }
        }

        public string AutoToolTipSetValue
        {
            get { return _autoToolTipSetValue; }
            set
            {
                _autoToolTipSetValue = value;
            }
        }

        private ToolTip AutoToolTip
        {
            get
            {
                if (_autoToolTip == null)
                {
                    // The tooltip is cached once found. Until the base slider creates its tooltip,
                    // the field reads null and the lookup repeats on each access.
                    FieldInfo toolTipField = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    _autoToolTip = toolTipField.GetValue(this) as ToolTip;
                }
                return _autoToolTip;
            }
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // The base call sets the tooltip content first, and the formatting below then
            // overwrites it.
            base.OnThumbDragStarted(e);
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        private void FormatAutoToolTipContent()
        {
            if (AutoToolTip != null)
            {
                if (AutoToolTipSetValue != null)
                {
                    AutoToolTip.Content = AutoToolTipSetValue;
                }

                if (!string.IsNullOrEmpty(AutoToolTipFormat))
                {
                    TimeSpan timespan;
                    // Example: content "90,500" with the format mm\:ss gives 01:30. Thousands
                    // separators are accepted, but a decimal point or a sign makes Parse throw.
                    timespan = TimeSpan.FromMilliseconds(Int32.Parse(AutoToolTip.Content.ToString(), NumberStyles.AllowThousands));
                    AutoToolTip.Content = timespan.ToString(AutoToolTipFormat);
                }
            }
        }

    }
}
