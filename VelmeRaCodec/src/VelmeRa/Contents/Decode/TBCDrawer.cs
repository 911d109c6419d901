/*
 * Replays a recorded list of pen frames onto three layers: a solid layer for committed strokes, a
 * middle layer previewing a shape still being dragged, and a cursor layer showing a sprite cut
 * from a resource image. Callers pick a slice by frame index (DrawRange) or by time
 * (DrawRangeMilli, which converts times to indexes), and Drawing hands that slice to the cursor,
 * solid and middle passes in that order. The passes share state across calls: the last frame each
 * layer saw and the start frame of a pending shape. Slices must therefore run forward; a backward
 * slice clears every layer and replays from index 0. Frames before the first timed frame can be
 * drawn first by DrawPreWrite, and the next range then skips them.
 */
using System;
using VelmeRaCodec.Properties;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;

using VelmeRaCodec.VelmeRa.Contents.Data;

namespace VelmeRa.Contents.Decode
{
    #region TBCDrawer_Class
    /********************************************************************
    *	
    *	TBC Drawer Class
    *	
    ********************************************************************/
    public class TBCDrawer
    {
        #region TBCDrawer_Fields
        /// <summary>
        /// 描画レイヤー(DrawableBitmap)の既定dpi
        /// </summary>
        public const float DPI_DEFAULT = 96f;

        /// <summary>
        /// Resource image holding the cursor sprites; GetCursorClip picks the region of it to show
        /// for each frame.
        /// </summary>
        private Bitmap cursorImage;
        private int lastPosition = 0;
        #endregion


        #region TBCDrawer_Propercy
        /// <summary>
        /// Frames in recorded order; both index ranges and time ranges refer to positions in this
        /// list.
        /// </summary>
        public IList<PenMoveDataFrame> PmdList { get; private set; } = null;
        /// <summary>
        /// Set once from the list in the constructor; range checks and PmdTime use this value, not
        /// the live list count.
        /// </summary>
        public int PmdCount { get; private set; } = 0;

        public Size DrawSize { get; private set; }
        /// <summary>
        /// Time of the last frame, or 0 when there are no frames.
        /// </summary>
        public int PmdTime
        {
            get
            {
                if (this.PmdList != null && this.PmdCount > 0)
                {
                    return this.PmdList[this.PmdCount - 1].Time;
                }

                return 0;
            }
        }

        /// <summary>
        /// Number of leading frames already drawn by DrawPreWrite. The next DrawRange raises its
        /// start to this value and resets it to 0, so those frames are not drawn twice.
        /// </summary>
        protected int PrewriteIndex { get; private set; } = 0;

        /// <summary>
        /// Frame the cursor layer currently shows; DrawCursor erases or moves the sprite from this
        /// frame's position.
        /// </summary>
        protected internal PenMoveDataFrame LastCursorData { get; private set; } = default;
        /// <summary>
        /// End frame of the last preview; DrawMiddle skips redrawing when the new end frame equals
        /// it.
        /// </summary>
        protected internal PenMoveDataFrame LastMiddleData { get; private set; } = default;
        /// <summary>
        /// Previous frame handled by DrawSolid. Freehand segments run from it to the current frame,
        /// and a pen-up commits a pending shape with it as the end point.
        /// </summary>
        protected internal PenMoveDataFrame LastSolidData { get; private set; } = default;
        /// <summary>
        /// First writing frame of a shape still being dragged, or a default frame whose Type is
        /// None when no shape is pending. It supplies the shape's start point, color and width.
        /// </summary>
        protected internal PenMoveDataFrame StartMiddleData { get; private set; } = default;
        #endregion


        #region TBCDrawer_Construct
        /// <summary>
        /// A null list throws TBCDrawException; an empty list is accepted, and the draw methods
        /// then do nothing.
        /// </summary>
        public TBCDrawer(IList<PenMoveDataFrame> pmdlist, Size drawsize)
        {
            if (pmdlist == null)
            {
                throw new TBCDrawException("Draw data is null", 0);
            }

            this.PmdList = pmdlist;
            this.PmdCount = pmdlist.Count;
            this.DrawSize = drawsize;
            this.DataInit();

            this.cursorImage = Resources.tbccursor;
        }
        #endregion


