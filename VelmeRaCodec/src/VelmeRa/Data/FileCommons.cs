using System.Collections.ObjectModel;
using System.Linq;
using VelmeRa.Object;

namespace VelmeRa.Data
{
    /// <summary>
    /// TBOファイル共通情報
    /// </summary>
    public class FileCommons
    {
        /// <summary>
        /// 授業ファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TB_FILEEXTENSIONS = TBOCommons.TBO_EXTENSIONS;

        /// <summary>
        /// パッケージファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TB_PACKEXTENSIONS = TBOCommons.TBOP_EXTENSIONS;

        /// <summary>
        /// 関連付けするファイルの拡張子(TBCの拡張子は別)
        /// </summary>
        public static readonly ReadOnlyCollection<string> TB_REGISTEXTENSIONS = new ReadOnlyCollection<string>(TB_FILEEXTENSIONS.Concat(TB_PACKEXTENSIONS).ToArray());
    }
}
