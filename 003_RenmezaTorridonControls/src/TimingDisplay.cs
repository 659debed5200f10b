/*
 * Draws a scrollable, zoomable timing diagram for a list of TimingSource objects, one horizontal
 * band per source, and lets the user drag a source's first edge or bounce end to change its
 * timings. All times are nanoseconds held in longs: mXStart..mXStop is the visible window and
 * mCurrXmax is the full extent, which OnPaint derives from the sources before each draw.
 * OnZoomChange sizes the window from the ZoomH position, and SetScrollBars maps it onto ScrollH in
 * microsecond units; scrolling and the time box move it through MoveViewTime. Painting goes into
 * an off-screen bitmap through PaintControl, which draws the grid, traces, footer labels and names
 * in that order under a flipped, band-scaled transform. The mouse handlers use DPtoLP and
 * MouseNearDragPoint to find drag targets and write new times into the sources while dragging. On
 * release they raise DragComplete and then SettingsUpdated.
 */
namespace Renmeza.Torridon.Controls {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;


    /// <summary>
    /// UserControl with three child controls along the bottom edge (time box, scroll bar, zoom
    /// bar); the diagram fills the area above them.
    /// </summary>
    public class TimingDisplay : UserControl {

        private const int WM_PAINT = 0x000F;
        private const int WM_ERASEBKGND = 0x0014;

        private const int Y_SCALE = 100;
        private const int BLOCK_HEIGHT = 90;
        private const int BLOCK_BOTTOM = 10;
        private const int FOOTER_HEIGHT = 17;
        private const long XMAX = 30000000000L;

        public delegate void DragSetupStarted();

        public delegate void DragSetupComplete();

        public delegate void SettingUpdated_Handler();


        /// <summary>
        /// Raised through OnDragStarted when the left button goes down while the pointer is over a
        /// drag point.
        /// </summary>
        public event DragSetupStarted DragStarted;

        /// <summary>
        /// Raised through OnDragComplete on the left-button release that ends a drag.
        /// </summary>
        public event DragSetupComplete DragComplete;

        /// <summary>
        /// Raised after DragComplete each time a drag ends, by which point the dragged source
        /// already holds its new time.
        /// </summary>
        public event SettingUpdated_Handler SettingsUpdated;

        /// <summary>
        /// Sources drawn top to bottom, with index 0 in the topmost 100-unit band. While this is
        /// null, painting draws only the frame and background image, and mouse moves are ignored.
        /// </summary>
        private List<TimingSource> mSources;

        /// <summary>
        /// Graphics for mPaintBuffer, created and disposed within each OnPaint; the drawing helpers
        /// may only run while it is live.
        /// </summary>
        private Graphics mGdi;

        private Brush mBackBrush;

        /// <summary>
        /// Off-screen bitmap sized to the client area. OnPaint creates it lazily and OnSizeChanged
        /// discards it, so the next paint recreates it at the new size.
        /// </summary>
        private Bitmap mPaintBuffer;

        /// <summary>
        /// Right edge of the visible window in nanoseconds; the width mXStop - mXStart is set by
        /// OnZoomChange and kept by MoveViewTime.
        /// </summary>
        private long mXStop;

        /// <summary>
        /// Left edge of the visible window in nanoseconds; it is also the value shown in the time
        /// box.
        /// </summary>
        private long mXStart;

        /// <summary>
        /// Logical height of all bands (100 per source), set during painting and used as the length
        /// of the vertical grid lines.
        /// </summary>
        private int mYStop;

        /// <summary>
        /// Full time extent in nanoseconds. The scroll bar covers it and zoom position 0 shows all
        /// of it; it starts at 75 ms and OnPaint recomputes it.
        /// </summary>
        private long mCurrXmax = 75000000;

        private Image mBackImage;

        /// <summary>
        /// Vertical scale from the last PaintControl, in pixels per band unit.
        /// </summary>
        private float mYScale;

        /// <summary>
        /// Vertical offset in band units applied by the last PaintControl to lift the bands above
        /// the footer and scroll bar.
        /// </summary>
        private float mYTrans;

        /// <summary>
        /// Pixel distance within which the pointer counts as over a drag point; MouseNearDragPoint
        /// converts it to nanoseconds at the current zoom.
        /// </summary>
        private const int DRAG_TOLERANCE = 5;

        /// <summary>
        /// Whether a drag is in progress.
        /// </summary>
        private enum MouseAction {
            None,
            MoveItem
        }

        /// <summary>
        /// Which timing a drag changes: InitialDelay moves the first edge, and BounceLength moves
        /// the end of the bounce that follows it.
        /// </summary>
        private enum DragPointType {
            None,
            InitialDelay,
            BounceLength
        }

        /// <summary>
        /// MoveItem from a left press on a drag point until the left release.
        /// </summary>
        private MouseAction mAction;

        /// <summary>
        /// Set to MoveItem by OnMouseMove while the pointer is over a drag point; OnMouseDown reads
        /// it to decide whether to start a drag.
        /// </summary>
        private MouseAction mAtActionPoint;

        /// <summary>
        /// Target found by the last hover. It is not updated while dragging, so the same source and
        /// edge keep following the pointer.
        /// </summary>
        private DragDetails mDragPoint;


        /// <summary>
        /// Drag target: Source is an index into mSources, and Type selects the timing to change.
        /// </summary>
        private class DragDetails {
            public int Source;
            public DragPointType Type;
        }


        /// <summary>
        /// Units stored by the BaseDelayUnit, BaseBounceLenUnit and BaseBouncePerUnit setters; the
        /// constructor sets their defaults.
        /// </summary>
        Helpers.TimeUnit mBaseDelayUnit;

        Helpers.TimeUnit mBaseBounceLenUnit;

        Helpers.TimeUnit mBaseBouncePerUnit;


        /// <summary>
        /// Starts with a 0–75 ms window that spans the full extent, no sources, and no mouse
        /// action.
        /// </summary>
        public TimingDisplay() {
            this.InitializeComponent();
            this.mSources = null;
            this.mGdi = null;
            this.mPaintBuffer = null;
            this.mBackBrush = new SolidBrush(Color.White);
            this.mXStop = 75000000;
            this.mCurrXmax = 75000000;
            this.mXStart = 0;
            this.mYStop = 0;
            this.mCurrXmax = 75000000;
            this.mAction = MouseAction.None;
            this.mAtActionPoint = MouseAction.None;
            this.DragStarted = null;
            this.DragComplete = null;
            mBaseDelayUnit = Renmeza.Torridon.Helpers.TimeUnit.uS;
            mBaseBounceLenUnit = Renmeza.Torridon.Helpers.TimeUnit.uS;
            mBaseBouncePerUnit = Renmeza.Torridon.Helpers.TimeUnit.nS;

            // InitializeComponent leaves ZoomH at 1, so this assignment raises ZoomH_ValueChanged;
            // the explicit OnZoomChange after it sizes the scroll bar for the full window.
            this.ZoomH.Value = 0;

            this.OnZoomChange();
        }


        /// <summary>
        /// Raises SettingsUpdated when a handler is attached; it is called from OnDragComplete.
        /// </summary>
        private void Notify_SourceSettingsUpdated() {
            if (this.SettingsUpdated != null) {
                this.SettingsUpdated();
            }
        }