        #region TBCDrawer_Functions
        /// <summary>
        /// Forgets every tracked frame, so the next pass starts with no previous stroke point, no
        /// pending shape and no drawn cursor. The layers themselves are cleared separately by the
        /// caller.
        /// </summary>
        private void DataInit()
        {
            this.LastSolidData = default(PenMoveDataFrame);
            this.LastCursorData = default(PenMoveDataFrame);
            this.LastMiddleData = default(PenMoveDataFrame);
            this.StartMiddleData = default(PenMoveDataFrame);
        }

        public void SetDrawSize(Size drawsize)
        {
            this.DrawSize = drawsize;
        }

        /// <summary>
        /// Draws the whole list as one batch without clearing layers or resetting tracked frames,
        /// so it continues from whatever state earlier calls left.
        /// </summary>
        public void DrawAll(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor)
        {
            if (this.PmdCount > 0)
            {
                this.Drawing(solid, middle, cursor, this.PmdList);
            }
        }

        /// <summary>
        /// Draws the untimed lead-in. findex is one less than the index of the first frame whose
        /// Time is above 0, and DrawRange excludes its end. With times [0,0,0,0,120,...], findex is
        /// 3 and frames 0 to 2 are drawn. Nothing is drawn when that first timed frame is at index
        /// 0 or 1, or when no frame has a Time above 0.
        /// </summary>
        public void DrawPreWrite(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor)
        {
            int findex = -1;
            for(int i=0; i<this.PmdList.Count; ++i)
            {
                if (this.PmdList[i].Time > 0)
                {
                    findex = (i - 1);
                    break;
                }
            }

            if (findex > 0)
            {
                this.DrawRange(solid, middle, cursor, 0, findex);
                // Set after drawing, so the following DrawRange starts no earlier than findex.
                this.PrewriteIndex = findex;
            }
        }

        /// <summary>
        /// Draws frames from start up to, but not including, end, continuing from the tracked
        /// state. For example, start 3 and end 7 draws frames 3, 4, 5 and 6. A start above end is
        /// handled as a backward seek.
        /// </summary>
        public void DrawRange(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor, int start, int end)
        {
            // Applies only to the first call after DrawPreWrite: PrewriteIndex 3 with start 0
            // gives start 3.
            if (this.PrewriteIndex > 0)
            {
                start = Math.Max(start, this.PrewriteIndex);
                this.PrewriteIndex = 0;
            }

            // Equal indexes, or either index at or past PmdCount, draw nothing and leave the
            // tracked frames as they are.
            if (start == end || start >= this.PmdCount || end >= this.PmdCount)
            { }
            else
            {
                // Backward seek: the tracked frames and all three layers are reset, and frames are
                // replayed from index 0 up to end.
                if (start > end)
                {
                    this.DataInit();
                    solid.Clear();
                    middle.Clear();
                    cursor.Clear();
                    start = 0;

                    // Seeking back to index 0 redraws only the lead-in, the same as the initial
                    // DrawPreWrite.
                    if (end == 0)
                    {
                        this.DrawPreWrite(solid, middle, cursor);
                        return;
                    }
                }

                // The slice [start, end) is materialized as a list because Drawing takes an IList
                // and reads its last element.
                var tDrawList = this.PmdList.Skip(start).Take(end - start).ToList();

                if (tDrawList.Count > 0)
                {
                    this.Drawing(solid, middle, cursor, tDrawList);
                }
            }
        }

        /// <summary>
        /// Converts a time window, in the unit of the frames' Time, to indexes and calls DrawRange.
        /// istart is the first frame with Time &gt;= start; iend is the first with Time &gt; end.
        /// With times [0,0,100,200,300], start 150 and end 250 give istart 3 and iend 4, so only
        /// frame 3 (Time 200) is drawn. With start 300 and end 100, the indexes come out reversed
        /// (4 and 3), and DrawRange treats that as a backward seek.
        /// </summary>
        public void DrawRangeMilli(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor, int start, int end)
        {
            int istart = -1, iend = -1;
            for(int i=0; i<this.PmdCount; ++i)
            {
                if (istart < 0 && this.PmdList[i].Time >= start)
                {
                    istart = i;
                }
                if (iend < 0 && this.PmdList[i].Time > end)
                {
                    iend = i;
                }

                // Stops scanning once both bounds are found.
                if (istart >= 0 && iend >= 0)
                {
                    break;
                }
            }

            // A start time past every frame selects the last index. If iend also falls back, the
            // indexes are equal and nothing is drawn.
            if (istart < 0)
            {
                istart = this.PmdCount - 1;
            }
            // An end time at or past every frame selects the last index.
            if (iend < 0)
            {
                iend = this.PmdCount - 1;
            }

            this.DrawRange(solid, middle, cursor, istart, iend);
        }

