/*
 * Loads a slide-style content file into memory and serves its per-block resources on demand. Read,
 * in any of its overloads, puts the whole file into RawStream, and ParsingFile then walks it in
 * three steps. The header yields the flags, the passwords, the viewing period and the sections up
 * to the sequence section. The sequence text sets BlockCount and the chapters. The resource area
 * yields, for each block, the position and size of its background, control, drawing and audio
 * data. The Get*Data and Get*Resource methods later seek RawStream to those stored areas and copy
 * the bytes out, so they only work after a successful Read and before Dispose. The static helpers
 * convert the control and drawing record formats to and from byte streams.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Data;
using System.Text;
using System.IO;
using System.Drawing.Imaging;
using System.Globalization;

using GartaNix;
using GartaNix.Models;
using VelmeRaCodec.Properties;

namespace VelmeRa.Contents.Decode
{
    /// <summary>
    /// TBCFileReader_Ver_1_0_7_xの説明です
    /// </summary>
    public class TBCFileReader : TBFileReader, IDisposable
    {
        /// <summary>
        /// Holds the per-video password bytes with every zero byte removed. An all-padding field
        /// therefore becomes an empty array, which IsPassword treats as "no password".
        /// </summary>
        private byte[] passwordsData;           //動画毎パスワードのバイト配列
        /// <summary>
        /// Holds the admin password bytes, with zero bytes stripped in the same way as
        /// passwordsData.
        /// </summary>
        private byte[] adminpasswordsData;      //管理者パスワードのバイト配列
        /// <summary>
        /// Holds the period text with trailing NUL characters trimmed. GetViewablePeriod splits it
        /// into two equal halves, a start date and an end date.
        /// </summary>
        private string viewablePeriod;          //動画閲覧期間の文字列

        //Dispose()呼び出し後に発生する例外を防ぐ
        private bool disposed = false;

        /// <summary>
        /// 会員限定機能は使用しているか
        /// (TBCでは常に非対応)
        /// </summary>
        public override bool IsMemberOnly
        {
            // Fixed at false for this reader, whatever the header contains.
            get { return false; }
        }

        /// <summary>
        /// 参照URL機能は使用しているか
        /// (TBCでは常に非対応)
        /// </summary>
        public override bool IsReferURL
        {
            get { return false; }
        }

        /// <summary>
        /// 問答モード機能は使用しているか
        /// (TBCでは常に非対応)
        /// </summary>
        public override bool IsQuestionMode
        {
            get { return false; }
        }

        /// <summary>
        /// 早分かり機能は使用しているか
        /// (TBCでは常に非対応)
        /// </summary>
        public override bool IsHayawakari
        {
            get { return false; }
        }
        
        /// <summary>
        /// 動画毎パスワード機能を使用しているか
        /// </summary>
        public override bool IsPassword
        {
            // Is true only when the header held at least one non-zero password byte. It is false
            // before Read, while the field is still null.
            get { return (passwordsData != null) ? passwordsData.Length > 0 : false; }
        }

        /// <summary>
        /// 管理者用パスワードを使用しているか
        /// </summary>
        public override bool IsAdminPassword
        {
            get { return (adminpasswordsData != null) ? adminpasswordsData.Length > 0 : false; }
        }

        /// <summary>
        /// 動画閲覧期間機能を使用しているか
        /// </summary>
        public override bool IsPeriod
        {
            // Is false while the constructor's empty string is still in place or when the header
            // period field was all NUL.
            get { return string.IsNullOrEmpty(viewablePeriod) ? false : true ; }
        }

        /// <summary>
        /// 終了画面がセットされているか
        /// </summary>
        public override bool IsFinalScreen
        {
            // Relies on finalScreen having a Length. It is non-zero only when ParsingHeader met
            // the final-screen section before the sequence section.
            get { return finalScreen.Length > 0; }
        }

        /// <summary>
        /// 章機能を使用しているか
        /// </summary>
        public override bool IsChapter
        {
            // chapterList is filled by ParsingSequence with one entry per block that has a
            // non-empty chapter name.
            get { return (chapterList != null) ? chapterList.Count > 0 : false; }
        }

        #region constructor
        /// <summary>
        /// Chains to the path constructor with an empty path, so a path must later be given through
        /// Read(string), or the content through the byte or stream overloads.
        /// </summary>
        public TBCFileReader()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Only stores the path through the base class and resets state. No file access happens
        /// until Read is called.
        /// </summary>
        public TBCFileReader(string filepath)
            : base(filepath)
        {
            // Starts empty so that IsPeriod reports false until a header has been parsed.
            viewablePeriod = string.Empty;
            this.Category = FileCategory.None;
        }
        #endregion

        #region public method
        /// <summary>
        /// 指定したパスを元にコンテンツを読み込む
        /// </summary>
        public override void Read()
        {
            // base.Read() runs first. After it, the file must exist and have a known extension, or
            // the method stops before any bytes are read.
            base.Read();

            //ファイルが存在するか
            if (!FileManager.FileExists(base.FilePath)) {
                // The number passed with each TBCReadException separates the failure stages: 0
                // missing file, 1 bad extension, 100 wrong identifier, 200 header, 300 resources.
                throw new TBCReadException("File not found", 0);
            }

            //ファイル形式は適合するか
            FileCategory category = TBCFileReader.GetCategory(base.FilePath);
            if (category == FileCategory.None) {
                throw new TBCReadException("Unsupported format", 1);
            }
            this.Category = category;

            //ファイルを読み込む
            this.RawStream = new MemoryStream(File.ReadAllBytes(base.FilePath));
            this.Length = this.RawStream.Length;

            // Parsing errors from here surface as TBCReadException codes 100, 200 or 300.
            ParsingFile();
        }

        /// <summary>
        /// 指定したパスを元にコンテンツを読み込む
        /// </summary>
        /// <param name="filepath">ファイルパス</param>
        public override void Read(string filepath)
        {
            // The base call comes first, and then the parameterless Read works from base.FilePath,
            // so both the existence check and the extension check apply to this path.
            base.Read(filepath);
            Read();
        }

        /// <summary>
        /// バイト配列を元にコンテンツを読み込む
        /// </summary>
        /// <param name="filedata">ファイルデータ</param>
        public void Read(byte[] filedata)
        {
            // Skips the existence and extension checks, and Category is not changed here. The
            // array becomes the backing store that every later getter seeks into.
            this.RawStream = new MemoryStream(filedata);
            this.Length = this.RawStream.Length;
            ParsingFile();
        }

        /// <summary>
        /// ファイルストリームからコンテンツを読み込む
        /// </summary>
        /// <param name="stream">対象ファイルストリーム</param>
        public void Read(Stream stream)
        {
            // Copies from the source stream's current position to its end, so the caller decides
            // where the content starts. The source stream is not closed.
            this.RawStream = new MemoryStream();
            stream.CopyTo(RawStream);
            // Rewinds the copy to its start, because the header parse reads from position 0.
            RawStream.Position = 0;
            this.Length = RawStream.Length;
            ParsingFile();
        }

        /// <summary>
        /// 対象のコンテンツファイルの形式を判定
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static FileCategory GetCategory(string filepath)
        {
            // Path.GetExtension keeps the leading dot, and the value is upper-cased before it is
            // looked up in the extension list and the category table.
            string ext = Path.GetExtension(filepath).ToUpper();

            if (!TBCCommons.TBC_EXTENSIONS.Contains(ext)) {
                return FileCategory.None;
            }

            // Reached only for extensions in TBC_EXTENSIONS, so the table lookup is expected to
            // find a key.
            return TBCCommons.TBC_SETTABLE[ext];
        }

        /// <summary>
        /// 拡張ファイルフィルタを取得する
        /// </summary>
        /// <returns></returns>
        public static string GetFiler()
        {
            // Builds a file-dialog filter. For two extensions .X and .Y the loop gives "*.X;*.Y;",
            // the trim gives "*.X;*.Y", and the result is "(*.X;*.Y)|*.X;*.Y".
            var extensions = string.Empty;

            foreach (var ext in TBCCommons.TBC_EXTENSIONS) {
                extensions += "*" + ext + ";";
            }
            extensions = extensions.TrimEnd(';');
            return string.Format("({0})|{0}", extensions);
        }

        /// <summary>
        /// Control ファイルから、背面操作のデータを取得する
        /// </summary>
        /// <param name="respath">リソースファイルパス</param>
        /// <returns></returns>
        public static IList<BackControlDataFrame> GetControlResource(string respath)
        {
            // Returns null for a missing file instead of throwing, in contrast to the instance
            // Read.
            if (!FileManager.FileExists(respath)) {
                return null;
            }
            // Reads a standalone control file using the same 17-byte record layout that is used
            // for data embedded in the container.
            return DeserializeBCD(File.ReadAllBytes(respath));
        }

        /// <summary>
        /// Drawing ファイルから、描画のデータを取得する 
        /// </summary>
        /// <param name="respath">リソースファイルパス</param>
        /// <returns></returns>
        public static IList<PenMoveDataFrame> GetDrawingResource(string respath)
        {
            if (!FileManager.FileExists(respath)) {
                return null;
            }
            return DeserializePMD(File.ReadAllBytes(respath));
        }

        /// <summary>
        /// パスワードを取得する
        /// </summary>
        /// <returns></returns>
        public override string GetPasswords()
        {
            // When no password is stored the result is an empty string, never null.
            if (IsPassword) {
                // The stored bytes pass through TBCCommons.ShiftData with false before being read
                // as ASCII text.
                var decpass = TBCCommons.ShiftData(passwordsData, false);
                return Encoding.ASCII.GetString(decpass);
            }
            else {
                return string.Empty;
            }
        }

        /// <summary>
        /// 管理者用パスワードを取得する
        /// </summary>
        /// <returns></returns>
        public override string GetAdminPasswords()
        {
            // Follows the same path as GetPasswords, but for the admin password bytes.
            if (IsAdminPassword) {
                var decpass = TBCCommons.ShiftData(adminpasswordsData, false);
                return Encoding.ASCII.GetString(decpass);
            }
            else {
                return string.Empty;
            }
        }

        /// <summary>
        /// 動画の閲覧期限を取得する
        /// </summary>
        /// <returns></returns>
        public override Tuple<DateTime, DateTime> GetViewablePeriod()
        {
            if (IsPeriod) {
                // The period string is cut at its midpoint. A 16-character value gives the first 8
                // characters as the start and the last 8 as the end.
                var sdate_str = viewablePeriod.Substring(0, viewablePeriod.Length / 2);
                var edate_str = viewablePeriod.Substring(viewablePeriod.Length / 2);

                // Each half must match yyyyMMdd exactly. Any other form makes ParseExact throw a
                // FormatException to the caller.
                var sdate = DateTime.ParseExact(sdate_str, "yyyyMMdd", CultureInfo.InvariantCulture);
                var edate = DateTime.ParseExact(edate_str, "yyyyMMdd", CultureInfo.InvariantCulture);

                return new Tuple<DateTime, DateTime>(sdate, edate);
            }
            else {
                // null, not a default pair, signals that no period is set.
                return null;
            }
        }

        /// <summary>
        /// 章毎の記述情報を取得する
        /// </summary>
        /// <returns></returns>
        public override IList<ChapterData> GetChapter()
        {
            // An empty chapter list is reported as null, so callers cannot tell "no chapters" from
            // "not read yet".
            if (!IsChapter) {
                return null;
            }

            return chapterList;
        }

        /// <summary>
        /// パートの再生時間を取得する
        /// </summary>
        /// <returns></returns>
        public override IList<TimeSpan> GetDuration()
        {
            // BlockCount is set by ParsingSequence. Before a successful Read it stays at the value
            // it had before Read, and a value of 0 or below gives null.
            if (BlockCount <= 0) {
                return null;
            }

            //TimeSpanの配列がnullか空、または配列にTimeSpan.Zero(00:00:00.000形式)が存在する場合再計算する
            if ((DurationList == null || DurationList.Count == 0) || DurationList.Contains(TimeSpan.Zero)) {
                // GetMp3Duration stores TimeSpan.Zero for any block whose length could not be
                // read. Such a block makes every later call decode all the audio again.
                DurationList = GetMp3Duration();
            }
            return DurationList;
        }

        /// <summary>
        /// 背景リソースを取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override Stream GetBackgroundResource(int num)
        {
            // The valid range runs one past the last block. With BlockCount 3, indexes 0 to 2 are
            // blocks, 3 is the final screen and 4 gives null.
            if (num < 0 || num > this.BlockCount) {
                return null;
            }

            // Ordinary blocks are copied out of RawStream by GetBackgroundData.
            if (num < this.BlockCount) {
                return new MemoryStream(GetBackgroundData(num));
            }
            else {
                // The index just past the last block is the final screen. It is the stored
                // final-screen area when the file has one, or else the built-in default image.
                if (this.IsFinalScreen) {
                    var bgdata = new byte[this.finalScreen.Length];
                    this.RawStream.Seek(this.finalScreen.Position, SeekOrigin.Begin);
                    this.RawStream.Read(bgdata, 0, this.finalScreen.Length);
                    return new MemoryStream(bgdata);
                }
                else {
                    // The PNG is written into a new stream whose position is left at its end,
                    // while the other branches return streams positioned at 0.
                    var ms = new MemoryStream();
                    Resources.finaldefimage.Save(ms, ImageFormat.Png);
                    return ms;
                }
            }
        }

        /// <summary>
        /// 背面リソースを取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override IList<BackControlDataFrame> GetControlResource(int num)
        {
            // Unlike the background getter, the index must be strictly below BlockCount, because
            // no control data exists for the final screen.
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }
            else if (sequenceList[num].ShowTime > 0) {
                // A block with a positive automatic switch time gives no control frames, even if
                // control bytes are stored for it.
                return null;
            }

            // Decodes the block's raw control bytes as 17-byte big-endian records (see
            // DeserializeBCD).
            return DeserializeBCD(GetControlData(num));
        }

        /// <summary>
        /// 描画リソースを取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override IList<PenMoveDataFrame> GetDrawingResource(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }
            else if (sequenceList[num].ShowTime > 0) {
                // Drawing frames are withheld under the same positive ShowTime rule as control
                // frames.
                return null;
            }

            return DeserializePMD(GetDrawingData(num));
        }

        /// <summary>
        /// オーディオリソースを取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override Stream GetAudioResource(int num)
        {
            // The returned stream wraps a fresh copy of the audio bytes, so reading or disposing
            // it leaves RawStream untouched.
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }

            return new MemoryStream(GetAudioData(num));
        }

        /// <summary>
        /// リソースの名前情報を取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override ResourceName GetResourceName(int num)
        {
            // An out-of-range index still returns an object, one whose names are left at their
            // defaults, not null.
            ResourceName res = new ResourceName();

            if (num < 0 || num >= this.BlockCount) {
                return res;
            }

            FileSequence fs = this.sequenceList[num];

            res.Background = fs.BackgroundName;
            res.Control = fs.ControlName;
            res.Drawing = fs.DrawingName;
            res.Audio = fs.AudioName;

            return res;
        }

        /// <summary>
        /// 構成区画の種別を取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override BlockCategory GetBlockCategory(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return BlockCategory.None;
            }

            // Type is already a BlockCategory, set in GetSequence, so this cast does not change
            // its value.
            return (BlockCategory)this.sequenceList[num].Type;
        }

        /// <summary>
        /// 区画の解像度を取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override Size GetDisplaySize(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                // An out-of-range index gives Size.Empty, which is also what
                // GetDisplaySize(string) returns for an empty size field.
                return Size.Empty;
            }

            return this.sequenceList[num].DisplaySize;
        }

        /// <summary>
        /// 自動切替時間を取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override int GetShowTime(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                // 0 is returned both for a bad index and for a block with no automatic switch.
                return 0;
            }

            return this.sequenceList[num].ShowTime;
        }

        /// <summary>
        /// リンクボタン部品に登録されてる情報を取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override Tuple<string,string> GetLinkData(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }

            FileSequence fs = this.sequenceList[num];

            return new Tuple<string, string>(fs.LinkName, fs.LinkAddress);
        }

        /// <summary>
        /// 回答部品に登録されている情報を取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override Tuple<IList<Rect>,IList<IList<int>>> GetAnswerData(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }

            FileSequence fs = this.sequenceList[num];

            // Returns copies of the rectangles and of each group list, so callers can change the
            // result without altering the stored sequence.
            var rects = new List<Rect>(fs.AnswerRects);

            var groups = new List<IList<int>>();
            foreach (var item in fs.AnswerGroups) {
                var group = new List<int>(item);
                groups.Add(group);
            }
            return new Tuple<IList<Rect>, IList<IList<int>>>(rects, groups);
        }

        /// <summary>
        /// 背景リソースをバイナリデータで取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override byte[] GetBackgroundData(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }

            // The areas come from ParsingResource. Each one holds an absolute position in
            // RawStream and a byte count.
            var dataarea = this.backgroundResources[num];
            var bgdata = new byte[dataarea.Length];
            // Seeking first is needed because RawStream is shared by every getter and its position
            // is wherever the last read left it.
            this.RawStream.Seek(dataarea.Position, SeekOrigin.Begin);
            // A single Read call is trusted to fill the buffer. A MemoryStream returns all the
            // requested bytes that lie inside it.
            this.RawStream.Read(bgdata, 0, dataarea.Length);

            return bgdata;
        }

        /// <summary>
        /// 背面リソースをバイナリデータで取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override byte[] GetControlData(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }

            // Follows the same seek-and-copy steps as GetBackgroundData, using the control areas.
            var dataarea = this.controlResources[num];
            var data = new byte[dataarea.Length];
            this.RawStream.Seek(dataarea.Position, SeekOrigin.Begin);
            this.RawStream.Read(data, 0, dataarea.Length);

            return data;
        }

        /// <summary>
        /// 描画リソースをバイナリデータで取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override byte[] GetDrawingData(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }

            // Follows the same seek-and-copy steps, using the drawing areas.
            var dataarea = this.drawingResources[num];
            var data = new byte[dataarea.Length];
            this.RawStream.Seek(dataarea.Position, SeekOrigin.Begin);
            this.RawStream.Read(data, 0, dataarea.Length);

            return data;
        }

        /// <summary>
        /// オーディオリソースをバイナリデータで取得する
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override byte[] GetAudioData(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }

            // Follows the same seek-and-copy steps, using the audio areas.
            var dataarea = this.audioResources[num];
            var data = new byte[dataarea.Length];
            this.RawStream.Seek(dataarea.Position, SeekOrigin.Begin);
            this.RawStream.Read(data, 0, dataarea.Length);

            return data;
        }
        #endregion

        #region private method
        /// <summary>
        /// ファイルを解析し、コンテンツ情報を取得する
        /// </summary>
        protected void ParsingFile()
        {
            // The reader is opened with leaveOpen true so that RawStream stays usable for the
            // getters after parsing. The three steps must run in this order: the header loop stops
            // exactly where the resource area begins, and ParsingResource needs the BlockCount
            // that ParsingSequence sets.
            using (var reader = new BinaryReader(this.RawStream, TBCCommons.TBC_ENCODE, true)) {
                //ヘッダを解析
                ParsingHeader(reader);

                //構成区画情報の解析
                ParsingSequence();


                //各リソース情報(記録位置とサイズ)を取得
                ParsingResource(reader);
            }
        }

        /// <summary>
        /// ファイルのヘッダを解析する
        /// </summary>
        /// <param name="reader"></param>
        private void ParsingHeader(BinaryReader reader)
        {
            //識別子の確認
            var id_tb = new string(reader.ReadChars(TBCommons.TB_NAME.Length));
            // The identifier is read as characters in TBC_ENCODE, so its byte length depends on
            // that encoding and not on the string length alone.
            if (!id_tb.Equals(TBCommons.TB_NAME)) {
                throw new TBCReadException("Wrong System", 100);
            }

            //設定フラグ
            var flag = reader.ReadByte();
            // Bit 0 of the flag byte turns on speed play. Flags are only switched on here, never
            // off.
            if ((flag & 0x01) > 0) {
                IsSpeedPlay = true;
            }
            // Bit 1 of the flag byte turns on loop play.
            if ((flag & 0x02) > 0) {
                IsLoopPlay = true;
            }

            //これ以降ヘッダ情報の読み込み
            this.passwordsData = reader.ReadBytes(TBCCommons.TBC_PASSLENGTH).
                                             Where(pbyte => pbyte != 0x00).ToArray();   //動画毎パスワードを取得 
            // Both password fields have the fixed length TBC_PASSLENGTH and are zero-padded. The
            // padding bytes are dropped as they are read.
            this.adminpasswordsData = reader.ReadBytes(TBCCommons.TBC_PASSLENGTH).
                                             Where(pbyte => pbyte != 0x00).ToArray();   //管理者パスワードを取得
            // The period field has the fixed length TBC_PERIODLENGTH, is read as ASCII, and has
            // its NUL padding trimmed.
            viewablePeriod = Encoding.ASCII.GetString(reader.ReadBytes(TBCCommons.TBC_PERIODLENGTH)).TrimEnd('\0');  //動画閲覧期間

            // Any failure inside this loop, including a size rejected by CheckDataSize or a
            // malformed sequence line, becomes a TBCReadException with code 200.
            try {
                do {
                    // Each section is a fixed-length name followed by a 32-bit little-endian size,
                    // and the size is checked against the bytes that remain before the body is
                    // used.
                    string head_name = new string(reader.ReadChars(TBCCommons.TBC_IDLENGTH));
                    int datasize = reader.ReadInt32();
                    //識別子による読み込み区分けとその情報
                    CheckDataSize(reader, datasize);
                    // The sequence section must be the last header section. The loop stops right
                    // after it, and the bytes that follow are read as resource data.
                    if (head_name.Equals(TBCCommons.TBC_SEQUENCE)) {
                       //構成区画情報
                        this.sequenceList = GetFileSequence(reader, datasize);
                        break;
                    }
                    if (head_name.Equals(TBCCommons.TBC_FINALSCREEN)) {
                        //終了画面
                        this.finalScreen = GetAreaFinalScreen(reader, datasize);
                    }
                    else {
                        // Any other section is handed to the virtual ParsingSection, which this
                        // class uses to skip its body.
                        ParsingSection(reader, head_name, datasize);
                    }
                } while (reader.PeekChar() > -1);
            }
            catch (Exception) {
                throw new TBCReadException("Header Error", 200);
            }
        }

        /// <summary>
        /// その他の区画を解析する(TBCでは読み飛ばし)
        /// </summary>
        protected virtual void ParsingSection(BinaryReader reader, string name, int datasize)
        {
            // The body has to be consumed so that the next section name is read from the right
            // position.
            reader.ReadBytes(datasize);
        }

        /// <summary>
        /// リソースファイルを解析する
        /// </summary>
        /// <param name="reader"></param>
        private void ParsingResource(BinaryReader reader)
        {
            // The four lists are filled in step and assigned to the fields only after every block
            // has parsed, so a failure leaves the earlier resource fields as they were.
            var bgresources = new List<DataArea>();
            var cmresources = new List<DataArea>();
            var penresources = new List<DataArea>();
            var maxresources = new List<DataArea>();

            try {
                // Each block stores four length-prefixed parts in a fixed order: background,
                // control, drawing, audio.
                for (int i = 0; i < BlockCount; i++) {
                    //背景画像の記録データ区間
                    int bgsize = reader.ReadInt32();
                    CheckDataSize(reader, bgsize);
                    // The position is taken after the size prefix, so it points at the first data
                    // byte. The cast to int limits offsets to int range.
                    DataArea bgarea = new DataArea((int)reader.BaseStream.Position, bgsize);
                    // ReadBytes advances past the data, and the returned copy is discarded.
                    reader.ReadBytes(bgsize);

                    //背面操作ログファイルの記録データ区間
                    int cmsize = reader.ReadInt32();
                    CheckDataSize(reader, cmsize);
                    DataArea cmarea = new DataArea((int)reader.BaseStream.Position, cmsize);
                    reader.ReadBytes(cmsize);
                    //リソースファイルの記録データ区間
                    int penmovsize = reader.ReadInt32();
                    CheckDataSize(reader, penmovsize);
                    DataArea penmovarea = new DataArea((int)reader.BaseStream.Position, penmovsize);
                    reader.ReadBytes(penmovsize);

                    //最大化オーディオファイルの記録データ区間
                    int maxaudsize = reader.ReadInt32();
                    CheckDataSize(reader, maxaudsize);
                    DataArea maxaudarea = new DataArea((int)reader.BaseStream.Position, maxaudsize);
                    reader.ReadBytes(maxaudsize);

                    bgresources.Add(bgarea);
                    cmresources.Add(cmarea);
                    penresources.Add(penmovarea);
                    maxresources.Add(maxaudarea);
                }
            }
            catch (Exception) {
                // Any failure here, such as a size running past the end of the stream, is reported
                // as code 300.
                throw new TBCReadException("Resource Error", 300);
            }

            backgroundResources = bgresources;
            controlResources = cmresources;
            drawingResources = penresources;
            audioResources = maxresources;
        }

        /// <summary>
        /// 構成区画情報を解析する
        /// </summary>
        private void ParsingSequence()
        {
            // BlockCount follows the number of parsed sequence entries, not any count stored in
            // the file.
            this.BlockCount = this.sequenceList.Count;

            //章毎の記述情報の取得する
            var chapterlist = new List<ChapterData>();
            // A chapter starts at each block whose chapter name is non-empty, and it records that
            // block's index. Names "", "Intro", "" give one chapter at index 1.
            for (int i = 0; i < this.sequenceList.Count; i++) {
                //章
                if (!string.IsNullOrEmpty(this.sequenceList[i].ChapterName)) {
                    var chapter = new ChapterData(i, this.sequenceList[i].ChapterName);
                    chapterlist.Add(chapter);
                }
            }
            this.chapterList = chapterlist;
        }

        /// <summary>
        /// 終了画面の記録区間を取得する
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="datasize"></param>
        /// <returns></returns>
        private DataArea GetAreaFinalScreen(BinaryReader reader, int datasize)
        {
            // Checks the size a second time, against the same stream position as the caller's
            // check, before recording the area.
            CheckDataSize(reader, datasize);
            DataArea area = new DataArea((int)reader.BaseStream.Position, datasize);
            reader.ReadBytes(datasize);
            return area;
        }

        /// <summary>
        /// 構成区画情報を取得する
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="datasize"></param>
        /// <returns></returns>
        private IList<FileSequence> GetFileSequence(BinaryReader reader, int datasize)
        {
            var sequenceList = new List<FileSequence>();
            // The whole sequence section is lifted into its own stream, so block parsing cannot
            // read past the section's end.
            using (var memstream = new MemoryStream(reader.ReadBytes(datasize))) {
                using (var binreader = new BinaryReader(memstream, TBCCommons.TBC_ENCODE)) {
                    do {
                        // Each block is an int32 byte count followed by that many bytes of text in
                        // TBC_ENCODE.
                        int blocksize = binreader.ReadInt32();       //ブロック情報のサイズ
                        CheckDataSize(binreader, blocksize);
                        // The block bytes are split into lines, and GetSequence reads its fields
                        // from those lines by position.
                        using (var blockmem = new MemoryStream(binreader.ReadBytes(blocksize))) {
                            using (var streader = new StreamReader(blockmem, TBCCommons.TBC_ENCODE)) {
                                var blockdata = new List<string>();
                                while (!streader.EndOfStream) {
                                    blockdata.Add(streader.ReadLine());
                                }
                                sequenceList.Add(GetSequence(blockdata));
                            }
                        }
                    } while (binreader.PeekChar() > -1);

                    return sequenceList;
                }
            }
        }

        /// <summary>
        /// 構成区画のブロック情報を取得する
        /// </summary>
        /// <param name="blockdata"></param>
        /// <returns></returns>
        protected virtual FileSequence GetSequence(IList<string> blockdata)
        {
            // Expects at least 13 lines in this order: number, four resource names, size "W-H",
            // show time, type byte, chapter name, link name, link address, answer rectangles,
            // answer groups. Fewer lines or a non-numeric field throws, and ParsingHeader turns
            // that into code 200.
            return new FileSequence() {
                Number = Int32.Parse(blockdata[0]),
                BackgroundName = blockdata[1],
                ControlName = blockdata[2],
                DrawingName = blockdata[3],
                AudioName = blockdata[4],
                DisplaySize = GetDisplaySize(blockdata[5]),
                ShowTime = Int32.Parse(blockdata[6]),
                Type = (BlockCategory)Byte.Parse(blockdata[7]),
                ChapterName = blockdata[8],
                LinkName = blockdata[9],
                LinkAddress = blockdata[10],
                AnswerRects = GetAnswerRects(blockdata[11]),
                AnswerGroups = GetAnswerGroups(blockdata[12])
            };
        }

        /// <summary>
        /// MP3の再生時間情報を取得する
        /// </summary>
        /// <returns></returns>
        private IList<TimeSpan> GetMp3Duration()
        {
            var durations = new List<TimeSpan>();

            // Gives one duration per audio area, in block order, so index i matches block i.
            foreach (var audioResource in this.audioResources) {
                try {
                    var abytes = new byte[audioResource.Length];

                    this.RawStream.Seek(audioResource.Position, SeekOrigin.Begin);
                    this.RawStream.Read(abytes, 0, audioResource.Length);

                    double dur = AudioManager.GetMp3DurationTime(abytes);
                    // A NaN from AudioManager.GetMp3DurationTime is kept as TimeSpan.Zero rather
                    // than dropped, so the list keeps its alignment with the blocks. GetDuration
                    // treats that zero as a signal to compute again.
                    if (double.IsNaN(dur)) {
                        //うまく読み取れなかった時
                        durations.Add(TimeSpan.Zero);
                    }
                    else {
                        // The duration is in milliseconds, as TimeSpan.FromMilliseconds takes it.
                        durations.Add(TimeSpan.FromMilliseconds(dur));
                    }
                }
                catch (Exception ex) {
                    // A failed block only logs its message to the console and adds zero, so one
                    // bad block does not stop the others.
                    System.Console.WriteLine(ex.Message);
                    durations.Add(TimeSpan.Zero);
                }
            }
            return durations;
        }

        /// <summary>
        /// 区画の解像度情報を取得する
        /// </summary>
        /// <param name="dispsize"></param>
        /// <returns></returns>
        private static Size GetDisplaySize(string dispsize)
        {
            if (string.IsNullOrEmpty(dispsize)) {
                return Size.Empty;
            }
            // The size field is "width-height". For "640-480" the result is Size(640, 480). A
            // value without '-' throws on size[1].
            string[] size = dispsize.Split('-');

            return new Size(Int32.Parse(size[0]), Int32.Parse(size[1]));
        }

        /// <summary>
        /// 回答部品の記載区画情報を取得する
        /// </summary>
        /// <param name="areacsv"></param>
        /// <returns></returns>
        private static IList<Rect> GetAnswerRects(string areacsv)
        {
            if (string.IsNullOrEmpty(areacsv)) {
                // An empty field gives null rather than an empty list.
                return null;
            }

            var list = new List<Rect>();
            // Rectangles are comma-separated, and each one holds four '-' separated numbers x, y,
            // width and height. "10-20-30-40" gives Rect(10, 20, 30, 40).
            string[] areas = areacsv.Split(',');
            for (int i = 0; i < areas.Length; i++) {
                string[] area = areas[i].Split('-');
                list.Add(new Rect(Double.Parse(area[0]), Double.Parse(area[1]), Double.Parse(area[2]), Double.Parse(area[3])));
            }
            return list;
        }

        /// <summary>
        /// 回答部品の記載回答グループ情報を取得する
        /// </summary>
        /// <param name="bgrpcsv"></param>
        /// <returns></returns>
        private static IList<IList<int>> GetAnswerGroups(string bgrpcsv)
        {
            if (string.IsNullOrEmpty(bgrpcsv)) {
                return null;
            }

            var list = new List<IList<int>>();
            // Groups are comma-separated lists of '-' separated integers. "0-2,1" gives [[0, 2],
            // [1]].
            string[] grps = bgrpcsv.Split(',');
            for (int j= 0; j< grps.Length; j++) {
                string[] grp = grps[j].Split('-');
                list.Add(grp.Select(blk => Int32.Parse(blk)).ToList());
            }
            return list;
        }

        /// <summary>
        /// バイト配列を反転する
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static byte[] Reverse(byte[] bytes)
        {
            // Used to reverse the byte order around BitConverter, which works in the machine's
            // native order.
            return bytes.Reverse().ToArray();
        }

        /// <summary>
        /// 記録データのサイズが残りのストリーム内に収まるか確認する
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="size"></param>
        internal static void CheckDataSize(BinaryReader reader, int size)
        {
            // Rejects negative sizes and sizes larger than the bytes left in the stream. With
            // Length 100 and Position 90, a size of 10 passes and a size of 11 throws an
            // InvalidDataException.
            if (size < 0 || size > reader.BaseStream.Length - reader.BaseStream.Position) {
                throw new InvalidDataException("Invalid data size");
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// BCDファイルを逆シリアライズ化する
        /// </summary>
        internal static IList<BackControlDataFrame> DeserializeBCD(byte[] controldata)
        {
            // Each control record is 17 bytes: an int32 record time, one event byte, uint16 left,
            // uint16 top, an int32 scale and an int32 play time.
            var bcdlist = new List<BackControlDataFrame>();
            using (var mem = new MemoryStream(controldata)) {
                using (var reader = new BinaryReader(mem, Encoding.ASCII)) {
                    // Records are read until no further character can be peeked. An empty array
                    // gives an empty list.
                    while (reader.PeekChar() > -1) {
                        var stCommand = new BackControlDataFrame();
                        // The multi-byte fields are reversed before conversion, so they are stored
                        // in the opposite of the machine's native order, which is big-endian on
                        // little-endian hosts.
                        stCommand.RecordTime = BitConverter.ToInt32(Reverse(reader.ReadBytes(4)), 0);
                        stCommand.Event = reader.ReadByte();
                        stCommand.Left = BitConverter.ToUInt16(Reverse(reader.ReadBytes(2)), 0);
                        stCommand.Top = BitConverter.ToUInt16(Reverse(reader.ReadBytes(2)), 0);
                        stCommand.Scale = BitConverter.ToInt32(Reverse(reader.ReadBytes(4)), 0);
                        stCommand.PlayTime = BitConverter.ToInt32(Reverse(reader.ReadBytes(4)), 0);
                        bcdlist.Add(stCommand);
                    }
                    return bcdlist;
                }
            }
        }

        /// <summary>
        /// BCDファイルをシリアライズ化する
        /// </summary>
        internal static Stream SerializeBCD(IList<BackControlDataFrame> bcdlist)
        {
            // Writes the same 17-byte layout that DeserializeBCD reads, using the same byte
            // reversal for every multi-byte field.
            var ms = new MemoryStream();   //バイナリファイルの出力先
            using (var writer = new BinaryWriter(ms, Encoding.ASCII, true)) {
                foreach (var item in bcdlist) {
                    writer.Write(Reverse(BitConverter.GetBytes(item.RecordTime)));
                    writer.Write(item.Event);
                    writer.Write(Reverse(BitConverter.GetBytes(item.Left)));
                    writer.Write(Reverse(BitConverter.GetBytes(item.Top)));
                    // Scale is cast to int so that it takes exactly four bytes, matching the
                    // reader's ToInt32.
                    writer.Write(Reverse(BitConverter.GetBytes((int)item.Scale)));
                    writer.Write(Reverse(BitConverter.GetBytes(item.PlayTime)));
                }
                // leaveOpen keeps the MemoryStream usable after the writer is disposed. Its
                // position is left at the end, so callers must rewind it before reading.
                return ms;
            }
        }

        /// <summary>
        /// PMDファイルを逆シリアライズ化する
        /// </summary>
        internal static IList<PenMoveDataFrame> DeserializePMD(byte[] drawdata)
        {
            var pmdlist = new List<PenMoveDataFrame>();
            using (var mem = new MemoryStream(drawdata)) {
                using (var reader = new BinaryReader(mem, Encoding.ASCII)) {
                    // Unlike the control format, drawing records use BinaryReader's little-endian
                    // order with no byte reversal.
                    while (reader.PeekChar() > -1) {
                        // C# evaluates arguments from left to right, so the nine reads consume one
                        // 20-byte record in order: int32, uint16, uint16, int32, uint16, uint16,
                        // byte, uint16, byte.
                        PenMoveDataFrame frame = new PenMoveDataFrame(
                            reader.ReadInt32(),
                            reader.ReadUInt16(),
                            reader.ReadUInt16(),
                            reader.ReadInt32(),
                            reader.ReadUInt16(),
                            reader.ReadUInt16(),
                            reader.ReadByte(),
                            reader.ReadUInt16(),
                            reader.ReadByte());
                        pmdlist.Add(frame);
                    }
                    return pmdlist;
                }
            }
        }

        /// <summary>
        /// PMDファイルをシリアライズ化する
        /// </summary>
        internal static Stream SerializePMD(IList<PenMoveDataFrame> pmdlist)
        {
            var ms = new MemoryStream();   //バイナリファイルの出力先
            using (var writer = new BinaryWriter(ms, Encoding.ASCII, true)) {
                foreach (var item in pmdlist) {
                    // Fields are written in the order DeserializePMD reads them. The width of each
                    // field comes from the property's own type.
                    writer.Write(item.Time);
                    writer.Write(item.X);
                    writer.Write(item.Y);
                    writer.Write(item.Color);
                    writer.Write(item.Width);
                    writer.Write(item.Height);
                    writer.Write(item.Shape);
                    writer.Write(item.Cursor);
                    writer.Write(item.State);
                }
                // The stream stays open and is returned positioned at its end, as in SerializeBCD.
                return ms;
            }
        }
        #endregion

        #region IDisposable
        /// <summary>リソースの解放 (明示的に呼ばれたときはマネージ/アンマネージ双方を開放する)</summary>
        /// <param name="disposing">明示的に呼び出された際はTrueが渡される</param>
        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (disposed) return;
            if (disposing) {
                // release managed resources here

                if (this.RawStream != null) {
                    // Closing RawStream means every later Get*Data call, which seeks into it,
                    // fails.
                    this.RawStream.Close();
                    this.RawStream.Dispose();
                }

                // The resource area lists and the sequence list are emptied, so BlockCount no
                // longer matches them after disposal.
                if (this.backgroundResources != null) {
                    this.backgroundResources.Clear();
                }

                if (this.controlResources != null) {
                    this.controlResources.Clear();
                }

                if (this.drawingResources != null) {
                    this.drawingResources.Clear();
                }

                if (this.audioResources != null) {
                    this.audioResources.Clear();
                }

                if (this.sequenceList != null) {
                    this.sequenceList.Clear();
                }
            }

            //Dispose()の終了宣言
            disposed = true;
        }

        /// <summary>リソースの開放</summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed after an explicit Dispose, following the standard dispose
            // pattern.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