        /// <summary>
        /// Maps the window onto ScrollH in microseconds. Value is mXStart/1000, and the scrollable
        /// range is the extent minus the window. SmallChange is a fiftieth of the window and
        /// LargeChange a fifth, each raised to at least one and five pixels' worth. A pixel counts
        /// as at least 1 ms for windows of 5 ms or more and at least 1 µs otherwise. When the
        /// window covers the whole extent nothing can scroll, so both steps become 0.
        /// </summary>
        private void SetScrollBars() {
            // Example: a 100 ms extent with a 50 ms window gives ScrollMax 50,000,000 ns, so
            // Maximum starts at 50,000 µs.
            long ScrollMax = mCurrXmax - (mXStop - mXStart);

            ScrollH.Minimum = 0;
            ScrollH.Maximum = (int)(ScrollMax / 1000);
            ScrollH.Value = (int)(mXStart / 1000);
            long PixelVal;

            // Nanoseconds per pixel. A 50 ms window on a 976 px control gives 51,229, which is
            // raised to the 1,000,000 floor.
            if ((mXStop - mXStart) >= 5000000) {
                PixelVal = ((mXStop - mXStart) / this.Width);

                if (PixelVal < 1000 * 1000) {
                    PixelVal = 1000 * 1000;
                }
            }
            else {
                PixelVal = ((mXStop - mXStart) / this.Width);

                if (PixelVal < 1000) {
                    PixelVal = 1000;
                }
            }

            // For the 50 ms window this is 50,000,000/50/1000 = 1000 µs. Since 1000*1000 is not
            // below PixelVal, it stays.
            ScrollH.SmallChange = (int)((mXStop - mXStart) / 50.0f / 1000.0f);

            if ((ScrollH.SmallChange * 1000) < PixelVal) {
                int newVal = (int)(PixelVal / 1000);
                if (newVal < 1) {
                    newVal = 1;
                }
                ScrollH.SmallChange = newVal;
            }

            // For the 50 ms window this is 10,000 µs, above five pixels' worth, so it stays. A
            // LargeChange of exactly 1 is also replaced by five SmallChanges.
            ScrollH.LargeChange = (int)((mXStop - mXStart) / 5.0f / 1000.0f);

            if ((ScrollH.LargeChange * 1000) < (PixelVal * 5) || (ScrollH.LargeChange == 1)) {
                int newVal = ScrollH.SmallChange * 5;
                ScrollH.LargeChange = newVal;
            }

            if (ScrollMax == 0) {
                ScrollH.LargeChange = 0;
                ScrollH.SmallChange = 0;
            }

            // A WinForms scroll bar can only be dragged to Maximum - LargeChange + 1, so adding
            // LargeChange lets Value reach ScrollMax; in the example Maximum ends at 60,000.
            ScrollH.Maximum = ScrollH.Maximum + ScrollH.LargeChange;



        }


        /// <summary>
        /// Draws one frame into mPaintBuffer through mGdi, so OnPaint must have created both first.
        /// It draws the background, frame, baselines, grid, traces, footer labels and names,
        /// changing the transform between these steps. Any exception is rethrown as a plain
        /// Exception that carries only the inner message.
        /// </summary>
        private void PaintControl() {
            float YScale;
            int YMax = 0;

            try {
                mGdi.SmoothingMode = SmoothingMode.AntiAlias;

                mGdi.FillRectangle(mBackBrush, 0, 0, mPaintBuffer.Width, mPaintBuffer.Height);

                if (mBackImage != null) {
                    //Draw Background
                    int ITop;
                    int ILeft;
                    int IWidth = 240;
                    int IHeight = 100;

                    // Centers a fixed 240x100 box for the background image, raised 20 px above the
                    // middle.
                    ILeft = mPaintBuffer.Width / 2 - IWidth / 2;
                    ITop = mPaintBuffer.Height / 2 - IHeight / 2 - 20;

                    mGdi.DrawImage(mBackImage, ILeft, ITop, IWidth, IHeight);
                }
                // One-pixel frame along all four edges of the buffer.
                mGdi.DrawLine(Pens.Black, 0, 0, mPaintBuffer.Width - 1, 0);
                mGdi.DrawLine(Pens.Black, 0, 0, 0, mPaintBuffer.Height - 1);
                mGdi.DrawLine(Pens.Black, 0, mPaintBuffer.Height - 1, mPaintBuffer.Width - 1, mPaintBuffer.Height - 1);
                mGdi.DrawLine(Pens.Black, mPaintBuffer.Width - 1, 0, mPaintBuffer.Width - 1, mPaintBuffer.Height - 1);

                // Together with the next translate, this flips y and moves the origin to the
                // bottom-left, one pixel in from the frame. A point (x, y) lands at device (x+1,
                // H-1-y), so y counts upward from the bottom row.
                mGdi.ScaleTransform(1, -1);

                mGdi.TranslateTransform(1, 1 - mPaintBuffer.Height);

                // The traces, grid and labels are drawn only outside design mode and only when at
                // least one source is set.
                if (!this.DesignMode) {
                    if (mSources != null) {
                        if (mSources.Count > 0) {
                            //100 per source
                            YMax = 100 * mSources.Count;
                            // Each source gets 100 logical units, with its low level at 10 and its
                            // high level at 90.
                            mYStop = YMax;

                            // Fits all bands into the height left after the frame's 2 px, the
                            // scroll bar and the footer strip. Example: 190 px high with a 17 px
                            // scroll bar and one source gives (190-2-17-17)/100 = 1.54 px per
                            // unit.
                            YScale = (float)(mPaintBuffer.Height - 2 - (int)ScrollH.Height - FOOTER_HEIGHT) / (float)YMax;

                            mYScale = YScale;
                            mGdi.ScaleTransform(1, YScale);

                            // Lifts the bands above the scroll bar and footer. The pixel offset is
                            // divided by YScale because it is applied after the scale.
                            mGdi.TranslateTransform(0, (FOOTER_HEIGHT + (int)ScrollH.Height) / YScale);
                            mYTrans = (FOOTER_HEIGHT + (int)ScrollH.Height) / YScale;

                            // Baselines and the grid are drawn from band 0. DrawXGrid also
                            // collects the footer labels, which are drawn later in device
                            // coordinates.
                            DrawBaseLines();

                            List<TextItem> TextList = DrawXGrid(mPaintBuffer.Width);

                            // Moves to the topmost band, so source 0 is drawn at the top and each
                            // following source one band lower.
                            mGdi.TranslateTransform(0, 100 * (mSources.Count - 1));


                            for (int i = 0; i < mSources.Count; i++) {
                                DrawSourceLineSegment(mSources[i], mSources[i].SourceColor, mXStart, mXStop, mPaintBuffer.Width);
                                mGdi.TranslateTransform(0, -100);
                            }

                            mGdi.TranslateTransform(0, 100);

                            // Text is drawn without the flip so it is not mirrored; label and name
                            // positions are already in client pixels.
                            mGdi.ResetTransform();

                            DrawFooterText(TextList);
                            DrawSourceNames();
                        }
                    }
                }
            }
            catch (Exception e) {
                throw new Exception("Crashed while drawing source graph: " + e.Message);
            }
        }


