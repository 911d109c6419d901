/*
 * Constants for the help file name, a mode name, and the Language folder name that SettingManager
 * joins to App.ExePath.
 */
using System.Windows.Forms;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// SettngCommonsクラス
    /// </summary>
    internal abstract class SettngCommons
    {
        internal static readonly string TBP_HELP = "tbplayer.chm";

        /// <summary>
        /// PCの編集モード名
        /// </summary>
        internal const string TBP_DISCMODE = "DISC";

        /// <summary>
        /// 言語ディレクトリ名
        /// </summary>
        public const string LANGPATH = "Language";

        protected SettngCommons()
        {
        }
    }
}
