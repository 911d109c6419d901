/*
 * Exception for update-related failures; each constructor passes its message and inner exception
 * straight to Exception.
 */
using System;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// UpdateExeptionクラス
    /// アップデート関連の処理
    /// </summary>
    public class UpdeteExeption : Exception
    {
        public UpdeteExeption()
            : base()
        {
        }

        public UpdeteExeption(string message)
            : base(message)
        {
        }

        public UpdeteExeption(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
