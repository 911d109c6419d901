/*
 * Holds static lookup tables shared by derived drawer classes: ARGB color values mapped to
 * offsets, and sizes mapped to points. Lookups only match exact keys; Size compares by width and
 * height, and colors match on the full ARGB value including alpha 255.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Ink;
using System.Windows.Controls;


namespace VelmeRaCodec.VelmeRa.Contents.Data
{
    public abstract class DrawerData
    {
        /// <summary>
        /// Continues the 32-step series of ColorPositionTable's values after 192.
        /// </summary>
        internal const int CP_RAINBOW = 224;

        internal static Dictionary<int, int> ColorPositionTable = new Dictionary<int, int>()
        {
            { System.Drawing.Color.Red.ToArgb(), 0 },
            { System.Drawing.Color.Blue.ToArgb(), 32 },
            { System.Drawing.Color.Black.ToArgb(), 64 },
            { System.Drawing.Color.Green.ToArgb(), 96 },
            { System.Drawing.Color.Yellow.ToArgb(), 128 },
            { System.Drawing.Color.White.ToArgb(), 160 },
            { System.Drawing.Color.FromArgb(255, 255, 29, 255).ToArgb(), 192 }
        };

        internal static Size EE_Small = new Size(4, 4);
        internal static Size EE_Medium = new Size(8, 8);
        internal static Size EE_Large = new Size(16, 16);
        internal static Size NE_Small = new Size(31, 19);
        internal static Size NE_Medium = new Size(46, 28);
        internal static Size NE_Large = new Size(62, 38);

        /// <summary>
        /// Keys are the six sizes declared above, so only those exact sizes are found.
        /// </summary>
        internal static Dictionary<Size, Point> SizePointTable = new Dictionary<Size, Point>
        {
            { EE_Small, new Point(148, 275) },
            { EE_Medium, new Point(140, 275) },
            { EE_Large, new Point(124, 275) },
            { NE_Small, new Point(124, 256) },
            { NE_Medium, new Point(0, 294) },
            { NE_Large, new Point(0, 256) }
        };

        protected DrawerData()
        {
        }
    }
}
