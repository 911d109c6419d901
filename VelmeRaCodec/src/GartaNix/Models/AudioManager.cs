/*
 * Reads playback facts about audio: the names of the Windows wave-out devices through winmm, a WAV
 * file's header and play time from its RIFF bytes, and an MP3's duration estimated by walking its
 * frame headers. The methods are static and share no state, so their call order does not matter.
 * The MP3 path decodes header bits into MP3_INFO and looks them up in the three tables; an
 * exception during that walk is printed and becomes NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;


namespace GartaNix.Models
{
    internal static class AudioManager
    {
        [DllImport("winmm.dll", SetLastError = true)]
        static extern UInt32 waveOutGetNumDevs();

        [DllImport("winmm.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern UInt32 waveOutGetDevCaps(uint hwo, ref WAVEOUTCAPS pwoc, uint cbwoc);


        /// <summary>
        /// Returns one name per wave-out device in device-id order, 0 to count − 1; the same
        /// WAVEOUTCAPS is refilled on each call and only its szPname is copied out.
        /// </summary>
        internal static string[] GetSoundDevices()
        {
            uint deviceCount = waveOutGetNumDevs();
            string[] deviceNames = new string[deviceCount];

            WAVEOUTCAPS woc = new WAVEOUTCAPS();
            for (uint i = 0; i < deviceCount; i++)
            {
                waveOutGetDevCaps(i, ref woc, (uint)Marshal.SizeOf(woc));
                deviceNames[i] = woc.szPname;
            }

            return deviceNames;
        }

        /// <summary>
        /// Reads a fixed 12-byte RIFF header and the first 16 bytes of the "fmt " chunk, then scans
        /// for "data" instead of following chunk sizes, so extra fmt bytes or other chunks are
        /// stepped over. If the ids don't match it returns default(WaveHeaderObj); if "data" is
        /// never found, dataChank and PlayTimeMs are not set here.
        /// </summary>
        internal static WaveHeaderObj GetWaveHeaderInfo(byte[] waveData)
        {
            WaveHeaderObj wavObj = new WaveHeaderObj();
            using (var stream = new MemoryStream(waveData))
            using (var reader = new BinaryReader(stream))
            {
                wavObj.riffHeader = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
                // BitConverter uses the platform byte order, which matches RIFF's little-endian
                // fields on little-endian machines; input too short for a field makes ReadBytes
                // return fewer bytes and BitConverter throw.
                wavObj.fileSize = BitConverter.ToInt32(reader.ReadBytes(4), 0);
                wavObj.waveHeader = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
                wavObj.fmtChank = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
                // The chunk id is "fmt" with a trailing space, hence the Trim; all three ids are
                // compared ignoring case.
                if (wavObj.riffHeader.ToUpper() == "RIFF" && wavObj.waveHeader.ToUpper() == "WAVE" &&
                    wavObj.fmtChank.ToLower().Trim() == "fmt")
                {
                    wavObj.fmtChankSize = System.BitConverter.ToInt32(reader.ReadBytes(4), 0);
                    wavObj.formatID = BitConverter.ToInt16(reader.ReadBytes(2), 0);
                    wavObj.channel = BitConverter.ToInt16(reader.ReadBytes(2), 0);
                    wavObj.sampleRate = BitConverter.ToInt32(reader.ReadBytes(4), 0);
                    wavObj.bytePerSec = BitConverter.ToInt32(reader.ReadBytes(4), 0);
                    wavObj.blockSize = BitConverter.ToInt16(reader.ReadBytes(2), 0);
                    wavObj.bitPerSample = BitConverter.ToInt16(reader.ReadBytes(2), 0);

                    bool dataFound = false;
                    int matchedLetters = 0;
                    string letter = "";
                    // Letter-matching states: matchedLetters counts the letters of "data" matched so far. A
                    // 'd' that breaks a match restarts at 1, so "ddata" is still found.
                    for (int i = 0; i < reader.BaseStream.Length; i++)
                    {
                        // Past the end of the data ReadBytes returns no bytes, so letter is empty
                        // and the state drops to 0 without throwing.
                        letter = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(1));

                        switch (matchedLetters)
                        {
                            case 1:
                                if (letter.ToLower() == "a")
                                {
                                    matchedLetters++;
                                }
                                else
                                {
                                    matchedLetters = letter.ToUpper() == "D" ? 1 : 0;
                                }

                                break;
                            case 2:
                                if (letter.ToLower() == "t")
                                {
                                    matchedLetters++;
                                }
                                else
                                {
                                    matchedLetters = letter.ToUpper() == "D" ? 1 : 0;
                                }

                                break;
                            case 3:
                                if (letter.ToLower() == "a")
                                {
                                    dataFound = true;
                                }
                                else
                                {
                                    matchedLetters = letter.ToUpper() == "D" ? 1 : 0;
                                }

                                break;
                            default:
                                matchedLetters = letter.ToLower() == "d" ? 1 : 0;
                                break;
                        }


                        if (dataFound)
                        {
                            wavObj.dataChank = "data";
                            wavObj.dataChankSize = System.BitConverter.ToInt32(reader.ReadBytes(4), 0);
                            // Bytes per second are sampleRate × blockSize. Example: 44100 Hz,
                            // blockSize 4 and 1,764,000 data bytes give 176,400 bytes/s, 10 s, so
                            // PlayTimeMs is 10000.
                            int bytesPerSecond = wavObj.sampleRate * wavObj.blockSize;
                            wavObj.PlayTimeMs = (int)(((double)wavObj.dataChankSize / bytesPerSecond) * 1000);
                            break;
                        }
                    }

                    return wavObj;
                }
            }

            return default(WaveHeaderObj);
        }

        #region MP3の再生時間の取得

        public struct MP3_INFO
        {
            //バージョンID
            public int Id;
            //レイヤ—
            public int Layer;
            //ビットレート
            public int Rate;
            //サンプリング周波数
            public int Sampling;
            //パディング
            public int Pudding;
        }


        /// <summary>
        /// Bitrates in kbit/s indexed [Id − 2, Layer − 1, Rate − 1]: Id 2 is MPEG-2 and 3 is
        /// MPEG-1; Layer code 1, 2, 3 is Layer III, II, I. Id 0, Layer 0 and Rate 0 or 15 fall
        /// outside the array and end in NaN.
        /// </summary>
        static readonly short[,,] Exc_Bitrate =
        {
            {
                {8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160}, 
                {8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160}, 
                {32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256}
            },
            {
                {32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320},
                {32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384}, 
                {32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448}
            }
        };


        /// <summary>
        /// Hz, indexed [Id − 2, Sampling]; Sampling code 3 falls outside the array.
        /// </summary>
        static readonly int[,] Exc_Sampling =
        {
            {22050, 24000, 16000},
            {44100, 48000, 32000}
        };


        /// <summary>
        /// Samples per frame, indexed [Id − 2, Layer − 1].
        /// </summary>
        static readonly int[,] Exc_SampleNum =
        {
            {576, 1152, 384},
            {1152, 1152, 384},
        };


        /// <summary>
        /// Frames are found only by adding computed frame sizes from the first byte after any ID3v2
        /// tag; the first header byte is read but not checked. The result is in milliseconds.
        /// </summary>
        internal static double GetMp3DurationTime(byte[] mp3Data)
        {
            List<int> bitrates = new List<int>();
            int total = mp3Data.Length;

            //1byte SyncWord
            //3bit SyncWord
            //2bit Version(Id)
            //2bit Layer
            //1bit ProtectionBit
            //4bit BitrateIndex(Bitrate)
            //2bit SamplingRateIndex(Sampling)
            //1bit Padding(Pudding)
            //1bit PrivateBit
            //2bit ChannelMode
            //1bit CopyrightFlag
            //1bit OriginalMediaFlag
            //2bit Emphasis
            try
            {
                var mp3 = new MP3_INFO();
                // An ID3v2 tag before the first frame ("ID3", version, flags, then its size in four
                // 7-bit bytes) is left out.
                int tagsize = 0;
                if (total > 10 && mp3Data[0] == 'I' && mp3Data[1] == 'D' && mp3Data[2] == '3')
                {
                    tagsize = 10 + (mp3Data[6] << 21 | mp3Data[7] << 14 | mp3Data[8] << 7 | mp3Data[9]);
                }
                // A tag size past the end leaves total negative, so the MemoryStream constructor
                // throws and the result is NaN.
                total -= tagsize;
                int rest = total;
                using (var stream = new MemoryStream(mp3Data, tagsize, total))
                using (var reader = new BinaryReader(stream))
                {
                    do
                    {
                        reader.ReadByte();  //1Byte
                        var headerByte = reader.ReadByte();    //2Byte
                        mp3.Id = (headerByte & 0x18) / 8;
                        if (mp3.Id == 1)
                        {
                            throw new FormatException();
                        }
                        mp3.Layer = (headerByte & 0x06) / 2;
                        headerByte = reader.ReadByte();    //3Byte
                        // Third byte: the top four bits are the bitrate index, bits 3–2 the
                        // sample-rate index, bit 1 the padding flag.
                        mp3.Rate = (headerByte & 0xF0) / 16;
                        mp3.Sampling = (headerByte & 0x0C) / 4;
                        mp3.Pudding = (headerByte & 0x02) / 2;
                        int bitrate = Exc_Bitrate[mp3.Id - 2, mp3.Layer - 1, mp3.Rate - 1];
                        bitrates.Add(bitrate);
                        int sampleRate = Exc_Sampling[mp3.Id - 2, mp3.Sampling];
                        // Integer arithmetic. Example: MPEG-1 Layer III at 128 kbit/s and 44100 Hz
                        // gives 1152 × 128000 / 8 / 44100 = 417 bytes, 418 with padding.
                        int frameSize = Exc_SampleNum[mp3.Id - 2, mp3.Layer - 1] * bitrate * 1000 / 8 / sampleRate + mp3.Pudding;
                        // A Layer I padding slot is four bytes.
                        if (mp3.Layer == 3)
                        {
                            frameSize += mp3.Pudding * 3;
                        }
                        //3byte読まれているからframeSize-3
                        reader.ReadBytes(frameSize - 3);
                        // The walk ends once 4 or fewer bytes are left uncovered, too few for
                        // another header.
                        rest -= frameSize;

                    } while (0 < rest - 4);
                }
                // Bits divided by kbit/s gives milliseconds. Example: 4,000,000 bytes at a mean of
                // 128 kbit/s is 32,000,000 / 128 = 250,000 ms.
                return total * 8 / bitrates.Average();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return double.NaN;
            }
        }

        #endregion //MP3の再生時間の取得
    }
}
