/*
 * A view-model that holds a rectangle's position and size plus a list of integers, and raises a
 * change notification whenever a coordinate is set. Every constructor chains to the parameterless
 * one, so the list starts non-null until the Rect-and-list overload or the public setter replaces
 * it.
 */
using System.Collections.Generic;
using System.Windows;

namespace VelmeRaPlayer.ViewModel
{
    public class AnswersRect : ViewModelBase
    {
        public double Top
        {
            get => _top;
            // A notification fires on every set, even when the value does not change.
            set { _top = value; RaisePropertyChanged("Top"); }
        }
        double _top;

        public double Left
        {
            get => _left;
            set { _left = value; RaisePropertyChanged("Left"); }
        }
        double _left;

        public double Width
        {
            get => _width;
            set { _width = value; RaisePropertyChanged("Width"); }
        }
        double _width;

        public double Height
        {
            get => _height;
            set { _height = value; RaisePropertyChanged("Height"); }
        }
        double _height;

        public IList<int> NumberList { get; set; }

        public AnswersRect()
        {
            NumberList = new List<int>();
        }

        public AnswersRect(Rect rect) : this()
        {
            // Each of the four assignments raises its own property-changed notification.
            Left = rect.Left;
            Top = rect.Top;
            Width = rect.Width;
            Height = rect.Height;
        }

        public AnswersRect(double left, double top, double width, double height) : this()
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public AnswersRect(Rect rect, IList<int> blocks) : this(rect)
        {
            // Replaces the empty list made by this() with the caller's own instance, so both sides
            // share it. Passing null leaves NumberList null.
            NumberList = blocks;
        }

    }
}
