/*
 * Sequential layout matching the Win32 waveOut device capabilities structure for native calls,
 * with the device name marshaled inline as a fixed 32-character string in the Auto character set.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace GartaNix.Models
{
    /// <summary>
    /// 出力デバイスの種類
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WAVEOUTCAPS
    {
        public ushort wMid;
        public ushort wPid;
        public uint vDriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szPname;
        public uint dwFormats;
        public ushort wChannels;
        public ushort wReserved1;
        public uint dwSupport;
    }
}
