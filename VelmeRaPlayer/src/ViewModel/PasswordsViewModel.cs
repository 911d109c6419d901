/*
 * Checks an entered password against the one given to the constructor. Empty input and mismatches
 * set a localized ErrMessage and return false, while a match returns true. Result starts false,
 * and nothing in this class changes it.
 */
using System.Windows;

namespace VelmeRaPlayer.ViewModel
{
    class PasswordsViewModel : ViewModelBase
    {
        private string _errmessage = string.Empty;
        private string correctPasswords;

        public string ErrMessage
        {
            get { return _errmessage; }
            set
            {
                _errmessage = value;
                RaisePropertyChanged("ErrMessage");
            }
        }

        public bool Result { get; set; }

        public PasswordsViewModel(string correct)
        {
            Result = false;
            correctPasswords = correct;
        }

        public bool ToPlaying(string inputPasswords)
        {
            if (string.IsNullOrEmpty(inputPasswords))
            {
                ErrMessage = Application.Current.TryFindResource("pempty") as string;
                return false;
            }
            else
            {
                // Uses ordinal, case-sensitive string equality; on success, ErrMessage keeps
                // whatever text it last held.
                if (inputPasswords == correctPasswords)
                {
                    return true;
                }
                else
                {
                    ErrMessage = Application.Current.TryFindResource("pincorrect") as string;
                    return false;
                }
            }
        }
    }
}
