/*
 * Holds the types shared by the TBC and TBO decoders. FileSequence is the per-block record:
 * resource names, size, time, category, chapter, link and answer data. Its Type is a plain Enum,
 * so it can carry either format's category. PenMoveDataFrame is one recorded pen or mouse sample
 * in one of two layouts. The constructor used fixes its DataType, and that DataType decides which
 * fields Equals and GetHashCode compare. TBCommons builds file-dialog filter strings from both
 * formats' extension lists and detects a project folder's format from the files in it.
 * TBFileReader is the abstract base a concrete reader fills through Read and then serves per-block
 * data from through its abstract accessors.
 */
using System;
using System.Windows;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VelmeRaCodec.VelmeRa.Contents.Data;

namespace VelmeRa
{

    /// <summary>
    /// ファイルの流れ構造体
    /// </summary>
    public struct FileSequence
    {

        /// <summary>
        /// 背景・コントロール・描画・音声データの通し番号
        /// </summary>
        public int Number { get; set; }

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
        public int ShowTime { get; set; }

        /// <summary>
        /// ファイルのカテゴリー
        /// </summary>
        public Enum Type { get; set; }

        /// <summary>
        /// 章・レベル名
        /// </summary>
        public string ChapterName { get; set; }

        /// <summary>
        /// リンク名
        /// </summary>
        public string LinkName { get; set; }

        /// <summary>
        /// リンク先URL
        /// </summary>
        public string LinkAddress { get; set; }

        /// <summary>
        /// 回答範囲
        /// </summary>
        public IList<Rect> AnswerRects { get; set; }

        /// <summary>
        /// 回答の組み合わせ
        /// </summary>
        public IList<IList<int>> AnswerGroups { get; set; }

    }

    /// <summary>
    /// マウス座標データ構造体
    /// </summary>
    public struct PenMoveDataFrame
    {
        /// <summary>
        /// 描画形式(Shape)の値: PF_TYPEの値
        /// </summary>
        public const byte ShapeFreehand = (byte)PF_TYPE.Free;
        /// <summary>
        /// Each shape constant is the byte value of a PF_TYPE member, so it can be compared
        /// directly with the Shape byte. A const needs this compile-time cast.
        /// </summary>
        public const byte ShapeFreehandMarker = (byte)PF_TYPE.Marker;
        public const byte ShapeStraight = (byte)PF_TYPE.Straight;
        public const byte ShapeHighlight = (byte)PF_TYPE.Highlight;
        public const byte ShapeDotted = (byte)PF_TYPE.Dotted;
        public const byte ShapeDouble = (byte)PF_TYPE.Double;
        public const byte ShapeWavy = (byte)PF_TYPE.Wavy;
        public const byte ShapeRect = (byte)PF_TYPE.Rect;
        public const byte ShapeCircle = (byte)PF_TYPE.Circle;
        public const byte ShapeRectFill = (byte)PF_TYPE.RectFill;
        public const byte ShapeCircleFill = (byte)PF_TYPE.CircleFill;
        public const byte ShapeErase = (byte)PF_TYPE.Eraser;
        public const byte ShapeExsmallErase = (byte)PF_TYPE.ExsmallEraser;
        public const byte ShapeRectErase = (byte)PF_TYPE.RectErase;
        public const byte ShapeAllClear = (byte)PF_TYPE.EraseAll;

        /// <summary>
        /// ペンの状態(State)の書込中の値: PS_TYPEの値
        /// </summary>
        public const byte StateWrite = (byte)PS_TYPE.Press;


        /// <summary>
        /// 基本形
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// No constructor sets None. It is only the Type of default(PenMoveDataFrame), and
            /// Equals treats any two None frames as equal.
            /// </summary>
            None,
            TBO,    //32bit
            TBC     //72bit
        }

        /// <summary>
        /// マウス座標のデータ形式
        /// </summary>
        public DataType Type { get; }

        /// <summary>
        /// マウス座標のデータの経過時間
        /// </summary>
        public int Time { get; }

        /// <summary>
        /// マウス座標のx軸
        /// </summary>
        public ushort X { get; }

        /// <summary>
        /// マウス座標のy軸
        /// </summary>
        public ushort Y { get; }

        /// <summary>
        /// キー操作
        /// </summary>
        public int Command { get; }

        /// <summary>
        /// 色
        /// </summary>
        public int Color { get; }

