/*
 * Reads TBO lesson files through the TBC container reader and unpacks TBPK packages. Read loads
 * the whole file into RawStream and lets the base class parse it. The base class calls back into
 * ParsingSection for each section and into GetSequence for each structure entry. ParsingSection
 * notes where the url section lies, so GetReferencedData can later seek RawStream back to it.
 * After parsing, Read reads the flag byte again to set the member-only and reference-URL switches.
 * The block helpers work by index on the parsed sequence, and ReadPack reads a package on its own
 * stream without needing Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

using GartaNix.Models;
using VelmeRa.Contents;
using VelmeRa.Contents.Decode;
using VelmeRa.Data;
using VelmeRa.Object;

namespace VelmeRa.Decode
{
    /// <summary>
    /// TBO授業ファイルとTBPKパッケージの読み込みクラス。
    /// TBOファイルはTBCファイルと同じ容器(TBCFileReader)で、次の順に並ぶ:
    ///   識別子 TBCommons.TB_NAME、設定フラグ1バイト(0x01 速度制御, 0x02 ループ, 0x04 会員限定, 0x08 参照URL)、
    ///   パスワード16バイト・管理者パスワード16バイト(TBCCommons.ShiftDataで加算)、閲覧期間16バイト(yyyyMMddyyyyMMdd)、
    ///   3文字の区画名とInt32のサイズに続くデータの区画: "pcg" 終了画面、"url" 参照URL(表題・URL・色(#AARRGGBB)の3行ずつ)、
    ///   最後に "pds" 構成区画(ブロック毎にInt32のサイズと、番号・背景名・描画名・音声名・章名の各行)、
    ///   その後ブロック毎に Int32のサイズとデータで 背景・コントロール(TBOでは常に空)・描画(.pmd)・音声。
    ///   番号が TBOCommons.TBO_PAUSE 以上のブロックは段落(ポーズ)ブロック。
    /// TBPKパッケージは 識別子 TBCommons.TB_NAME に続き、ファイル毎に Int32のサイズと名前(Shift-JIS)、Int32のサイズとデータ。
    /// </summary>
    public class VelmeRaFileReader : TBCFileReader
    {
        /// <summary>
        /// Section name that ParsingSection matches to record where the reference-URL data lies.
        /// </summary>
        private const string TBO_REFERENCE = "url";

        private bool memberOnly;
        private bool referURL;
        /// <summary>
        /// Position and length of the url section's data within RawStream, set during parsing and
        /// read by GetReferencedData.
        /// </summary>
        private DataArea referArea;

        /// <summary>
        /// 会員限定機能は使用しているか
        /// </summary>
        public override bool IsMemberOnly
        {
            get { return memberOnly; }
        }

        /// <summary>
        /// 参照URL機能は使用しているか
        /// </summary>
        public override bool IsReferURL
        {
            get { return referURL; }
        }

        public VelmeRaFileReader()
            : this(string.Empty)
        {
        }

        public VelmeRaFileReader(string filepath)
            : base(filepath)
        {
            // Stays None until Read has identified the file's extension.
            this.Category = TBOCategory.None;
        }

        /// <summary>
        /// ファイルの種別を拡張子から判定する(読める種別、Package、None の順)
        /// </summary>
        public static TBOCategory FileIdentify(string filepath)
        {
            // Upper-casing lets lower-case extensions match as long as the lists hold upper-case
            // entries; a path with no extension gives an empty string and falls through to None.
            // The lists are tried in order and the first one holding the extension wins.
            string ext = Path.GetExtension(filepath).ToUpper();
            if (TBOCommons.TBOL_EXTENSIONS.Contains(ext)) {
                return TBOCategory.Local;
            }
            if (TBOCommons.TBOG_EXTENSIONS.Contains(ext)) {
                return TBOCategory.Global;
            }
            if (TBOCommons.TBOM_EXTENSIONS.Contains(ext)) {
                return TBOCategory.Media;
            }
            if (TBOCommons.TBOP_EXTENSIONS.Contains(ext)) {
                return TBOCategory.Package;
            }
            return TBOCategory.None;
        }

        /// <summary>
        /// 指定したパスを元にTBOファイルを読み込む
        /// </summary>
        public override void Read()
        {
            if (!FileManager.FileExists(this.FilePath)) {
                throw new TBOReadException("File not found", 0);
            }

            TBOCategory category = FileIdentify(this.FilePath);
            // Relies on the enum order in FileIdentify's summary, where Package and None come
            // after the readable kinds, so packages and unknown extensions both fail here with
            // code 1.
            if (category >= TBOCategory.Package) {
                throw new TBOReadException("Unsupported format", 1);
            }
            this.Category = category;

            // The whole file is copied into memory and kept in RawStream, because
            // GetReferencedData and the flag read below go back to it after parsing.
            this.RawStream = new MemoryStream(File.ReadAllBytes(this.FilePath));
            this.Length = this.RawStream.Length;
            // Base parse errors are thrown again as TBOReadException with the same message and
            // numeric code, so callers catch a single exception type.
            try {
                ParsingFile();
            }
            catch (TBCReadException ex) {
                throw new TBOReadException(ex.Message, ex.HResult);
            }

            // Parsing leaves the stream elsewhere, so it is moved back to the byte right after the
            // identifier, counting one byte per identifier character. A flag byte of 0x0C turns
            // both switches on, while 0x03 (speed and loop) leaves both off.
            this.RawStream.Seek(TBCommons.TB_NAME.Length, SeekOrigin.Begin);
            int flag = this.RawStream.ReadByte();
            memberOnly = (flag & 0x04) > 0;
            referURL = (flag & 0x08) > 0;
        }

        /// <summary>
        /// 指定したパスを元にTBOファイルを読み込む
        /// </summary>
        /// <param name="filepath">ファイルパス</param>
        /// <param name="withDuration">再生時間も合わせて取得するか</param>
        public void Read(string filepath, bool withDuration)
        {
            Read(filepath);
            if (withDuration) {
                // The value GetDuration returns is not kept by this method.
                GetDuration();
            }
        }

        /// <summary>
        /// パッケージを展開する(outdirが空ならパッケージと同じフォルダ)
        /// </summary>
        /// <returns>ファイルがない、またはパッケージでない場合はfalse</returns>
        public bool ReadPack(string package, string outdir)
        {
            // A missing file or a non-package extension gives false; a wrong identifier or any
            // failure while unpacking throws instead.
            if (!FileManager.FileExists(package) || FileIdentify(package) != TBOCategory.Package) {
                return false;
            }
            if (string.IsNullOrEmpty(outdir)) {
                // GetFullPath makes a bare file name resolve to the working folder rather than to
                // an empty directory name.
                outdir = Path.GetDirectoryName(Path.GetFullPath(package));
            }

            // The encoding given to BinaryReader is the one ReadChars uses to decode the
            // identifier.
            using (var reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(package)), TBOCommons.TBO_ENCODE)) {
                var id_tb = new string(reader.ReadChars(TBCommons.TB_NAME.Length));
                if (!id_tb.Equals(TBCommons.TB_NAME)) {
                    throw new TBOReadException("Wrong System", 100);
                }
                try {
                    // Entries follow each other up to the end of the data; an entry cut short
                    // fails on its next read and becomes code 300 below.
                    while (reader.BaseStream.Position < reader.BaseStream.Length) {
                        int namesize = reader.ReadInt32();
                        CheckDataSize(reader, namesize);
                        string name = TBOCommons.TBO_ENCODE.GetString(reader.ReadBytes(namesize));
                        int datasize = reader.ReadInt32();
                        CheckDataSize(reader, datasize);
                        string path = TBCBlockReader.GetPartPath(outdir, name);
                        // The part path's folder may not exist yet, so it is created before the
                        // bytes are written.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, reader.ReadBytes(datasize));
                    }
                }
                catch (Exception ex) {
                    // Every failure inside the loop, including file writes, is reported as code
                    // 300 with the original message appended; files written before the failure
                    // stay on disk.
                    throw new TBOReadException("Package Error: " + ex.Message, 300);
                }
            }
            return true;
        }

        /// <summary>
        /// 段落(ポーズ)ブロックかどうか
        /// </summary>
        public bool CheckPauseBlock(int num)
        {
            // Out-of-range numbers give false rather than throwing.
            if (num < 0 || num >= this.BlockCount) {
                return false;
            }
            // A block counts as a pause when its stored number reaches TBO_PAUSE, the same rule
            // GetSequence uses to set its Type.
            return this.sequenceList[num].Number >= TBOCommons.TBO_PAUSE;
        }

        /// <summary>
        /// 章の一覧を取得する(withHeadなら先頭に見出しを置く)
        /// </summary>
        public ChapterData[] GetChapters(bool withHead)
        {
            var chapters = new List<ChapterData>();
            if (withHead) {
                // A fixed first entry numbered 0, placed ahead of the real chapters.
                chapters.Add(new ChapterData(0, "-Chapter-"));
            }
            if (IsChapter) {
                chapters.AddRange(GetChapter());
            }
            return chapters.ToArray();
        }

        /// <summary>
        /// 参照URLの一覧を取得する
        /// </summary>
        public ReferencedLink[] GetReferencedData()
        {
            // Gives null rather than an empty array when the flag is off or the section holds no
            // data.
            if (!IsReferURL || referArea.Length == 0) {
                return null;
            }

            var data = new byte[referArea.Length];
            // Moves RawStream's position, so later readers of RawStream cannot rely on where an
            // earlier call left it.
            this.RawStream.Seek(referArea.Position, SeekOrigin.Begin);
            this.RawStream.Read(data, 0, referArea.Length);
            // StringSplitOptions.None keeps empty lines, so an empty title or URL does not shift
            // later entries out of their groups of three.
            string[] lines = TBOCommons.TBO_ENCODE.GetString(data).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            var links = new List<ReferencedLink>();
            // Only complete groups of three lines are used. With 7 lines, i takes 0 and 3, which
            // gives two links, and the seventh line, such as the empty string after a final
            // newline, is skipped. A color line that ColorConverter cannot parse throws out of
            // this method.
            for (int i = 0; i + 2 < lines.Length; i += 3) {
                links.Add(new ReferencedLink() {
                    Title = lines[i],
                    Address = lines[i + 1],
                    Color = (Color)ColorConverter.ConvertFromString(lines[i + 2])
                });
            }
            return links.ToArray();
        }

        /// <summary>
        /// 音声リソースを一時ファイルに書き出し、そのパスを取得する
        /// </summary>
        public string GetSoundPathResource(int num)
        {
            if (num < 0 || num >= this.BlockCount) {
                return null;
            }

            string ext = Path.GetExtension(GetResourceName(num).Audio);
            // A random temp file name gets the audio name's extension, or .mp3 when it has none.
            // This class does not delete the file, so the caller owns it.
            string path = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), string.IsNullOrEmpty(ext) ? ".mp3" : ext));
            File.WriteAllBytes(path, GetAudioData(num));
            return path;
        }

        /// <summary>
        /// 背景リソースをフォルダに書き出す
        /// </summary>
        public bool PutBackgroundResources(string dir, bool overwrite)
        {
            // The three Put methods differ only in the name and the data each block contributes.
            return PutResources(dir, overwrite, num => GetResourceName(num).Background, GetBackgroundData);
        }

        /// <summary>
        /// 描画リソースをフォルダに書き出す
        /// </summary>
        public bool PutDrawingResources(string dir, bool overwrite)
        {
            return PutResources(dir, overwrite, num => GetResourceName(num).Drawing, GetDrawingData);
        }

        /// <summary>
        /// 音声リソースをフォルダに書き出す
        /// </summary>
        public bool PutSoundResources(string dir, bool overwrite)
        {
            return PutResources(dir, overwrite, num => GetResourceName(num).Audio, GetAudioData);
        }

        /// <summary>
        /// 各ブロックのリソースを "番号_名前" で書き出す(overwriteでなければ既存のファイルを残し別名にする)
        /// </summary>
        private bool PutResources(string dir, bool overwrite, Func<int, string> getname, Func<int, byte[]> getdata)
        {
            try {
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(dir);
                for (int i = 0; i < this.BlockCount; i++) {
                    // The index plus one, padded to four digits, keeps the files sorted by block:
                    // block 0 named a.png becomes 0001_a.png.
                    string path = Path.Combine(dir, string.Format("{0:D4}_{1}", i + 1, getname(i)));
                    if (!overwrite && File.Exists(path)) {
                        // Without overwrite, an existing file is left alone and FileManager
                        // supplies another path.
                        path = FileManager.GetUniquePath(path);
                    }
                    // Any failure stops the loop and turns into false; files already written are
                    // left in place.
                    File.WriteAllBytes(path, getdata(i));
                }
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// 参照URL区画の記録区間を取得する
        /// </summary>
        protected override void ParsingSection(BinaryReader reader, string name, int datasize)
        {
            // Records the reader's current position as the start of this section's data, then
            // still lets the base class handle the section.
            if (name.Equals(TBO_REFERENCE)) {
                referArea = new DataArea((int)reader.BaseStream.Position, datasize);
            }
            base.ParsingSection(reader, name, datasize);
        }

        /// <summary>
        /// TBOの構成区画(番号・背景名・描画名・音声名・章名)を取得する
        /// </summary>
        protected override FileSequence GetSequence(IList<string> blockdata)
        {
            // The entry needs at least five lines, in the order number, background, drawing,
            // audio, chapter; a non-numeric first line makes Int32.Parse throw.
            int number = Int32.Parse(blockdata[0]);
            return new FileSequence() {
                Number = number,
                BackgroundName = blockdata[1],
                DrawingName = blockdata[2],
                AudioName = blockdata[3],
                ChapterName = blockdata[4],
                Type = (number >= TBOCommons.TBO_PAUSE) ? BlockCategory.Pause : BlockCategory.Common
            };
        }
    }

    /// <summary>
    /// TBOデータ読込時の例外クラス
    /// </summary>
    [Serializable]
    public class TBOReadException : Exception
    {
        public TBOReadException(string message, int code)
            : base(message)
        {
            // The numeric code travels in HResult, which callers and tests read to tell errors
            // apart: in this class 0 means missing, 1 unsupported, 100 wrong identifier and 300 a
            // package error.
            this.HResult = code;
        }
    }
}
