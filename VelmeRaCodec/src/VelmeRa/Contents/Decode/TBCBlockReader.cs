/*
 * Reads a block file made of a length-prefixed text header followed by four length-prefixed parts
 * (background, control, drawing, audio), and records each part's byte offset and length. Read only
 * records the layout, while Expand also writes each part to its own file under a folder. BlockPath
 * must point at the file and Read or Expand must have run before the Get methods, which reread the
 * whole file and copy the bytes at the stored offset. Control and drawing parts are then decoded
 * into record lists, the control fields with reversed byte order and the drawing fields with
 * BinaryReader's own little-endian reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace VelmeRa.Contents.Decode
{
    /// <summary>
    /// Acts as its own BlockFrame: Read and Expand take the frame built by the static readers and
    /// copy its fields into this instance.
    /// </summary>
    public class TBCBlockReader : BlockFrame
    {
        /// <summary>
        /// The file every Get method rereads on each call. The parameterless constructor leaves it
        /// empty, so Read and Expand return false until a path is set.
        /// </summary>
        public string BlockPath { get; private set; }
        
        public TBCBlockReader()
        {
            BlockPath = string.Empty;
        }
        
        public TBCBlockReader(string blkpath)
        {
            BlockPath = blkpath;
        }
        
        /// <summary>
        /// Returns false instead of throwing when the file is missing. WorkingPath comes back empty
        /// because ReadBlock extracts nothing.
        /// </summary>
        public bool Read()
        {
            if (!System.IO.File.Exists(BlockPath))
                return false;
            BlockFrame bf = ReadBlock(BlockPath);
            this.WorkingPath = bf.WorkingPath;
            this.Header = bf.Header;
            this.Background = bf.Background;
            this.Control = bf.Control;
            this.Drawing = bf.Drawing;
            this.Audio = bf.Audio;
            return true;
        }
        
        /// <summary>
        /// Stores the path before checking it, so after a false result BlockPath still holds the
        /// missing path.
        /// </summary>
        public bool Read(string blkpath)
        {
            this.BlockPath = blkpath;
            return Read();
        }
        
        /// <summary>
        /// Does the same as Read, but also writes every part into a subfolder of expdir named after
        /// the block file, and sets WorkingPath to that subfolder.
        /// </summary>
        public bool Expand(string expdir)
        {
            if (!System.IO.File.Exists(BlockPath))
                return false;
            BlockFrame bf = ExpandBlock(BlockPath, expdir);
            this.WorkingPath = bf.WorkingPath;
            this.Header = bf.Header;
            this.Background = bf.Background;
            this.Control = bf.Control;
            this.Drawing = bf.Drawing;
            this.Audio = bf.Audio;
            return true;
        }
        
        public bool Expand(string blkpath, string expdir)
        {
            this.BlockPath = blkpath;
            return Expand(expdir);
        }
        
        /// <summary>
        /// Wraps the bytes from GetBackgroundData in a new MemoryStream, or returns null when the
        /// background part is empty.
        /// </summary>
        public Stream GetBackgroundResource()
        {
            if (Background.Length == 0)
                return null;
            return new MemoryStream(GetBackgroundData());
        }
        
        public byte[] GetBackgroundData()
        {
            if (Background.Length == 0)
                return null;
            // The whole file is loaded again, and Background.Position is the absolute offset that
            // ReadBlock or ExpandBlock recorded. That only matches if the file has not changed
            // since then.
            using (MemoryStream ms = new MemoryStream(System.IO.File.ReadAllBytes(BlockPath)))
            using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
            {
                byte[] buffer = new byte[Background.Length];
                ms.Seek(Background.Position, SeekOrigin.Begin);
                ms.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }
        
        /// <summary>
        /// Returns null rather than an empty list when the control part has length zero. Callers
        /// therefore have to check for null.
        /// </summary>
        public IList<BackControlDataFrame> GetControlResource()
        {
            if (Control.Length == 0)
                return null;
            using (MemoryStream ms = new MemoryStream(System.IO.File.ReadAllBytes(BlockPath)))
            using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
            {
                byte[] buffer = new byte[Control.Length];
                ms.Seek(Control.Position, SeekOrigin.Begin);
                ms.Read(buffer, 0, buffer.Length);
                return DeserializeBCD(buffer);
            }
        }
        
        public IList<PenMoveDataFrame> GetDrawingResource()
        {
            if (Drawing.Length == 0)
                return null;
            using (MemoryStream ms = new MemoryStream(System.IO.File.ReadAllBytes(BlockPath)))
            using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
            {
                byte[] buffer = new byte[Drawing.Length];
                ms.Seek(Drawing.Position, SeekOrigin.Begin);
                ms.Read(buffer, 0, buffer.Length);
                return DeserializePMD(buffer);
            }
        }
        
        /// <summary>
        /// Wraps the bytes from GetAudioData in a new MemoryStream, or returns null when the audio
        /// part is empty.
        /// </summary>
        public Stream GetAudioResource()
        {
            if (Audio.Length == 0)
                return null;
            return new MemoryStream(GetAudioData());
        }
        
        public byte[] GetAudioData()
        {
            if (Audio.Length == 0)
                return null;
            using (MemoryStream ms = new MemoryStream(System.IO.File.ReadAllBytes(BlockPath)))
            using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
            {
                byte[] buffer = new byte[Audio.Length];
                ms.Seek(Audio.Position, SeekOrigin.Begin);
                ms.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }
        
        /// <summary>
        /// Each call rereads the file and decodes the whole drawing part just to take one value.
        /// </summary>
        public int GetDrawingTime()
        {
            IList<PenMoveDataFrame> pmds = GetDrawingResource();
            // The last pen record's Time is used as the drawing time, so this assumes records are
            // stored in time order; an empty drawing part has no records and no drawing time.
            if (pmds == null)
                return 0;
            return pmds[pmds.Count - 1].Time;
        }
        
        /// <summary>
        /// Reads only the header. The leading Int32 is little-endian, as BinaryReader always reads,
        /// and gives the header's byte count before decoding with TBC_ENCODE.
        /// </summary>
        public static BlockHeader ReadHeader(string blkpath)
        {
            using (MemoryStream ms = new MemoryStream(System.IO.File.ReadAllBytes(blkpath)))
            using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
            {
                int headerLength = br.ReadInt32();
                byte[] bHeader = br.ReadBytes(headerLength);
                return GetHeader(TBCCommons.TBC_ENCODE.GetString(bHeader));
            }
        }
        
        /// <summary>
        /// The parts must appear in the fixed order background, control, drawing, audio. Each one
        /// is an Int32 length followed by its bytes, and the header's names play no part in
        /// locating them. Example: a header length of 20 puts the header at bytes 4 to 23 and the
        /// background length at bytes 24 to 27, so the background Position is 28.
        /// </summary>
        public static BlockFrame ReadBlock(string blkpath)
        {
            BlockFrame block = new BlockFrame();
            block.WorkingPath = string.Empty;
            using (MemoryStream ms = new MemoryStream(System.IO.File.ReadAllBytes(blkpath)))
            using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
            {
                int headerLength = br.ReadInt32();
                byte[] bHeader = br.ReadBytes(headerLength);
                BlockHeader header = GetHeader(TBCCommons.TBC_ENCODE.GetString(bHeader));
                DataArea backgroundArea = new DataArea();
                backgroundArea.Length = br.ReadInt32();
                // The position is taken after the length has been read, so it points at the first
                // data byte and not at the length prefix.
                backgroundArea.Position = ms.Position;
                // The bytes are read only to advance past the part. If the file is truncated,
                // ReadBytes returns fewer bytes and a later ReadInt32 throws EndOfStreamException.
                br.ReadBytes(backgroundArea.Length);
                DataArea controlArea = new DataArea();
                controlArea.Length = br.ReadInt32();
                controlArea.Position = ms.Position;
                br.ReadBytes(controlArea.Length);
                DataArea drawingArea = new DataArea();
                drawingArea.Length = br.ReadInt32();
                drawingArea.Position = ms.Position;
                br.ReadBytes(drawingArea.Length);
                DataArea audioArea = new DataArea();
                audioArea.Length = br.ReadInt32();
                audioArea.Position = ms.Position;
                br.ReadBytes(audioArea.Length);
                block.Header = header;
                block.Background = backgroundArea;
                block.Control = controlArea;
                block.Drawing = drawingArea;
                block.Audio = audioArea;
                return block;
            }
        }
        
        /// <summary>
        /// Directory.CreateDirectory does nothing if the folder already exists, and
        /// File.WriteAllBytes overwrites existing part files. An empty part still produces a
        /// zero-byte file.
        /// </summary>
        public static BlockFrame ExpandBlock(string blkpath, string expdir)
        {
            string workingPath = Path.Combine(expdir, Path.GetFileNameWithoutExtension(blkpath));
            Directory.CreateDirectory(workingPath);
            BlockFrame block = new BlockFrame();
            block.WorkingPath = workingPath;
            using (MemoryStream ms = new MemoryStream(System.IO.File.ReadAllBytes(blkpath)))
            using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
            {
                int headerLength = br.ReadInt32();
                byte[] bHeader = br.ReadBytes(headerLength);
                BlockHeader header = GetHeader(TBCCommons.TBC_ENCODE.GetString(bHeader));
                DataArea backgroundArea = new DataArea();
                backgroundArea.Length = br.ReadInt32();
                backgroundArea.Position = ms.Position;
                byte[] backData = br.ReadBytes(backgroundArea.Length);
                // The file name comes from the header text, so it goes through GetPartPath before
                // anything is written.
                File.WriteAllBytes(GetPartPath(workingPath, header.BackgroundName), backData);
                DataArea controlArea = new DataArea();
                controlArea.Length = br.ReadInt32();
                controlArea.Position = ms.Position;
                byte[] controlData = br.ReadBytes(controlArea.Length);
                File.WriteAllBytes(GetPartPath(workingPath, header.ControlName), controlData);
                DataArea drawingArea = new DataArea();
                drawingArea.Length = br.ReadInt32();
                drawingArea.Position = ms.Position;
                byte[] drawData = br.ReadBytes(drawingArea.Length);
                File.WriteAllBytes(GetPartPath(workingPath, header.DrawingName), drawData);
                DataArea audioArea = new DataArea();
                audioArea.Length = br.ReadInt32();
                audioArea.Position = ms.Position;
                byte[] audioData = br.ReadBytes(audioArea.Length);
                File.WriteAllBytes(GetPartPath(workingPath, header.AudioName), audioData);
                block.Header = header;
                block.Background = backgroundArea;
                block.Control = controlArea;
                block.Drawing = drawingArea;
                block.Audio = audioArea;
                return block;
            }
        }
        
        /// <summary>
        /// Resolves the combined path and throws unless it lies inside the working folder. Example:
        /// a name of "..\x.bin" resolves beside the folder, not inside it, and throws. An absolute
        /// name also fails, because Path.Combine then returns that name unchanged.
        /// </summary>
        internal static string GetPartPath(string workingPath, string name)
        {
            string partPath = Path.Combine(workingPath, name);
            // The trailing separator stops a sibling folder from passing the check. Without it, a
            // working folder "out\blk" would also accept "out\blk2\x" as a prefix match. The
            // comparison ignores case.
            string basePath = Path.GetFullPath(workingPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(partPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Part name points outside the block folder: " + name);
            return partPath;
        }
        
        /// <summary>
        /// Each header line is split on ':' and the first field is matched against the BlockHeader
        /// ids. Lines with unknown ids are skipped, and when an id repeats, the last value wins.
        /// </summary>
        private static BlockHeader GetHeader(string strheader)
        {
            BlockHeader header = new BlockHeader();
            using (StringReader sr = new StringReader(strheader))
            {
                while (sr.Peek() > -1)
                {
                    // Only line[1] is kept, so any text after a second ':' on a line is dropped.
                    string[] line = sr.ReadLine().Split(new char[] { ':' });
                    switch (line[0])
                    {
                        case BlockHeader.BackgroundID:
                            header.BackgroundName = line[1];
                            break;
                        case BlockHeader.ControlID:
                            header.ControlName = line[1];
                            break;
                        case BlockHeader.DrawingID:
                            header.DrawingName = line[1];
                            break;
                        case BlockHeader.AudioID:
                            header.AudioName = line[1];
                            break;
                        case BlockHeader.SizeID:
                            header.DisplaySize = GetDisplaySize(line[1]);
                            break;
                        case BlockHeader.TimeID:
                            // int.Parse throws FormatException when the time value is not an
                            // integer.
                            header.DisplayTime = int.Parse(line[1]);
                            break;
                    }
                }
                return header;
            }
        }
        
        /// <summary>
        /// Parses "width-height", so "640-480" becomes Size(640, 480). A null or empty value gives
        /// Size.Empty.
        /// </summary>
        private static System.Windows.Size GetDisplaySize(string dispsize)
        {
            if (string.IsNullOrEmpty(dispsize))
                return System.Windows.Size.Empty;
            string[] wh = dispsize.Split(new char[] { '-' });
            return new System.Windows.Size(int.Parse(wh[0]), int.Parse(wh[1]));
        }
        
        /// <summary>
        /// Returns a new reversed copy, which the control decoder uses to flip byte order before
        /// calling BitConverter.
        /// </summary>
        private static byte[] Reverse(byte[] bytes)
        {
            return bytes.Reverse().ToArray();
        }
        
        /// <summary>
        /// Each control record is 17 bytes: RecordTime (4), Event (1), Left (2), Top (2), Scale
        /// (4), PlayTime (4). Multi-byte fields are reversed before BitConverter, so on a
        /// little-endian machine the bytes 00 00 01 2C give a RecordTime of 300.
        /// </summary>
        internal static IList<BackControlDataFrame> DeserializeBCD(byte[] controldata)
        {
            List<BackControlDataFrame> bcds = new List<BackControlDataFrame>();
            using (MemoryStream ms = new MemoryStream(controldata))
            using (BinaryReader br = new BinaryReader(ms, System.Text.Encoding.ASCII))
            {
                // With the ASCII encoding, any remaining byte peeks as a character, so the loop
                // continues until the buffer is used up.
                while (br.PeekChar() > -1)
                {
                    BackControlDataFrame bcd = new BackControlDataFrame();
                    bcd.RecordTime = BitConverter.ToInt32(Reverse(br.ReadBytes(4)), 0);
                    bcd.Event = br.ReadByte();
                    bcd.Left = BitConverter.ToUInt16(Reverse(br.ReadBytes(2)), 0);
                    bcd.Top = BitConverter.ToUInt16(Reverse(br.ReadBytes(2)), 0);
                    bcd.Scale = BitConverter.ToInt32(Reverse(br.ReadBytes(4)), 0);
                    bcd.PlayTime = BitConverter.ToInt32(Reverse(br.ReadBytes(4)), 0);
                    bcds.Add(bcd);
                }
                return bcds;
            }
        }
        
        /// <summary>
        /// Each drawing record is 20 bytes, read little-endian without reversal. C# evaluates
        /// arguments left to right, so the nine reads consume the bytes in the constructor's
        /// parameter order.
        /// </summary>
        internal static IList<PenMoveDataFrame> DeserializePMD(byte[] drawdata)
        {
            List<PenMoveDataFrame> pmds = new List<PenMoveDataFrame>();
            using (MemoryStream ms = new MemoryStream(drawdata))
            using (BinaryReader br = new BinaryReader(ms, System.Text.Encoding.ASCII))
            {
                while (br.PeekChar() > -1)
                {
                    PenMoveDataFrame pmd = new PenMoveDataFrame(br.ReadInt32(), br.ReadUInt16(), br.ReadUInt16(), br.ReadInt32(), br.ReadUInt16(), br.ReadUInt16(), br.ReadByte(), br.ReadUInt16(), br.ReadByte());
                    pmds.Add(pmd);
                }
                return pmds;
            }
        }
    }
}
