using System;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// プレイヤーで扱うメディアタイプを定義
    /// </summary>
    public enum PlayType
    {
        /// <summary>
        /// 画像/映像の表示をしない
        /// </summary>
        NONE,

        /// <summary>
        /// 静止画
        /// </summary>
        TBO,

        /// <summary>
        /// 動画
        /// </summary>
        TBC,
    }

    /// <summary>
    /// プレイヤーで扱う動画再生ステータスを定義
    /// </summary>
    [Flags]
    internal enum PlaybackState : byte
    {
        /// <summary>
        /// 存在しないメディア
        /// </summary>
        None = 0,

        /// <summary>
        /// 再生中
        /// </summary>
        Play = 1,

        /// <summary>
        /// 一時停止中
        /// </summary>
        Pause = 2,

        /// <summary>
        /// 停止中
        /// </summary>
        Stop = 3
    }

    /// <summary>
    /// 進行度合いの状態を管理するステータス
    /// </summary>
    public enum Progress
    {
        /// <summary>
        /// ステルス
        /// </summary>
        None,

        /// <summary>
        /// 通信の開始前
        /// </summary>
        Connecting,

        /// <summary>
        /// 問い合わせ完了
        /// </summary>
        Request,

        /// <summary>
        /// 全工程終了
        /// </summary>
        Complete,
    }

    /// <summary>
    /// タイトルバーのボタンコマンドに応じたChildWindowの判別用
    /// </summary>
    public enum WinMsgType
    {
        /// <summary>
        /// One value for each child window opened from the title-bar commands.
        /// </summary>
        About,

        Infomation,

        Option,

        Passwords,

        Updater,
    }
}