        /// <summary>
        /// Writes each source's name at the left edge, vertically centered on its band, in the
        /// source's color at half opacity. Names are drawn for at most the first six sources. Each
        /// band center (0, 50 + 100*index) goes through LPtoDP, which reads Y from the top,
        /// matching the top-down order of the traces.
        /// </summary>
        private void DrawSourceNames() {
            Font TextFont = new Font("ariel", 13, FontStyle.Bold);
            Brush TextBrush;
            SizeF TextSize;
            PointF Position;
            Point Point;

            if (mSources.Count > 0) {
                TextBrush = new SolidBrush(Color.FromArgb(128, mSources[0].SourceColor));
                Point = new Point(0, 50);
                Point = LPtoDP(Point);
                TextSize = mGdi.MeasureString(mSources[0].Name, TextFont);
                Position = new Point(10, (int)(Point.Y - TextSize.Height / 2));
                mGdi.DrawString(mSources[0].Name, TextFont, TextBrush, Position);
            }
            if (mSources.Count > 1) {
                TextBrush = new SolidBrush(Color.FromArgb(128, mSources[1].SourceColor));
                Point = new Point(0, 150);
                Point = LPtoDP(Point);
                TextSize = mGdi.MeasureString(mSources[1].Name, TextFont);
                Position = new Point(10, (int)(Point.Y - TextSize.Height / 2));
                mGdi.DrawString(mSources[1].Name, TextFont, TextBrush, Position);
            }
            if (mSources.Count > 2) {
                TextBrush = new SolidBrush(Color.FromArgb(128, mSources[2].SourceColor));
                Point = new Point(0, 250);
                Point = LPtoDP(Point);
                TextSize = mGdi.MeasureString(mSources[2].Name, TextFont);
                Position = new Point(10, (int)(Point.Y - TextSize.Height / 2));
                mGdi.DrawString(mSources[2].Name, TextFont, TextBrush, Position);
            }
            if (mSources.Count > 3) {
                TextBrush = new SolidBrush(Color.FromArgb(128, mSources[3].SourceColor));
                Point = new Point(0, 350);
                Point = LPtoDP(Point);
                TextSize = mGdi.MeasureString(mSources[3].Name, TextFont);
                Position = new Point(10, (int)(Point.Y - TextSize.Height / 2));
                mGdi.DrawString(mSources[3].Name, TextFont, TextBrush, Position);
            }
            if (mSources.Count > 4) {
                TextBrush = new SolidBrush(Color.FromArgb(128, mSources[4].SourceColor));
                Point = new Point(0, 450);
                Point = LPtoDP(Point);
                TextSize = mGdi.MeasureString(mSources[4].Name, TextFont);
                Position = new Point(10, (int)(Point.Y - TextSize.Height / 2));
                mGdi.DrawString(mSources[4].Name, TextFont, TextBrush, Position);
            }
            if (mSources.Count > 5) {
                TextBrush = new SolidBrush(Color.FromArgb(128, mSources[5].SourceColor));
                Point = new Point(0, 550);
                Point = LPtoDP(Point);
                TextSize = mGdi.MeasureString(mSources[5].Name, TextFont);
                Position = new Point(10, (int)(Point.Y - TextSize.Height / 2));
                mGdi.DrawString(mSources[5].Name, TextFont, TextBrush, Position);
            }
        }



        /// <summary>
        /// Draws each label centered horizontally on its X with its top edge at its Y, in
        /// half-transparent black. It needs mGdi with no transform.
        /// </summary>
        private void DrawFooterText(List<TextItem> TextList) {
            Font TextFont = new Font("ariel", 9, FontStyle.Regular);
            Brush TextBrush = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
            SizeF TextSize;


            foreach (TextItem Item in TextList) {
                TextSize = mGdi.MeasureString(Item.Text, TextFont);
                mGdi.DrawString(Item.Text, TextFont, TextBrush, new Point((int)(Item.X - TextSize.Width / 2), Item.Y));
            }
        }


        /// <summary>
        /// Draws about five vertical grid lines across the visible window under the current
        /// transform, with x in pixels and y running from 0 to mYStop in band units. It returns one
        /// footer label per line, positioned in client pixels.
        /// </summary>
        private List<TextItem> DrawXGrid(int CanvasWidth) {
            int XCount = 5;
            long XStep;
            float Step;
            long i;
            int XPos;
            List<TextItem> TextLst = new List<TextItem>();
            Pen Pen;

            Pen = new Pen(Color.FromArgb(128, 0, 0, 0));

            XCount = 5;

            XStep = mXStop - mXStart;

            // Nanoseconds per pixel, used to place each line.
            Step = (float)((double)(mXStop - mXStart) / (double)CanvasWidth);

            // Raw spacing for five intervals, which the ladder below replaces with a fixed value.
            // Example: a 100 ms window gives 20,000,000, which falls in (18,000,000, 30,000,000]
            // and becomes 20,000,000.
            XStep = (long)((float)XStep / (float)XCount);

            if (XStep <= 1000) {
                XStep = 1000;
            }
            else if ((XStep > 1000) && (XStep <= 2000)) {
                XStep = 2000;
            }
            else if ((XStep > 2000) && (XStep <= 4000)) {
                XStep = 4000;
            }
            else if ((XStep > 4000) && (XStep <= 10000)) {
                XStep = 10000;
            }
            else if ((XStep > 10000) && (XStep <= 20000)) {
                XStep = 20000;
            }
            else if ((XStep > 20000) && (XStep <= 50000)) {
                XStep = 50000;
            }
            else if ((XStep > 50000) && (XStep <= 100000)) {
                XStep = 100000;
            }
            else if ((XStep > 100000) && (XStep <= 500000)) {
                XStep = 250000;
            }
            else if ((XStep > 500000) && (XStep <= 2500000)) {
                XStep = 1000000;
            }
            else if ((XStep > 2500000) && (XStep <= 8000000)) {
                XStep = 5000000;
            }
            else if ((XStep > 8000000) && (XStep <= 18000000)) {
                XStep = 15000000;
            }
            else if ((XStep > 18000000) && (XStep <= 30000000)) {
                XStep = 20000000;
            }
            else if ((XStep > 30000000) && (XStep <= 50000000)) {
                XStep = 50000000;
            }
            else if ((XStep > 50000000) && (XStep <= 100000000)) {
                XStep = 100000000;
            }
            else if ((XStep > 100000000) && (XStep <= 200000000)) {
                XStep = 150000000;
            }
            else if ((XStep > 200000000) && (XStep <= 400000000)) {
                XStep = 250000000;
            }
            else if ((XStep > 400000000) && (XStep <= 800000000)) {
                XStep = 500000000;
            }
            else if ((XStep > 800000000) && (XStep <= 1600000000)) {
                XStep = 1000000000;
            }
            else {
                XStep = 2500000000;
            }

            // Chooses the label divisor and unit from the step. After the ladder the step is at
            // least 1000 ns; for example, a 20,000,000 ns step gives Div 1,000,000 and unit "mS".
            float Div;
            string Unit;

            if (XStep < 500) {
                Div = 1;
                Unit = "nS";
            }
            else if ((XStep >= 500) && (XStep < 1000)) {
                Div = 1000;
                Unit = "uS";

                if (mXStart >= 100000) {
                    Div = 1000 * 1000;
                    Unit = "mS";
                }
            }
            else if ((XStep >= 1000) && (XStep < 5000000000)) {
                Div = 1000 * 1000;
                Unit = "mS";
            }
            else {
                Div = 1000 * 1000 * 1000;
                Unit = "S";
            }


            double MStep;

            // First candidate line: the multiple of XStep at or below mXStart, or XStep itself
            // when that multiple is 0. Example: start 0 and step 20,000,000 give 20,000,000.
            MStep = (int)((float)mXStart / (float)XStep);

            if (MStep == 0) {
                MStep = 1;
            }

            MStep = MStep * XStep;

            i = (int)(MStep + 0.5);

            // A line within 10% of a step from the window's left edge is skipped, so it does not
            // sit on the frame.
            if (Math.Abs(i - mXStart) < 0.1F * XStep) {
                i = i + XStep;
            }

            // Stops before mXStop and also drops a line within 10% of a step from the right edge.
            // Example: 0–100 ms at 20 ms steps puts lines at 20, 40, 60 and 80 ms.
            while ((i < mXStop) && (Math.Abs(i - mXStop) > 0.1F * XStep)) {
                XPos = (int)((i - mXStart) / Step);
                mGdi.DrawLine(Pen, XPos, 0, XPos, mYStop);

                float T;
                string S;

                // Label value in the chosen unit, for example 40,000,000 / 1,000,000 → "40mS".
                T = i / Div;

                S = T.ToString();

                S = S + Unit;

                TextItem TextItem = new TextItem();
                // Label X is the line's position in client pixels, computed from the
                // ClientRectangle width. The two parts together equal (i - mXStart) scaled to that
                // width.
                TextItem.X = (int)((float)i / (float)(mXStop - mXStart) * this.ClientRectangle.Width);
                TextItem.X = TextItem.X - (int)((float)mXStart / (float)(mXStop - mXStart) * this.ClientRectangle.Width);
                // Labels sit on the footer strip directly above the scroll bar.
                TextItem.Y = this.ClientRectangle.Height - FOOTER_HEIGHT - ScrollH.Height;
                TextItem.Text = S;

                TextLst.Add(TextItem);
                i = i + XStep;
            }

            return TextLst;
        }