        /// <summary>
        /// drawlist must hold at least one frame, because both the cursor and the preview use its
        /// last element. The middle pass runs after the solid pass because DrawSolid may start or
        /// commit the pending shape that the preview depends on. A layer passed as null is skipped.
        /// </summary>
        protected internal void Drawing(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor, IList<PenMoveDataFrame> drawlist)
        {
            if (cursor != null)
            {
                this.DrawCursor(cursor, drawlist[drawlist.Count - 1]);
            }

            bool midUpdate = false;
            if (solid != null)
            {
                midUpdate = this.DrawSolid(solid, drawlist);
            }

            if (middle != null)
            {
                // A shape committed to the solid layer in this batch must not stay visible as a
                // preview. The middle layer is cleared before the preview pass for that reason, so
                // a shape begun in the same batch keeps its preview.
                if (midUpdate)
                {
                    middle.Clear();
                }

                // The preview is drawn only while a shape is pending, from its start frame to the
                // batch's last frame.
                if (this.StartMiddleData.Type != PenMoveDataFrame.DataType.None)
                {
                    this.DrawMiddle(middle, drawlist[drawlist.Count - 1]);
                }
            }
        }
        #endregion


        #region Function_DrawCursor
        /// <summary>
        /// Does nothing when the frame equals the one already shown. Otherwise the sprite region
        /// for the new frame decides the action: a region means draw the sprite, or move it from
        /// the old spot; no region means erase the old cursor. The frame is remembered in every one
        /// of these cases.
        /// </summary>
        protected internal void DrawCursor(DrawableBitmap cursor, PenMoveDataFrame drawdata)
        {
            if (this.LastCursorData.Equals(drawdata))
            { }
            else
            {
                Rectangle rectCur = this.GetCursorClip(drawdata);
                Rectangle rectLast = this.GetCursorClip(this.LastCursorData);

                if (!rectCur.Size.IsEmpty)        //Redraw // Draw
                {
                    // The source region is narrowed by one pixel in each direction before drawing.
                    // rectLast keeps its full size as the area being replaced.
                    rectCur.Width--;
                    rectCur.Height--;

                    if (rectLast.Size.IsEmpty)    //first Draw
                    {
                        // First appearance, so there is no old sprite to erase.
                        cursor.DrawImage(drawdata.GetPointDraw(), cursorImage, rectCur);
                    }
                    else                        //re Draw
                    {
                        // rectLast becomes the area to replace: the old sprite's size, moved to
                        // the old cursor's draw point.
                        rectLast.Location = this.LastCursorData.GetPointDraw();
                        cursor.RedrawImage(drawdata.GetPointDraw(), rectLast, cursorImage, rectCur);
                    }
                }
                else if (!rectLast.Size.IsEmpty)  //Clear
                {
                    // The same old-cursor area is erased, because the new frame has no sprite, for
                    // example an unlisted shape or cursor type.
                    rectLast.Location = this.LastCursorData.GetPointDraw();
                    cursor.ClearRect(rectLast);
                }

                this.LastCursorData = drawdata;
            }
        }

