using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows;

using System.Windows.Media.Media3D;
using static GartaNix.Models.FileManager;

namespace GartaNix.Models
{
    /// <summary>
    /// waveファイルのヘッダ情報を持つ構造体
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WaveHeaderObj
    {
        /// <summary>
        /// リフチャンクヘッダ
        /// </summary>
        public string riffHeader;
        /// <summary>
        /// ファイルの合計 バイト数[Byte]
        /// </summary>
        public int fileSize;

        /// <summary>
        /// ウェーブヘッダ
        /// </summary>
        public string waveHeader;

        /// <summary>
        /// fmtチャンクフラグ
        /// </summary>
        public string fmtChank;

        /// <summary>
        /// fmtチャンクサイズ HEXサイズ[Byte]
        /// </summary>
        public int fmtChankSize;


        /// <summary>
        /// フォーマットID[ﾃﾞｰﾀ圧縮方式]  <br />
        /// PCM(非圧縮)データなら 1
        /// </summary>
        public short formatID;

        /// <summary>
        /// チャンネル数[chennel]  <br />
        /// モノラルなら 1 ,ステレオなら 2 
        /// </summary>
        public short channel;

        /// <summary>
        /// サンプリングレート[Hz]
        /// </summary>
        public int sampleRate;

        /// <summary>
        /// 1秒あたりのデータ量[Bytes/秒]<br />
        /// 例）44.1KHz、16bit、2ch 1,176,400 = (44,100 * 16 * 2) / 8
        /// </summary>
        public int bytePerSec;

        /// <summary>
        /// ブロックサイズ[Bytes]<br />
        /// 例）16bit、([2ch  4Bytes])、[1ch  2Bytes]
        /// </summary>
        public short blockSize;

        /// <summary>
        /// サンプルあたりの量子化ビット数	[bits]<br />
        /// PCMならサンプルあたりのbit数	[bits]
        /// </summary>
        public short bitPerSample;

        /// <summary>
        /// dataチャンクフラグ
        /// </summary>
        public string dataChank;

        /// <summary>
        /// dataチャンクサイズ[Bytes]
        /// </summary>
        public int dataChankSize;

        /// <summary>
        /// 再生時間[ミリ秒]
        /// </summary>
        public int PlayTimeMs;
    }
}
