/*
 * A Windows Forms control that plots each power-module port's output voltage pattern against time,
 * like a scope trace, with a horizontal scroll bar, a zoom track bar and a time box along the
 * bottom. OnPaint draws into a cached bitmap. PaintControl sets up a flipped and scaled transform
 * so that DrawXGrid and DrawPortVoltagePatterns can work in microseconds and tenths of the Y unit.
 * It then resets the transform so the footer and Y labels are drawn in pixels. The visible window
 * mXStart..mXStop is shared state. PatternLength_Changed sets it whenever ports are assigned, and
 * the scroll, zoom and time-box handlers move or resize it. After each change SetScrollBars brings
 * the control ranges back in step with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;
using System.Drawing.Drawing2D;
using Renmeza.Torridon.Helpers;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.Controls;

namespace TestMonkey
{
    public class PowerModuleScope : UserControl
    {
        private const int WM_PAINT = 0xf;
        private const int WM_ERASEBKGND = 0x14;

        /// <summary>
        /// Pixel height of the band above the bottom controls where the time labels are drawn; it
        /// is excluded from the plot height in PaintControl and LPtoDP.
        /// </summary>
        private const int FOOTER_HEIGHT = 17;

        private const int DRAG_TOLERANCE = 5;

        private List<PowerModulePort> mPorts;

        /// <summary>
        /// Graphics for the buffer bitmap, created fresh in each OnPaint and disposed afterwards,
        /// so the transforms PaintControl stacks on it never carry over between paints.
        /// </summary>
        private Graphics mGdi;
        private Brush mBackBrush;
        /// <summary>
        /// Off-screen image the whole control is drawn into; it is sized to the client area and
        /// dropped in OnSizeChanged so the next paint recreates it at the new size.
        /// </summary>
        private Bitmap mPaintBuffer;

        /// <summary>
        /// Visible time window in microseconds; the width mXStop - mXStart is the divisor in every
        /// X scale, so it must stay above zero.
        /// </summary>
        private int mXStop;
        private int mXStart;

        /// <summary>
        /// Vertical display range in the same units as port voltages; drawing multiplies voltages
        /// by 10, and PaintControl multiplies this range by 10 to match.
        /// </summary>
        private int mYStop;
        private int mYStart;

        private Image mBackImage;

        private float mYScale;
        private float mYTrans;

        //Control variables

        private MouseAction mAction;

        /// <summary>
        /// Furthest time the scroll bar can reach, set by PatternLength_Changed to 20% beyond the
        /// unzoomed window.
        /// </summary>
        private int mDataMax;

        /// <summary>
        /// Unzoomed window width; each zoom step halves it and SetScrollBars derives the zoom step
        /// count from it.
        /// </summary>
        private int mNoZoomXStop;

        private MouseAction mAtActionPoint;

        private DragDetails mDragPoint;

        /// <summary>
        /// Pixel height of the bottom control row, or 0 when ShowControls is off; the plot area and
        /// label positions subtract it.
        /// </summary>
        private int mBottomControlsHeight;

        /// <summary>
        /// Number of times each pattern is drawn back to back, kept in 1..100 by RepeatCount.
        /// </summary>
        private int mDisplayRepeatCount;

        private bool mShowControls = true;

        /// <summary>
        /// When true, pattern voltages are drawn as given; when false they are offset by the port's
        /// DC voltage.
        /// </summary>
        public bool absolutePatternDisplay = false;

        /// <summary>
        /// When true, PatternLength_Changed leaves out the extra 20% of width it otherwise adds
        /// after the longest pattern.
        /// </summary>
        public bool mIsCount = false;

        private IContainer components = null;
        private TimeTextBox mtbTime;
        private TrackBar ZoomH;
        private HScrollBar ScrollH;

        public delegate void DragSetupStarted();
        /// <summary>
        /// Raised through OnDragStarted, which skips the call when nothing is subscribed;
        /// DragComplete is raised the same way through OnDragComplete.
        /// </summary>
        public event DragSetupStarted DragStarted;

        public delegate void DragSetupComplete();
        public event DragSetupComplete DragComplete;



        public PowerModuleScope()
        {
            InitializeComponent();

            //init the graphics stuff
            mPorts = null;
            mGdi = null;
            mPaintBuffer = null;
            mBackBrush = new SolidBrush(Color.White);

            mXStop = 10000; mDataMax = 10000;
            mXStart = 0;

            mYStart = 0;
            mYStop = 15000;

            mAction = MouseAction.None;
            mAtActionPoint = MouseAction.None;

            DragStarted = null;
            DragComplete = null;

            // The bottom row reserves the track bar's height, which is 17 pixels from
            // InitializeComponent, before any layout is drawn.
            mBottomControlsHeight = ZoomH.Height;

            mDisplayRepeatCount = 1;

            ZoomH.Value = 0;
            // No ports are assigned yet, so mNoZoomXStop is 0 and SetScrollBars leaves the zoom
            // bar with no steps until PatternLength_Changed runs.
            SetScrollBars();
        }

        /// <summary>
        /// Makes the scroll bar span every window start from 0 up to mDataMax minus the window
        /// width, and gives the zoom bar one step per halving of the unzoomed width.
        /// </summary>
        private void SetScrollBars()
        {
            int range;

            int savedNoZoomXStop = mNoZoomXStop;

            int zoomCount = 0;

            // Example: mDataMax 14400 with a window of 0..12000 leaves a range of 2400.
            range = mDataMax - (mXStop - mXStart);

            ScrollH.Minimum = 0;
            ScrollH.Maximum = range;
            // Steps are a tenth and a half of the window width; if setting either throws, fixed
            // values of 10 and 100 are used instead.
            try
            {
                ScrollH.SmallChange = (int)((mXStop - mXStart) / 10f);
                ScrollH.LargeChange = (int)((mXStop - mXStart) / 2f);
            }
            catch
            {
                ScrollH.SmallChange = 10;
                ScrollH.LargeChange = 100;
            }

            // Windows narrower than 10 or 2 microseconds truncate to 0, which would make the
            // arrows or page clicks do nothing.
            if (ScrollH.SmallChange == 0)
            {
                ScrollH.SmallChange = 1;
            }
            if (ScrollH.LargeChange == 0)
            {
                ScrollH.LargeChange = 2;
            }

            ScrollH.Value = mXStart;

            // A WinForms scroll bar can only reach Maximum - LargeChange + 1 by user input, so
            // LargeChange is added to let the thumb reach the last window start.
            ScrollH.Maximum += ScrollH.LargeChange;

            ZoomH.Minimum = 0;
            // Example: 12000 halves to 6000, 3000, 1500, 750, 375, 187, 93 and 46, which gives
            // eight zoom steps before the width falls to 50 or below.
            while (savedNoZoomXStop > 50)
            {
                savedNoZoomXStop = savedNoZoomXStop / 2;
                zoomCount++;
            }

            ZoomH.Maximum = zoomCount;
        }

        /// <summary>
        /// Draws the whole frame into mPaintBuffer; mGdi must already wrap that buffer, which
        /// OnPaint ensures.
        /// </summary>
        private void PaintControl()
        {
            int s, t;
            int imageWid = 240, imageHi = 100;

            try
            {
                // Any exception while drawing is swallowed by the catch below, so a failure leaves
                // a partly drawn frame rather than an error.
                mGdi.SmoothingMode = SmoothingMode.AntiAlias;

                mGdi.FillRectangle(mBackBrush, 0, 0, mPaintBuffer.Width, mPaintBuffer.Height);

                // The optional back image is drawn 240 by 100 pixels, centred horizontally.
                if (mBackImage != null)
                {
                    s = mPaintBuffer.Width / 2 - imageWid / 2;
                    t = (mPaintBuffer.Height / 2) - (imageHi / 2) - WM_ERASEBKGND;

                    mGdi.DrawImage(mBackImage, s, t, imageWid, imageHi);
                }

                //Outline box
                mGdi.DrawLine(Pens.Black, 0, 0, mPaintBuffer.Width - 1, 0);
                mGdi.DrawLine(Pens.Black, 0, 0, 0, mPaintBuffer.Height - 1);
                mGdi.DrawLine(Pens.Black, 0, mPaintBuffer.Height - 1, mPaintBuffer.Width - 1, mPaintBuffer.Height - 1);
                mGdi.DrawLine(Pens.Black, mPaintBuffer.Width - 1, 0, mPaintBuffer.Width - 1, mPaintBuffer.Height - 1);

                // Flips Y so that logical 0 sits on the bottom pixel row and values grow upwards.
                mGdi.ScaleTransform(1f, -1f);
                mGdi.TranslateTransform(1, 1 - mPaintBuffer.Height);

                if (!this.DesignMode)
                {
                    float y_value;

                    // Pixels per logical Y unit. Example: a height of 166 with a 17-pixel control
                    // row and a 17-pixel footer leaves 130 pixels for a range of 15000 × 10, which
                    // is about 0.00087.
                    y_value = ((float)(mPaintBuffer.Height - 2 -
                            mBottomControlsHeight - FOOTER_HEIGHT)) /
                            (float)((mYStop - mYStart) * 10);

                    mYScale = y_value;

                    mGdi.ScaleTransform(1f, y_value);
                    // The offset is divided by the scale so that, once scaled, it equals exactly
                    // the footer plus control heights in pixels, lifting the trace's zero above
                    // them.
                    mGdi.TranslateTransform(0, (FOOTER_HEIGHT + mBottomControlsHeight) / y_value);

                    // mYScale and mYTrans keep the Y mapping used for this frame.
                    mYTrans = (FOOTER_HEIGHT + mBottomControlsHeight) / y_value;

                    DrawBaseLines();

                    // Reused for the X scale, in pixels per microsecond. Example: a width of 976
                    // over a 10000 µs window gives (976 - 3) / 10000, about 0.097.
                    y_value = ((float)mPaintBuffer.Width - 3) / (float)(mXStop - mXStart);

                    mGdi.ScaleTransform(y_value, 1f);
                    // GDI+ prepends each new transform, so points are first shifted by -mXStart
                    // and only then scaled and flipped; mXStart therefore lands on the left edge.
                    mGdi.TranslateTransform(-mXStart, 0);

                    //Draw the grid and get the time lables
                    List<TextItem> timeLabels = DrawXGrid();

                    foreach (PowerModulePort chan in mPorts)
                    {
                        DrawPortVoltagePatterns(chan, chan.PortColor);
                    }

                    // Labels are drawn after the reset so the text is not flipped or stretched.
                    mGdi.ResetTransform();

                    DrawFooterText(timeLabels);
                    DrawYTrace();

                    // Shows the current window start, which is the scroll value in microseconds,
                    // in the time box.
                    mtbTime.Time = new TimeValue(ScrollH.Value, TimeUnit.uS);
                }
            }
            catch { }

        }

        /// <summary>
        /// One footer label. X is the pixel centre of the text, and Y is the pixel top of the
        /// footer band.
        /// </summary>
        private class TextItem
        {
            public int X;
            public int Y;
            public string Text;
        }

        private class DragDetails
        {
            private object DragSource;
            public DragPointType Type;
        }

        private enum DragPointType
        {
            None,
        }

        private enum MouseAction
        {
            None,
        }

        /// <summary>
        /// Draws one port's pattern, repeated mDisplayRepeatCount times, as line segments in
        /// logical units (X in microseconds, Y as voltage × 10), and then carries the last level on
        /// to the end of the window.
        /// </summary>
        private void DrawPortVoltagePatterns(PowerModulePort Port, Color LineColor)
        {
            Pen dataLinePen;
            List<PowerModulePort.PowerModulePatternPoint> patList;
            int lastXValue = 0;
            int lastYValue = 0;
            int xValue = 0;
            int yValue = 0;

            dataLinePen = new Pen(LineColor, 1);

            patList = Port.OutputPattern;

            // Upper clamp for Y, in the same ×10 units as the drawn values: the port's voltage
            // limit closest to long.MaxValue, times 10.
            long voltageMax = Port.VoltageLimits.GetClosestValue(long.MaxValue) * 10;
  
            if ((Port != null) && (patList.Count > 0))
            {
                if (patList.Count > 0)
                {
                    // In relative mode each pattern voltage is an offset from the DC level.
                    int baseVoltage = Port.DcVoltage;
                    if (absolutePatternDisplay)
                    {
                        baseVoltage = 0;
                    }
                    // Time offset of the current repetition; each pass adds the last point's Time,
                    // so that Time acts as the pattern length.
                    int timeInLoop = 0;
                    for (int lpCount = 0; lpCount < mDisplayRepeatCount; lpCount++)
                    {
                        for (int idx = 0; idx < patList.Count; idx++)
                        {
                            // Each segment runs from the previous point to this one; the first
                            // starts at the base level at the repetition's start time.
                            if (idx == 0)
                            {
                                lastXValue = timeInLoop;
                                lastYValue = baseVoltage * 10;
                            }
                            else
                            {
                                lastXValue = timeInLoop + patList[idx - 1].Time;
                                lastYValue = (patList[idx - 1].Voltage + baseVoltage) * 10;
                            }
                            // Example: DcVoltage 1000 and a point (Time 100, Voltage 50) in the
                            // first repetition give xValue 100 and yValue 10500.
                            xValue = timeInLoop + patList[idx].Time;
                            yValue = (patList[idx].Voltage + baseVoltage) * 10;

                            //clamp the data to the limits of the port
                            if (lastYValue < 0)
                            {
                                lastYValue = 0;
                            }
                            else if (lastYValue > voltageMax)
                            {
                                lastYValue = (int)voltageMax;
                            }
                            if (yValue < 0)
                            {
                                yValue = 0;
                            }
                            else if (yValue > voltageMax)
                            {
                                yValue = (int)voltageMax;
                            }

                            // Segments wholly before the window are skipped, but their end still
                            // feeds the next segment through patList[idx - 1].
                            if ((lastXValue < mXStart) && (xValue < mXStart))
                            {
                                continue;
                            }

                            // Once a segment lies wholly past the window, no later point in this
                            // repetition can be visible.
                            if ((lastXValue > mXStop) && (xValue > mXStop))
                            {
                                break;
                            }
                            if (patList[idx].Interpolate == true)
                            {
                                // Only segments reaching more than a full window width beyond
                                // either edge are clipped to the window; nearer ones are drawn
                                // whole and GDI+ clips them.
                                if ((xValue > (mXStop + (mXStop - mXStart)))
                                    || lastXValue < (mXStart - (mXStop - mXStart)))
                                {
                                    int diff;
                                    double step;
                                    int x1, y1, x2, y2;

                                    //Calculate based on previous sample
                                    diff = yValue - lastYValue;
                                    int diffX = xValue - lastXValue;
                                    // Slope in Y units per microsecond, used to find the line's
                                    // height at the window edges.
                                    step = (double)diff / (double)(diffX);


                                    x1 = lastXValue; x2 = xValue;
                                    // Example: a line from (0, 0) to (1000, 1000) with mXStart 400
                                    // starts its drawn part at (400, 400).
                                    if (lastXValue < mXStart)
                                    {
                                        y1 = (int)(lastYValue + step * (mXStart - lastXValue));
                                        x1 = mXStart;
                                    }
                                    else
                                    {
                                        y1 = lastYValue;
                                    }

                                    // Only the start is clipped on the left; this branch handles
                                    // the right edge, and xValue is moved to just past mXStop so
                                    // the closing line after the loop is not drawn.
                                    if (xValue > mXStop)
                                    {
                                        y2 = (int)(lastYValue + step * (mXStop - lastXValue));
                                        xValue = mXStop + 1;
                                        x2 = mXStop;
                                    }
                                    else
                                    {
                                        y2 = yValue;
                                    }

                                    mGdi.DrawLine(dataLinePen, x1, y1, x2, y2);
                                }
                                else
                                {
                                    mGdi.DrawLine(dataLinePen, lastXValue,
                                        lastYValue, xValue, yValue);
                                }
                            }
                            else
                            {
                                // Non-interpolated points are drawn as a step: the old level is
                                // held until the point's time, then a vertical jump is made to the
                                // new level.
                                if (xValue > mXStop)
                                {
                                    xValue = mXStop + 1;
                                }
                                mGdi.DrawLine(dataLinePen, lastXValue, lastYValue,
                                    xValue, lastYValue);
                                mGdi.DrawLine(dataLinePen, xValue, lastYValue,
                                    xValue, yValue);
                            }

                        }
                        // The next repetition starts from the level this one ended at, so a
                        // pattern whose last voltage is non-zero climbs or falls with each repeat.
                        baseVoltage += patList[patList.Count - 1].Voltage;
                        timeInLoop = timeInLoop + patList[patList.Count - 1].Time;
                    }
                    //Draw horizontal line to the end of the display
                    if (xValue < mXStop)
                    {
                        // Holds the final level flat to the right edge when the pattern ends
                        // inside the window.
                        mGdi.DrawLine(dataLinePen, xValue, yValue, mXStop, yValue);
                    }
                }
            }
            else
            {
                // A port with an empty pattern is drawn as a flat line, at 0 in absolute mode or
                // at its DC level otherwise.
                if (absolutePatternDisplay == true)
                {
                    mGdi.DrawLine(dataLinePen, mXStart, 0, mXStop, 0);
                }
                else
                {
                    mGdi.DrawLine(dataLinePen, mXStart, Port.DcVoltage * 10, mXStop, Port.DcVoltage * 10);
                }
            }
        }

        /// <summary>
        /// Writes each port's name at the height of its nominal voltage, plus a "0" at the zero
        /// line, in semi-transparent bold text near the left edge.
        /// </summary>
        private void DrawYTrace()
        {
            Font f = new Font("ariel", 13, FontStyle.Bold);
            Brush b = new SolidBrush(Color.FromArgb(100, Color.Black));

            if (mPorts != null && mPorts.Count > 0)
            {
                SizeF textArea;
                Point pixCoordinate;
                Point logCoord;
                for (int portCount = 0; portCount < mPorts.Count; portCount++)
                {
                    // LPtoDP takes Y in the same unscaled units as mYStop, not the ×10 units used
                    // for the traces.
                    logCoord = new Point(0, mPorts[portCount].NominalVoltage);
                    pixCoordinate = LPtoDP(logCoord);

                    //get text size
                    textArea = mGdi.MeasureString(mPorts[portCount].PortName, f);

                    // The text is centred vertically on the mapped pixel row.
                    mGdi.DrawString(mPorts[portCount].PortName, f, b,
                            new Point(10, (int)(pixCoordinate.Y -
                            (textArea.Height / 2))));
                }

                logCoord = new Point(0, 0);
                pixCoordinate = LPtoDP(logCoord);
                textArea = mGdi.MeasureString("0", f);
                mGdi.DrawString("0", f, b,
                        new Point(10, (int)(pixCoordinate.Y -
                        (textArea.Height / 2))));
            }
        }

        /// <summary>
        /// Draws the labels returned by DrawXGrid, each centred horizontally on its X.
        /// </summary>
        private void DrawFooterText(List<TextItem> TextList)
        {
            Font labelFont = new Font("ariel", 9, FontStyle.Regular);
            Brush b = new SolidBrush(Color.FromArgb(128, 0, 0, 0));

            SizeF textArea;
            foreach (TextItem item in TextList)
            {
                textArea = mGdi.MeasureString(item.Text, labelFont);

                // Half the measured width is subtracted so the label centre falls on the grid
                // line.
                mGdi.DrawString(item.Text, labelFont, b,
                        new Point((int)(item.X - (textArea.Width / 2)), item.Y));
            }
        }

        /// <summary>
        /// Draws vertical grid lines at a rounded step across the window, in the current logical
        /// transform, and returns their labels with pixel positions for drawing after the transform
        /// is reset.
        /// </summary>
        private List<TextItem> DrawXGrid()
        {
            int divs, step;
            double firstLine;
            int gridLine;
            int textVal;
            Pen linePen;
            float valueDiv;

            String timeUnit;
            String text;
            float textVal1;

            TextItem itm;

            List<TextItem> retList = new List<TextItem>();

            //Pens
            linePen = new Pen(Color.FromArgb(128, 0, 0, 0));

            //Use 5 grid ponints
            divs = 5;

            //Round the step to a preset grid spacing in uS
            step = mXStop - mXStart;
            // Aims for about five divisions, then rounds the step to a preset spacing. Example: a
            // 10000 µs window gives 2000, which falls in the 500..2500 band and becomes 1000.
            step = (int)((float)step / (float)divs);
            // The step must be non-zero; the loop below advances by it.
            if (step <= 50) { step = 25; }
            else if (step > 50 && step <= 100) { step = 100; }
            else if (step > 100 && step <= 500) { step = 250; }
            else if (step > 500 && step <= 2500) { step = 1000; }
            else if (step > 2500 && step <= 8000) { step = 5000; }
            else if (step > 8000 && step <= 18000) { step = 15000; }
            else if (step > 18000 && step <= 30000) { step = 20000; }
            else if (step > 30000 && step <= 50000) { step = 50000; }
            else if (step > 50000 && step <= 100000) { step = 100000; }
            else if (step > 100000 && step <= 200000) { step = 150000; }
            else if (step > 200000 && step <= 400000) { step = 250000; }
            else if (step > 400000 && step <= 800000) { step = 500000; }
            else if (step > 800000 && step <= 1600000) { step = 1000000; }
            else if (step > 1600000 && step <= 3200000) { step = 2000000; }
            else if (step > 3200000 && step <= 6400000) { step = 5000000; }
            else if (step > 6400000 && step <= 12800000) { step = 10000000; }
            else if (step > 12800000 && step <= 25600000) { step = 20000000; }
            else { step = 100000000; }

            //Get the text format
            if (step < 1000)
            {
                // Labels are shown in microseconds for steps under 1000, but switch to
                // milliseconds once the window starts at 100000 µs or later.
                valueDiv = 1;
                timeUnit = "uS";
                if (mXStart >= 1000 * 100)
                {
                    valueDiv = 1000;
                    timeUnit = "mS";
                }
            }
            else if (step < 500000)
            {
                valueDiv = 1000;
                timeUnit = "mS";
            }
            else
            {
                valueDiv = 1000000; timeUnit = "S";
            }

            // Rounds mXStart down to a whole step, with a minimum of one step. Example: mXStart 0
            // and step 1000 give a first line at 1000.
            firstLine = (int)(mXStart / (float)step);
            if (firstLine == 0) { firstLine = 1; }
            firstLine = firstLine * step;

            // A line within 10% of a step from the left edge is skipped so its label doesn't sit
            // on the border.
            gridLine = (int)(firstLine + 0.5);
            if (Math.Abs(gridLine - mXStart) < 0.1f * step)       //Allow for rounding issues
            {
                gridLine += step;
            }

            // Lines within 10% of a step from the right edge are left out for the same reason.
            while (gridLine < mXStop)
            {
                if (Math.Abs(gridLine - mXStop) > (0.1f * step))       //Allow for rounding issues
                {
                    mGdi.DrawLine(linePen, gridLine, 0,
                                gridLine, mYStop);

                    textVal = (int)gridLine;
                    textVal1 = (float)textVal / valueDiv;
                    text = textVal1.ToString();
                    text += timeUnit;

                    itm = new TextItem();
                    // Converts the line's time into a pixel column over the full client width.
                    // Example: 1000 µs in a 0..10000 window on 976 pixels gives 97, labelled
                    // "1mS".
                    itm.X = (int)(((float)textVal / (float)(mXStop - mXStart) *
                        this.ClientRectangle.Width));
                    itm.X -= (int)(((float)mXStart / (float)(mXStop - mXStart) *
                        this.ClientRectangle.Width));
                    // Labels sit at the top of the footer band, just under the plot area.
                    itm.Y = (int)(this.ClientRectangle.Height - FOOTER_HEIGHT - mBottomControlsHeight);

                    itm.Text = text;
                    retList.Add(itm);

                }
                gridLine += step;
            }
            return retList;
        }

        private void DrawBaseLines()
        {
        }

        /// <summary>
        /// Formats a microsecond time with the unit chosen by size, truncated (not rounded) to
        /// three decimals. Example: 1234567 becomes 1.234567 S and is returned as "1.234 S".
        /// </summary>
        private string ToStdTimeStr(long Time)
        {
            int divValue;
            string sc;
            if (Time < 1000)
            {
                divValue = 1;
                sc = "uS";
            }
            else if (Time < 500000)
            {
                divValue = 1000;
                sc = "mS";
            }
            else
            {
                divValue = 1000000;
                sc = "S";
            }
            float f = ((float)Time / (float)divValue);
            f *= 1000;
            f = (float)Math.Floor(f);
            f /= 1000;
            f.ToString("N2");
            return (f + " " + sc);
        }

        /// <summary>
        /// Paints only when the client area is non-empty, because a zero-sized Bitmap cannot be
        /// created.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (ClientSize.Width > 0)
            {
                if (ClientSize.Height > 0)
                {
                    // The buffer is kept between paints and only recreated after OnSizeChanged
                    // drops it.
                    if (mPaintBuffer == null)
                    {
                        mPaintBuffer = new Bitmap(ClientSize.Width, ClientSize.Height);
                    }
                    mGdi = Graphics.FromImage(mPaintBuffer);

                    PaintControl();

                    // The Graphics is disposed before the bitmap is copied to the screen in one
                    // call.
                    mGdi.Dispose();
                    e.Graphics.DrawImageUnscaled(mPaintBuffer, 0, 0);
                }
            }
        }

        /// <summary>
        /// Left empty because the buffered image covers the whole client area, and erasing first
        /// would make it flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        private void OnDragStarted()
        {
            if (DragStarted != null)
            {
                DragStarted();
            }
        }

        private void OnDragComplete()
        {
            if (DragComplete != null)
            {
                DragComplete();
            }
        }

        /// <summary>
        /// Drops the buffer so that the next OnPaint allocates one matching the new client size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            if (mPaintBuffer != null)
            {
                mPaintBuffer.Dispose();
                mPaintBuffer = null;
            }
            base.OnSizeChanged(e);
            Invalidate();
        }

        /// <summary>
        /// Picks a port band from the pointer position and asks MouseNearDragPoint for a drag point
        /// there, switching the cursor to a split arrow when it finds one.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point dpPoint;
            int ourch = -1;


            dpPoint = e.Location;
            // DPtoLP converts only X into time; the Y of the Point it returns is left at its
            // default.
            dpPoint = DPtoLP(dpPoint);

            if (mAction == MouseAction.None)
            {
                // Bands are 100 units tall, starting 50 above zero.
                Int32 i = dpPoint.Y - 50;
                {
                    //Calc
                    if (i > 0)
                    {
                        // Bands are counted from the top of mPorts downwards. Example: i 250 gives
                        // ceil(2.5) = 3, which with four ports selects port index 1.
                        ourch = (int)Math.Ceiling((float)i / 100f);
                        ourch = mPorts.Count - ourch;
                        // The position within the band is kept only in its middle 60%. Example: i
                        // 210 has a fraction of 0.1, which rejects the band.
                        Double hor = (((float)i / 100f) - (float)Math.Floor((float)i / 100f));
                        if (hor < .2 || hor > .8)
                        {
                            ourch = -1;
                        }
                    }
                    else
                    {
                        ourch = -1;
                    }
                }

                if (ourch != -1)
                {
                    mDragPoint = MouseNearDragPoint(ourch,
                            dpPoint.X, DRAG_TOLERANCE);

                    if (mDragPoint != null)
                    {
                        Cursor = Cursors.VSplit;
                    }
                    else
                    {
                        Cursor = Cursors.Default;
                        mAtActionPoint = MouseAction.None;
                    }
                }
                else
                {
                    Cursor = Cursors.Default;
                    mDragPoint = null;
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Releasing the left button ends any mouse action.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mAction = MouseAction.None;
            }
            base.OnMouseUp(e);
        }

        private DragDetails MouseNearDragPoint(
                int Source, int XTime, int Tolerance)
        {
            return null;
        }

        /// <summary>
        /// Converts a pixel column to microseconds using the full control width. Example: x 488 on
        /// a width of 976 with a 0..10000 window gives 5000.
        /// </summary>
        private Point DPtoLP(Point Position)
        {
            Point Log;
            long xrange;
            xrange = mXStop - mXStart;
            Log = new Point();
            Log.X = (int)((float)Position.X / (float)Width * (float)xrange) + mXStart;
            return Log;
        }
        /// <summary>
        /// Maps a logical point to pixels, with Y measured up from the top of the footer band.
        /// Example: with a height of 166, 34 reserved pixels and Y range 0..15000, Y 7500 maps to
        /// pixel row 66.
        /// </summary>
        private Point LPtoDP(Point Position)
        {
            int logXRange, logYRange;
            long mXRange, mYRange;

            int x, y;

            mXRange = mXStop - mXStart;
            // 0.5 is added so the cast rounds to the nearest pixel instead of truncating.
            logXRange = (int)((float)Width / (float)mXRange * (Position.X - mXStart) + 0.5);

            mYRange = mYStop - mYStart;
            logYRange = (int)((float)(Height - mBottomControlsHeight - FOOTER_HEIGHT)
                        / (float)mYRange * (Position.Y - mYStart) + 0.5);


            y = Height - mBottomControlsHeight - FOOTER_HEIGHT - logYRange;
            x = logXRange;
            return new Point(x, y);
        }

        /// <summary>
        /// Returns the largest last-point Time over all ports, which is the longest pattern length
        /// in microseconds, or 0 when there are no ports or patterns or when reading them throws.
        /// </summary>
        private int GetLongestPattern()
        {
            int retVal = 0;
            try
            {
                if (mPorts != null)
                {
                    int time;
                    foreach (PowerModulePort chan in mPorts)
                    {
                        if (chan.OutputPattern != null && chan.OutputPattern.Count > 0)
                        {
                            time = chan.OutputPattern[chan.OutputPattern.Count - 1].Time;
                            if (time > retVal)
                            { retVal = time; }
                        }
                    }
                }
            }
            catch
            {
                retVal = 0;
            }
            return retVal;
        }

        /// <summary>
        /// Moves the window to start at the new scroll value while keeping its width, then repaints
        /// at once.
        /// </summary>
        private void ScrollH_ValueChanged(object sender, EventArgs e)
        {
            int deltaLog;
            deltaLog = mXStop - mXStart;
            mXStart = ScrollH.Value;
            mXStop = mXStart + deltaLog;
            Refresh();
        }

        /// <summary>
        /// Sets the window width to the unzoomed width halved once per zoom step, anchoring at
        /// whichever edge the window touches.
        /// </summary>
        private void ZoomH_ValueChanged(object sender, EventArgs e)
        {
            int targetRange = mNoZoomXStop;
            int delta;

            // Integer halving. Example: an unzoomed width of 12000 at step 2 gives 3000.
            for (int loop = 0; loop < ZoomH.Value; loop++)
            {
                targetRange = targetRange / 2;
            }

            // At the left edge the start stays fixed. Example: 0..12000 becomes 0..3000.
            if (mXStart == 0)
            {
                delta = (mXStop - mXStart) - targetRange;
                mXStop = mXStop - delta;
            }
            else if (mXStop == mDataMax)
            { //at right edge
                // At the right edge the end stays fixed and the start moves.
                delta = (mXStop - mXStart) - targetRange;
                mXStart = mXStart + delta;
            }
            else
            {
                // Elsewhere the change is split between both ends. Example: 2000..8000 zoomed to
                // 3000 becomes 3500..6500.
                delta = (mXStop - mXStart) - targetRange;
                delta = (int)((float)delta / 2.0f);
                mXStart = mXStart + delta;
                mXStop = mXStop - delta;
            }

            // Zooming out can push the window past either end; it is shifted back without changing
            // its width.
            if (mXStart < 0)
            {
                delta = 0 - mXStart;
                mXStart = mXStart + delta;
                mXStop = mXStop + delta;
            }
            else if (mXStop > mDataMax)
            {
                delta = mDataMax - mXStop;
                mXStart = mXStart + delta;
                mXStop = mXStop + delta;
            }

            // The scroll range depends on the new width, so it is recomputed before the repaint.
            SetScrollBars();
            Refresh();
        }

        private void TimingDisplay_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Moves the view to the time typed into the box, converted to microseconds.
        /// </summary>
        private void mtbTime_TimeChanged()
        {
            long newVal = mtbTime.Time.ToLongTime(TimeUnit.uS);
            // Zero or negative entries are ignored.
            if (newVal > 0)
            {
                // Times past the scroll range are clamped to the range's top.
                if (newVal > ScrollH.Maximum)
                { newVal = ScrollH.Maximum; }
                // Assigning Value raises ScrollH_ValueChanged, which shifts the window.
                if (newVal > ScrollH.Minimum)
                {
                    ScrollH.Value = (int)newVal;
                }
            }
        }

        /// <summary>
        /// Resets the view to show the longest pattern, repeated RepeatCount times, from time 0. It
        /// must be called again after patterns or RepeatCount change.
        /// </summary>
        public void PatternLength_Changed()
        {
            // With no patterns, a default 1000 µs window is used.
            mXStop = GetLongestPattern();
            if (mXStop == 0)
            {
                mXStop = 1000;
            }

            // Example: a longest pattern of 5000 with RepeatCount 2 gives 10000, and 12000 once
            // the 20% margin is added.
            mXStop = mXStop * mDisplayRepeatCount;
            if (mIsCount == false)
            {
                mXStop = (int)(mXStop * 1.2);
            }

            // This width becomes the unzoomed reference that ZoomH halves.
            mNoZoomXStop = mXStop;
            // The scroll limit is another 20% beyond the window. Example: 12000 gives 14400.
            mDataMax = (int)(mXStop * 1.2);

            // The new view starts at 0, with the scroll bar moved there first so that a lower
            // scroll maximum does not shift it.
            mXStart = 0;
            ScrollH.Value = 0;

            SetScrollBars();
            Invalidate();
        }

        /// <summary>
        /// Repaints for settings changes raised by any sender other than this control.
        /// </summary>
        private void TimingDisplay_SettingsChanged(object Sender)
        {
            if (Sender != (object)this)
            {
                Refresh();
            }
        }

        public Image BackImage { get => mBackImage; set => mBackImage = value; }

        /// <summary>
        /// Kept between 1 and 100. Setting it alone does not resize the window;
        /// PatternLength_Changed reads it.
        /// </summary>
        public int RepeatCount
        {
            get
            {
                return mDisplayRepeatCount;
            }
            set
            {
                // Example: 0 is stored as 1, and 250 as 100.
                if (value < 1)
                { mDisplayRepeatCount = 1; }
                else if (value > 100)
                { mDisplayRepeatCount = 100; }
                else
                { mDisplayRepeatCount = value; }

            }
        }

        /// <summary>
        /// Assigning the port list replaces it and resets the view through PatternLength_Changed;
        /// traces are drawn straight from this list on every paint.
        /// </summary>
        public List<PowerModulePort> DisplayPorts
        {
            set
            {
                mPorts = value;
                PatternLength_Changed();
            }
        }

        /// <summary>
        /// Shows or hides the scroll bar, zoom bar and time box, and gives their row back to the
        /// plot area when they are hidden.
        /// </summary>
        public bool ShowControls
        {
            get
            {
                return mShowControls;
            }

            set
            {
                mShowControls = value;
                mtbTime.Visible = value;
                ScrollH.Visible = value;
                ZoomH.Visible = value;
                // The new height takes effect on the next paint; this setter does not request one.
                if (value == true)
                {
                    mBottomControlsHeight = ZoomH.Height;
                }
                else
                {
                    mBottomControlsHeight = 0;
                }
            }
        }

        /// <summary>
        /// Where the top of the drawable area is (Voltage as mV) - display voltage range up to here.
        /// </summary>
        public int YAxisDisplayMax { get => mYStop; set => mYStop = value; }

        /// <summary>
        /// Standard designer disposal of the components container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the time box, zoom bar and scroll bar in one 17-pixel row along the bottom,
        /// anchored so the scroll bar stretches with the width, and wires their change events to
        /// the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.mtbTime = new Renmeza.Torridon.Controls.TimeTextBox();
            this.ZoomH = new System.Windows.Forms.TrackBar();
            this.ScrollH = new System.Windows.Forms.HScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this.ZoomH)).BeginInit();
            this.SuspendLayout();
            // 
            // mtbTime
            // 
            this.mtbTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mtbTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mtbTime.Location = new System.Drawing.Point(1, 148);
            this.mtbTime.Maximum = new Renmeza.Torridon.Helpers.TimeValue(double.MaxValue, Renmeza.Torridon.Helpers.TimeUnit.S);
            this.mtbTime.Minimum = new Renmeza.Torridon.Helpers.TimeValue(0D, Renmeza.Torridon.Helpers.TimeUnit.nS);
            this.mtbTime.Name = "mtbTime";
            this.mtbTime.Size = new System.Drawing.Size(80, 17);
            this.mtbTime.TabIndex = 5;
            this.mtbTime.Text = "0";
            this.mtbTime.Time = new Renmeza.Torridon.Helpers.TimeValue(0D, Renmeza.Torridon.Helpers.TimeUnit.nS);
            this.mtbTime.TimeChanged += new Renmeza.Torridon.Controls.TimeTextBox.TimeChangedHandler(this.mtbTime_TimeChanged);
            // 
            // ZoomH
            // 
            this.ZoomH.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ZoomH.AutoSize = false;
            this.ZoomH.LargeChange = 1;
            this.ZoomH.Location = new System.Drawing.Point(797, 148);
            this.ZoomH.Name = "ZoomH";
            this.ZoomH.Size = new System.Drawing.Size(178, 17);
            this.ZoomH.TabIndex = 4;
            this.ZoomH.TickFrequency = 2;
            this.ZoomH.ValueChanged += new System.EventHandler(this.ZoomH_ValueChanged);
            // 
            // ScrollH
            // 
            this.ScrollH.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ScrollH.LargeChange = 101;
            this.ScrollH.Location = new System.Drawing.Point(78, 148);
            this.ScrollH.Name = "ScrollH";
            this.ScrollH.Size = new System.Drawing.Size(722, 17);
            this.ScrollH.TabIndex = 3;
            this.ScrollH.ValueChanged += new System.EventHandler(this.ScrollH_ValueChanged);
            // 
            // PowerModuleScope
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.mtbTime);
            this.Controls.Add(this.ZoomH);
            this.Controls.Add(this.ScrollH);
            this.Name = "PowerModuleScope";
            this.Size = new System.Drawing.Size(976, 166);
            ((System.ComponentModel.ISupportInitialize)(this.ZoomH)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