        /// <summary>
        /// Maps a frame to a region of cursorImage. For freehand, marker, line and shape tools, the
        /// column comes from the shape and cursor type and the row from the color, each cell 32 by
        /// 32; a freehand frame with the Arrow cursor, for example, uses column x 32. Eraser tools
        /// take their size from the frame's Width and Height and their position from the size
        /// table. Any shape or cursor type not listed returns Rectangle.Empty, which DrawCursor
        /// treats as no cursor.
        /// </summary>
        private Rectangle GetCursorClip(PenMoveDataFrame data)
        {
            var pcType = (PC_TYPE)data.Cursor;

            switch (data.Shape)
            {
                case PenMoveDataFrame.ShapeFreehand:
                    switch (pcType)
                    {
                        case PC_TYPE.Magic:
                            return new Rectangle(0, this.GetCursorColorPosition(data.Color), 32, 32);
                        case PC_TYPE.Arrow:
                            return new Rectangle(32, this.GetCursorColorPosition(data.Color), 32, 32);
                        case PC_TYPE.Chalk:
                            return new Rectangle(64, this.GetCursorColorPosition(data.Color), 32, 32);
                        default:
                            return Rectangle.Empty;
                    }
                case PenMoveDataFrame.ShapeFreehandMarker:
                    switch (pcType)
                    {
                        case PC_TYPE.Magic:
                        case PC_TYPE.Arrow:
                        case PC_TYPE.Chalk:
                            return new Rectangle(192, this.GetCursorColorPosition(data.Color), 32, 32);
                        default:
                            return Rectangle.Empty;
                    }

                case PenMoveDataFrame.ShapeStraight:
                case PenMoveDataFrame.ShapeHighlight:
                case PenMoveDataFrame.ShapeDotted:
                case PenMoveDataFrame.ShapeDouble:
                case PenMoveDataFrame.ShapeWavy:
                case PenMoveDataFrame.ShapeRect:
                case PenMoveDataFrame.ShapeRectFill:
                    switch (pcType)
                    {
                        case PC_TYPE.Magic:
                        case PC_TYPE.Arrow:
                        case PC_TYPE.Chalk:
                            return new Rectangle(160, this.GetCursorColorPosition(data.Color), 32, 32);
                        default:
                            return Rectangle.Empty;
                    }
                case PenMoveDataFrame.ShapeCircle:
                case PenMoveDataFrame.ShapeCircleFill:
                    switch (pcType)
                    {
                        case PC_TYPE.Magic:
                        case PC_TYPE.Arrow:
                            return new Rectangle(96, this.GetCursorColorPosition(data.Color), 32, 32);
                        case PC_TYPE.Chalk:
                            return new Rectangle(128, this.GetCursorColorPosition(data.Color), 32, 32);
                        default:
                            return Rectangle.Empty;
                    }
                case PenMoveDataFrame.ShapeExsmallErase:
                    // The region is as large as the eraser itself, found by size alone, whatever
                    // the cursor type.
                    Size exsize = new Size(data.Width, data.Height);
                    return new Rectangle(this.GetCursorSizePoint(exsize), exsize);

                case PenMoveDataFrame.ShapeErase:
                    Size esize = new Size(data.Width, data.Height);
                    Point epoint = this.GetCursorSizePoint(esize);

                    switch (pcType)
                    {
                        case PC_TYPE.Magic:
                        case PC_TYPE.Arrow:
                            return new Rectangle(epoint, esize);
                        case PC_TYPE.Chalk:
                            // The Chalk eraser uses the cell one eraser width to the right of the
                            // looked-up position; a 16 by 16 size at x 40 becomes x 56.
                            epoint.X += (esize.Width);
                            return new Rectangle(epoint, esize);
                        default:
                            return Rectangle.Empty;
                    }
                case PenMoveDataFrame.ShapeRectErase:
                    // A fixed region that does not depend on color, size or cursor type.
                    return new Rectangle(92, 294, 32, 28);
            }

            return Rectangle.Empty;
        }

        /// <summary>
        /// Returns the color's row in the cursor image. Alpha is forced to 255 first, so a
        /// translucent color maps to the row of its opaque form: 0x80FF0000 is looked up as
        /// 0xFFFF0000. Colors missing from the table use the CP_RAINBOW row.
        /// </summary>
        private int GetCursorColorPosition(int argb)
        {
            var col = Color.FromArgb(argb);

            if (col.A != 255)
            {
                argb = Color.FromArgb(255, col).ToArgb();
            }

            if (!DrawerData.ColorPositionTable.ContainsKey(argb))
            {
                return DrawerData.CP_RAINBOW;
            }

            return DrawerData.ColorPositionTable[argb];
        }

        /// <summary>
        /// Returns the position of the eraser cell for the given size; sizes missing from the table
        /// fall back to (160, 282).
        /// </summary>
        private Point GetCursorSizePoint(Size esize)
        {
            if (!DrawerData.SizePointTable.ContainsKey(esize))
            {
                return new Point(160, 282);
            }

            return DrawerData.SizePointTable[esize];
        }
        #endregion


