/*
 * Saves screen regions and layered WPF bitmaps as PNG files, and re-renders ink strokes at a new
 * size. WindowCapture copies desktop pixels through System.Drawing, while ImageSaving composes WPF
 * bitmaps with a DrawingVisual into a RenderTargetBitmap before encoding. Both save methods name
 * the file CaptureImage_ plus the local time, and they report any exception as false rather than
 * throwing. RenderExchange returns its result to the caller instead of writing a file, and it lets
 * exceptions propagate. The class keeps no state, so its methods can be called in any order.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Ink;
using WinDrawingColor = System.Drawing.Color;
using WinDrawingBitmap = System.Drawing.Bitmap;
using WinDrawingGraphics = System.Drawing.Graphics;
using WinDrawingPoint = System.Drawing.Point;
using WinDrawingImgFormat = System.Drawing.Imaging.ImageFormat;
using WinDrawingPixelFormat = System.Drawing.Imaging.PixelFormat;
using WinMedia = System.Windows.Media;
using WinMediaImaging = System.Windows.Media.Imaging;
using VelmeRa.Contents.Decode;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// ウィンドウの操作や監視
    /// </summary>
    internal class tbpWindowManager
    {
        /// <summary>
        /// 画面の矩形内をキャプチャとして書出し
        /// </summary>
        public static bool WindowCapture(string savePath, Rect winRect)
        {
            // A missing or read-only save folder also ends up in the catch below, so the caller
            // learns only that saving failed, not why.
            try
            {
                // The size is truncated to whole pixels, and a zero width or height throws, which
                // returns false.
                using (WinDrawingBitmap bitmap = new WinDrawingBitmap((int)winRect.Width, (int)winRect.Height, WinDrawingPixelFormat.Format32bppArgb))
                {
                    using (WinDrawingGraphics g = WinDrawingGraphics.FromImage(bitmap))
                    {
                        // The file name has one-second resolution, so two captures in the same
                        // second overwrite each other.
                        string saveFile = Path.Combine(savePath,
                            string.Format("CaptureImage_{0}.{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), "png"));

                        // 画面の矩形内をコピー（表示されているすべてのウィンドウがコピーされる）
                        g.CopyFromScreen(new WinDrawingPoint((int)winRect.Left, (int)winRect.Top), new WinDrawingPoint(0, 0), bitmap.Size);
                        // ビットマップ画像のファイル保存
                        using (FileStream fs = new FileStream(saveFile, FileMode.Create, FileAccess.Write))
                        {
                            // FileMode.Create replaces an existing file of the same name instead
                            // of failing.
                            bitmap.Save(fs, WinDrawingImgFormat.Png);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the background, then drawBmp, then graffitiBmp into one PNG at the background's
        /// pixel size.
        /// </summary>
        public static bool ImageSaving(string savePath, WinMediaImaging.BitmapSource backBmp,
            WinMediaImaging.BitmapSource drawBmp, WinMediaImaging.BitmapSource graffitiBmp = null)
        {
            // A null backBmp throws as soon as its pixel size is read, and is reported as false
            // like any other failure.
            try
            {
                // 書き出し用のレンダリングコンテキストを用意
                WinMediaImaging.RenderTargetBitmap rtb = new WinMediaImaging.RenderTargetBitmap(
                    backBmp.PixelWidth,
                    backBmp.PixelHeight,
                    TBCDrawer.DPI_DEFAULT,
                    TBCDrawer.DPI_DEFAULT,
                    WinMedia.PixelFormats.Pbgra32);
                Rect rect = new Rect(0, 0, backBmp.PixelWidth, backBmp.PixelHeight);

                // レンダリングビジュアルを生成
                WinMedia.DrawingVisual imgvisual = new WinMedia.DrawingVisual();
                // Drawing order sets the stacking, so the background is at the bottom, then
                // drawBmp, then graffitiBmp on top.
                using (WinMedia.DrawingContext dc = imgvisual.RenderOpen())
                {
                    // The overlays are stretched to the background's size.
                    dc.DrawImage(backBmp, rect);

                    // Either overlay may be null and is then skipped, so a background-only save is
                    // valid.
                    if (drawBmp != null)
                    {
                        dc.DrawImage(drawBmp, rect);
                    }

                    if (graffitiBmp != null)
                    {
                        dc.DrawImage(graffitiBmp, rect);
                    }
                }
                // Render rasterizes the visual once, and the file written below encodes this
                // snapshot.
                rtb.Render(imgvisual);

                // PNGのエンコードを行うフロー
                using (FileStream fsm = new FileStream(
                           Path.Combine(savePath,
                           string.Format("CaptureImage_{0}.{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), "png")),
                           FileMode.Create, FileAccess.Write))
                {
                    var encoder = new WinMediaImaging.PngBitmapEncoder();
                    // The rendered target becomes the single frame of the PNG.
                    encoder.Frames.Add(WinMediaImaging.BitmapFrame.Create(rtb));
                    encoder.Save(fsm);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 画面の再描画
        /// </summary>
        /// <param name="canvasStrokes"></param>
        /// <param name="oldSize"></param>
        /// <param name="newSize"></param>
        /// <returns></returns>
        public static WinMediaImaging.BitmapImage RenderExchange(StrokeCollection canvasStrokes, Size oldSize, Size newSize)
        {
            // キャンバス描画用のビジュアルを生成
            WinMediaImaging.RenderTargetBitmap rtb = new WinMediaImaging.RenderTargetBitmap(
                (int)oldSize.Width, (int)oldSize.Height, TBCDrawer.DPI_DEFAULT, TBCDrawer.DPI_DEFAULT, WinMedia.PixelFormats.Pbgra32);
            // Strokes are rasterized at the old size, so any stroke outside the area from 0 to
            // oldSize is clipped before rescaling. A zero or fractional-only old size truncates to
            // 0 and makes the RenderTargetBitmap constructor above throw; this method has no
            // catch, so the exception reaches the caller.
            WinMedia.DrawingVisual bmpvisual = new WinMedia.DrawingVisual();
            using (WinMedia.DrawingContext dc = bmpvisual.RenderOpen())
            {
                canvasStrokes.Draw(dc);
            }
            rtb.Render(bmpvisual);

            // 再描画するビットマップの一時格納用だがメモリ上の動的確保先としても代用
            var bitmapImg = new WinMediaImaging.BitmapImage();
            // The PNG round trip through memory turns the RenderTargetBitmap into a BitmapImage,
            // because only BitmapImage decoding can apply DecodePixelWidth and DecodePixelHeight.
            var encoder = new WinMediaImaging.PngBitmapEncoder();

            encoder.Frames.Add(WinMediaImaging.BitmapFrame.Create(rtb));

            using (var destStream = new MemoryStream())
            {
                encoder.Save(destStream);
                // Rewind the stream, or the decoder would read from its end.
                destStream.Seek(0, SeekOrigin.Begin);

                bitmapImg.BeginInit();
                // OnLoad decodes the image right away, so it stays valid after the stream is
                // disposed.
                bitmapImg.CacheOption = WinMediaImaging.BitmapCacheOption.OnLoad;
                bitmapImg.StreamSource = destStream;
                // 再描画時のサイズをここで指定
                bitmapImg.DecodePixelWidth = (int)newSize.Width;
                // Width and height are set independently, so the image is scaled separately on
                // each axis. For example, an old size of 800x600 and a new size of 400x300 halve
                // both axes, while a new size of 1000x600 stretches only the width.
                bitmapImg.DecodePixelHeight = (int)newSize.Height;
                // EndInit performs the decode while the stream is still open inside the using
                // block.
                bitmapImg.EndInit();

                // Freezing makes the image usable from other threads.
                bitmapImg.Freeze();

                return bitmapImg;
            }
        }
    }
}
