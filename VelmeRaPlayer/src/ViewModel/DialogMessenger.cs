/*
 * Builds dialog requests as DialogBoxMessage objects and sends them through Messenger.Default, so
 * a view model can ask for a message box without a reference to the view. The four static helpers
 * differ only in icon and buttons: information, warning and error use OK, while question uses
 * Yes/No. SendQuestion reads Result right after Send. It gets a real answer only if the handler
 * shows the dialog synchronously and writes Result back into the same message object.
 */
using System.ComponentModel;
using System.Windows;

namespace VelmeRaPlayer.ViewModel
{
    public class DialogBoxMessage : VmMessage
    {
        // メッセージ
        public string Message { get; set; }
        public string Caption { get; set; }
        public MessageBoxButton Button { get; set; }
        public MessageBoxImage Icon { get; set; }
        /// <summary>
        /// Carries the istop argument, which every helper defaults to true.
        /// </summary>
        public bool TopOption { get; set; }
        /// <summary>
        /// Filled in by whoever handles the message. It stays None if nobody sets it.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// These defaults give a plain OK box with no icon when a message is built directly instead
        /// of through the helpers.
        /// </summary>
        public DialogBoxMessage(object sender) : base(sender)
        {
            Button = MessageBoxButton.OK;
            Icon = MessageBoxImage.None;
            Result = MessageBoxResult.None;
        }
    }



    class DialogMessenger
    {

        /// <summary>
        /// The default caption is a single full-width space, not empty text. The same default is
        /// used by all four helpers.
        /// </summary>
        public static void SendInformation(INotifyPropertyChanged sender, string msg,
                                            string caption = "　", bool istop = true)
        {
            DialogBoxMessage message = new DialogBoxMessage(sender);

            message.Caption = caption;
            message.Message = msg;
            message.Button = MessageBoxButton.OK;
            message.Icon = MessageBoxImage.Information;
            message.TopOption = istop;

            Messenger.Default.Send(sender, message);
        }


        public static void SendWarning(INotifyPropertyChanged sender, string msg,
                                            string caption = "　", bool istop = true)
        {
            DialogBoxMessage message = new DialogBoxMessage(sender);

            message.Caption = caption;
            message.Message = msg;
            message.Button = MessageBoxButton.OK;
            message.Icon = MessageBoxImage.Warning;
            message.TopOption = istop;

            Messenger.Default.Send(sender, message);
        }


        public static void SendError(INotifyPropertyChanged sender, string msg,
                                            string caption = "　", bool istop = true)
        {
            DialogBoxMessage message = new DialogBoxMessage(sender);

            message.Caption = caption;
            message.Message = msg;
            message.Button = MessageBoxButton.OK;
            message.Icon = MessageBoxImage.Error;
            message.TopOption = istop;

            Messenger.Default.Send(sender, message);
        }


        public static MessageBoxResult SendQuestion(INotifyPropertyChanged sender, string msg,
                                                        string caption = "　", bool istop = true)
        {
            DialogBoxMessage message = new DialogBoxMessage(sender);

            message.Caption = caption;
            message.Message = msg;
            message.Button = MessageBoxButton.YesNo;
            message.Icon = MessageBoxImage.Question;
            message.TopOption = istop;

            Messenger.Default.Send(sender, message);
            // If no handler writes Result, this returns the constructor's MessageBoxResult.None,
            // so callers must treat that value as neither Yes nor No.
            return message.Result;
        }

    }
}