        #region Function_DrawSolid
        /// <summary>
        /// Walks the batch in order, updating the solid layer and the pending shape. Writing frames
        /// draw freehand and marker segments from the previous frame, erase at their own spot,
        /// clear the layer, or mark a shape's start. A non-writing frame while a shape is pending
        /// commits that shape from its start frame to the last writing frame. Returns true when a
        /// shape was committed, so Drawing can clear the preview.
        /// </summary>
        protected internal bool DrawSolid(DrawableBitmap solid, IList<PenMoveDataFrame> drawlist)
        {
            bool midUpdate = false;

            foreach(var data in drawlist)
            {
                if (data.State == PenMoveDataFrame.StateWrite)
                {
                    switch (data.Shape)
                    {
                        case PenMoveDataFrame.ShapeFreehand:
                            // A segment needs two consecutive writing frames. The first frame of a
                            // stroke only becomes the anchor through LastSolidData, and a repeated
                            // identical frame draws nothing.
                            if (!data.Equals(this.LastSolidData) && this.LastSolidData.State == PenMoveDataFrame.StateWrite)
                            {
                                this.DrawFree(solid, this.LastSolidData, data);
                            }
                            break;

                        case PenMoveDataFrame.ShapeFreehandMarker:
                            if (!data.Equals(this.LastSolidData) && this.LastSolidData.State == PenMoveDataFrame.StateWrite)
                            {
                                this.DrawFreeMarker(solid, this.LastSolidData, data);
                            }
                            break;

                        case PenMoveDataFrame.ShapeStraight:
                        case PenMoveDataFrame.ShapeHighlight:
                        case PenMoveDataFrame.ShapeDotted:
                        case PenMoveDataFrame.ShapeDouble:
                        case PenMoveDataFrame.ShapeWavy:
                        case PenMoveDataFrame.ShapeRect:
                        case PenMoveDataFrame.ShapeCircle:
                        case PenMoveDataFrame.ShapeRectFill:
                        case PenMoveDataFrame.ShapeCircleFill:
                        case PenMoveDataFrame.ShapeRectErase:
                            // Only the first writing frame of a shape is kept. Later writing
                            // frames only move LastSolidData, which becomes the end point.
                            if (this.StartMiddleData.Type == PenMoveDataFrame.DataType.None)
                            {
                                this.StartMiddleData = data;
                            }
                            break;

                        case PenMoveDataFrame.ShapeErase: 
                        case PenMoveDataFrame.ShapeExsmallErase:
                            // Each distinct eraser frame clears its own rectangle; unlike
                            // freehand, the previous frame's State is not checked.
                            if (!data.Equals(this.LastSolidData))
                            {
                                this.DrawErase(solid, data);
                            }
                            break;

                        // Clears the whole solid layer; the pending shape and the cursor are not
                        // touched.
                        case PenMoveDataFrame.ShapeAllClear:
                            solid.Clear();
                            break;
                    }
                }
                else
                {
                    // Pen-up, meaning any State other than StateWrite. LastSolidData still holds
                    // the last writing frame here, because it is updated only at the end of the
                    // loop body. The shape kind comes from the start frame. For example, a start
                    // frame at (10,10), a drag to (60,40) and then a pen-up frame commit a
                    // rectangle from (10,10) to (60,40).
                    if (this.StartMiddleData.Type != PenMoveDataFrame.DataType.None)
                    {
                        switch (this.StartMiddleData.Shape)
                        {
                            case PenMoveDataFrame.ShapeStraight:
                                this.DrawStraight(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeHighlight:
                                this.DrawHighlight(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeDotted:
                                this.DrawDotted(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeDouble:
                                this.DrawDouble(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeWavy:
                                this.DrawWavy(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeRect:
                                this.DrawRect(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeCircle:
                                this.DrawCircle(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeRectFill:
                                this.DrawRectFill(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeCircleFill:
                                this.DrawCircleFill(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                            case PenMoveDataFrame.ShapeRectErase:
                                this.DrawRectErase(solid, this.StartMiddleData, this.LastSolidData);
                                break;
                        }

                        // Reset so the preview stops and the next writing shape frame begins a new
                        // shape.
                        this.StartMiddleData = default;
                        midUpdate = true;
                    }
                }

                // Must stay last in the loop body: the pen-up branch above needs the previous
                // frame as the shape's end point.
                this.LastSolidData = data;
            }

            return midUpdate;
        }
        #endregion


        #region Function_DrawMiddle
        /// <summary>
        /// Redraws the preview from scratch: the middle layer is cleared, then the shape is drawn
        /// from StartMiddleData to drawdata, chosen by drawdata's shape rather than the start
        /// frame's. Does nothing when drawdata equals the last previewed frame.
        /// </summary>
        protected internal void DrawMiddle(DrawableBitmap middle, PenMoveDataFrame drawdata)
        {
            if (!this.LastMiddleData.Equals(drawdata))
            {
                middle.Clear();
                switch (drawdata.Shape)
                {
                    case PenMoveDataFrame.ShapeStraight:
                        this.DrawStraight(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeHighlight:
                        this.DrawHighlight(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeDotted:
                        this.DrawDotted(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeDouble:
                        this.DrawDouble(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeWavy:
                        this.DrawWavy(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeRect:
                        this.DrawRect(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeCircle:
                        this.DrawCircle(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeRectFill:
                        this.DrawRectFill(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeCircleFill:
                        this.DrawCircleFill(middle, this.StartMiddleData, drawdata);
                        break;
                    case PenMoveDataFrame.ShapeRectErase:
                        // A rectangle erase is previewed as a rectangle outline; the actual
                        // clearing happens on the solid layer at pen-up.
                        this.DrawRect(middle, this.StartMiddleData, drawdata);
                        break;
                }

                this.LastMiddleData = drawdata;
            }
        }
        #endregion


        #region Function_Draw
        /// <summary>
        /// Draws the segment between two frames with the start frame's color and its Height as the
        /// pen width. Heights above 4 are also written to the console and are still drawn.
        /// </summary>
        private void DrawFree(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            if (startdraw.Height > 4)
            {
                Console.WriteLine("Over: {0}", startdraw.Height);
            }
            dbmp.DrawFree(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                         Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        /// <summary>
        /// Draws a curve through every frame's draw point, colored and sized by the last frame; the
        /// list must not be empty.
        /// </summary>
        private void DrawFreeCurve(DrawableBitmap dbmp, IList<PenMoveDataFrame> drawlist)
        {
            List<PointF> pointList = new List<PointF>();

            foreach(var data in drawlist)
            {
                pointList.Add(data.GetPointDraw());
            }

            dbmp.DrawFreeCurve(pointList.ToArray(),
                                    Color.FromArgb(drawlist[drawlist.Count - 1].Color), drawlist[drawlist.Count - 1].Height);
        }

        private void DrawFreeMarker(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawFreeMarker(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        /// <summary>
        /// This helper and the two-point shape helpers below take color and width (Height) from the
        /// start frame only; the end frame supplies just its position.
        /// </summary>
        private void DrawStraight(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawStraight(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawHighlight(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawHighlight(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawDotted(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawDotted(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawWavy(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawWavy(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawDouble(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawDouble(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }
        private void DrawRect(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawRectangle(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawCircle(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawCircle(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawRectFill(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawFillRectangle(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawCircleFill(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawFillCircle(startdraw.GetPointDraw(), enddraw.GetPointDraw(),
                                                Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        /// <summary>
        /// Clears the rectangle at the frame's draw point, using the frame's draw size.
        /// </summary>
        private void DrawErase(DrawableBitmap dbmp, PenMoveDataFrame drawdata)
        {
            var rect = new Rectangle(drawdata.GetPointDraw(), drawdata.GetSizeDraw());
            dbmp.ClearRectWritePixels(rect);
        }

        /// <summary>
        /// Orders the two corners so any drag direction gives a positive size: start (50,10) and
        /// end (20,40) give x 20, y 10, width 30, height 30. The frames' X and Y values are used
        /// directly.
        /// </summary>
        private void DrawRectErase(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            int sx = Math.Min(startdraw.X, enddraw.X);
            int sy = Math.Min(startdraw.Y, enddraw.Y);

            int dx = Math.Abs(startdraw.X - enddraw.X);
            int dy = Math.Abs(startdraw.Y - enddraw.Y);

            dbmp.ClearRectWritePixels(new Rectangle(sx, sy, dx, dy));
        }
        #endregion
    }
    #endregion
}
