using System;
using System.ComponentModel;

namespace VelmeRaPlayer.ViewModel
{
    /// <summary>
    /// ViewModelクラスの基底
    /// </summary>
    public abstract class ViewModelBase
        : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティ変更時のイベントハンドラ
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更イベント発行
        /// </summary>
        /// <param name="names">プロパティ名</param>
        internal void RaisePropertyChanged(params string[] names)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // One event is raised per name, in the order given. With no names nothing is raised.
            if (PropertyChanged != null) { foreach (var name in names) { handler(this, new PropertyChangedEventArgs(name)); } }
        }
    }

    /// <summary>
    /// UI受け渡しの基底クラス
    /// </summary>
    public class VmMessage {
        public object Sender { get; protected set; }

        /// <summary>
        /// Sender lets a receiver tell which view model sent the message.
        /// </summary>
        public VmMessage(object sender) { Sender = sender; }
    }

    /// <summary>
    /// 別のWindowに値を渡してクローズを求める機構
    /// </summary>
    public class WindowMessage : VmMessage {
        /// <summary>
        /// 列挙型で分化
        /// </summary>
        public Enum Type { get; set; }
        /// <summary>
        /// 列挙型で指示秒令
        /// </summary>
        public Enum Order { get; set; }
        /// <summary>
        /// 秒令の付与データ
        /// </summary>
        public object Context { get; set; }
        /// <summary>
        /// 返り値
        /// </summary>
        public bool? Result { get; set; }

        public WindowMessage(object sender) : base(sender) { }
    }
}