        /// <summary>
        /// 幅
        /// </summary>
        public ushort Width { get; }

        /// <summary>
        /// 高さ
        /// </summary>
        public ushort Height { get; }

        /// <summary>
        /// 描画形式
        /// </summary>
        public byte Shape { get; }

        /// <summary>
        /// カーソル形式
        /// </summary>
        public ushort Cursor { get; }

        /// <summary>
        /// ペンの状態
        /// </summary>
        public byte State { get; }

        /// <summary>
        /// tbo用コンストラクタ
        /// </summary>
        public PenMoveDataFrame(int x, int y, int command)
        {
            // In the TBO layout only X, Y and Command carry data, and every other field is zeroed.
            // Because Type is TBO, equality and hashing look only at X, Y and Command.
            Type = DataType.TBO;
            // The cast keeps the low 16 bits in an unchecked context. For example, 70000 becomes
            // 4464 (70000 - 65536), and -1 becomes 65535.
            X = (ushort)x;
            Y = (ushort)y;
            Command = command;
            Time = 0;
            Color = 0;
            Width = 0;
            Height = 0;
            Shape = 0;
            Cursor = 0;
            State = 0;
        }

        /// <summary>
        /// tbc用コンストラクタ
        /// </summary>
        public PenMoveDataFrame(int time, ushort x, ushort y, int color, ushort width, ushort height, byte shape, ushort cursor, byte state)
        {
            // In the TBC layout Command is forced to 0. Time is stored but is not part of
            // equality, so two samples that differ only in Time compare equal.
            Type = DataType.TBC;
            Time = time;
            X = x;
            Y = y;
            Color = color;
            Width = width;
            Height = height;
            Shape = shape;
            Cursor = cursor;
            State = state;
            Command = 0;
        }

        /// <summary>
        /// Widens the ushort coordinates to the double-based WPF Point. No scaling is applied.
        /// </summary>
        public Point GetPoint()
        {
            return new Point(X, Y);
        }

        /// <summary>
        /// Same coordinates as a GDI+ integer Point, for System.Drawing callers.
        /// </summary>
        public System.Drawing.Point GetPointDraw()
        {
            return new System.Drawing.Point(X, Y);
        }

        /// <summary>
        /// Width and Height become a WPF Size of doubles. Both are 0 for TBO frames, because that
        /// constructor zeroes them.
        /// </summary>
        public Size GetSize()
        {
            return new Size(Width, Height);
        }

        /// <summary>
        /// GDI+ integer Size built from the same Width and Height.
        /// </summary>
        public System.Drawing.Size GetSizeDraw()
        {
            return new System.Drawing.Size(Width, Height);
        }

