/*
 * Defines small data holders. One is a serial and label pair that displays as its label, and
 * another is a settings object that holds an observable list and a queue of those pairs. The third
 * is a key binding that stores a modifier, a Win32 virtual-key code and an order value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// 同期発表時の発表デバイス情報クラス
    /// </summary>
    public class ActRaisePreview
    {
        /// <summary>
        /// シリアルID
        /// </summary>
        public string Serial { get; private set; }
        /// <summary>
        /// プレゼンテーションラベル
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="label"></param>
        public ActRaisePreview(string serial, string label)
        { Serial = serial; Label = label; }

        /// <summary>
        /// 文字化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        { return Label; }
    }

    /// <summary>
    /// 同期発表時の設定情報クラス 
    /// </summary>
    public class ActRaisePresetting
    {
        /// <summary>
        /// 優先順位割当リスト
        /// </summary>
        public ObservableCollection<ActRaisePreview> Assigns { get; private set; }
        /// <summary>
        /// 優先順位取得リスト
        /// </summary>
        public Queue<ActRaisePreview> AssignQueue { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ActRaisePresetting()
        {
            Assigns = new ObservableCollection<ActRaisePreview>();
            // Both collections are created once and have private setters, so callers fill and
            // empty these same instances.
            AssignQueue = new Queue<ActRaisePreview>();
        }

        /// <summary>
        /// シリアルをクリア
        /// </summary>
        internal void Clear()
        {
            // Clears both collections together; the observable list raises a reset notification
            // for any bound views.
            Assigns.Clear();
            AssignQueue.Clear();
        }
    }

    /// <summary>
    /// キーボードのキーとモッドキー
    /// </summary>
    class KeyMod : IEnumerable
    {
        public ModifierKeys Mod { get; private set; }
        public int Key { get; private set; }
        public int Order { get; private set; }

        public KeyMod(ModifierKeys mod, Key key, int order)
        {
            Mod = mod;
            // The WPF Key is converted to its Win32 virtual-key code, for example Key.A to 0x41,
            // so Key holds an int rather than the enum.
            Key = KeyInterop.VirtualKeyFromKey(key);
            Order = order;
        }

        /// <summary>
        /// Enumerableの上書き
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerating yields the three values boxed in the fixed order Mod, Key, Order, so
            // code that reads them by position depends on this order.
            yield return Mod;
            yield return Key;
            yield return Order;
        }
    }
}
