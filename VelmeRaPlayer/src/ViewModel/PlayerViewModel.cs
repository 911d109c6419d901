/*
 * Holds the player's loop image as a bindable BitmapSource; assigning LoopImage notifies the view.
 */
using System.Windows.Media.Imaging;

namespace VelmeRaPlayer.ViewModel
{
    class PlayerViewModel : ViewModelBase
    {
        private BitmapSource _loopimage;
        public BitmapSource LoopImage
        {
            get { return _loopimage; }
            set
            {
                _loopimage = value;
                RaisePropertyChanged("LoopImage");
            }
        }

        public PlayerViewModel()
        {
        }
    }
}
