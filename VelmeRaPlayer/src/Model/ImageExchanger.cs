/*
 * Converts images between GDI+ bitmaps, encoded byte streams and WPF bitmap sources, and resizes
 * and layers the WPF results. File and bitmap inputs are first copied into memory streams and then
 * decoded with load-time caching, so no file has to stay open after a call returns. GDI+ to WPF
 * conversion copies the locked pixel buffer directly; if that throws, it goes through a GDI bitmap
 * handle instead, which is freed with DeleteObject. The resize methods freeze their results so
 * they can be used from other threads.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VelmeRa.Contents.Decode;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// 画像交換クラス
    /// </summary>
    internal static class ImageExchanger
    {
        /// <summary>
        /// GDIメモリ解放
        /// </summary>
        /// <param name="hObject">メモリハンドル</param>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// サムネイル画像作成
        /// </summary>
        /// <param name="bmp">画像オブジェクト</param>
        /// <param name="format">画像変換のフォーマット</param>
        /// <returns></returns>
        internal static BitmapImage GetBitmap(System.Drawing.Bitmap bmp, ImageFormat format)
        {
            // The encoded bytes only need to live until GetBitmap(MemoryStream) finishes, because
            // its load-time cache decodes everything before this using block disposes the stream.
            using (var stream = new MemoryStream())
            {
                bmp.Save(stream, format);
                return GetBitmap(stream);
            }
        }

        /// <summary>
        /// 画像読込（DPI無効）
        /// </summary>
        /// <param name="imgpath">画像リソース（ファイルパス）</param>
        /// <returns></returns>
        internal static BitmapSource GetImageFileIgnoreDPI(string imgpath)
        {
            // Reading the whole file into memory first keeps the file from staying locked. A GDI+
            // Bitmap needs its source stream open for its whole life, and the nested using blocks
            // dispose the stream only after the bitmap.
            using (var stream = new MemoryStream(File.ReadAllBytes(imgpath)))
            {
                using (var bmp = new Bitmap(stream))
                {
                    //GDI+BitmapのRAWデータから各画像を取得（DPI無効化フラグ）
                    return BitmapConversion(bmp, true, true);
                }
            }
        }
        /// <summary>
        /// 画像読込（DPI無効）
        /// </summary>
        /// <param name="imgstream">画像リソース（IO.Stream）</param>
        /// <returns></returns>
        internal static BitmapSource GetImageFileIgnoreDPI(Stream imgstream)
        {
            // The caller's stream must stay readable during conversion; it is not disposed here,
            // so the caller keeps ownership of it.
            using (var bmp = new Bitmap(imgstream))
            {
                //GDI+BitmapのRAWデータから各画像を取得（DPI無効化フラグ）
                return BitmapConversion(bmp, true, true);
            }
        }

        /// <summary>
        /// GDI+画像をWPF画像に変換する
        /// </summary>
        /// <param name="dbmp">変換するGDI+画像</param>
        /// <param name="dpiignore">DPI無効化フラグ</param>
        /// <param name="freeze">画像を読取専用に変更するか</param>
        /// <returns></returns>
        internal static BitmapSource BitmapConversion(System.Drawing.Bitmap dbmp, bool dpiignore, bool freeze = true)
        {
            //DPI初期化
            float dpiX = TBCDrawer.DPI_DEFAULT;
            // Both axes start at the shared default resolution, so with dpiignore set the WPF
            // image's size in device-independent units follows its pixel count rather than the
            // resolution stored in the file.
            float dpiY = TBCDrawer.DPI_DEFAULT;
            //DPI反映
            if (!dpiignore)
            {
                // Only when DPI is honoured are the bitmap's own resolutions used; WPF then sizes
                // the image as pixels times 96 divided by these values, so 600 pixels at 300 DPI
                // become 192 units wide.
                dpiX = dbmp.HorizontalResolution;
                dpiY = dbmp.VerticalResolution;
            }
            //画像データ
            BitmapData bdata = null;
            //画像リターン
            try
            {
                //RAWデータ取得
                bdata = dbmp.LockBits(new System.Drawing.Rectangle(0, 0, dbmp.Width, dbmp.Height),
                    ImageLockMode.ReadOnly, dbmp.PixelFormat);
                //GDI+BitmapからのRAWデータをWPF画像に変換
                BitmapSource source = BitmapSource.Create(bdata.Width, bdata.Height, dpiX, dpiY,
                    ConvertPixelFormats(dbmp.PixelFormat), null, bdata.Scan0, bdata.Stride * bdata.Height, bdata.Stride);
                //終了処理
                dbmp.UnlockBits(bdata);
                // Clearing the reference after unlocking stops the catch block from unlocking a
                // second time if Freeze throws.
                bdata = null;
                //読取専用オプションが有効
                if (freeze) { source.Freeze(); }
                //変換された画像オブジェクト（WPF）を返す
                return source;
            }
            catch (Exception)
            {
                //ロック中のデータがある場合は解放
                if (bdata != null) { dbmp.UnlockBits(bdata); }
                //ハンドル経由で変換する
                return BitmapConversionIgnoreDPI(dbmp, freeze);
            }
        }

        /// <summary>
        /// PixcelFormatをWPF用に変換（透過判定）
        /// </summary>
        /// <param name="pxformat"></param>
        /// <returns></returns>
        private static System.Windows.Media.PixelFormat ConvertPixelFormats(System.Drawing.Imaging.PixelFormat pxformat)
        {
            // Maps the GDI+ layout to the WPF format with the same byte order, which
            // BitmapSource.Create needs in order to read the locked buffer of stride times height
            // bytes, for example 300 times 50 bytes for a 100 by 50 24-bit image.
            switch (pxformat)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb: return System.Windows.Media.PixelFormats.Bgr24;
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb: return System.Windows.Media.PixelFormats.Bgr32;
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb: return System.Windows.Media.PixelFormats.Bgra32;
                case System.Drawing.Imaging.PixelFormat.Format32bppPArgb: return System.Windows.Media.PixelFormats.Pbgra32;
                // Any other format is read as four bytes per pixel. For a narrower format such as
                // 8-bit indexed the stride is then too short, so BitmapSource.Create throws and
                // BitmapConversion falls back to the handle route.
                default: return System.Windows.Media.PixelFormats.Pbgra32;
            }
        }

        /// <summary>
        /// GDI+画像をWPF画像に変換する（DPI無効)
        /// </summary>
        /// <param name="dbmp">GDI+画像</param>
        /// <param name="freeze">画像を読取専用に変更するか</param>
        /// <returns></returns>
        internal static BitmapSource BitmapConversionIgnoreDPI(System.Drawing.Bitmap dbmp, bool freeze = true)
        {
            //ビットマップのポインタ
            IntPtr pbmp = dbmp.GetHbitmap();
            // GetHbitmap allocates a separate GDI bitmap, and the finally block frees it with
            // DeleteObject whether or not conversion succeeds. This route does not pass on the
            // bitmap's stored resolution.
            try
            {
                //DPI無効のイメージ変換
                BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap
                    (pbmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                //読取専用オプションが有効
                if (freeze) { source.Freeze(); }
                return source;
            }
            finally { DeleteObject(pbmp); }
        }

        /// <summary>
        /// BitmapImageを返す
        /// </summary>
        /// <param name="path">画像へのパス</param>
        /// <returns></returns>
        internal static BitmapImage GetBitmap(string path)
        { return GetBitmap(new MemoryStream(File.ReadAllBytes(path))); }
        /// <summary>
        /// BitmapImageを生成
        /// </summary>
        /// <param name="stream">画像へのストリーム</param>
        /// <returns></returns>
        internal static BitmapImage GetBitmap(MemoryStream stream)
        {
            //先頭に戻しておく
            stream.Position = 0;
            // The rewind above matters because callers such as GetBitmap(Bitmap, ImageFormat) hand
            // over a stream that is positioned at its end after writing.
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad decodes all pixels during EndInit, so the stream may be closed afterwards;
            // the image is not frozen here.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// 指定サイズに縮小
        /// </summary>
        /// <param name="bmps"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="aspect"></param>
        /// <returns></returns>
        internal static BitmapSource ImageResize(BitmapSource bmps, double width, double height, bool aspect)
        {
            // Scales by the ratio of target size to the source's size in device-independent units,
            // not pixels. With aspect set, both axes take the smaller ratio, so 400 by 300 into
            // 200 by 200 gives 0.5 and a 200 by 150 result. Without it the image is stretched to
            // 200 by 200. Ratios above 1 enlarge the image.
            double scaleX = 0, scaleY = 0;
            if (aspect)
            {
                scaleY = scaleX = Math.Min(width / bmps.Width, height / bmps.Height);
            }
            else
            {
                scaleX = width / bmps.Width;
                scaleY = height / bmps.Height;
            }
            ScaleTransform trans = new ScaleTransform(scaleX, scaleY);
            TransformedBitmap result = new TransformedBitmap(bmps, trans);
            // Frozen so the transformed image can be shared across threads.
            result.Freeze();
            return result;
        }
        /// <summary>
        /// 指定サイズに縮小
        /// </summary>
        /// <param name="path"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        internal static BitmapImage GetResizeBitmap(string path, int width, int height)
        { return GetResizeBitmap(new MemoryStream(File.ReadAllBytes(path)), width, height); }
        /// <summary>
        /// 指定サイズに縮小
        /// </summary>
        /// <param name="source"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        internal static BitmapImage GetResizeBitmap(BitmapSource source, int width, int height)
        {
            // Re-encodes the source as lossless PNG in memory so the stream overload can decode it
            // at a reduced size. The stream is disposed only after that overload has fully loaded
            // and frozen its result.
            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                return GetResizeBitmap(stream, width, height);
            }
        }
        /// <summary>
        /// 指定サイズに縮小
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        internal static BitmapImage GetResizeBitmap(MemoryStream stream, int width, int height)
        {
            // The full-size frame is decoded and copied into a WriteableBitmap only to learn its
            // pixel dimensions.
            var imgsource = BitmapFrame.Create(stream);
            WriteableBitmap bmp = new WriteableBitmap(imgsource);
            // The larger of the two shrink ratios fits both bounds: 1920 by 1080 into 320 by 240
            // gives max(6, 4.5) = 6 and a 320 by 180 result.
            double reductionRatio = Math.Max((double)bmp.PixelWidth / width, (double)bmp.PixelHeight / height);
            // Clamping at 1 means images already inside the bounds keep their size and are never
            // enlarged, so 200 by 100 into 320 by 240 stays 200 by 100.
            if (reductionRatio < 1) { reductionRatio = 1; }
            Rect thumbnailRect = new Rect(0, 0, bmp.PixelWidth / reductionRatio, bmp.PixelHeight / reductionRatio);
            //先頭に戻しておく
            stream.Position = 0;
            // The stream is rewound above because the size probe may have moved its position.
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            // Setting both decode sizes, truncated to whole pixels, makes the decoder produce
            // exactly the thumbnail size, and the shared ratio keeps the aspect.
            bitmapImage.DecodePixelWidth = (int)thumbnailRect.Width;
            bitmapImage.DecodePixelHeight = (int)thumbnailRect.Height;
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            return bitmapImage;
        }

        /// <summary>
        /// 複数レイヤーの画像をマージ
        /// </summary>
        /// <param name="layers">マージする画像（WPF）のレイヤー</param>
        /// <returns></returns>
        internal static BitmapSource BitmapMerge(int pixcelWidth, int pixcelHeight, double dpi, params BitmapSource[] layers)
        {   //透過対応
            // Pbgra32 keeps an alpha channel, so transparent areas of upper layers let the lower
            // layers show through.
            RenderTargetBitmap rtb = null;
            //先に出力サイズを確定する
            rtb = new RenderTargetBitmap(pixcelWidth, pixcelHeight, dpi, dpi, System.Windows.Media.PixelFormats.Pbgra32);
            //レンダリング範囲
            Rect bounds = new Rect(0, 0, rtb.Width, rtb.Height);
            //レイヤーを転写するキャンバス
            DrawingVisual visual = new DrawingVisual();
            // rtb.Width and Height are in device-independent units, pixel size times 96 over dpi,
            // so the bounds cover the whole target. For example, 1920 pixels at 192 dpi give 960
            // units, which still fill all 1920 pixels.
            using (DrawingContext context = visual.RenderOpen())
            {
                //レイヤーを上から順に転写
                foreach (BitmapSource layer in layers)
                {
                    // Every layer is stretched to the full target regardless of its own size, and
                    // later array entries are drawn over earlier ones.
                    context.DrawImage(layer, bounds);
                }
            }
            // Rendering comes after the using block has disposed the context, because the drawing
            // is committed to the visual only when the context closes; the result is not frozen.
            rtb.Render(visual);
            //編集済みの画像
            return rtb;
        }
    }
}