        public override bool Equals(object obj)
        {
            // Only a boxed PenMoveDataFrame can match, and null or any other type returns false
            // before the unboxing cast.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            PenMoveDataFrame other = (PenMoveDataFrame)obj;
            // The switch is on this frame's Type, and each branch also requires other.Type to be
            // the same. So a TBO frame never equals a TBC frame, even with the same X and Y.
            switch (Type)
            {
                case DataType.None:
                    if (Type == other.Type)
                    {
                        return true;
                    }
                    break;
                case DataType.TBO:
                    if (Type == other.Type && other.X == X && other.Y == Y && other.Command == Command)
                    {
                        return true;
                    }
                    break;
                case DataType.TBC:
                    // Compares every TBC field except Time, together with Command, which this
                    // layout always sets to 0.
                    if (Type == other.Type && X == other.X && Y == other.Y && Color == other.Color && Width == other.Width && Height == other.Height && Shape == other.Shape && Cursor == other.Cursor && State == other.State)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Hashes exactly the fields that Equals compares for each Type, so frames that are equal
        /// always hash the same. Time stays out of the TBC hash for the same reason.
        /// </summary>
        public override int GetHashCode()
        {
            switch (Type)
            {
                case DataType.None:
                    return Type.GetHashCode();
                case DataType.TBO:
                    return Type.GetHashCode() ^ X.GetHashCode() ^ Y.GetHashCode() ^ Command.GetHashCode();
                case DataType.TBC:
                    return Type.GetHashCode() ^ X.GetHashCode() ^ Y.GetHashCode() ^ Color.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode() ^ Shape.GetHashCode() ^ Cursor.GetHashCode() ^ State.GetHashCode();
                default:
                    // Reached only when Type holds a value outside the three named members, which
                    // the constructors here never set.
                    return Type.GetHashCode() ^ X.GetHashCode() ^ Y.GetHashCode() ^ Command.GetHashCode() ^ Color.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode() ^ Shape.GetHashCode() ^ Cursor.GetHashCode() ^ State.GetHashCode();
            }
        }
    }

    /// <summary>
    /// リソース名構造体
    /// </summary>
    public struct ResourceName
    {

        /// <summary>
        /// 背景名
        /// </summary>
        public string Background { get; set; }

        /// <summary>
        /// コントロール名
        /// </summary>
        public string Control { get; set; }

        /// <summary>
        /// 描画名
        /// </summary>
        public string Drawing { get; set; }

        /// <summary>
        /// 音声名
        /// </summary>
        public string Audio { get; set; }

    }

    /// <summary>
    /// TB共通情報
    /// </summary>
    public class TBCommons
    {

        /// <summary>
        /// コード識別名
        /// </summary>
        public static readonly string TB_NAME = "VelmeRa";

        /// <summary>
        /// 背景ファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TB_IEXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".jpg", ".jpeg", ".png", ".bmp" });

        /// <summary>
        /// 音声ファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TB_AEXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".mp3", ".wave", ".wav" });

        /// <summary>
        /// 動画ファイルの拡張子
        /// </summary>
        public static readonly ReadOnlyCollection<string> TB_VEXTENSIONS = new ReadOnlyCollection<string>(new string[] { ".mp4" });

        /// <summary>
        /// 描画データの拡張子
        /// </summary>
        public static readonly string TB_DEXTENSION = ".pmd";

        /// <summary>
        /// タブレット座標データの拡張子
        /// </summary>
        public static readonly string TB_OEXTENSION = ".bcd";


        /// <summary>
        /// TBC・TBO用のフィルターを生成する
        /// </summary>
        public static string GetTBFilter(bool withPack)
        {
            // Collects patterns as "*ext;" pieces: the TBC content extensions first, then the TBO
            // ones, and optionally the package ones.
            var filter = string.Empty;
            foreach (var ext in Contents.TBCCommons.TBC_EXTENSIONS)
            {
                filter += "*" + ext + ";";
            }
            foreach (var ext in Object.TBOCommons.TBO_EXTENSIONS)
            {
                filter += "*" + ext + ";";
            }
            // withPack adds the TBOP_EXTENSIONS entries, such as "*.TBPK", after the rest.
            if (withPack)
            {
                foreach (var ext in Object.TBOCommons.TBOP_EXTENSIONS)
                {
                    filter += "*" + ext + ";";
                }
            }

            // Drops the last separator. If the lists were all empty, the filter would be "" and
            // the result "()|".
            filter = filter.TrimEnd(';');
            // Builds the "description|pattern" pair that a file dialog filter expects. For
            // example, extensions ".TBC" and ".TBO" give "(*.TBC;*.TBO)|*.TBC;*.TBO".
            return string.Format("({0})|{0}", filter);
        }

        /// <summary>
        /// プロジェクト名からopenメニューを判定するカテゴリを取得する
        /// </summary>
        public static TBCategory GetTBCategoryFromProject(string fpath)
        {
            // A TBO sequence file takes precedence: a folder with both that file and .pdata files
            // is reported as TBO. File.Exists returns false rather than throwing if fpath does not
            // exist.
            if (File.Exists(Path.Combine(fpath, Object.TBOCommons.TBO_SEQUENCE)))
            {
                return TBCategory.TBO;
            }
            else if (Directory.EnumerateFiles(fpath, '*' + Contents.TBCCommons.TBC_PROJECTEXT, SearchOption.TopDirectoryOnly).ToList().Count > 0)
            {
                // Reached when there is no sequence file and at least one top-level file ends in
                // the control-file extension. Directory.EnumerateFiles throws if fpath is not an
                // existing directory.
                return TBCategory.TBC;
            }
            else
            {
                return TBCategory.None;
            }
        }

        /// <summary>
        /// TB複合ファイル用のフィルターを生成する
        /// </summary>
        public static string GetTBFilter(IList<Object.TBOCategory> tbocatelist, IList<Contents.TBCCategory> tbccatelist)
        {
            // Builds one combined filter from the requested categories, with TBO patterns first,
            // in list order. Patterns are not de-duplicated, so a category listed twice adds its
            // patterns twice.
            string filter = string.Empty;

            foreach (Object.TBOCategory cate in tbocatelist)
            {
                switch (cate)
                {
                    // Common uses TBO_EXTENSIONS, which already contains every Local and Global
                    // extension. Passing Common together with Local or Global therefore repeats
                    // those patterns.
                    case Object.TBOCategory.Common:
                        foreach (string ext in Object.TBOCommons.TBO_EXTENSIONS)
                        {
                            filter += "*" + ext + ";";
                        }
                        break;
                    case Object.TBOCategory.Local:
                        foreach (string ext in Object.TBOCommons.TBOL_EXTENSIONS)
                        {
                            filter += "*" + ext + ";";
                        }
                        break;
                    case Object.TBOCategory.Global:
                        foreach (string ext in Object.TBOCommons.TBOG_EXTENSIONS)
                        {
                            filter += "*" + ext + ";";
                        }
                        break;
                    case Object.TBOCategory.Media:
                        foreach (string ext in Object.TBOCommons.TBOM_EXTENSIONS)
                        {
                            filter += "*" + ext + ";";
                        }
                        break;
                    case Object.TBOCategory.Package:
                        foreach (string ext in Object.TBOCommons.TBOP_EXTENSIONS)
                        {
                            filter += "*" + ext + ";";
                        }
                        break;
                }
            }

            // Each TBC category adds a single pattern, its own extension.
            foreach (Contents.TBCCategory cate in tbccatelist)
            {
                switch (cate)
                {
                    case Contents.TBCCategory.Content:
                    case Contents.TBCCategory.Movie:
                    case Contents.TBCCategory.Test:
                    case Contents.TBCCategory.TestMovie:
                        // The indexer cannot miss a key here, because only the four categories
                        // that TBC_EXTTABLE maps reach this line. Any other TBCCategory value adds
                        // nothing.
                        filter += "*" + Contents.TBCCommons.TBC_EXTTABLE[cate] + ";";
                        break;
                }
            }

            // Same trimming and formatting as the other overload. With two empty lists the result
            // is "()|".
            filter = filter.TrimEnd(';');
            return string.Format("({0})|{0}", filter);
        }
    }

    /// <summary>
    /// TB読み込みクラス
    /// </summary>
    public abstract class TBFileReader
    {

        /// <summary>
        /// 読込ストリーム
        /// </summary>
        public MemoryStream RawStream { get; protected set; }

        /// <summary>
        /// ストリーム長
        /// </summary>
        public long Length { get; protected set; }

        /// <summary>
        /// カテゴリ
        /// </summary>
        public Enum Category { get; protected set; }


        #region | ファイルの流れ関係 |

        /// <summary>
        /// 構造データのリスト
        /// </summary>
        protected IList<FileSequence> sequenceList { get; set; }

        /// <summary>
        /// 流れのブロック数
        /// </summary>
        public int BlockCount { get; protected set; }

        /// <summary>
        /// 会員限定フラグ
        /// </summary>
        public virtual bool IsMemberOnly { get; protected set; }

        /// <summary>
        /// リンクフラグ
        /// </summary>
        public virtual bool IsReferURL { get; protected set; }

        /// <summary>
        /// 速度制御フラグ
        /// </summary>
        public virtual bool IsSpeedPlay { get; protected set; }

        /// <summary>
        /// ループ再生フラグ
        /// </summary>
        public virtual bool IsLoopPlay { get; protected set; }

        /// <summary>
        /// パスワードフラグ
        /// </summary>
        public virtual bool IsPassword { get; protected set; }

        /// <summary>
        /// 管理者パスワードフラグ
        /// </summary>
        public virtual bool IsAdminPassword { get; protected set; }

        /// <summary>
        /// 公開期間フラグ
        /// </summary>
        public virtual bool IsPeriod { get; protected set; }

        /// <summary>
        /// 終了画面フラグ
        /// </summary>
        public virtual bool IsFinalScreen { get; protected set; }

        /// <summary>
        /// 章選択フラグ
        /// </summary>
        public virtual bool IsChapter { get; protected set; }

        /// <summary>
        /// 問題モードフラグ
        /// </summary>
        public virtual bool IsQuestionMode { get; protected set; }

        /// <summary>
        /// 練習帳テスト使用フラグ
        /// </summary>
        public virtual bool IsHayawakari { get; protected set; }

        #endregion

        #region | パスワード・公開期間関係 |

        /// <summary>
        /// 最終画面データ
        /// </summary>
        protected DataArea finalScreen { get; set; }

        #endregion

        #region | リソース関係 |

        /// <summary>
        /// 背景データのリスト
        /// </summary>
        protected IList<DataArea> backgroundResources { get; set; }

        /// <summary>
        /// コントロールデータのリスト
        /// </summary>
        protected IList<DataArea> controlResources { get; set; }

        /// <summary>
        /// 描画データのリスト
        /// </summary>
        protected IList<DataArea> drawingResources { get; set; }

        /// <summary>
        /// 音声データのリスト
        /// </summary>
        protected IList<DataArea> audioResources { get; set; }

        #endregion

        #region | 補助データ関係 |

        /// <summary>
        /// 章データのリスト
        /// </summary>
        protected IList<ChapterData> chapterList { get; set; }

        /// <summary>
        /// 表示時間のリスト
        /// </summary>
        protected IList<TimeSpan> DurationList { get; set; }

        #endregion

        /// <summary>
        /// TBファイルのパス
        /// </summary>
        public string FilePath { get; protected set; } = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TBFileReader() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TBFileReader(string filepath)
            : this()
        {
            // Only stores the path. Nothing is opened or read until Read is called.
            FilePath = filepath;
        }

        /// <summary>
        /// ファイル読込メソッド
        /// </summary>
        public virtual void Read() { }

        /// <summary>
        /// ファイル読込メソッド
        /// </summary>
        public virtual void Read(string filepath)
        {
            // The base method only records the new path. Reading the file is left to derived
            // readers that override it.
            FilePath = filepath;
        }

        #region | 各データの取得メソッド |

        /// <summary>
        /// パスワードの取得メソッド
        /// </summary>
        public abstract string GetPasswords();

        /// <summary>
        /// 管理者パスワードの取得メソッド
        /// </summary>
        public abstract string GetAdminPasswords();

        /// <summary>
        /// 公開期間期の取得メソッド
        /// </summary>
        public abstract Tuple<DateTime, DateTime> GetViewablePeriod();

        /// <summary>
        /// 章データの取得メソッド
        /// </summary>
        public abstract IList<ChapterData> GetChapter();

        /// <summary>
        /// 表示時間の取得メソッド
        /// </summary>
        public abstract IList<TimeSpan> GetDuration();

        /// <summary>
        /// 背景リソースの取得メソッド
        /// </summary>
        public abstract Stream GetBackgroundResource(int num);

        /// <summary>
        /// コントロールリソースの取得メソッド
        /// </summary>
        public abstract IList<BackControlDataFrame> GetControlResource(int num);

        /// <summary>
        /// 描画操作リソースの取得メソッド
        /// </summary>
        public abstract IList<PenMoveDataFrame> GetDrawingResource(int num);

        /// <summary>
        /// 音声リソースの取得メソッド
        /// </summary>
        public abstract Stream GetAudioResource(int num);

        /// <summary>
        /// リソース名の取得メソッド
        /// </summary>
        public abstract ResourceName GetResourceName(int num);

        /// <summary>
        /// ブロックカテゴリーの取得メソッド
        /// </summary>
        public abstract BlockCategory GetBlockCategory(int num);

        /// <summary>
        /// 表示サイズの取得メソッド
        /// </summary>
        public abstract Size GetDisplaySize(int num);

        /// <summary>
        /// 表示時間の取得メソッド
        /// </summary>
        public abstract int GetShowTime(int num);

        /// <summary>
        /// Link名、Linkアドレスの取得メソッド
        /// </summary>
        public abstract Tuple<string, string> GetLinkData(int num);

        /// <summary>
        /// 回答範囲、回答組み合わせの取得メソッド
        /// </summary>
        public abstract Tuple<IList<Rect>, IList<IList<int>>> GetAnswerData(int num);

        /// <summary>
        /// 背景リソースデータの取得メソッド
        /// </summary>
        public abstract byte[] GetBackgroundData(int num);

        /// <summary>
        /// コントロールリソースデータの取得メソッド
        /// </summary>
        public abstract byte[] GetControlData(int num);

        /// <summary>
        /// 描画操作リソースデータの取得メソッド
        /// </summary>
        public abstract byte[] GetDrawingData(int num);

        /// <summary>
        /// 音声リソースデータの取得メソッド
        /// </summary>
        public abstract byte[] GetAudioData(int num);
        #endregion
    }

}
