/*
 * Defines the data shapes and shared settings for the TBC content format, plus a byte-shifting
 * routine and two exception types. A BlockFrame ties a BlockHeader, which holds the four resource
 * names, a display size and a display time, to four DataArea payloads. ProjectData and
 * ProjectFrame hold per-block records read from a control file. TBCCommons gathers the file
 * extensions, the two text encodings, fixed field lengths, section ids and ShiftData. The two
 * extension tables index TBC_EXTENSIONS by position, so they rely on TBC_EXTENSIONS being declared
 * above them, because static initializers run in textual order.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace VelmeRa.Contents
{
    /// <summary>
    /// TBCコンテンツのブロック構造体
    /// </summary>
    public class BlockFrame
    {

        /// <summary>
        /// 作業用ディレクトリのパス
        /// </summary>
        public string WorkingPath { get; set; }

        /// <summary>
        /// ヘッダーデータ
        /// </summary>
        public BlockHeader Header { get; set; }


        /// <summary>
        /// 背景データ
        /// </summary>
        protected internal DataArea Background { get; set; }

        /// <summary>
        /// コントロールデータ
        /// </summary>
        protected internal DataArea Control { get; set; }

        /// <summary>
        /// 描画データ
        /// </summary>
        protected internal DataArea Drawing { get; set; }

        /// <summary>
        /// 音声データ
        /// </summary>
        protected internal DataArea Audio { get; set; }
    }

    /// <summary>
    /// TBCコンテンツのヘッダー構造体
    /// </summary>
    public struct BlockHeader
    {

        /// <summary>
        /// 背景のヘッダーID
        /// </summary>
        public const string BackgroundID = "bg";

        /// <summary>
        /// コントロールのヘッダーID
        /// </summary>
        public const string ControlID = "ct";

        /// <summary>
        /// 描画のヘッダーID
        /// </summary>
        public const string DrawingID = "dw";

        /// <summary>
        /// 音声のヘッダーID
        /// </summary>
        public const string AudioID = "au";

        /// <summary>
        /// 表示サイズのヘッダーID
        /// </summary>
        public const string SizeID = "ds";

        /// <summary>
        /// 表示時間のヘッダーID
        /// </summary>
        public const string TimeID = "dt";

        /// <summary>
        /// 背景名
        /// </summary>
        public string BackgroundName { get; set; }

        /// <summary>
        /// コントロール名
        /// </summary>
        public string ControlName { get; set; }

        /// <summary>
        /// 描画名
        /// </summary>
        public string DrawingName { get; set; }

        /// <summary>
        /// 音声名
        /// </summary>
        public string AudioName { get; set; }

        /// <summary>
        /// 表示サイズ
        /// </summary>
        public Size DisplaySize { get; set; }

        /// <summary>
        /// 表示時間
        /// </summary>
        public int DisplayTime { get; set; }

        /// <summary>
        /// ブロックデータが揃っているか
        /// </summary>
        public bool IsCompleted()
        {
            // Only the four resource names decide completeness, and DisplaySize and DisplayTime
            // are never checked, so a header with all names set but a zero size still returns
            // true. A null or empty string in any one slot is enough to return false; for example,
            // an AudioName of "" with the other three set gives false.
            if (string.IsNullOrEmpty(BackgroundName) || string.IsNullOrEmpty(ControlName) || string.IsNullOrEmpty(DrawingName) || string.IsNullOrEmpty(AudioName))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 制御ファイルの取得データ用構造体
    /// </summary>
    public struct ProjectData
    {
        /// <summary>
        /// ブロック名
        /// </summary>
        public string BlockName { get; set; }

        /// <summary>
        /// ブロックカテゴリ
        /// </summary>
        public BlockCategory Type { get; set; }

        /// <summary>
        /// チャプター名
        /// </summary>
        public string ChapterName { get; set; }

        /// <summary>
        /// リンク名
        /// </summary>
        public string LinkName { get; set; }

        /// <summary>
        /// リンクアドレス
        /// </summary>
        public string LinkAddress { get; set; }

        /// <summary>
        /// 回答範囲
        /// </summary>
        public IList<Rect> AnswerRects { get; set; }

        /// <summary>
        /// 回答の対応
        /// </summary>
        public IList<IList<int>> AnswerGroups { get; set; }

    }

    /// <summary>
    /// Count is set separately from DataCollection, and nothing here keeps the two equal, so
    /// whoever fills a frame must set both together.
    /// </summary>
    public class ProjectFrame
    {
        public int Count { get; set; }

        /// <summary>
        /// TBコンテンツデータのリスト
        /// </summary>
        public IList<ProjectData> DataCollection { get; set; }
    }

    /// <summary>
    /// TB(tbc)共通情報
    /// </summary>
    public class TBCCommons
    {

        /// <summary>
        /// ブロック用の拡張子
        /// </summary>
        public static readonly string TBC_BLOCKEXT = ".blk";

        /// <summary>
        /// 制御ファイル用の拡張子
        /// </summary>
        public static readonly string TBC_PROJECTEXT = ".pdata";

        /// <summary>
        /// 通常コンテンツファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBC_EXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".TBC", ".TBM", ".TBT", ".TBMT" });

        /// <summary>
        /// メディアコンテンツファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBC_VEXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".mp4" });

        /// <summary>
        /// ファイルカテゴリと拡張子の関係
        /// </summary>
        public static readonly Dictionary<string, FileCategory> TBC_SETTABLE = new Dictionary<string, FileCategory>()
        {
            {TBC_EXTENSIONS[0],FileCategory.Content },
            {TBC_EXTENSIONS[1],FileCategory.Movie },
            {TBC_EXTENSIONS[2],FileCategory.Test },
            {TBC_EXTENSIONS[3],FileCategory.TestMovie }
        };

        /// <summary>
        /// ブロックカテゴリと拡張子の関係
        /// </summary>
        public static readonly Dictionary<TBCCategory, string> TBC_EXTTABLE = new Dictionary<TBCCategory, string>()
        {
            {TBCCategory.Content, TBC_EXTENSIONS[0] },
            {TBCCategory.Movie, TBC_EXTENSIONS[1] },
            {TBCCategory.Test, TBC_EXTENSIONS[2] },
            {TBCCategory.TestMovie, TBC_EXTENSIONS[3] }
        };

        /// <summary>
        /// 暗号用
        /// </summary>
        public static readonly Encoding TBC_ENCODE = Encoding.GetEncoding("Shift-JIS");

        /// <summary>
        /// 制御ファイル用
        /// </summary>
        public static readonly Encoding PDATA_ENCODE = Encoding.UTF8;

        /// <summary>
        /// パスワードの長さ
        /// </summary>
        protected internal static readonly int TBC_PASSLENGTH = 16;

        /// <summary>
        /// 公開期間の長さ
        /// </summary>
        protected internal static readonly int TBC_PERIODLENGTH = 16;

        /// <summary>
        /// 拡張文字列のサイズ
        /// </summary>
        protected internal static readonly int TBC_IDLENGTH = 3;

        /// <summary>
        /// 終了画面
        /// </summary>
        protected internal static readonly string TBC_FINALSCREEN = "pcg";

        /// <summary>
        /// 流れ
        /// </summary>
        protected internal static readonly string TBC_SEQUENCE = "pds";

        /// <summary>
        /// Adds a per-index amount to every byte of wordsdata when isplus is true, or subtracts it
        /// when false. The array is changed in place. Each index always gets the same amount, so
        /// running it with true and then with false on the same array gives back the original
        /// bytes.
        /// </summary>
        internal static byte[] ShiftData(byte[] wordsdata, bool isplus)
        {
            // A null array throws here. An empty array skips the loop and comes back unchanged.
            int length = wordsdata.Length;
            // sht is declared outside the loop. For i of 16 or more no case matches, so the value
            // set at index 15 (6) carries forward, and every later byte gets chg 37.
            int sht = 0;
            for (int i = 0; i < length; i++)
            {
                // The sixteen cases are one eight-entry offset pattern written twice: indices 8 to
                // 15 repeat the offsets of indices 0 to 7.
                switch (i)
                {
                    case 0:
                        sht = 1;
                        break;
                    case 1:
                        sht = 4;
                        break;
                    case 2:
                        sht = -2;
                        break;
                    case 3:
                        sht = 2;
                        break;
                    case 4:
                        sht = 1;
                        break;
                    case 5:
                        sht = -1;
                        break;
                    case 6:
                        sht = -4;
                        break;
                    case 7:
                        sht = 6;
                        break;
                    case 8:
                        sht = 1;
                        break;
                    case 9:
                        sht = 4;
                        break;
                    case 10:
                        sht = -2;
                        break;
                    case 11:
                        sht = 2;
                        break;
                    case 12:
                        sht = 1;
                        break;
                    case 13:
                        sht = -1;
                        break;
                    case 14:
                        sht = -4;
                        break;
                    case 15:
                        sht = 6;
                        break;
                }
                // chg is 31 plus the index offset, so it ranges from 27 to 37. For example, index
                // 1 gives 35, index 6 gives 27 and index 7 gives 37.
                byte chg = (byte)(31 + sht);
                if (isplus)
                {
                    // Byte addition wraps modulo 256 in the default unchecked context. For
                    // example, 250 at index 0 plus 32 gives 282 - 256 = 26.
                    wordsdata[i] += chg;
                }
                else
                {
                    // Subtraction wraps the same way. For example, 10 at index 2 minus 29 gives
                    // 237, and adding 29 later brings back 10.
                    wordsdata[i] -= chg;
                }
            }
            // Returns the same array instance it was given, not a copy.
            return wordsdata;

        }
    }


    /// <summary>
    /// データ読込時の例外クラス
    /// </summary>
    [Serializable]
    public class TBCReadException : Exception
    {
        public TBCReadException() { }

        public TBCReadException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Stores the numeric code in HResult so a catcher can tell failures apart. The other
        /// constructors leave HResult at its Exception default.
        /// </summary>
        public TBCReadException(string message, int code)
            : base(message)
        {
            this.HResult = code;
        }

        public TBCReadException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// This constructor is the one formatter-based serialization calls to rebuild the exception
        /// from SerializationInfo, which the [Serializable] attribute relies on.
        /// </summary>
        protected TBCReadException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// データ書込時の例外クラス
    /// </summary>
    [Serializable]
    public class TBCDrawException : Exception
    {
        public TBCDrawException() { }

        public TBCDrawException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Same as the read exception: the code goes into HResult and the message to the base
        /// class.
        /// </summary>
        public TBCDrawException(string message, int code)
            : base(message)
        {
            this.HResult = code;
        }

        public TBCDrawException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Lets serialization rebuild this [Serializable] exception from SerializationInfo.
        /// </summary>
        protected TBCDrawException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
