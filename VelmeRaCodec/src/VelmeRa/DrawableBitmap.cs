/*
 * Wraps a WPF WriteableBitmap so GDI+ can draw lines, curves, rectangles, ellipses and images
 * directly into its pixel memory and then publish the changed area for display. The constructor
 * binds a System.Drawing bitmap to the WriteableBitmap's back buffer pointer. In double-buffer
 * mode, shapes go first to a second bitmap, which is then copied over the whole back buffer. The
 * drawing methods follow one order: lock, draw with a pen and path, clamp the bounds to the
 * bitmap, add a dirty rectangle, and unlock. The clearing methods fill a region through GDI+ or
 * through WritePixels, and Dispose releases the GDI+ objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using WMedia = System.Windows.Media;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Interop;
using Point = System.Drawing.Point;


namespace VelmeRa
{
    /// <summary>
    /// Holds three surfaces: the WPF DrawingBitmap, the GDI+ BackBuffBitmap that shares its memory,
    /// and the optional double-buffer bitmap. SHIFTLENGTH (20 px) is the axis distance under which
    /// a stroke is snapped to horizontal or vertical; DrawCircle uses it even when ShiftAbsorp is
    /// off. DOUBLEDIFF (2 px) is how far DrawDouble offsets each of its two parallel lines.
    /// LinearPoints is the fewest points the curve methods will draw; with fewer they return
    /// without drawing.
    /// </summary>
    public class DrawableBitmap : IDisposable
    {
        //////////////////////////////////////////////
        ////メンバ変数(private)
        //////////////////////////////////////////////

        //<<DrawingContextに描画時のみ使用>>
          //バックバッファ描画用のグラフィックス
            private Graphics backBuffGraphics;
          //ダブルバッファに使うビットマップ
            private Bitmap doubleBuffBitmap;
          //ダブルバッファに使うグラフィック
            private Graphics doubleBuffGraphics;
          //ダブルバッファ使用の判断
            private bool isDoubleBuffer;


        //<<WritePixcelに描画時のみ使用>>
            //1ピクセルあたりのバイト数
            private int bytesPerPixcel;
            //1行のバイト数（横幅 * 1ピクセルあたりのバイト数）
            private int bitmapStride;
            //総ピクセル数（横幅 * 縦幅）
            private int bitmapPixcels;


        //<<直線遷移用>>
            //直線に近似すると判断する移動量初期値
            private const int SHIFTLENGTH = 20;


        //<<Refinement用>>
            private const int DOUBLEDIFF = 2;


        //<<Bitmap>>
            /// <summary>
            /// ドキュメントのBitmap
            /// </summary>
            public WriteableBitmap DrawingBitmap { get; private set; }
            /// <summary>
            /// バックバッファ
            /// </summary>
            public System.Drawing.Bitmap BackBuffBitmap { get; private set; }
            /// <summary>
            /// Bitmapのサイズ
            /// </summary>
            public System.Drawing.Size BitmapSize { get; private set; }

        /// <summary>
        /// 直線化モディファイア
        /// 始点から終点の移動量が20pixel以内の時に直線化する
        /// </summary>
        public bool ShiftAbsorp { get; set; }

        /// <summary>
        /// 直線化のための始点・終点の数
        /// </summary>
        public uint LinearPoints { get; set; }

        ////////////////////////////////////////////////////
        ////継承メソッド(public)
        ////////////////////////////////////////////////////
        #region インスタンス化・デスト
        /// <summary>
        /// インスタンス化
        /// <param name="width">横幅</param>
        /// <param name="height">縦幅</param>
        /// </summary>
        public DrawableBitmap(int width, int height, float dpi, bool doubleBuffer = false)
        {
            // Order matters here: the WriteableBitmap must exist before the GDI+ bitmap, because
            // that bitmap is built on the WriteableBitmap's BackBuffer pointer and
            // BackBufferStride. Because of that, GDI+ strokes land in the WPF pixels without any
            // copy. The in-memory byte order of Format32bppArgb is B, G, R, A, which matches
            // Bgra32.
            this.isDoubleBuffer = doubleBuffer;
            //ドキュメントのBitmapを作成する
            this.DrawingBitmap = new WriteableBitmap(width, height, dpi, dpi, WMedia.PixelFormats.Bgra32, null);
            // Cached as a System.Drawing.Size because every dirty-rectangle and clip calculation
            // below clamps against these width and height values.
            this.BitmapSize = new System.Drawing.Size(width, height);

            //Writeableビットマップをバックバッファにbindする
            this.BackBuffBitmap = new System.Drawing.Bitmap(
                this.BitmapSize.Width,
                this.BitmapSize.Height,
                this.DrawingBitmap.BackBufferStride,                   //バックバッファのstride数（行数 * 1ピクセルあたりのバイト数
                System.Drawing.Imaging.PixelFormat.Format32bppArgb,      //ピクセルフォーマット
                this.DrawingBitmap.BackBuffer);   //バックバッファのポインタ

            // Gives the GDI+ bitmap the same DPI as the WPF bitmap, so drawing into it uses one
            // scale.
            BackBuffBitmap.SetResolution(dpi, dpi);

            // This Graphics writes into the shared memory. It lives as long as the object and is
            // disposed in Dispose before the bitmap it draws on.
            this.backBuffGraphics = System.Drawing.Graphics.FromImage(this.BackBuffBitmap);
            // Anti-aliasing makes stroke edges partly transparent, which is why the dirty bounds
            // later include the pen width.
            this.backBuffGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            
            if(isDoubleBuffer)
            {
                // With SourceCopy, copying the double-buffer bitmap replaces the back-buffer
                // pixels, alpha included, instead of blending over them. Pixels cleared to
                // transparent in the double buffer therefore become transparent on screen too.
                this.backBuffGraphics.CompositingMode = CompositingMode.SourceCopy;
                //ダブルバッファ用
                this.doubleBuffBitmap = (Bitmap)this.BackBuffBitmap.Clone();
                // The double buffer has its own Graphics. Shape methods draw on it and then copy
                // the entire bitmap to the back buffer with DrawImageUnscaled.
                this.doubleBuffGraphics = Graphics.FromImage(this.doubleBuffBitmap);
                this.doubleBuffGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            }
            // Rounds bits up to whole bytes; for Bgra32 this is (32 + 7) / 8 = 4. The ClearRect
            // methods use this value to work out the WritePixels stride.
            this.bytesPerPixcel = (this.DrawingBitmap.Format.BitsPerPixel + 7) / 8;
            // Row width in bytes for a tightly packed pixel array, for example 800 px * 4 = 3200.
            this.bitmapStride = this.DrawingBitmap.PixelWidth * bytesPerPixcel;
            // Total pixel count of the bitmap, width times height.
            this.bitmapPixcels = this.DrawingBitmap.PixelWidth * this.DrawingBitmap.PixelHeight;

            //直線化オフ
            this.ShiftAbsorp = false;

            //コードビハインド実行時は３点必要
            this.LinearPoints = 3;
        }

        /// <summary>
        /// バッファをロックする
        /// </summary>
        public void BufferLock()
        {
            // WriteableBitmap counts nested Lock calls. Draws made between BufferLock and
            // BufferUnlock therefore only publish their dirty rectangles when this outer lock is
            // released, which batches several strokes into one display update.
            this.DrawingBitmap.Lock();
        }

        /// <summary>
        /// バッファをアンロックする
        /// </summary>
        public void BufferUnlock()
        {
            // Must pair with an earlier BufferLock; the display refresh for the dirty areas
            // happens when the lock count returns to zero.
            this.DrawingBitmap.Unlock();
        }

        /// <summary>
        /// Converts float path bounds into an integer dirty rectangle that AddDirtyRect accepts,
        /// since that call rejects areas outside the bitmap.
        /// </summary>
        private Int32Rect CalcUpdateRect(System.Drawing.RectangleF rect)
        {
            // Only the origin is pulled in to zero; the width and height are left as they were.
            if (rect.X < 0) rect.X = 0;
            if (rect.Y < 0) rect.Y = 0;
            // Width and height are capped at the space left to the right and bottom edges. Example
            // on a 100x100 bitmap: bounds (90.6, 10, 20.4, 5) give X = 90 and width = min(20, 100
            // - 90) = 10. Bounds wholly past the right edge give a width of zero or less, so
            // HasArea is false and the caller skips AddDirtyRect.
            return new Int32Rect(Math.Max((int)rect.X, 0), Math.Max((int)rect.Y, 0), Math.Min((int)rect.Width, this.BitmapSize.Width - (int)rect.X), Math.Min((int)rect.Height, this.BitmapSize.Height - (int)rect.Y));
        }

        #endregion

        #region 継承メソッド（描画）

        /// <summary>
        /// Converts WPF points and colour to their GDI+ forms and forwards to the PointF overload.
        /// The WPF colour's alpha is kept.
        /// </summary>
        public void DrawFree(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            // Converting double coordinates to float can lose precision for very large values.
            DrawFree(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Draws one freehand segment. Callers join many short segments into a stroke, and the
        /// round caps and joins hide the seams between them.
        /// </summary>
        public void DrawFree(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            // Locks before any GDI+ call touches the shared memory, so WPF does not read the back
            // buffer halfway through an update.
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                // Round caps let consecutive segments overlap smoothly where they meet.
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;
                // A path is used instead of DrawLine because GetBounds can then measure the
                // stroked area, pen included.
                path.AddLine(from, to);
                // In double-buffer mode, the stroke goes to the double buffer and then the whole
                // double-buffer image is copied over the back buffer. That copy costs a
                // full-bitmap copy per call.
                if (isDoubleBuffer)
                {
                    doubleBuffGraphics.DrawPath(pen, path);
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                else
                    backBuffGraphics.DrawPath(pen, path);

                // Passing the pen widens the bounds by the stroke width, so the thick edges and
                // round caps are inside the dirty area.
                var updateRect = path.GetBounds(null, pen);
                var updateWindow = CalcUpdateRect(updateRect);
                // A segment wholly outside the bitmap gives no area, and no dirty rectangle is
                // added.
                if (updateWindow.HasArea)   //エリアがある場合
                    this.DrawingBitmap.AddDirtyRect(updateWindow);
            }
            this.DrawingBitmap.Unlock();

        }

        /// <summary>
        /// Returns before converting when there are fewer than LinearPoints points (three by
        /// default), matching the PointF overload's check.
        /// </summary>
        public void DrawFreeCurve(System.Windows.Point[] points, WMedia.Color color, float thickness = 1)
        {
            if (points.Length < this.LinearPoints)
                return;

            // Converts each WPF point to PointF in order, because AddCurve needs an array.
            var drawingPoints = points.Select(point => new PointF((float)point.X, (float)point.Y)).ToArray();
            DrawFreeCurve(drawingPoints, System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Draws a smoothed cardinal spline through all the points. Passing the points of a stroke
        /// gathered so far gives a smoother line than separate segments.
        /// </summary>
        public void DrawFreeCurve(PointF[] points, System.Drawing.Color color, float thickness = 1)
        {
            // With the default LinearPoints of 3, an array of 0, 1 or 2 points draws nothing and
            // does not lock.
            if (points.Length < this.LinearPoints)
                return;

            this.DrawingBitmap.Lock();
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;

                // AddCurve passes through every point with the default tension.
                path.AddCurve(points);
                if (isDoubleBuffer)
                {
                    doubleBuffGraphics.DrawPath(pen, path);
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                else
                    backBuffGraphics.DrawPath(pen, path);

                var updateRect = path.GetBounds(null, pen);
                var updateWindow = CalcUpdateRect(updateRect);
                if (updateWindow.HasArea)   //エリアがある場合
                    this.DrawingBitmap.AddDirtyRect(updateWindow);
            }

            this.DrawingBitmap.Unlock();
        }

        /// <summary>
        /// Converts to GDI+ types; the colour's alpha is replaced by the PointF overload, so only
        /// RGB matters.
        /// </summary>
        public void DrawFreeMarker(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            DrawFreeMarker(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Marker stroke: the same segment as DrawFree but semi-transparent and with the pen's
        /// default caps.
        /// </summary>
        public void DrawFreeMarker(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            // FromArgb(80, color) keeps the RGB and sets alpha to 80 of 255, so overlapping marker
            // strokes build up darker under anti-aliased blending.
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(System.Drawing.Color.FromArgb(80, color), thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                // No round caps or joins are set, so successive marker segments meet with flat
                // ends.
                path.AddLine(from, to);
                if (isDoubleBuffer)
                {
                    doubleBuffGraphics.DrawPath(pen, path);
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                else
                    backBuffGraphics.DrawPath(pen, path);

                var updateRect = path.GetBounds(null, pen);
                var updateWindow = CalcUpdateRect(updateRect);
                if (updateWindow.HasArea)   //エリアがある場合
                    this.DrawingBitmap.AddDirtyRect(updateWindow);
            }
            this.DrawingBitmap.Unlock();
        }

        /// <summary>
        /// The same point-count check as the PointF overload, before the arrays are converted.
        /// </summary>
        public void DrawFreeMarkerCurve(System.Windows.Point[] points, WMedia.Color color, float thickness = 1)
        {
            if (points.Length < this.LinearPoints)
                return;

            var drawingPoints = points.Select(point => new PointF((float)point.X, (float)point.Y)).ToArray();
            DrawFreeMarkerCurve(drawingPoints, System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Semi-transparent curve counterpart of DrawFreeCurve, with alpha fixed at 80.
        /// </summary>
        public void DrawFreeMarkerCurve(PointF[] points, System.Drawing.Color color, float thickness = 1)
        {
            // Fewer than LinearPoints points leaves the bitmap untouched.
            if (points.Length < this.LinearPoints)
                return;

            this.DrawingBitmap.Lock();
            using (Pen pen = new Pen(System.Drawing.Color.FromArgb(80, color), thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                // A single spline over all points avoids the darker overlaps that separate
                // semi-transparent segments would give.
                path.AddCurve(points);
                if (isDoubleBuffer)
                {
                    doubleBuffGraphics.DrawPath(pen, path);
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                else
                    backBuffGraphics.DrawPath(pen, path);

                var updateRect = path.GetBounds(null, pen);
                var updateWindow = CalcUpdateRect(updateRect);
                if (updateWindow.HasArea)   //エリアがある場合
                    this.DrawingBitmap.AddDirtyRect(updateWindow);
            }

            this.DrawingBitmap.Unlock();
        }

        /// <summary>
        /// Converts the WPF inputs and forwards to the PointF overload.
        /// </summary>
        public void DrawStraight(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            DrawStraight(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Straight line from the start point to the end point. When ShiftAbsorp is on, lines close
        /// to an axis are snapped to it.
        /// </summary>
        public void DrawStraight(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;

                // The snapping changes only the local copy of the end point, so the caller's point
                // keeps its value.
                if(ShiftAbsorp)
                {
                    // The X test runs first: a horizontal move under 20 px gives a vertical line.
                    // Example: (10,10) to (25,100) becomes (10,10) to (10,100). Only when X
                    // differs by 20 or more is Y checked for a horizontal snap. If both
                    // differences are small, the line becomes vertical.
                    if (Math.Abs(from.X - to.X) < SHIFTLENGTH)
                        to.X = from.X;
                    else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH)
                        to.Y = from.Y;
                }

                path.AddLine(from, to);
                if (isDoubleBuffer)
                {
                    doubleBuffGraphics.DrawPath(pen, path);
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                else
                    backBuffGraphics.DrawPath(pen, path);

                var updateRect = path.GetBounds(null, pen);
                var updateWindow = CalcUpdateRect(updateRect);
                if (updateWindow.HasArea)   //エリアがある場合
                    this.DrawingBitmap.AddDirtyRect(updateWindow);
            }
            this.DrawingBitmap.Unlock();

        }

        public void DrawHighlight(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            DrawHighlight(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Highlighter line: semi-transparent (alpha 80), square ends, with the same axis snapping
        /// as DrawStraight.
        /// </summary>
        public void DrawHighlight(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(System.Drawing.Color.FromArgb(80, color), thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                // Square caps extend each end by half the pen width, so the highlight covers the
                // whole length of the text it marks.
                pen.StartCap = LineCap.Square;
                pen.EndCap = LineCap.Square;

                if(ShiftAbsorp)
                {
                    if (Math.Abs(from.X - to.X) < SHIFTLENGTH)
                        to.X = from.X;
                    else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH)
                        to.Y = from.Y;
                }

                path.AddLine(from, to);
                if (isDoubleBuffer)
                {
                    doubleBuffGraphics.DrawPath(pen, path);
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                else
                    backBuffGraphics.DrawPath(pen, path);

                var updateRect = path.GetBounds(null, pen);
                var updateWindow = CalcUpdateRect(updateRect);
                if (updateWindow.HasArea)   //エリアがある場合
                    this.DrawingBitmap.AddDirtyRect(updateWindow);
            }
            this.DrawingBitmap.Unlock();

        }

        public void DrawDotted(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            DrawDotted(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Dashed line with the same optional axis snapping as DrawStraight.
        /// </summary>
        public void DrawDotted(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                // GDI+ scales the dash pattern by pen width, so thicker pens give longer dashes
                // and gaps.
                pen.DashStyle = DashStyle.Dash;
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                if(ShiftAbsorp)
                {
                    if (Math.Abs(from.X - to.X) < SHIFTLENGTH)
                        to.X = from.X;
                    else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH)
                        to.Y = from.Y;
                }

                path.AddLine(from, to);
                if (isDoubleBuffer)
                {
                    doubleBuffGraphics.DrawPath(pen, path);
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                else
                    backBuffGraphics.DrawPath(pen, path);

                var updateRect = path.GetBounds(null, pen);
                var updateWindow = CalcUpdateRect(updateRect);
                if (updateWindow.HasArea)   //エリアがある場合
                    this.DrawingBitmap.AddDirtyRect(updateWindow);
            }
            this.DrawingBitmap.Unlock();
        }

        public void DrawDouble(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            DrawDouble(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Draws two parallel lines DOUBLEDIFF (2 px) either side of the from-to line, in one path.
        /// </summary>
        public void DrawDouble(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                // The four points are the ends of the "minus" and "plus" offset lines. Every
                // branch below assigns all of them.
                PointF minus_point = default(PointF);
                PointF minus_point2 = default(PointF);
                PointF plus_point = default(PointF);
                PointF plus_point2 = default(PointF);
                // An exactly vertical line is treated as vertical even when ShiftAbsorp is off.
                // The copies are offset along X: from (10,0) to (10,50) gives lines at x = 8 and x
                // = 12. The case from == to also lands here and draws two zero-length lines.
                if ((ShiftAbsorp && Math.Abs(from.X - to.X) < SHIFTLENGTH) || from.X == to.X)
                {
                    to.X = from.X;
                    minus_point = new PointF(from.X - DOUBLEDIFF, from.Y);
                    minus_point2 = new PointF(to.X - DOUBLEDIFF, to.Y);
                    plus_point = new PointF(from.X + DOUBLEDIFF, from.Y);
                    plus_point2 = new PointF(to.X + DOUBLEDIFF, to.Y);
                }
                else if ((ShiftAbsorp && Math.Abs(from.Y - to.Y) < SHIFTLENGTH) || from.Y == to.Y)
                {
                    to.Y = from.Y;
                    minus_point = new PointF(from.X, from.Y - DOUBLEDIFF);
                    minus_point2 = new PointF(to.X, to.Y - DOUBLEDIFF);
                    plus_point = new PointF(from.X, from.Y + DOUBLEDIFF);
                    plus_point2 = new PointF(to.X, to.Y + DOUBLEDIFF);
                }
                else if ((from.X < to.X && from.Y < to.Y) || (from.X > to.X && from.Y > to.Y))
                {
                    // Down-right or up-left diagonal: offsets of (-2,+2) and (+2,-2) move the
                    // copies apart at right angles to a 45-degree line.
                    minus_point = new PointF(from.X - DOUBLEDIFF, from.Y + DOUBLEDIFF);
                    minus_point2 = new PointF(to.X - DOUBLEDIFF, to.Y + DOUBLEDIFF);
                    plus_point = new PointF(from.X + DOUBLEDIFF, from.Y - DOUBLEDIFF);
                    plus_point2 = new PointF(to.X + DOUBLEDIFF, to.Y - DOUBLEDIFF);
                }
                else
                {
                    // Remaining case is a down-left or up-right diagonal, so offsets of (-2,-2)
                    // and (+2,+2) lie across that direction.
                    minus_point = new PointF(from.X - DOUBLEDIFF, from.Y - DOUBLEDIFF);
                    minus_point2 = new PointF(to.X - DOUBLEDIFF, to.Y - DOUBLEDIFF);
                    plus_point = new PointF(from.X + DOUBLEDIFF, from.Y + DOUBLEDIFF);
                    plus_point2 = new PointF(to.X + DOUBLEDIFF, to.Y + DOUBLEDIFF);
                }

                // StartFigure opens a new figure, so the second line is not joined to the end of
                // the first by a connecting segment.
                path.AddLine(minus_point, minus_point2);
                // Without this, DrawPath would draw a third line between minus_point2 and
                // plus_point.
                path.StartFigure();
                path.AddLine(plus_point, plus_point2);

                if (isDoubleBuffer)
                {
                    doubleBuffGraphics.DrawPath(pen, path);
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                else
                    backBuffGraphics.DrawPath(pen, path);

                var updateRect = path.GetBounds(null, pen);
                var updateWindow = CalcUpdateRect(updateRect);
                if (updateWindow.HasArea)   //エリアがある場合
                    this.DrawingBitmap.AddDirtyRect(updateWindow);
            }
            this.DrawingBitmap.Unlock();
        }

        public void DrawWavy(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            DrawWavy(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Draws a zigzag wave between the two points. A vertical wave is built, and for diagonals
        /// it is rotated about the segment's midpoint. Unlike the other shapes, the whole bitmap is
        /// marked dirty, because the bounds of the rotated wave are not computed.
        /// </summary>
        public void DrawWavy(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;

                // Point list for DrawLines. Each 8 px step adds three vertices: +2 to one side, -2
                // to the other, then back to the centre line.
                List<PointF> drawing_points = new List<PointF>();

                //直線、もしくは近似値
                if ((ShiftAbsorp && Math.Abs(from.X - to.X) < SHIFTLENGTH) || from.X == to.X)
                {
                    // Vertical case: the wave runs down the X of from, starting at the smaller Y,
                    // whichever end the user began from.
                    to.X = from.X;
                    float min_y = Math.Min(from.Y, to.Y);
                    float length = Math.Abs(from.Y - to.Y);
                    // The unlock happens here because the early return skips the Unlock at the
                    // end. A wave of zero length draws nothing.
                    if (length == 0)
                    {
                        this.DrawingBitmap.Unlock();
                        return;
                    }

                    // The first vertex sits on the centre line at the top end.
                    drawing_points.Add(new PointF(from.X, min_y));

                    // Trace with length 10: i = 0 adds (x+2,2), (x-2,6), (x,8). At i = 8 it adds
                    // (x+2,10), and since 10 < 12 it adds (x,12) and stops. The wave can end up to
                    // 2 px past the end point.
                    for (int i = 0; i < length; i += 8)
                    {
                        drawing_points.Add(new PointF(from.X + 2, min_y + i + 2));
                        // A short remaining length closes the wave on the centre line after only
                        // the +2 peak.
                        if (length < (i + 4))
                        {
                            drawing_points.Add(new PointF(from.X, min_y + i + 4));
                            break;
                        }
                        drawing_points.Add(new PointF(from.X - 2, min_y + i + 6));
                        drawing_points.Add(new PointF(from.X, min_y + i + 8));
                    }

                    // Vertical and horizontal waves need no transform, so they are drawn as they
                    // are.
                    if (isDoubleBuffer)
                    {
                        //紙にパスを描画する
                        doubleBuffGraphics.DrawLines(pen, drawing_points.ToArray());
                    }
                    else
                    {
                        //紙にパスを描画する
                        backBuffGraphics.DrawLines(pen, drawing_points.ToArray());
                    }
                }
                else if ((ShiftAbsorp && Math.Abs(from.Y - to.Y) < SHIFTLENGTH) || from.Y == to.Y)
                {
                    // Horizontal case mirrors the vertical one with the axes swapped: peaks are at
                    // Y-2 and Y+2, and the wave runs right from the smaller X.
                    to.Y = from.Y;
                    float min_x = Math.Min(from.X, to.X);
                    float length = Math.Abs(from.X - to.X);
                    if (length == 0)
                    {
                        this.DrawingBitmap.Unlock();
                        return;
                    }

                    drawing_points.Add(new PointF(min_x, from.Y));

                    for (int i = 0; i < length; i += 8)
                    {
                        // Here the first peak of each step is above the centre line (Y-2), then
                        // below it (Y+2).
                        drawing_points.Add(new PointF(min_x + i + 2, from.Y - 2));
                        if (length < (i + 4))
                        {
                            drawing_points.Add(new PointF(min_x + i + 4, from.Y));
                            break;
                        }
                        drawing_points.Add(new PointF(min_x + i + 6, from.Y + 2));
                        drawing_points.Add(new PointF(min_x + i + 8, from.Y));
                    }

                    if (isDoubleBuffer)
                    {
                        //紙にパスを描画する
                        doubleBuffGraphics.DrawLines(pen, drawing_points.ToArray());
                    }
                    else
                    {
                        //紙にパスを描画する
                        backBuffGraphics.DrawLines(pen, drawing_points.ToArray());
                    }
                }
                else
                {
                    // Diagonal case: first build a vertical wave as long as the segment, centred
                    // on the segment's midpoint, then rotate it into place.
                    float length_x = Math.Abs(from.X - to.X);
                    float length_y = Math.Abs(from.Y - to.Y);
                    // The length is the Euclidean distance rounded to whole pixels. Example: from
                    // (0,0) to (30,40) gives sqrt(900 + 1600) = 50.
                    int length = (int)Math.Round(Math.Sqrt(Math.Pow(length_x, 2) + Math.Pow(length_y, 2)));
                    if (length == 0)
                    {
                        this.DrawingBitmap.Unlock();
                        return;
                    }
                    // start_x is the midpoint X; for the example it is 0 + 30/2 = 15.
                    float start_x = Math.Min(from.X, to.X) + length_x / 2;
                    // Moves the start up by half the extra length so the vertical wave is centred
                    // on the midpoint. Example: 0 - (50 - 40)/2 = -5, so the wave spans y = -5 to
                    // 45 around y = 20.
                    float start_y = Math.Min(from.Y, to.Y) - (length - length_y) / 2;

                    // The rotation pivot; length / 2 is integer division. Example: -5 + 25 = 20,
                    // so the pivot is (15, 20), the segment midpoint.
                    float transfer_y = start_y + (length / 2);
                    //変形前始点 
                    drawing_points.Add(new PointF(start_x, start_y));

                    // The same 8 px zigzag as the vertical case, running down from start_y.
                    for (int i = 0; i < length; i += 8)
                    {
                        drawing_points.Add(new PointF(start_x + 2, start_y + i + 2));
                        if (length < (i + 4))
                        {
                            drawing_points.Add(new PointF(start_x, start_y + i + 4));
                            break;
                        }
                        drawing_points.Add(new PointF(start_x - 2, start_y + i + 6));
                        drawing_points.Add(new PointF(start_x, start_y + i + 8));
                    }

                    // The angle turns the vertical wave onto the segment's direction. atan2(40,30)
                    // is about 53.13 degrees, so the example down-right segment gives about 143.13
                    // degrees.
                    double degree = 0;
                    // Down-right and up-left segments add the angle to 90. Down-left and up-right
                    // segments subtract it, which mirrors the slope.
                    if ((to.X > from.X && to.Y > from.Y) || (to.X < from.X && to.Y < from.Y))
                        degree = 90 + Math.Atan2(length_y, length_x) * 180 / Math.PI;
                    else
                        degree = 90 - Math.Atan2(length_y, length_x) * 180 / Math.PI;

                    if (isDoubleBuffer)
                    {
                        //描画境界線を回転に合わせて調整する
                        doubleBuffGraphics.TranslateTransform(start_x, transfer_y);
                        // Translate, rotate and translate back, in that order, rotates about
                        // (start_x, transfer_y) rather than about the origin.
                        doubleBuffGraphics.RotateTransform((float)degree);
                        doubleBuffGraphics.TranslateTransform(-start_x, -transfer_y);

                        //紙にパスを描画する
                        doubleBuffGraphics.DrawLines(pen, drawing_points.ToArray());

                        //回転を解除する
                        doubleBuffGraphics.ResetTransform();
                    }
                    else
                    {
                        //描画境界線を回転に合わせて調整する
                        backBuffGraphics.TranslateTransform(start_x, transfer_y);
                        // The same pivot rotation on the back-buffer Graphics. ResetTransform
                        // afterwards keeps later draws from being rotated.
                        backBuffGraphics.RotateTransform((float)degree);
                        backBuffGraphics.TranslateTransform(-start_x, -transfer_y);

                        //紙にパスを描画する
                        backBuffGraphics.DrawLines(pen, drawing_points.ToArray());


                        //回転を解除する
                        backBuffGraphics.ResetTransform();
                    }

                }

                // Runs once for all three wave cases, so double-buffer mode always copies after
                // the wave is complete.
                if (isDoubleBuffer)
                {
                    //紙にパスを描画する
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                }
                //DrawingBitmap自体を更新する
                this.DrawingBitmap.AddDirtyRect(new Int32Rect(0, 0, this.BitmapSize.Width, this.BitmapSize.Height));
            }
            // Pairs with the Lock at the start; the zero-length exits unlock on their own before
            // returning.
            this.DrawingBitmap.Unlock();
        }

        public void DrawRectangle(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            DrawRectangle(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Outline rectangle whose opposite corners are the two points, in any order.
        /// </summary>
        public void DrawRectangle(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                // Min and Abs normalise the corners. Example: from (50,40), to (10,90) gives (10,
                // 40, 40, 50).
                RectangleF drawing_rect = new RectangleF(Math.Min(from.X, to.X),       //x 
                                                 Math.Min(from.Y, to.Y),       //y
                                                 Math.Abs(from.X - to.X),   //width
                                                 Math.Abs(from.Y - to.Y));  //height
                // RectangleF.IsEmpty is true when width or height is zero or less. Drags with real
                // area take this branch.
                if (!drawing_rect.IsEmpty)
                {
                    //微細パスを作成する
                    path.AddRectangle(drawing_rect);

                    if (isDoubleBuffer)
                    {
                        //紙にパスを描画する
                        doubleBuffGraphics.DrawPath(pen, path);
                        backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                    }
                    else
                    {
                        //紙にパスを描画する
                        backBuffGraphics.DrawPath(pen, path);
                    }
                    var updateRect = path.GetBounds(null, pen);
                    var updateWindow = CalcUpdateRect(updateRect);
                    if (updateWindow.HasArea)   //エリアがある場合
                        this.DrawingBitmap.AddDirtyRect(updateWindow);
                }
                else if (drawing_rect.Height > 0 || drawing_rect.Width > 0)     ////それ以外
                {
                    // A drag along one axis has zero height or zero width, so a line from point to
                    // point is drawn in its place. With both zero, nothing is drawn.
                    path.AddLine(from, to);

                    if (isDoubleBuffer)
                    {
                        //紙にパスを描画する
                        doubleBuffGraphics.DrawPath(pen, path);
                        backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                    }
                    else
                        backBuffGraphics.DrawPath(pen, path);
                    var updateRect = path.GetBounds(null, pen);
                    var updateWindow = CalcUpdateRect(updateRect);
                    if (updateWindow.HasArea)   //エリアがある場合
                        this.DrawingBitmap.AddDirtyRect(updateWindow);
                }
            }
            this.DrawingBitmap.Unlock();
        }

        /// <summary>
        /// 塗りつぶした四角を描く
        /// </summary>
        /// <param name="from">始点</param>
        /// <param name="to">終点</param>
        /// <param name="color">色</param>
        /// <param name="thickness">線の太さ</param>
        public void DrawFillRectangle(PointF from, PointF to, Color color, float thickness = 1)
        {
            // Fills the rectangle with the brush first, then strokes its outline in the same
            // colour, so the stroke's outer half extends the shape by half the pen width.
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                RectangleF drawing_rect = new RectangleF(Math.Min(from.X, to.X),       //x 
                                                 Math.Min(from.Y, to.Y),       //y
                                                 Math.Abs(from.X - to.X),   //width
                                                 Math.Abs(from.Y - to.Y));  //height
                // As in DrawRectangle, a zero width or height skips the fill and falls to the line
                // branch.
                if (!drawing_rect.IsEmpty)
                {
                    //ブラシの作成
                    SolidBrush brush = new SolidBrush(color);
                    //四角塗りつぶしの描画(ダブルバッファ時は張り付ける紙へ)
                    (isDoubleBuffer ? doubleBuffGraphics : backBuffGraphics).FillRectangle(brush, drawing_rect);
                    //デストラクタ
                    brush.Dispose();

                    // The path is used for both the outline stroke and the pen-widened dirty
                    // bounds. The fill lies inside those bounds.
                    path.AddRectangle(drawing_rect);

                    if (isDoubleBuffer)
                    {
                        //紙にパスを描画する
                        doubleBuffGraphics.DrawPath(pen, path);
                        backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                    }
                    else
                    {
                        //紙にパスを描画する
                        backBuffGraphics.DrawPath(pen, path);
                    }

                    var updateRect = path.GetBounds(null, pen);
                    var updateWindow = CalcUpdateRect(updateRect);
                    if (updateWindow.HasArea)   //エリアがある場合
                        this.DrawingBitmap.AddDirtyRect(updateWindow);
                }
                else if (drawing_rect.Height > 0 || drawing_rect.Width > 0) ////それ以外
                {
                    path.AddLine(from, to);

                    if (isDoubleBuffer)
                    {
                        //紙にパスを描画する
                        doubleBuffGraphics.DrawPath(pen, path);
                        backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                    }
                    else
                        backBuffGraphics.DrawPath(pen, path);

                    var updateRect = path.GetBounds(null, pen);
                    var updateWindow = CalcUpdateRect(updateRect);
                    if (updateWindow.HasArea)   //エリアがある場合
                        this.DrawingBitmap.AddDirtyRect(updateWindow);
                }
            }
            this.DrawingBitmap.Unlock();
        }

        /// <summary>
        /// Clears the rectangle spanned by the two points to transparent and returns that rectangle
        /// in integer pixels. It does not lock here, because ClearRectWritePixels does its own
        /// locking.
        /// </summary>
        public System.Drawing.Rectangle DrawSelectedAreaErase(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            using (Pen pen = new Pen(color, thickness))
            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                // Convert.ToInt32 rounds float values to the nearest integer, with halves to even,
                // so 10.5 becomes 10 and 11.5 becomes 12.
                System.Drawing.Rectangle drawing_rect = new System.Drawing.Rectangle(Convert.ToInt32(Math.Min(from.X, to.X)),       //x 
                                                 Convert.ToInt32(Math.Min(from.Y, to.Y)),       //y
                                                 Convert.ToInt32(Math.Abs(from.X - to.X)),   //width
                                                 Convert.ToInt32(Math.Abs(from.Y - to.Y)));  //height
                // Size.IsEmpty is true only when both width and height are 0. A zero-width strip
                // still reaches the clear, where its empty window is skipped.
                if (!drawing_rect.Size.IsEmpty)
                {
                    //微細パスを作成する
                    path.AddRectangle(drawing_rect);
                    var updateRect = path.GetBounds(null, pen);
                    // The colour argument is not used for the clear; this overload always writes
                    // transparent pixels.
                    this.ClearRectWritePixels(drawing_rect);

                    return drawing_rect;
                }
                // An empty rectangle is still returned, so the caller can see that nothing was
                // cleared.
                return drawing_rect;
            }
        }

        public void DrawCircle(System.Windows.Point from, System.Windows.Point to, WMedia.Color color, float thickness = 1)
        {
            DrawCircle(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
        }

        /// <summary>
        /// Ellipse centred on from, with to giving the radii. Near-axis drags give a circle whether
        /// or not ShiftAbsorp is on.
        /// </summary>
        public void DrawCircle(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            // The lock is taken before the shape is chosen and released at the end, even when
            // nothing is drawn.
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                //長方形の作成
                RectangleF drawingRect;
                // X difference under 20 px: a circle with radius |dy|. Example: centre (50,50), to
                // (60,90) gives radius 40 and bounds (10, 10, 80, 80).
                if (Math.Abs(from.X - to.X) < SHIFTLENGTH)
                {
                    //直線、もしくは近似値
                    var length = Math.Abs(from.Y - to.Y);
                    drawingRect = new RectangleF(from.X - length, from.Y - length, length * 2, length * 2);
                }
                else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH)
                {
                    var length = Math.Abs(from.X - to.X);
                    drawingRect = new RectangleF(from.X - length, from.Y - length, length * 2, length * 2);
                }
                else
                {
                    //正規の場合
                    var xLength = Math.Abs(from.X - to.X);
                    var yLength = Math.Abs(from.Y - to.Y);
                    // Both differences are 20 px or more: an ellipse with radii |dx| and |dy|
                    // around from, for example (0,0) to (30,40) gives bounds (-30, -40, 60, 80).
                    drawingRect = new RectangleF(from.X - xLength, from.Y - yLength, xLength * 2, yLength * 2);
                }

                //要素が空ならば描画しない
                if (!drawingRect.Size.IsEmpty)
                {
                    //微細パスを作成する
                    path.AddEllipse(drawingRect);

                    if (isDoubleBuffer)
                    {
                        //紙にパスを描画する
                        doubleBuffGraphics.DrawPath(pen, path);
                        backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                    }
                    else
                    {
                        //紙にパスを描画する
                        backBuffGraphics.DrawPath(pen, path);
                    }

                    var updateRect = path.GetBounds(null, pen);
                    var updateWindow = CalcUpdateRect(updateRect);
                    if (updateWindow.HasArea)   //エリアがある場合
                        this.DrawingBitmap.AddDirtyRect(updateWindow);
                }
            }
            this.DrawingBitmap.Unlock();
        }


        /// <summary>
        /// Filled version of DrawCircle with the same centre, radius rules and 20 px circle
        /// snapping. The fill comes first, then the outline.
        /// </summary>
        public void DrawFillCircle(PointF from, PointF to, System.Drawing.Color color, float thickness = 1)
        {
            this.DrawingBitmap.Lock();
            //描画する線の属性を決める
            using (Pen pen = new Pen(color, thickness))
            using (GraphicsPath path = new GraphicsPath())
            {
                //長方形の作成
                RectangleF drawingRect;
                // The rules match DrawCircle: a small X or Y difference makes a circle, otherwise
                // an ellipse. When from equals to, the size is empty and nothing is drawn.
                if (Math.Abs(from.X - to.X) < SHIFTLENGTH)
                {
                    //直線、もしくは近似値
                    var length = Math.Abs(from.Y - to.Y);
                    drawingRect = new RectangleF(from.X - length, from.Y - length, length * 2, length * 2);

                }
                else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH)
                {
                    var length = Math.Abs(from.X - to.X);
                    drawingRect = new RectangleF(from.X - length, from.Y - length, length * 2, length * 2);
                }
                else
                {
                    //正規の場合
                    var xLength = Math.Abs(from.X - to.X);
                    var yLength = Math.Abs(from.Y - to.Y);
                    drawingRect = new RectangleF(from.X - xLength, from.Y - yLength, xLength * 2, yLength * 2);
                }

                //要素が空ならば描画しない
                if (!drawingRect.Size.IsEmpty)
                {
                    //ブラシの作成
                    SolidBrush brush = new SolidBrush(color);

                    //円塗りつぶしの描画(ダブルバッファ時は張り付ける紙へ)
                    (isDoubleBuffer ? doubleBuffGraphics : backBuffGraphics).FillEllipse(brush, drawingRect);
                    //デストラクタ
                    brush.Dispose();

                    //微細パスを作成する
                    path.AddEllipse(drawingRect);

                    if (isDoubleBuffer)
                    {
                        //紙にパスを描画する
                        doubleBuffGraphics.DrawPath(pen, path);
                        //紙画像を張り付ける
                        backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                    }
                    else
                    {
                        //紙にパスを描画する
                        backBuffGraphics.DrawPath(pen, path);
                    }

                    var updateRect = path.GetBounds(null, pen);
                    // Bounds that start left of or above the bitmap are clamped by CalcUpdateRect.
                    var updateWindow = CalcUpdateRect(updateRect);
                    if (updateWindow.HasArea)   //エリアがある場合
                        this.DrawingBitmap.AddDirtyRect(updateWindow);
                }
            }
            this.DrawingBitmap.Unlock();
        }
        #endregion

        #region 描画（共通）
        /// <summary>
        /// Draws an image at its own size at local. The dirty area runs from local to the bitmap's
        /// right and bottom edges, whatever the image's size.
        /// </summary>
        public void DrawImage(System.Drawing.Point local, Bitmap image)
        {
            // The image is drawn while the lock is held, because GDI+ writes into the shared
            // memory.
            this.DrawingBitmap.Lock();
            // In double-buffer mode, the image is kept in the double buffer so later full copies
            // do not erase it.
            if (isDoubleBuffer)
            {
                doubleBuffGraphics.DrawImageUnscaled(image, local.X, local.Y);
                backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, System.Drawing.Point.Empty);
            }
            else
                backBuffGraphics.DrawImage(image, local.X, local.Y);

            //描画部分がバックバッファの範囲内だったら更新をかける

            var window = new Int32Rect(Math.Max(local.X, 0), Math.Max(local.Y, 0), this.BitmapSize.Width - Math.Max(local.X, 0), this.BitmapSize.Height - Math.Max(local.Y, 0));
            // Example on 100x100: local (-10, 20) gives the window (0, 20, 100, 80). A local point
            // past the right or bottom edge gives no area.
            if (window.HasArea)
            {
                this.DrawingBitmap.AddDirtyRect(window);
            }
            this.DrawingBitmap.Unlock();
        }
        /// <summary>
        /// Draws only the clip part of the source image, with its top-left corner at local, in
        /// pixel units.
        /// </summary>
        public void DrawImage(System.Drawing.Point local, Bitmap image, System.Drawing.Rectangle clip)
        {
            this.DrawingBitmap.Lock();
            if (isDoubleBuffer)
            {
                // GraphicsUnit.Pixel makes clip a pixel rectangle inside the source image.
                doubleBuffGraphics.DrawImage(image, local.X, local.Y, clip, GraphicsUnit.Pixel);
                backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, System.Drawing.Point.Empty);
            }
            else
                backBuffGraphics.DrawImage(image, local.X, local.Y, clip, GraphicsUnit.Pixel);
            //描画部分がバックバッファの範囲内だったら更新をかける

            var window = new Int32Rect(Math.Max(local.X, 0), Math.Max(local.Y, 0), Math.Min(clip.Width, this.BitmapSize.Width - local.X), Math.Min(clip.Height, this.BitmapSize.Height - local.Y));
            // The dirty width and height are the clip size, capped at the space left. Example:
            // local (90,10), clip 30x20 on a 100x100 bitmap gives (90, 10, 10, 20).
            if (window.HasArea)
            {
                this.DrawingBitmap.AddDirtyRect(window);
            }
            this.DrawingBitmap.Unlock();
        }

        /// <summary>
        /// Moves a region: the old area src is cleared to transparent, then the clip part of image
        /// is drawn at dest. The whole bitmap is marked dirty, so both the old and new places
        /// refresh.
        /// </summary>
        public void RedrawImage(System.Drawing.Point dest, System.Drawing.Rectangle src, Bitmap image, System.Drawing.Rectangle clip)
        {
            // Clearing and redrawing under one lock means WPF never shows the region with the old
            // area cleared and the new one not yet drawn.
            this.DrawingBitmap.Lock();
            if (isDoubleBuffer)
            {
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Transparent))
                {
                    // A transparent fill would change nothing under SourceOver. SourceCopy makes
                    // the fill overwrite the pixels with alpha 0.
                    this.doubleBuffGraphics.CompositingMode = CompositingMode.SourceCopy;
                    this.doubleBuffGraphics.FillRectangle(brush, src);
                    // Switches back to blending, so the image below is drawn with its alpha over
                    // what remains.
                    this.doubleBuffGraphics.CompositingMode = CompositingMode.SourceOver;
                }
                // The copy to the back buffer uses backBuffGraphics, which is still in SourceCopy
                // from the constructor, so the cleared area comes through.
                doubleBuffGraphics.DrawImage(image, dest.X, dest.Y, clip, GraphicsUnit.Pixel);
                backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, System.Drawing.Point.Empty);
            }
            else
            {
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Transparent))
                {
                    this.backBuffGraphics.CompositingMode = CompositingMode.SourceCopy;
                    this.backBuffGraphics.FillRectangle(brush, src);
                    this.backBuffGraphics.CompositingMode = CompositingMode.SourceOver;
                }
                //描画部分がバックバッファの範囲内だったら更新をかける
                backBuffGraphics.DrawImage(image, dest.X, dest.Y, clip, GraphicsUnit.Pixel);
            }
            // The whole bitmap is marked dirty because src and dest can lie anywhere and are not
            // merged into one rectangle.
            this.DrawingBitmap.AddDirtyRect(new Int32Rect(0, 0, this.BitmapSize.Width, this.BitmapSize.Height));
            DrawingBitmap.Unlock();
        }

        #endregion

        #region Clear

        /// <summary>
        /// バックバッファ全体を透明なトナー（なし）で埋めて表記更新をかける
        /// </summary>
        public void Clear()
        {
            // Transparent sets every pixel to alpha 0, which erases the whole drawing.
            this.Clear(System.Drawing.Color.Transparent);
        }

        /// <summary>
        /// バックバッファ全体を指定したトナーで埋めて表記更新をかける
        /// <param name="color">色</param>
        /// </summary>
        public void Clear(WMedia.Color color)
        {
            // Turns the WPF colour into a GDI+ colour with the same ARGB channels.
            this.Clear(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// バックバッファ全体を指定したトナーで埋めて表記更新をかける
        /// <param name="color">色</param>
        /// </summary>
        public void Clear(System.Drawing.Color color)
        {
            // Graphics.Clear fills the whole surface with the colour, ignoring the compositing
            // mode, so transparent really erases.
            try
            {
                this.DrawingBitmap.Lock();
                Int32Rect window = new Int32Rect(0, 0, this.BitmapSize.Width, this.BitmapSize.Height);
                if(isDoubleBuffer)
                    this.doubleBuffGraphics.Clear(color);

                // The back buffer is cleared even in double-buffer mode, so both surfaces agree
                // without a full copy.
                this.backBuffGraphics.Clear(color);
                this.DrawingBitmap.AddDirtyRect(window);
                // The unlock here comes after the full-bitmap dirty rectangle has been added,
                // which publishes the cleared image.
                DrawingBitmap.Unlock();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region SelectedCilp

        /// <summary>
        /// 指定した領域を透明なトナー（なし）で埋める（指定OFF）
        /// </summary>
        /// <param name="rect">WPF 領域クラス</param>
        public void ClearRect(Rect rect)
        {           
            //透過色で埋めて表示を更新する
            this.ClearRect(System.Drawing.Color.Transparent, (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <summary>
        /// 指定した領域を透明なトナー（なし）で埋める（指定OFF）
        /// </summary>
        /// <param name="rect">領域クラス</param>
        public void ClearRect(Rectangle rect)
        {       
            //透過色で埋めて表示を更新する
            this.ClearRect(System.Drawing.Color.Transparent, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// 指定した領域を指定した色で埋める（指定OFF）
        /// </summary>
        /// <param name="color">消しゴムの色（ブラシ）</param>
        /// <param name="rect">WPF 領域クラス</param>
        public void ClearRect(WMedia.Color color, Rect rect)
        {   
            // The WPF Rect values are cast to int, which truncates toward zero: (10.9, 5.5, 20.7,
            // 3.2) becomes (10, 5, 20, 3).
            this.ClearRect(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <summary>
        /// 指定した領域を指定した色で埋める（指定OFF）
        /// </summary>
        /// <param name="color">消しゴムの色（ブラシ）</param>
        /// <param name="rect">領域クラス</param>
        public void ClearRect(System.Drawing.Color color, Rectangle rect)
        {
            // Splits the GDI+ Rectangle into its parts for the core overload.
            this.ClearRect(color, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// 指定した色で指定した領域を塗りつぶす
        /// <param name="color">色</param>
        /// <param name="x">始点x</param>
        /// <param name="y">始点y</param>
        /// <param name="width">W</param>
        /// <param name="height">H</param>
        /// </summary>
        public void ClearRect(WMedia.Color color, int x, int y, int width, int height)
        {
            // Converts the WPF colour channel by channel and forwards it.
            this.ClearRect(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), x, y, width, height);
        }

        /// <summary>
        /// 指定した色で指定した領域を塗りつぶす
        /// </summary>
        /// <param name="color">色</param>
        /// <param name="x">始点x</param>
        /// <param name="y">始点y</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void ClearRect(System.Drawing.Color color, int x, int y, int width, int height)
        {
            // The core clear. Every ClearRect overload ends here; it clips the request to the
            // bitmap and then fills it.
            this.DrawingBitmap.Lock();
            // Intersects the request with the bitmap. Example: x = -10, width = 30 on a 100 px
            // wide bitmap gives X = 0 and width = min(20, 100) - 0 = 20. A request wholly outside
            // gives no area and does nothing.
            Int32Rect window = new Int32Rect(Math.Max(x, 0), Math.Max(y, 0), Math.Min(x + width, this.BitmapSize.Width) - Math.Max(x, 0), Math.Min(y + height, this.BitmapSize.Height) - Math.Max(y, 0));
            if(window.HasArea)
            {
                Rectangle clearingRect = new Rectangle(window.X, window.Y, window.Width, window.Height);
                // In double-buffer mode the clear must reach the double buffer too, otherwise the
                // next full copy would restore the old pixels.
                if(this.isDoubleBuffer)
                {
                    // The clip limits Graphics.Clear to the window. ResetClip then removes it, so
                    // later drawing is not clipped.
                    doubleBuffGraphics.SetClip(clearingRect, CombineMode.Replace);
                    doubleBuffGraphics.Clear(color); //色のクリア
                    doubleBuffGraphics.ResetClip();
                    // Copying the whole double buffer carries the cleared window into the back
                    // buffer; only the window is marked dirty.
                    backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
                    DrawingBitmap.AddDirtyRect(window);
                }
                else
                {
                    // One int per pixel, row after row, with no padding, which matches the stride
                    // passed below.
                    int[] buffer = new int[window.Width * window.Height];
                    // ToArgb packs the colour as 0xAARRGGBB. In little-endian memory that is B, G,
                    // R, A, which is the Bgra32 byte order.
                    int colorValue = color.ToArgb();
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        buffer[i] = colorValue;
                    }
                    // The stride is 4 bytes times the window width, for the array rather than the
                    // whole bitmap. WritePixels writes straight to the WriteableBitmap and updates
                    // that region itself.
                    this.DrawingBitmap.WritePixels(window, buffer, this.bytesPerPixcel * window.Width, 0);
                }
            }
           
            // Releases the lock taken at the start of the method, whether or not the window had
            // any area.
            DrawingBitmap.Unlock();
        }

        /// <summary>
        /// RECT構造体のサイズと位置で透明なトナー（なし）で埋める（指定OFF）
        /// </summary>
        /// <param name="x">始点x</param>
        /// <param name="y">始点y</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void ClearRect(int x, int y, int width, int height)
        {
            // Transparent shortcut that takes raw integer coordinates.
            this.ClearRect(System.Drawing.Color.Transparent, x, y, width, height);
        }

        #endregion

        #region SelectReflect
        /// <summary>
        /// 指定した領域を透明なトナー（なし）で埋める（選択OFF）
        /// </summary>
        /// <param name="rect">RECT構造体</param>
        public void ClearRectWritePixels(Rectangle rect)
        {
            //透過色で埋めて表示を更新する
            this.ClearRectWritePixels(System.Drawing.Color.Transparent, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// RECT構造体のサイズと位置で指定した色で埋める（選択OFF）
        /// </summary>
        /// <param name="color">色</param>
        /// <param name="x">始点x</param>
        /// <param name="y">始点y</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void ClearRectWritePixels(System.Drawing.Color color, int x, int y, int width, int height)
        {
            //バッファをロック
            DrawingBitmap.Lock();

            // Same clipping to the bitmap as ClearRect: the window is the overlap of the request
            // with the bitmap, and no area means no change.
            Int32Rect window = new Int32Rect(Math.Max(x, 0), Math.Max(y, 0), Math.Min(x + width, this.BitmapSize.Width) - Math.Max(x, 0), Math.Min(y + height, this.BitmapSize.Height) - Math.Max(y, 0));
            if(window.HasArea)
            {
                Rectangle clearingRect = new Rectangle(window.X, window.Y, window.Width, window.Height);
                // The double buffer is cleared here but not copied, because the WritePixels below
                // updates the WPF bitmap directly.
                if(this.isDoubleBuffer)
                {
                    doubleBuffGraphics.SetClip(clearingRect, CombineMode.Replace);
                    doubleBuffGraphics.Clear(color); //色のクリア
                    doubleBuffGraphics.ResetClip();
                }

                // Builds a packed ARGB pixel array for the window, filled with one colour.
                int[] buffer = new int[window.Width * window.Height];
                int colorValue = color.ToArgb();
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = colorValue;
                }
        
                // Runs in both modes, so the visible bitmap is updated without a full copy from
                // the double buffer.
                DrawingBitmap.WritePixels(window, buffer, this.bytesPerPixcel * window.Width, 0);
            }
           

            //バッファを解除
            DrawingBitmap.Unlock();
        }
        #endregion

        #endregion

        #region Dispose

        /// <summary>
        /// Set after the first Dispose, so that later calls return at once.
        /// </summary>
        private bool disposed = false;

        //Disposeメソッド
        //実際の処理はDispose(bool disposing)で行っている。
        public void Dispose()
        {
            // GDI+ handles are released here at a known time rather than left for garbage
            // collection.
            Dispose(true);
            // Tells the garbage collector that no finalisation is needed for this object, since
            // cleanup is already done.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// マネージ化した管理リソースの開放を行うメソッド
        /// <param name="disposing">
        /// Disposeメソッドから呼ばれた場合はtrue、
        /// そうでない場合はfalseとして利用する。
        /// </param>
        /// </summary>
        private void Dispose(bool disposing)
        {
            //二重に呼ばれないためチェック
            if (this.disposed)
                return;
            // Only disposing == true releases the GDI+ objects; other calls only set the disposed
            // flag.
            if (disposing)
            {
                //解放処理をここに記載
                this.backBuffGraphics.Dispose();
                // The BackBuffBitmap is disposed after the Graphics that draws on it. Its pixel
                // memory belongs to the WriteableBitmap.
                this.BackBuffBitmap.Dispose();
                // The double-buffer objects exist only when double buffering was enabled in the
                // constructor, so they are null otherwise.
                if(this.doubleBuffGraphics != null)
                {
                    this.doubleBuffGraphics.Dispose();
                    this.doubleBuffBitmap.Dispose();
                }
                // Drops the reference to the WPF bitmap. Any drawing call made after Dispose would
                // then dereference null, so the object must not be used again.
                DrawingBitmap = null;

            }
            //二重に呼ばれないように済フラグオン
            this.disposed = true;
        }
        #endregion Dispose
    }
}
