/*
 * Produces byte images of TBC containers, TBPK packages and .pmd and .bcd record streams for
 * reader tests. Build writes a header, then optional pcg and url sections, then a pds section
 * holding every block's line text, then every block's four parts. Pack writes the id followed by
 * length-prefixed names and data. BinaryWriter writes integers little-endian; Bcd reverses them to
 * big-endian.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VelmeRa;
using VelmeRa.Contents;

namespace VelmeRa.Tests
{
    /// <summary>
    /// Writes TBC containers and their parts the way TBCFileReader parses them.
    /// </summary>
    internal static class TbcFile
    {
        public static readonly Encoding Sjis = TBCCommons.TBC_ENCODE;

        /// <summary>
        /// Holds one block's thirteen default line texts and its four parts. By default these are a
        /// 3-byte background, empty control and drawing parts, and four MP3 frames.
        /// </summary>
        public class Block
        {
            public string[] Lines = { "0", "bg.png", "ct.bcd", "dw.pmd", "au.mp3", "1024-768", "0", "0", "", "", "", "", "" };
            public byte[] Background = { 1, 2, 3 };
            public byte[] Control = new byte[0];
            public byte[] Drawing = new byte[0];
            public byte[] Audio = Mp3(4);
        }

        /// <summary>
        /// Fields go out in a fixed order: id, flag byte, pass and admin as 16-byte fields, and the
        /// period padded with NULs to 16 ASCII bytes. After that comes pcg only when final is
        /// given, and url only when links is given.
        /// </summary>
        public static byte[] Build(IList<Block> blocks, byte flag = 0, string pass = "", string admin = "", string period = "", byte[] final = null, string links = null)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms, Sjis);
            w.Write(Sjis.GetBytes(TBCommons.TB_NAME));
            w.Write(flag);
            w.Write(Shifted(pass));
            w.Write(Shifted(admin));
            w.Write(Encoding.ASCII.GetBytes(period.PadRight(16, '\0')));
            if (final != null) Section(w, "pcg", final);
            if (links != null) Section(w, "url", Sjis.GetBytes(links));
            // Line texts collect in their own stream so that pds can carry their total size ahead
            // of them.
            var seq = new MemoryStream();
            var sw = new BinaryWriter(seq);
            foreach (var b in blocks)
            {
                // Each line ends with CRLF, so Lines { "0", "a.png" } encodes as 3 + 7 = 10 bytes,
                // written after an Int32 10.
                var text = Sjis.GetBytes(string.Concat(b.Lines.Select(l => l + "\r\n")));
                sw.Write(text.Length);
                sw.Write(text);
            }
            Section(w, "pds", seq.ToArray());
            // Parts follow pds in block order as background, control, drawing and audio, each
            // behind its Int32 length; an empty part leaves only a zero length.
            foreach (var b in blocks)
            {
                foreach (var part in new[] { b.Background, b.Control, b.Drawing, b.Audio })
                {
                    w.Write(part.Length);
                    w.Write(part);
                }
            }
            return ms.ToArray();
        }

        /// <summary>A .TBPK package: id, then each file's name and data, each behind its Int32 size.</summary>
        public static byte[] Pack(params (string Name, byte[] Data)[] files)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Sjis.GetBytes(TBCommons.TB_NAME));
            foreach (var f in files)
            {
                // GetByteCount gives the encoded size, which differs from the character count for
                // multibyte names.
                w.Write(Sjis.GetByteCount(f.Name));
                w.Write(Sjis.GetBytes(f.Name));
                w.Write(f.Data.Length);
                w.Write(f.Data);
            }
            return ms.ToArray();
        }

        public static void Section(BinaryWriter w, string id, byte[] data)
        {
            w.Write(Encoding.ASCII.GetBytes(id));
            w.Write(data.Length);
            w.Write(data);
        }

        public static byte[] Shifted(string word)
        {
            // The field starts as the word padded or cut to 16 ASCII bytes. Its front is then
            // overwritten with the shifted word, so bytes past the shifted output stay NUL.
            var bytes = Encoding.ASCII.GetBytes(word.PadRight(16, '\0').Substring(0, 16));
            var shifted = TBCCommons.ShiftData(Encoding.ASCII.GetBytes(word), true);
            Array.Copy(shifted, bytes, shifted.Length);
            return bytes;
        }

        /// <summary>MPEG-1 layer III, 128 kbps, 44.1 kHz frames of 417 bytes.</summary>
        public static byte[] Mp3(int frames)
        {
            // 417 is 144 × 128000 / 44100 = 417.96 rounded down, which is a frame without padding.
            // Only the three header bytes of each frame are set; the rest stay zero.
            var data = new byte[417 * frames];
            for (int i = 0; i < frames; i++)
            {
                data[i * 417] = 0xFF;
                data[i * 417 + 1] = 0xFB;
                data[i * 417 + 2] = 0x90;
            }
            return data;
        }

        /// <summary>A .pmd record: time, x, y, color, width, height, shape, cursor, state.</summary>
        public static byte[] Pmd(params int[][] frames)
        {
            // Each record is 4+2+2+4+2+2+1+2+1 = 20 little-endian bytes, and the casts keep only
            // the low bits of larger values.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            foreach (var f in frames)
            {
                w.Write(f[0]); w.Write((ushort)f[1]); w.Write((ushort)f[2]); w.Write(f[3]);
                w.Write((ushort)f[4]); w.Write((ushort)f[5]); w.Write((byte)f[6]); w.Write((ushort)f[7]); w.Write((byte)f[8]);
            }
            return ms.ToArray();
        }

        /// <summary>A .bcd record, big-endian: record time, event, left, top, scale, play time.</summary>
        public static byte[] Bcd(params int[][] frames)
        {
            // Reversing BitConverter output yields big-endian only on a little-endian host; each
            // record takes 4+1+2+2+4+4 = 17 bytes.
            var bytes = new List<byte>();
            foreach (var f in frames)
            {
                bytes.AddRange(BitConverter.GetBytes(f[0]).Reverse());
                bytes.Add((byte)f[1]);
                bytes.AddRange(BitConverter.GetBytes((ushort)f[2]).Reverse());
                bytes.AddRange(BitConverter.GetBytes((ushort)f[3]).Reverse());
                bytes.AddRange(BitConverter.GetBytes(f[4]).Reverse());
                bytes.AddRange(BitConverter.GetBytes(f[5]).Reverse());
            }
            return bytes.ToArray();
        }

        public static string TempDir()
        {
            // A GUID in N format makes each folder unique, and nothing here deletes it.
            var dir = Path.Combine(Path.GetTempPath(), "velmera-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