        /// <summary>
        /// Draws one source's trace for StartTime..EndTime across CanvasWidth pixels in the current
        /// band, low at y 10 and high at y 90, mapping each time to x = (t - StartTime)/Step. An
        /// enabled trace starts low and ends high; a disabled source stays low throughout. If the
        /// whole transition falls before the window, the line is high across it; if the transition
        /// starts after the window, the line is low across it.
        /// </summary>
        private void DrawSourceLineSegment(TimingSource Source, Color LineColor, long StartTime, long EndTime, int CanvasWidth) {
            Pen LnPen;
            long TransStart;
            long TransStop;
            long TimeA = 0;
            long TimeB = 0;
            int X1, X2;
            float Step;
            bool Exit = false;

            Step = (float)((double)(EndTime - StartTime) / (double)CanvasWidth);

            LnPen = new Pen(LineColor, 1);

            if (Source.Enabled) {
                if (Source.PinBounceMode == TimingSource.BouncePatternType.None) //No bounce, one fixed switch
              {
                    // No bounce: a single edge at the initial delay. Example: a 100 ms window on
                    // 976 px with a 25 ms delay gives X1 = 25,000,000 / 102,459 ≈ 244.
                    TransStart = Source.InitialDelay.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);

                    if ((TransStart) < StartTime) {
                        mGdi.DrawLine(LnPen, 0, 90, CanvasWidth, 90);

                        return;
                    }

                    if ((TransStart) > EndTime) {
                        mGdi.DrawLine(LnPen, 0, 10, CanvasWidth, 10);

                        return;
                    }

                    TimeA = TransStart - StartTime;

                    X1 = (int)(TimeA / Step);
                    mGdi.DrawLine(LnPen, 0, 10, X1, 10);
                    mGdi.DrawLine(LnPen, X1, 10, X1, 90);
                    mGdi.DrawLine(LnPen, X1, 90, CanvasWidth, 90);

                    return;
                }
                else if (Source.PinBounceMode == TimingSource.BouncePatternType.Simple) {
                    //Simple bounce pattern

                    TransStart = Source.InitialDelay.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);
                    // Simple bounce: it runs from the initial delay for BounceLength, and the same
                    // before-window and after-window checks use the bounce end and the delay.
                    TransStop = Source.BounceLength.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);

                    if ((TransStart + TransStop) < StartTime) {
                        mGdi.DrawLine(LnPen, 0, 90, CanvasWidth, 90);

                        return;
                    }

                    if ((TransStart) > EndTime) {
                        mGdi.DrawLine(LnPen, 0, 10, CanvasWidth, 10);

                        return;
                    }

                    TimeA = TransStart;

                    X1 = (int)((TimeA - StartTime) / Step);

