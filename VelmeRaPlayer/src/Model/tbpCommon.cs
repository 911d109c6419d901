using System.Collections.ObjectModel;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// 共通定義
    /// </summary>
    internal class tbpCommon
    {
        /// <summary>
        /// 画像ファイルの拡張子を定義
        /// </summary>
        public static readonly ReadOnlyCollection<string> IMAGE_EXTENSIONS
            = new ReadOnlyCollection<string>(new[] { ".png", ".jpg", ".jpeg", ".bmp" });

        /// <summary>
        /// 映像ファイルの拡張子を定義
        /// </summary>
        public static readonly ReadOnlyCollection<string> VIDEO_EXTENSIONS
            = new ReadOnlyCollection<string>(new[] { ".mp4" });

        /// <summary>
        /// 逆PACKING用の実行ファイル名
        /// </summary>
        public static readonly string UNTBPK_EXE = "untbpk.exe";
    }
}
