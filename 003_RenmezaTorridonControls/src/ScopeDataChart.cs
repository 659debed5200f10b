/*
 * Turns a WinForms chart into a time-range picker, with dragging along the X axis to choose an
 * interval to zoom to. While no button is held, mouse movement over the plot keeps the selection
 * start at the cursor's X value and draws a dashed "SelStart" line there. A left press fixes that
 * start. Moving with the button held then draws a dashed "SelEnd" line that follows the cursor. On
 * release, both values are rounded, put in order and passed to ZoomChanged. The mouse wheel
 * separately reports the X value under the cursor through Scrolled.
 */
namespace Renmeza.Torridon.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;

    public class ScopeDataChart : Chart
    {

        /// <summary>
        /// Start and End are X-axis values rounded to two decimals, and Start is always strictly
        /// less than End when raised.
        /// </summary>
        public delegate void ZoomChangedHandler(double Start, double End);
        /// <summary>
        /// CentrePoint is the X-axis value under the cursor, and ScrollUp is true when the wheel
        /// delta is positive.
        /// </summary>
        public delegate void ScrollHandler(double CentrePoint, bool ScrollUp);
        public event ZoomChangedHandler ZoomChanged;
        public event ScrollHandler Scrolled;
      

        //Zoom time selection details
        private double mTimeSelStart;
        /// <summary>
        /// Selection bounds in X-axis units; mTimeSelEnd only becomes meaningful once a drag has
        /// begun.
        /// </summary>
        private double mTimeSelEnd;
               
        //Mouse actions
        private enum MouseAction { None, Select };
        /// <summary>
        /// Whether a selection drag is in progress; only mouse-up resets it to None.
        /// </summary>
        private MouseAction mAction;
        /// <summary>
        /// Set by OnMouseMove to Select while the cursor is over the plot, and OnMouseDown starts a
        /// drag only when it is Select.
        /// </summary>
        private MouseAction mAtActionPoint;

        //Drag point details
        private enum DragPointType { None, TimeSelection };
        private class DragDetails
        {
            public DragPointType Type;
        }
        /// <summary>
        /// Created by OnMouseDown, and its Type decides which marker the drag moves.
        /// </summary>
        private DragDetails mDragPoint;

        private string mTimeAxisUnit;

        public ScopeDataChart() : base()
        {
            mTimeSelStart = -1;
            mTimeSelEnd = -1;       
            mAction = MouseAction.None;
            mAtActionPoint = MouseAction.None;
            mDragPoint = null;
            mTimeAxisUnit = "uS";
        }

       

        /// <summary>
        /// Removes the two dashed marker series by name, and each removal is skipped if that series
        /// is absent.
        /// </summary>
        private void ClearTimeSelection()
        {
            Series SelEnd = Series.FindByName("SelEnd");
            if (SelEnd != null)
            {
                Series.Remove(SelEnd);
            }
            Series SelStart = Series.FindByName("SelStart");
            if (SelStart != null)
            {
                Series.Remove(SelStart);
            }
        }

        /// <summary>
        /// The selection start is already held from the last hover move, so pressing only freezes
        /// it. Setting the end equal to the start makes a click without movement produce no zoom.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                
                switch (mAtActionPoint)
                {
                    case MouseAction.Select:
                        mAction = MouseAction.Select;
                        mDragPoint = new DragDetails();
                        mDragPoint.Type = DragPointType.TimeSelection;
                        mTimeSelEnd = mTimeSelStart;
                        break;
                }
            }
            
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The dashed markers are removed when the cursor leaves the control, but mAction is left
        /// unchanged.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            ClearTimeSelection();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Example: a drag from 5.678 back to 1.2371 rounds to 5.68 and 1.24, swaps to 1.24–5.68,
        /// then raises ZoomChanged. If both values round to the same number, no event is raised.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                switch (mAction)
                {
                    case MouseAction.Select:
                        ClearTimeSelection();

                        mTimeSelStart = Math.Round(mTimeSelStart, 2, MidpointRounding.AwayFromZero);
                        mTimeSelEnd = Math.Round(mTimeSelEnd, 2, MidpointRounding.AwayFromZero);

                        //Flip the details if the user dragged right to left which will mean the end is small than the start
                        if (mTimeSelEnd < mTimeSelStart)
                        {
                            double temp = mTimeSelEnd;
                            mTimeSelEnd = mTimeSelStart;
                            mTimeSelStart = temp; 
                        }
                        if (mTimeSelEnd > mTimeSelStart)
                        {
                            OnZoomChanged();
                        }
                        break;
                }
                mAction = MouseAction.None;
            }
            
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Returns before the base handler when the chart holds no series, so hover and drag
            // tracking need at least one series.
            if (Series.Count == 0)
            {
                return;
            }

            HitTestResult Tst = HitTest(e.X, e.Y);
            // Only the plot interior, data points and gridlines count as active. Axes, titles and
            // legends fall to the else branch below.
            if (Tst.ChartElementType == ChartElementType.PlottingArea || Tst.ChartElementType == ChartElementType.DataPoint || Tst.ChartElementType == ChartElementType.Gridlines)
            {
                double Time = Tst.ChartArea.AxisX.PixelPositionToValue(e.X);

                // The None case handles hovering, and the default case handles an active drag,
                // which in practice means Select.
                switch ((int)mAction)
                {
                    case (int)MouseAction.None: //This is when over active chart but no mouse button pressed
                        mTimeSelStart = Time;
                        this.Cursor = Cursors.VSplit; //Shows the |<> cursor for when over the series indicating action can be taken
                        mAtActionPoint = MouseAction.Select;

                        if (Series.FindByName("SelStart") == null)
                        {
                            Series.Add("SelStart");
                        }
                        else
                        {
                            Series["SelStart"].Points.Clear();
                        }

                        Series["SelStart"].Points.AddXY(Time, 0);
                        // The line spans from 0 to 95% of the secondary Y axis maximum. For
                        // example, a maximum of 200 gives a line from 0 to 190.
                        Series["SelStart"].Points.AddXY(Time, Tst.ChartArea.AxisY2.Maximum * 0.95);
                        Series["SelStart"].ChartType = SeriesChartType.Line;
                        Series["SelStart"].BorderDashStyle = ChartDashStyle.Dash;
                        Series["SelStart"].YAxisType = AxisType.Secondary;
                        Series["SelStart"].ChartArea = Tst.ChartArea.Name;


                        break;
                    default://Drag
                        // A drag state without drag details is treated as no drag. It is reset to
                        // None, and the method returns after the base call.
                        if (mDragPoint == null)
                        {
                            mAction = MouseAction.None;
                            base.OnMouseMove(e);
                            return;
                        }
                        else
                        {
                            switch (mDragPoint.Type)
                            {
                                case DragPointType.TimeSelection: //Move the end time vertical bar back and forth
                                    mTimeSelEnd = Time;
                                    if (Series.FindByName("SelEnd") == null)
                                    {
                                        Series.Add("SelEnd");
                                    }
                                    else
                                    {
                                        Series["SelEnd"].Points.Clear();
                                    }

                                    Series["SelEnd"].Points.AddXY(Time, 0);
                                    // This reaches 99.9% of the secondary maximum, slightly taller
                                    // than the start marker. A maximum of 200 gives 199.8.
                                    Series["SelEnd"].Points.AddXY(Time, Tst.ChartArea.AxisY2.Maximum * 0.999);
                                    Series["SelEnd"].ChartType = SeriesChartType.Line;
                                    Series["SelEnd"].BorderDashStyle = ChartDashStyle.Dash;
                                    Series["SelEnd"].YAxisType = AxisType.Secondary;
                                    Series["SelEnd"].ChartArea = Tst.ChartArea.Name;
                                    break;
                            }
                        }
                        break;
                }
            }
            else
            {
                // Leaving the active region cancels hover readiness so a press there starts
                // nothing. A drag that is already under way keeps going.
                this.Cursor = Cursors.Default;
                mAtActionPoint = MouseAction.None;
            } 
            base.OnMouseMove(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            HitTestResult Tst = HitTest(e.X, e.Y);
            // ChartArea is null when the cursor is outside every chart area, so the wheel is
            // ignored there.
            if(Tst!=null && Tst.ChartArea!=null)
            {
                double Time = Tst.ChartArea.AxisX.PixelPositionToValue(e.X);
                OnScroll(Time, e.Delta > 0);
            }
        }


        /// <summary>
        /// Raises ZoomChanged with the stored bounds only when a handler is attached. Subclasses
        /// can override this to act before or instead of raising it.
        /// </summary>
        protected virtual void OnZoomChanged()
        {
            if (ZoomChanged != null)
            {
                ZoomChanged(mTimeSelStart, mTimeSelEnd);
            }
        }

        /// <summary>
        /// Forwards the wheel position and direction to Scrolled subscribers if any are attached.
        /// </summary>
        protected virtual void OnScroll(double Time, bool ScrollUp)
        {
            if (Scrolled != null)
            {
                Scrolled(Time, ScrollUp);
            }
        }

        /// <summary>
        /// Write-only; the value is stored in mTimeAxisUnit, which starts as "uS".
        /// </summary>
        public string TimeAxisUnit
        {
            set { mTimeAxisUnit = value; }
        }

    }
}
