using System;
using System.Collections.ObjectModel;
using System.Text;

namespace VelmeRa.Object
{
    /// <summary>
    /// TBO(tbo)共通情報
    /// </summary>
    public class TBOCommons
    {

        /// <summary>
        /// 構成ファイル名
        /// </summary>
        public static readonly string TBO_SEQUENCE = "Init.CLD";

        /// <summary>
        /// 通常コンテンツファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBO_EXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".TBO", ".TBON", ".TBO-L", ".TBO-LN", ".TBO-M", ".TBO-MN" });

        /// <summary>
        /// ローカルコンテンツファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBOL_EXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".TBO-L", ".TBO-LN", ".TBO-M", ".TBO-MN" });

        /// <summary>
        /// グローバルコンテンツファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBOG_EXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".TBO", ".TBON" });

        /// <summary>
        /// メディアコンテンツファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBOM_EXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".TBCD", ".TBCDN" });

        /// <summary>
        /// プロジェクトファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBOP_EXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".TBPK" });

        /// <summary>
        /// TBOエンコード用
        /// </summary>
        public static readonly Encoding TBO_ENCODE = Encoding.GetEncoding("Shift-JIS");

        /// <summary>
        /// 共通問題シーケンス番号
        /// </summary>
        internal static readonly int TBO_COMMON = 100;

        /// <summary>
        /// 共通間奏シーケンス番号
        /// </summary>
        internal static readonly int TBO_PAUSE = 300;
    }

}
