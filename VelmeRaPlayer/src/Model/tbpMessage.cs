/*
 * Static message-box wrappers for plain, warning, error, information and yes/no prompts. Each one
 * appends a non-empty sub text to the message on a new line before showing it. Only ShowQuestion
 * returns a result: true just for Yes.
 */
using System;
using System.Windows;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// メッセージのハンドリング
    /// </summary>
    internal class tbpMessage : MsgData
    {
        // ----- Methods ----- *****
        /// <summary>
        /// 通常のメッセージウィンドウ
        /// </summary>
        /// <param name="msg">メッセージ文</param>
        /// <param name="sub">補足メッセージ</param>
        public static void ShowMessage(string msg, string sub = "")
        {
            // For msg "Failed" and sub "retry", the box shows "Failed" and then "retry" on the
            // next line.
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            // Uses a single space as the caption and DefaultDesktopOnly, unlike the other methods,
            // which pass an empty caption and no options.
            MessageBox.Show(msg, " ", MessageBoxButton.OK, MessageBoxImage.None,
                MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }

        /// <summary>
        /// 警告メッセージウィンドウ
        /// </summary>
        /// <param name="msg">メッセージ文</param>
        /// <param name="sub">補足メッセージ</param>
        public static void ShowWarning(string msg, string sub = "")
        {
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            // Empty caption; the Warning icon tells this box apart from the others.
            MessageBox.Show(msg, string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// エラーメッセージウィンドウ
        /// </summary>
        /// <param name="msg">メッセージ文</param>
        /// <param name="sub">補足メッセージ</param>
        public static void ShowError(string msg, string sub = "")
        {
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            MessageBox.Show(msg, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// インフォメーションメッセージウィンドウ
        /// </summary>
        /// <param name="msg">メッセージ文</param>
        /// <param name="sub">補足メッセージ</param>
        public static void ShowInfomation(string msg, string sub = "")
        {
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            MessageBox.Show(msg, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 確認を求めるメッセージウィンドウ
        /// </summary>
        /// <param name="msg">メッセージ文</param>
        /// <param name="sub">補足メッセージ</param>
        public static bool ShowQuestion(string msg, string sub = "")
        {
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            // Only Yes gives true; any other result gives false.
            return MessageBox.Show(msg, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