                    long LowTime;
                    long HighTime;
                    long StopTime;
                    // Each bounce period is split by BounceDutyCycle percent: the first part is
                    // drawn at the 90 level and the rest at 10. Example: a 1000 ns period at 30%
                    // gives 300 ns, then 700 ns.
                    LowTime = Source.BouncePeriod.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS) * Source.BounceDutyCycle / 100;
                    HighTime = Source.BouncePeriod.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS) - LowTime;

                    StopTime = TransStart + Source.BounceLength.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);
                    mGdi.DrawLine(LnPen, 0, 10, X1, 10);
                    Exit = false;



                    // Alternates levels from the delay until StopTime or the window end. Reaching
                    // EndTime sets TimeB to EndTime + 1 so the last segment runs to the right
                    // edge; a zero period ends the loop after its first pass.
                    while (!Exit) {
                        X1 = (int)((TimeA - StartTime) / Step);
                        mGdi.DrawLine(LnPen, X1, 10, X1, 90);

                        TimeB = TimeA + LowTime;

                        if ((TimeB >= StopTime) || (LowTime + HighTime == 0)) {
                            TimeB = StopTime;
                            Exit = true;
                        }

                        if (TimeB >= EndTime) {
                            TimeB = EndTime + 1;
                            Exit = true;
                        }

                        X1 = (int)((TimeA - StartTime) / Step);
                        X2 = (int)((TimeB - StartTime) / Step);
                        mGdi.DrawLine(LnPen, X1, 90, X2, 90);


                        if (!Exit) {
                            X1 = (int)((TimeB - StartTime) / Step);
                            mGdi.DrawLine(LnPen, X1, 10, X1, 90);

                            TimeA = TimeB;

                            TimeB += HighTime;

                            // When the part at the 10 level would pass the bounce end, it is cut
                            // at StopTime and a final rising edge is drawn. The loop is then left
                            // so the closing high line starts there.
                            if (TimeB > StopTime) {
                                TimeB = StopTime;
                                Exit = true;
                                X1 = (int)((TimeA - StartTime) / Step);
                                X2 = (int)((TimeB - StartTime) / Step);

                                mGdi.DrawLine(LnPen, X1, 10, X2, 10);

                                TimeA = TimeB;

                                X1 = (int)((TimeA - StartTime) / Step);
                                mGdi.DrawLine(LnPen, X1, 10, X1, 90);

                                break;
                            }


                            if (TimeB > EndTime) {
                                TimeB = EndTime + 1;
                                Exit = true;
                            }

                            X1 = (int)((TimeA - StartTime) / Step);
                            X2 = (int)((TimeB - StartTime) / Step);
                            mGdi.DrawLine(LnPen, X1, 10, X2, 10);

                            TimeA = TimeB;
                        }
                    }

                    // Closing high line from the last time reached to the right edge.
                    X2 = (int)((TimeB - StartTime) / Step);
                    mGdi.DrawLine(LnPen, X2, 90, CanvasWidth, 90);

                    return;
                }
                else if (Source.PinBounceMode == TimingSource.BouncePatternType.User) {
                    //Custom bounce pattern

                    TransStart = Source.InitialDelay.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);
                    // User pattern: each CustomPattern entry takes half a bounce period, true at
                    // the 90 level and false at 10, walked once from the initial delay. A vertical
                    // edge is drawn wherever the level changes, and segment ends are clipped to
                    // the bounce end and to the window end.
                    TransStop = Source.BounceLength.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);

                    if ((TransStart + TransStop) < StartTime) {
                        mGdi.DrawLine(LnPen, 0, 90, CanvasWidth, 90);

                        return;
                    }

                    if ((TransStart) > EndTime) {
                        mGdi.DrawLine(LnPen, 0, 10, CanvasWidth, 10);

                        return;
                    }

                    TimeA = TransStart;

                    X1 = (int)((TimeA - StartTime) / Step);

                    long HighTime;
                    long StopTime;
                    // Example: a 2000 ns period gives 1000 ns per entry, so the pattern {true,
                    // false, true} spans 3000 ns.
                    HighTime = Source.BouncePeriod.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS) / 2;

                    StopTime = TransStart + Source.BounceLength.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);
                    mGdi.DrawLine(LnPen, 0, 10, X1, 10);
                    Exit = false;

                    // Starts as false to match the low line drawn before the delay, so a leading
                    // true entry draws a rising edge.
                    bool LastState = false;

                    for (int i = 0; i < Source.CustomPattern.Length; i++) {
                        if (Source.CustomPattern[i] == false) {
                            if (!LastState) {
                                TimeB = TimeA + HighTime;

                                if (TimeB > StopTime) {
                                    TimeB = StopTime;
                                }

                                if (TimeB > EndTime) {
                                    TimeB = EndTime;
                                }

                                X1 = (int)((TimeA - StartTime) / Step);
                                X2 = (int)((TimeB - StartTime) / Step);
                                mGdi.DrawLine(LnPen, X1, 10, X2, 10);
                            }
                            else {
                                TimeB = TimeA + HighTime;

                                X1 = (int)((TimeA - StartTime) / Step);
                                mGdi.DrawLine(LnPen, X1, 10, X1, 90);

                                if (TimeB > StopTime) {
                                    TimeB = StopTime;
                                }

                                if (TimeB > EndTime) {
                                    TimeB = EndTime;
                                }

                                X1 = (int)((TimeA - StartTime) / Step);
                                X2 = (int)((TimeB - StartTime) / Step);
                                mGdi.DrawLine(LnPen, X1, 10, X2, 10);
                            }
                        }
                        else {
                            if (LastState) {
                                TimeB = TimeA + HighTime;

                                if (TimeB > StopTime) {
                                    TimeB = StopTime;
                                }

                                if (TimeB > EndTime) {
                                    TimeB = EndTime;
                                }

                                X1 = (int)((TimeA - StartTime) / Step);
                                X2 = (int)((TimeB - StartTime) / Step);
                                mGdi.DrawLine(LnPen, X1, 90, X2, 90);
                            }
                            else {
                                TimeB = TimeA + HighTime;

                                if (TimeB > StopTime) {
                                    TimeB = StopTime;
                                }

                                if (TimeB > EndTime) {
                                    TimeB = EndTime;
                                }

                                X1 = (int)((TimeA - StartTime) / Step);
                                mGdi.DrawLine(LnPen, X1, 10, X1, 90);

                                X1 = (int)((TimeA - StartTime) / Step);
                                X2 = (int)((TimeB - StartTime) / Step);
                                mGdi.DrawLine(LnPen, X1, 90, X2, 90);
                            }
                        }

                        TimeA = TimeB;
                        LastState = Source.CustomPattern[i];
                    }


                    // After a trailing false entry, the trace still has to rise to the final high
                    // level.
                    if (!LastState) {
                        X1 = (int)((TimeB - StartTime) / Step);
                        mGdi.DrawLine(LnPen, X1, 10, X1, 90);
                    }

                    X2 = (int)((TimeB - StartTime) / Step);
                    mGdi.DrawLine(LnPen, X2, 90, CanvasWidth, 90);

                    return;
                }
            }
            else {
                //Disabled
                mGdi.DrawLine(LnPen, 0, 10, CanvasWidth, 10);
            }
        }

        /// <summary>
        /// Draws one source's full trace with x in raw nanoseconds starting at 0 and running to
        /// mXStop, so the Graphics transform must turn time into pixels before this is called.
        /// Unlike DrawSourceLineSegment, it repeats the user pattern until the bounce length is
        /// filled.
        /// </summary>
        private void DrawSourceLine(TimingSource Source, Color LineColor) {
            Pen LnPen;
            long TransStart;
            long TransStop;
            long TimeA = 0;

            LnPen = new Pen(LineColor, 1);

            if (Source.Enabled) {
                TimeA = 0;
                TransStart = (int)Source.InitialDelay.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);

                mGdi.DrawLine(LnPen, TimeA, 10, TransStart, 10);

                if (Source.PinBounceMode == TimingSource.BouncePatternType.Simple) {
                    //Simple bounce pattern
                    TransStop = TransStart + Source.BounceLength.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);

                    int LowTime;
                    int HighTime;
                    // Duty-cycle part of the period, forced to 1 ns when the duty cycle is
                    // positive but the result rounds to 0. Example: a 50 ns period at 1% gives 0.5
                    // ns, which becomes 1 ns.
                    LowTime = (int)(Source.BouncePeriod.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS) / 100f * Source.BounceDutyCycle);

                    if ((LowTime == 0) && (Source.BounceDutyCycle > 0)) {
                        LowTime = 1;
                    }

                    HighTime = (int)(Source.BouncePeriod.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS) - LowTime);

                    // Degenerate periods: with no duty part the bounce stays low and rises at its
                    // end; with no remainder it rises at the delay and stays high.
                    if (LowTime == 0) {
                        mGdi.DrawLine(LnPen, TransStart, 10, TransStop, 10);
                        mGdi.DrawLine(LnPen, TransStop, 10, TransStop, 90);
                        TransStart = TransStop;
                    }
                    else if (HighTime == 0) {
                        mGdi.DrawLine(LnPen, TransStart, 10, TransStart, 90);
                        mGdi.DrawLine(LnPen, TransStart, 90, TransStop, 90);
                        TransStart = TransStop;
                    }
                    else {
                        mGdi.DrawLine(LnPen, TransStart, 10, TransStart, 90);

                        // Each pass draws the duty part high, then the remainder low, clipped at
                        // TransStop, and closes with a rising edge at the point reached.
                        while (TransStart < TransStop) {
                            TimeA = TransStart;

                            TransStart += LowTime;
                            mGdi.DrawLine(LnPen, TimeA, 90, TransStart, 90);

                            if (TransStart < TransStop) {
                                mGdi.DrawLine(LnPen, TransStart, 90, TransStart, 10);
                                TimeA = TransStart;
                                TransStart += HighTime;

                                if (TransStart > TransStop) {
                                    TransStart = TransStop;
                                }

                                mGdi.DrawLine(LnPen, TimeA, 10, TransStart, 10);
                            }

                            mGdi.DrawLine(LnPen, TransStart, 10, TransStart, 90);
                        }
                    }

                    mGdi.DrawLine(LnPen, TransStart, 90, mXStop, 90);
                }
                else if (Source.PinBounceMode == TimingSource.BouncePatternType.User) {
                    //User bounce pattern...

                    TransStop = TransStart + Source.BounceLength.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);

                    int HighTime;
                    // Each pattern entry takes half a period.
                    HighTime = (int)(Source.BouncePeriod.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS) / 2);

                    int TransStep = HighTime;
                    int PatternPos = 0;

                    bool LastState = false;

                    // Repeats the pattern, restarting at index 0, and clips the last step to
                    // TransStop.
                    while (TransStart < TransStop) {
                        if (Source.CustomPattern[PatternPos]) {
                            if (LastState) {
                                TimeA = TransStart;
                                TransStart += TransStep;

                                if (TransStart > TransStop) {
                                    TransStart = TransStop;
                                }

                                mGdi.DrawLine(LnPen, TimeA, 90, TransStart, 90);
                            }
                            else {
                                mGdi.DrawLine(LnPen, TransStart, 10, TransStart, 90);
                                TimeA = TransStart;
                                TransStart += TransStep;

                                if (TransStart > TransStop) {
                                    TransStart = TransStop;
                                }

                                mGdi.DrawLine(LnPen, TimeA, 90, TransStart, 90);
                            }

                            LastState = true;
                        }
                        else {
                            if (!LastState) {
                                TimeA = TransStart;
                                TransStart += TransStep;

                                if (TransStart > TransStop) {
                                    TransStart = TransStop;
                                }

                                mGdi.DrawLine(LnPen, TimeA, 10, TransStart, 10);
                            }
                            else {
                                //Was high, get low
                                mGdi.DrawLine(LnPen, TransStart, 90, TransStart, 10);
                                TimeA = TransStart;
                                TransStart += TransStep;

                                if (TransStart > TransStop) {
                                    TransStart = TransStop;
                                }

                                mGdi.DrawLine(LnPen, TimeA, 10, TransStart, 10);
                            }

                            LastState = false;
                        }

                        PatternPos++;

                        if (PatternPos >= Source.CustomPattern.Length - 1) {
                            PatternPos = 0;
                        }
                    }

                    // After a trailing low step, a rising edge leads into the final high line.
                    if (!LastState) {
                        mGdi.DrawLine(LnPen, TransStart, 10, TransStart, 90);
                    }

                    mGdi.DrawLine(LnPen, TransStart, 90, mXStop, 90);
                }
                else {
                    //Fixed pattern trans
                    mGdi.DrawLine(LnPen, TransStart, 10, TransStart, 90);
                    mGdi.DrawLine(LnPen, TransStart, 90, mXStop, 90);
                }
            }
            else {
                //Disabled trans
                mGdi.DrawLine(LnPen, 0, 10, mXStop, 10);
            }
        }


        /// <summary>
        /// Draws a faint line at the low level of every band, then moves the transform back so the
        /// caller's origin is unchanged.
        /// </summary>
        private void DrawBaseLines() {
            float[] dashValues = { 5, 40 };
            Pen PCLines = new Pen(new SolidBrush(Color.FromArgb(40, 0, 0, 0)), 1);

            for (int i = 0; i < mSources.Count; i++) {
                mGdi.DrawLine(PCLines, 0, 10, mPaintBuffer.Width, 10);


                mGdi.TranslateTransform(0, 100);
            }

            mGdi.TranslateTransform(0, -100 * mSources.Count);
        }


        /// <summary>
        /// Shows the window's left edge in the time box.
        /// </summary>
        private void ShowTimeText() {
            mtbTime.Time = new Helpers.TimeValue(mXStart, Renmeza.Torridon.Helpers.TimeUnit.nS);
        }


        /// <summary>
        /// Formats a nanosecond time with a unit picked from its magnitude. It truncates rather
        /// than rounds to three decimals by scaling by 1000, flooring and dividing back. Example:
        /// 750 → "750 nS".
        /// </summary>
        private string ToStdTimeStr(long Time) {
            int Div;
            string Unit;

            if (Time < 1000) {
                Div = 1;
                Unit = "nS";
            }
            else if (Time < 1000000) {
                Div = 1;
                Unit = "uS";
            }
            else if (Time < 500000000) {
                Div = 1000;
                Unit = "mS";
            }
            else {
                Div = 1000000000;
                Unit = "S";
            }

            float TVal = (float)Time / (float)Div;

            TVal = TVal * 1000;
            TVal = (float)Math.Floor((double)TVal);
            TVal = TVal / 1000;

            TVal.ToString("N2");

            return TVal + " " + Unit;
        }

        /// <summary>
        /// A footer label in client pixels, produced by DrawXGrid and drawn by DrawFooterText.
        /// </summary>
        private class TextItem {
            public int X;
            public int Y;
            public string Text;
        }


        /// <summary>
        /// Keeps the given list instance and recomputes the window and scroll bar; it does not
        /// repaint.
        /// </summary>
        public void SetSources(List<TimingSource> Sources) {
            this.mSources = Sources;

            this.OnZoomChange();
        }


        /// <summary>
        /// Renders through the buffer. First it sets the extent to the largest initial delay plus
        /// bounce length, with a 75 ms floor, then adds a 25 ms margin. Example: a source with an
        /// 80 ms delay and a 10 ms bounce gives 115,000,000 ns; without longer sources the extent
        /// is 100,000,000.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            if (this.ClientSize.Width > 0) {
                if (this.ClientSize.Height > 0) {
                    // The buffer is created here whenever OnSizeChanged has dropped it.
                    if (this.mPaintBuffer == null) {
                        this.mPaintBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
                    }

                    this.mGdi = Graphics.FromImage(this.mPaintBuffer);

                    long StopTimeMax = 75000000; //75ms

                    //Work out a good scale to work with
                    if (mSources != null) {
                        foreach (TimingSource S in mSources) {
                            long SourceMax = S.InitialDelay.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS) + S.BounceLength.ToLongTime(Renmeza.Torridon.Helpers.TimeUnit.nS);

                            if (SourceMax > StopTimeMax) {
                                StopTimeMax = SourceMax;
                            }
                        }
                    }

                    //Add margin
                    StopTimeMax = StopTimeMax + 25000000;


                    // Only a changed extent resizes the window, so ordinary repaints keep the
                    // current zoom and scroll position.
                    if (mCurrXmax != StopTimeMax) {
                        mCurrXmax = StopTimeMax;
                        OnZoomChange();
                    }

                    this.PaintControl();

                    // mGdi is disposed before the buffer is copied to the screen, and must not be
                    // used until the next paint.
                    this.mGdi.Dispose();
                    e.Graphics.DrawImageUnscaled(this.mPaintBuffer, 0, 0);
                }
            }
        }

        /// <summary>
        /// Left empty because the buffered frame covers the whole client area, so no separate
        /// background erase is done.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
        }

        /// <summary>
        /// Raises DragStarted when a handler is attached.
        /// </summary>
        private void OnDragStarted() {
            if (DragStarted != null) {
                DragStarted();
            }
        }

        /// <summary>
        /// SettingsUpdated follows DragComplete, so its handlers run after the drag is finished.
        /// </summary>
        private void OnDragComplete() {
            if (DragComplete != null) {
                DragComplete();
            }

            Notify_SourceSettingsUpdated();
        }


        /// <summary>
        /// Drops the buffer so OnPaint recreates it at the new size. Then it lays out the bottom
        /// row: time box at the left, zoom bar at the right, and the scroll bar filling the gap.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            if (this.mPaintBuffer != null) {
                this.mPaintBuffer.Dispose();
                this.mPaintBuffer = null;
            }

            mtbTime.Location = new Point(1, this.ClientRectangle.Height - mtbTime.Height - 1);

            ZoomH.Location = new Point(this.ClientRectangle.Width - ZoomH.Width - 1, this.ClientRectangle.Height - ZoomH.Height - 1);
            ScrollH.Location = new Point(mtbTime.Location.X + mtbTime.Width, this.ClientRectangle.Height - ScrollH.Height - 1);
            ScrollH.Size = new Size(this.ClientRectangle.Width - ZoomH.Width - mtbTime.Width - 2, ScrollH.Height);

            base.OnSizeChanged(e);
        }




        /// <summary>
        /// While idle, it finds which band and drag point the pointer is over and sets the cursor.
        /// While dragging, it writes the pointer's time into the dragged source and repaints.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) {
            Point MousePoint;
            int SourceNum = -1;

            if (mSources == null) {
                base.OnMouseMove(e);
                return;
            }

            MousePoint = e.Location;

            // Converts to a time in nanoseconds for X and to band units counted up from the bottom
            // for Y.
            MousePoint = DPtoLP(MousePoint);

            if (mAction == MouseAction.None) {
                if (MousePoint.Y > 50) {
                    double SourceCalc;

                    // Band index from the top is Count minus ceil((Y - 50)/100). Example with two
                    // sources: Y 200 gives 1.5 → 2 → source 0, and Y 100 gives source 1.
                    SourceCalc = ((double)(MousePoint.Y - 50)) / ((double)(100));
                    SourceNum = (int)Math.Ceiling(SourceCalc);

                    SourceNum = mSources.Count - SourceNum;


                    // Only the middle 60% of a band counts, so a pointer near the boundary between
                    // two bands selects neither. Example: Y 60 gives fraction 0.1 and is rejected.
                    double Calc2 = ((float)(MousePoint.Y - 50) / (float)(100)) - Math.Floor((float)(MousePoint.Y - 50) / (float)(100));

                    if ((Calc2 < 0.2) || (Calc2 > 0.8)) {
                        SourceNum = -1;
                    }
                }
                else {
                    SourceNum = -1;
                }

                if (SourceNum != -1) {
                    mDragPoint = MouseNearDragPoint(SourceNum, MousePoint.X, DRAG_TOLERANCE);

                    if (mDragPoint != null) {
                        this.Cursor = Cursors.VSplit;
                        mAtActionPoint = MouseAction.MoveItem;
                    }
                    else {
                        this.Cursor = Cursors.Default;
                        mAtActionPoint = MouseAction.None;
                    }
                }
                else {
                    this.Cursor = Cursors.Default;
                    mDragPoint = null;
                }
            }
            else if (mAction == MouseAction.MoveItem) {
                if (mDragPoint == null) {
                    mAction = MouseAction.None;
                    base.OnMouseMove(e);
                    return;
                }

                // Dragging the first edge sets the delay to the pointer time, clamped at 0.
                // Refresh repaints immediately so the trace follows the pointer.
                if (mDragPoint.Type == DragPointType.InitialDelay) {
                    long N = MousePoint.X;

                    if (N < 0) {
                        N = 0;
                    }

                    mSources[mDragPoint.Source].InitialDelay.SetTime(N, Helpers.TimeUnit.nS);
                    this.Refresh();
                }
                else if (mDragPoint.Type == DragPointType.BounceLength) {
                    // Dragging the bounce end sets the length to the pointer time minus the delay,
                    // clamped at 0, so the end cannot move before the first edge.
                    long N = MousePoint.X - (int)mSources[mDragPoint.Source].InitialDelay.ToLongTime(Helpers.TimeUnit.nS);

                    if (N < 0) {
                        N = 0;
                    }

                    mSources[mDragPoint.Source].BounceLength.SetTime(N, Helpers.TimeUnit.nS);
                    this.Refresh();
                }
            }

            base.OnMouseMove(e);
        }


        /// <summary>
        /// A left press starts a drag only if the last mouse move found a drag point.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                if (mAtActionPoint == MouseAction.MoveItem) {
                    mAction = MouseAction.MoveItem;
                    OnDragStarted();
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Any left release ends the drag, but raises the completion events only if a drag was
        /// active.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                if (mAction == MouseAction.MoveItem) {
                    OnDragComplete();
                }

                mAction = MouseAction.None;
            }

            base.OnMouseUp(e);
        }


        /// <summary>
        /// Checks a pointer time in nanoseconds against one source's drag points, with the pixel
        /// tolerance scaled to nanoseconds at the current zoom. When both are in range, the
        /// initial-delay edge wins; the bounce end is checked only for bouncing modes. Returns null
        /// for an out-of-range index or when nothing matches.
        /// </summary>
        private DragDetails MouseNearDragPoint(int Source, int XTime, int Tolerance) {
            DragDetails Result = null;
            int TolT;


            if ((Source >= 0) && (Source < mSources.Count)) {
                float Scale;
                Scale = (mXStop - mXStart) / (float)this.Width;

                // Example: a 100 ms window on 976 px is about 102,459 ns per pixel, so 5 px gives
                // 512,295 ns.
                TolT = (int)(Tolerance * Scale);

                if (Math.Abs(mSources[Source].InitialDelay.ToPreciseTime(Helpers.TimeUnit.nS) - XTime) <= TolT) {
                    Result = new DragDetails();
                    Result.Source = Source;
                    Result.Type = DragPointType.InitialDelay;
                }
                else if (mSources[Source].PinBounceMode != TimingSource.BouncePatternType.None) {
                    if (Math.Abs(mSources[Source].InitialDelay.ToLongTime(Helpers.TimeUnit.nS) + mSources[Source].BounceLength.ToLongTime(Helpers.TimeUnit.nS) - XTime) <= TolT) {
                        Result = new DragDetails();
                        Result.Source = Source;
                        Result.Type = DragPointType.BounceLength;
                    }
                }
            }

            return Result;
        }


        /// <summary>
        /// Maps a client point to X in nanoseconds within the window and Y in band units counted
        /// upward from the scroll bar's top edge, over a total of Count*100 + 50 units. Example:
        /// 976 px wide with a 0–100 ms window, X 488 → 50,000,000.
        /// </summary>
        private Point DPtoLP(Point Position) {
            Point PosOut;

            int XTrans;
            int YTrans;
            long Timeframe;

            Timeframe = mXStop - mXStart;

            XTrans = (int)(((float)Position.X / this.Width) * Timeframe + mXStart);

            int DispY;

            DispY = this.Height - Position.Y - ScrollH.Height;

            YTrans = ((mSources.Count * 100 + 50) * DispY / (this.Height - ScrollH.Height + 2));

            PosOut = new Point();

            PosOut.X = XTrans;
            PosOut.Y = YTrans;

            return PosOut;
        }

        /// <summary>
        /// Maps a time and a band position back to client pixels, with Y measured from the top of
        /// the control over Count*100 + 50 units; DrawSourceNames relies on this top-down reading.
        /// </summary>
        private Point LPtoDP(Point Position) {
            Point PosOut;

            int XTrans;
            int YTrans;
            long Timeframe;

            Timeframe = mXStop - mXStart;

            XTrans = (int)((float)this.Width / Timeframe * (Position.X - mXStart) + 0.5);

            YTrans = (int)((float)((this.Height - ScrollH.Height) * Position.Y) / (float)(mSources.Count * 100.0 + 50.0) + 0.5);

            PosOut = new Point();

            PosOut.X = XTrans;
            PosOut.Y = YTrans;

            return PosOut;
        }

        /// <summary>
        /// Moves the window to start at NewTime, keeping its width. It then truncates the start to
        /// whole milliseconds for windows of 5 ms or more, or whole microseconds for windows of 10
        /// µs or more. Example: 12,345,678 ns with a 50 ms window → 12,000,000. Finally it updates
        /// the time box and repaints; it does not change ScrollH.
        /// </summary>
        private void MoveViewTime(long NewTime) {
            long LenTemp;

            LenTemp = mXStop - mXStart;

            mXStart = NewTime;
            mXStop = mXStart + LenTemp;

            if (LenTemp >= 5000000) {
                mXStart = (long)(mXStart / 1000000.0);
                mXStart = (long)(mXStart * 1000000.0);
                mXStop = mXStart + LenTemp;
            }
            else if (LenTemp >= 10000) {
                mXStart = (long)(mXStart / 1000.0);
                mXStart = (long)(mXStart * 1000.0);
                mXStop = mXStart + LenTemp;
            }


            ShowTimeText();

            this.Refresh();
        }


        /// <summary>
        /// Scroll bar units are microseconds, so Value * 1000 gives the new start in nanoseconds.
        /// </summary>
        private void ScrollH_Scroll(object sender, ScrollEventArgs e) {
            this.MoveViewTime(ScrollH.Value * 1000L);
        }


        private void ScrollH_ValueChanged(object sender, EventArgs e) {
        }


        /// <summary>
        /// Sets the window width to mCurrXmax divided by a factor chosen by ZoomH: 1 at position 0,
        /// up to 20,000 at position 23, and a fixed 1000 ns for any other position. A window at the
        /// left edge keeps its start, one at the extent's right edge keeps its end, and any other
        /// changes equally on both sides. The result is shifted back inside 0..mCurrXmax, and the
        /// scroll bar is rebuilt.
        /// </summary>
        private void OnZoomChange() {
            long Val;

            switch (ZoomH.Value) {
                case 0:
                    Val = mCurrXmax;
                    break;
                case 1:
                    Val = (long)(mCurrXmax / 2f);
                    break;
                case 2:
                    Val = (long)(mCurrXmax / 3f);
                    break;
                case 3:
                    Val = (long)(mCurrXmax / 4f);
                    break;
                case 4:
                    Val = (long)(mCurrXmax / 5f);
                    break;
                case 5:
                    Val = (long)(mCurrXmax / 8f);
                    break;
                case 6:
                    Val = (long)(mCurrXmax / 10f);
                    break;
                case 7:
                    Val = (long)(mCurrXmax / 15f);
                    break;
                case 8:
                    Val = (long)(mCurrXmax / 20f);
                    break;
                case 9:
                    Val = (long)(mCurrXmax / 40f);
                    break;
                case 10:
                    Val = (long)(mCurrXmax / 80f);
                    break;
                case 11:
                    Val = (long)(mCurrXmax / 150f);
                    break;
                case 12:
                    Val = (long)(mCurrXmax / 250f);
                    break;
                case 13:
                    Val = (long)(mCurrXmax / 350f);
                    break;
                case 14:
                    Val = (long)(mCurrXmax / 500f);
                    break;
                case 15:
                    Val = (long)(mCurrXmax / 1000f);
                    break;
                case 16:
                    Val = (long)(mCurrXmax / 1500f);
                    break;
                case 17:
                    Val = (long)(mCurrXmax / 2000f);
                    break;
                case 18:
                    Val = (long)(mCurrXmax / 2500f);
                    break;
                case 19:
                    Val = (long)(mCurrXmax / 5000f);
                    break;
                case 20:
                    Val = (long)(mCurrXmax / 7000f);
                    break;
                case 21:
                    Val = (long)(mCurrXmax / 10000f);
                    break;
                case 22:
                    Val = (long)(mCurrXmax / 15000f);
                    break;
                case 23:
                    Val = (long)(mCurrXmax / 20000f);
                    break;
                default:
                    Val = 1000;
                    break;
            }

            long Tmp;

            // Example: a 100 ms extent with a 0–100 ms window at position 1 gives Val 50 ms and
            // Tmp 50 ms, so the window becomes 0–50 ms.
            if (mXStart == 0) {
                Tmp = (long)(mXStop - mXStart - Val);
                mXStop = mXStop - Tmp;
            }
            else if (mXStop == mCurrXmax) {
                Tmp = (long)(mXStop - mXStart - Val);
                mXStart = mXStart + Tmp;
            }
            else {
                // Example: a 20–70 ms window at position 2 gives Val 33,333,333. Half of the
                // 16,666,667 difference is about 8,333,333, giving roughly 28.3–61.7 ms.
                Tmp = (long)(mXStop - mXStart - Val);
                Tmp = (int)(Tmp / 2f);
                mXStart = mXStart + Tmp;
                mXStop = mXStop - Tmp;
            }

            // Zooming out near an edge can push the window past 0 or past mCurrXmax; this shift
            // keeps the width and brings the window back inside.
            if (mXStart < 0) {
                Tmp = 0 - mXStart;
                mXStart = mXStart + Tmp;
                mXStop = mXStop + Tmp;
            }
            else if (mXStop > mCurrXmax) {
                Tmp = (long)(mCurrXmax - mXStop);
                mXStart = mXStart + Tmp;
                mXStop = mXStop + Tmp;
            }

            SetScrollBars();
        }




        /// <summary>
        /// Recomputes the window for the new zoom and repaints at once.
        /// </summary>
        private void ZoomH_ValueChanged(object sender, EventArgs e) {
            OnZoomChange();

            this.Refresh();
        }



        /// <summary>
        /// Fills the time box with the starting window edge once the control loads.
        /// </summary>
        private void TimingDisplay_Load(object sender, EventArgs e) {
            ShowTimeText();
        }


        /// <summary>
        /// Reads the typed start time in microseconds, the same unit as ScrollH. A non-negative
        /// value is capped at ScrollH.Maximum and applied only when it is above the minimum. The
        /// scroll bar is then synced to the start, and MoveViewTime reapplies its rounding and
        /// rewrites the box in normalized form.
        /// </summary>
        private void mtbTime_TimeChanged() {
            long Pos;

            Pos = mtbTime.Time.ToLongTime(Helpers.TimeUnit.uS);


            if (Pos >= 0) {
                if (Pos > ScrollH.Maximum) {
                    Pos = ScrollH.Maximum;
                }

                if (Pos > ScrollH.Minimum) {
                    MoveViewTime(Pos * 1000);
                }
            }

            // Setting Value in code raises ValueChanged, whose handler is empty, rather than
            // Scroll, so this does not move the view a second time.
            ScrollH.Value = (int)(mXStart / 1000);

            MoveViewTime(mXStart);
            ShowTimeText();
        }

        /// <summary>
        /// Ignores changes it raised itself. Otherwise it recomputes the extent with a 100 ms
        /// margin and repaints. That repaint's OnPaint recomputes the extent with its 25 ms margin,
        /// and since the result differs, it runs OnZoomChange.
        /// </summary>
        private void TimingDisplay_SettingsChanged(object Sender) {
            if (Sender != this) {
                this.mCurrXmax = 75000000;

                foreach (TimingSource S in mSources) {
                    long SourceMax = S.InitialDelay.ToLongTime(Helpers.TimeUnit.nS) + S.BounceLength.ToLongTime(Helpers.TimeUnit.nS);

                    if (SourceMax > mCurrXmax) {
                        mCurrXmax = SourceMax;
                    }
                }

                mCurrXmax = mCurrXmax + 100000000;

                this.Refresh();
            }
        }

        /// <summary>
        /// Optional image drawn centered in a 240x100 box behind the traces; null draws none, and
        /// setting it does not repaint.
        /// </summary>
        public System.Drawing.Image BackImage {
            get { return mBackImage; }
            set { mBackImage = value; }
        }

        /// <summary>
        /// Write-only; stores the unit in mBaseDelayUnit, which defaults to microseconds.
        /// </summary>
        public Helpers.TimeUnit BaseDelayUnit {
            set { mBaseDelayUnit = value; }
        }

        /// <summary>
        /// Write-only; stores the unit in mBaseBounceLenUnit, which defaults to microseconds.
        /// </summary>
        public Helpers.TimeUnit BaseBounceLenUnit {
            set { mBaseBounceLenUnit = value; }
        }

        /// <summary>
        /// Write-only; stores the unit in mBaseBouncePerUnit, which defaults to nanoseconds.
        /// </summary>
        public Helpers.TimeUnit BaseBouncePerUnit {
            set { mBaseBouncePerUnit = value; }
        }

        /// <summary>
        /// Disposes the child-control container when disposing is true, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Creates the scroll bar, a zoom track bar with positions 0–23 matching OnZoomChange's
        /// cases, a tooltip and the time box, and wires their events. ZoomH starts at 1 here, and
        /// the constructor then sets it to 0.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            this.ScrollH = new HScrollBar();
            this.ZoomH = new TrackBar();
            this.ToolTips = new ToolTip(this.components);
            this.mtbTime = new TimeTextBox();
            ((ISupportInitialize)(this.ZoomH)).BeginInit();
            this.SuspendLayout();
            //
            // ScrollH
            //
            this.ScrollH.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ScrollH.LargeChange = 101;
            this.ScrollH.Location = new Point(80, 173);
            this.ScrollH.Name = "ScrollH";
            this.ScrollH.Size = new Size(722, 17);
            this.ScrollH.TabIndex = 0;
            this.ScrollH.Scroll += new ScrollEventHandler(this.ScrollH_Scroll);
            this.ScrollH.ValueChanged += new EventHandler(this.ScrollH_ValueChanged);
            //
            // ZoomH
            //
            this.ZoomH.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ZoomH.AutoSize = false;
            this.ZoomH.LargeChange = 1;
            this.ZoomH.Location = new Point(798, 173);
            this.ZoomH.Maximum = 23;
            this.ZoomH.Minimum = 0;
            this.ZoomH.Name = "ZoomH";
            this.ZoomH.Size = new Size(178, 17);
            this.ZoomH.TabIndex = 1;
            this.ZoomH.TickFrequency = 2;
            this.ToolTips.SetToolTip(this.ZoomH, "Zoom into the graph");
            this.ZoomH.Value = 1;
            this.ZoomH.ValueChanged += new EventHandler(this.ZoomH_ValueChanged);
            //
            // mtbTime
            //
            this.mtbTime.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.mtbTime.Font = new Font("Microsoft Sans Serif", 7.5F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.mtbTime.Location = new Point(0, 173);
            this.mtbTime.Name = "mtbTime";
            this.mtbTime.Size = new Size(80, 19);
            this.mtbTime.TabIndex = 2;
            this.mtbTime.Text = "0";
            this.mtbTime.TimeChanged += new TimeTextBox.TimeChangedHandler(this.mtbTime_TimeChanged);
            //
            // TimingDisplay
            //
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.mtbTime);
            this.Controls.Add(this.ZoomH);
            this.Controls.Add(this.ScrollH);
            this.Name = "TimingDisplay";
            this.Size = new Size(976, 190);
            this.Load += new EventHandler(this.TimingDisplay_Load);
            ((ISupportInitialize)(this.ZoomH)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        private IContainer components;

        /// <summary>
        /// Scroll position of the window start, in microseconds; SetScrollBars rebuilds its range
        /// and steps.
        /// </summary>
        private HScrollBar ScrollH;

        /// <summary>
        /// Zoom position from 0 to 23, read by OnZoomChange.
        /// </summary>
        private TrackBar ZoomH;

        private ToolTip ToolTips;

        /// <summary>
        /// Shows the window start time and accepts a typed one through its TimeChanged event.
        /// </summary>
        private TimeTextBox mtbTime;
    }
}
