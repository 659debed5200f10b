/*
 * Draws a mux module's port map: a label for each port and a line for each connection, painted
 * into an off-screen bitmap that is then copied to the screen. OnPaint creates the bitmap when it
 * is missing, runs PaintControl on a fresh Graphics, and then copies the result. OnSizeChanged
 * drops the bitmap so that the next paint builds one at the new size. PaintControl reads ports
 * from MuxModule, which must be set before the first paint outside design mode. It also records
 * each label's colour for PortTextColors, and SetAllPortsEqualFlag changes how those colours and
 * the lines are chosen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;

namespace TestMonkey
{
    public class MuxConnectionDisplay : System.Windows.Forms.UserControl
    {
        // Windows message definitions
        private const int WM_PAINT   = 0x000F;
        private const int WM_ERASEBKGND = 0x0014;
        
        // Constants
        private const int CANVAS_X_SIZE = 200;
        /// <summary>
        /// Port draw points are given on a 200 by 150 canvas and scaled to the bitmap. For example,
        /// a 724-pixel-wide buffer gives an X factor of 3.62, so an XDrawPoint of 100 lands at x =
        /// 362.
        /// </summary>
        private const int CANVAS_Y_SIZE = 150;
        
        /// <summary>
        /// A port label, drawn centred on X and Y in its colour.
        /// </summary>
        private class TextItem
        {
            public int    X;
            public int    Y;
            public string Text;
            public Color  TextColor;
        }
        
        // Member variables
        private Graphics               mGdi;
        private Brush                  mBackBrush;
        private Bitmap                 mPaintBuffer;
        private float                  mXScaleFactor;
        private float                  mYScaleFactor;
        private TorridonMuxModule      mModule;
        private List<Color>            mTextColors;
        /// <summary>
        /// When true, lines take the port's own colour and output labels take the source's colour,
        /// with no grey for same-type links.
        /// </summary>
        private bool                   mPortsAreEqual;
        private System.ComponentModel.IContainer components;

        // constructors
        public MuxConnectionDisplay()
        {
            this.InitializeComponent();            
            
            // Set member variables to default values
            mModule        = null;
            mGdi           = null;
            mPaintBuffer   = null;
            mBackBrush     = new SolidBrush( Color.White );
            mPortsAreEqual = false;
        }

        // public methods
        public void SetAllPortsEqualFlag( Boolean Enable )
        {
            // The flag takes effect on the next repaint.
            mPortsAreEqual = Enable;
        }

        // private methods

        /**
         * Main painting routine
         */
         
        private void PaintControl()
        {
            TextItem            item;
            List<TextItem>      Names = new List<TextItem>();
            Point portA, portB;
            
            MuxModulePort source;
            Color portColor = Color.LightGray;
            
            // Set up the graphics object for our drawing
            mGdi.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            
            // Paint a white background and a black border
            mGdi.FillRectangle( mBackBrush, 0, 0, mPaintBuffer.Width, mPaintBuffer.Height );
            // The four lines trace the bitmap's outer pixel edge, so they end at Width - 1 and
            // Height - 1.
            mGdi.DrawLine( Pens.Black, 0, 0, mPaintBuffer.Width - 1, 0 );
            mGdi.DrawLine( Pens.Black, 0, 0, 0, mPaintBuffer.Height - 1 );
            mGdi.DrawLine( Pens.Black, 0, mPaintBuffer.Height - 1, mPaintBuffer.Width - 1, mPaintBuffer.Height - 1 );
            mGdi.DrawLine( Pens.Black, mPaintBuffer.Width - 1, 0, mPaintBuffer.Width - 1, mPaintBuffer.Height - 1 );
                        
            // Scale factors from a (CANVAS_X_SIZE * CANVAS_Y_SIZE) canvas to the actual dimensions of the buffer.
            mXScaleFactor = mPaintBuffer.Width  / ( float ) CANVAS_X_SIZE;
            mYScaleFactor = mPaintBuffer.Height / ( float ) CANVAS_Y_SIZE;            
            mGdi.ScaleTransform( mXScaleFactor, mYScaleFactor );
            // The transform is reset straight away, so the Graphics draws unscaled and every
            // coordinate below is multiplied by the scale factors by hand.
            mGdi.ResetTransform();

            // Don't paint the usual lines and names in design mode, just the rectangle and name.
            if ( !this.DesignMode )
            {
                // Outside design mode, mModule must be set, or this call throws.
                List<MuxModulePort> portData    = mModule.Model_GetPortData();
                List<Color>         textColors  = new List<Color>( portData.Count );

                // Show any connections which exist
                foreach ( MuxModulePort port in portData )
                {
                    // add text item for port name label
                    item        = new TextItem();
                    item.X      = ( int ) ( port.XDrawPoint * mXScaleFactor );
                    item.Y      = ( int ) ( port.YDrawPoint * mYScaleFactor );
                    item.Text   = port.PortType.ToString() + " " + port.PortName;
                    // Input labels take their port's colour; the colour of an output label is
                    // chosen below from its connection.
                    if ( port.PortType == MuxModulePort.MuxModulePortType.IN ) item.TextColor = port.PortColor;
                                        
                    // Check if current port has a connection
                    source = mModule.Model_GetPort( port.SourcePort );
                    if ( source != null )
                    {
                        // pick the line colour for this connection
                        if(false == mPortsAreEqual)
                        { 
                            // A link involving an input takes that input's colour. A link between
                            // two ports of the same type is drawn light grey.
                            if(MuxModulePort.MuxModulePortType.IN == port.PortType)
                            {portColor = port.PortColor;}
                            else if (MuxModulePort.MuxModulePortType.IN == source.PortType)
                            {portColor = source.PortColor;}

                            if (port.PortType == source.PortType)
                            {   //no in orangeand out arrows like the muxbox if ports are equal
                                portColor = Color.LightGray;
                            }


                        }
                        else
                        { portColor = port.PortColor; }


                        // calculate where lines should join the ports, keep inbound lines away from outbound lines
                        portA   = new Point( port.XDrawPoint, port.YDrawPoint );
                        portB   = new Point( source.XDrawPoint, source.YDrawPoint );
                        portB.X = ( int ) ( portB.X * mXScaleFactor );
                        portA.X = ( int ) ( portA.X * mXScaleFactor );
                        portB.Y = ( int ) ( portB.Y * mYScaleFactor );                        
                        portA.Y = ( int ) ( portA.Y * mYScaleFactor );
                        
                        // The ends are moved by half the label width so that the line meets the
                        // label's edge rather than its centre. With the source left of the port by
                        // more than 5 pixels, the source end moves right and the port end moves
                        // left. With the source to the right, the reverse happens. Within 5
                        // pixels, both ends move left.
                        if( ( portB.X <= portA.X ) && ( Math.Abs( portB.X - portA.X ) > 5 ) )
                        {
                            portB.X += ( mModule.PortNameDisplayWidth / 2);
                            portA.X -= ( mModule.PortNameDisplayWidth / 2);
                        }
                        else if ( Math.Abs( portB.X - portA.X ) > 5 )
                        {
                            portB.X -= ( mModule.PortNameDisplayWidth / 2);
                            portA.X += ( mModule.PortNameDisplayWidth / 2);
                        }
                        else
                        {
                            portB.X -= ( mModule.PortNameDisplayWidth / 2);
                            portA.X -= ( mModule.PortNameDisplayWidth / 2);
                        }
                      
                        
                        // draw connection
                        if ( source.SourcePort == port.PortName )
                        {
                            mGdi.DrawLine( new Pen( new SolidBrush( portColor ), 2 ), portB, portA );
                            if ( port.PortType == MuxModulePort.MuxModulePortType.OUT )
                            {
                                // For a two-way output port, the label takes the input source's
                                // colour, or grey when the source is not an input; with the equal
                                // flag it always takes the source's colour.
                                if(false == mPortsAreEqual)
                                {
                                    if (MuxModulePort.MuxModulePortType.IN == source.PortType)
                                    { item.TextColor = source.PortColor; }
                                    else
                                    { item.TextColor = Color.LightGray; }
                                }
                                else
                                { item.TextColor = source.PortColor;}
                            }
                        }
                        else
                        {
                            Pen tmpPen = new Pen(new SolidBrush(portColor), 1);
                            tmpPen.DashStyle = DashStyle.DashDot;
                            tmpPen.StartCap = LineCap.RoundAnchor;
                            tmpPen.EndCap = LineCap.ArrowAnchor;
                            mGdi.DrawLine( tmpPen , portB, portA );
                            if ( port.PortType == MuxModulePort.MuxModulePortType.OUT )
                            {
                                // One-way links fade the label to alpha 100 in the colour of the
                                // source (for outputs) or the port (for inputs).
                                item.TextColor = Color.FromArgb( 100, source.PortColor.R, source.PortColor.G, source.PortColor.B );
                            }
                            else
                            {
                                item.TextColor = Color.FromArgb( 100, port.PortColor.R, port.PortColor.G, port.PortColor.B );
                            }
                        }
                    }
                    else
                    {
                        item.TextColor = Color.Black;
                    }
                    // add text to list
                    Names.Add( item );
                    textColors.Add( item.TextColor );
                }
                
                // Paint the text
                DrawTextItems( Names );
                // The list is replaced only after a full pass, one colour per port in the order of
                // the port data.
                mTextColors = textColors;
                
            }
       }

        /// <summary>
        /// Each label is centred on its point by subtracting half its measured width and height.
        /// </summary>
        private void DrawTextItems( List<TextItem> TextList )
        {
            Font   font = new Font( "ariel", 10, FontStyle.Bold );
            Brush  brush;
            SizeF  textDimensions;
            
            // Get size for font
            foreach ( TextItem item in TextList )
            {
                brush          = new SolidBrush( item.TextColor );
                textDimensions = mGdi.MeasureString( item.Text, font );
                mGdi.DrawString( item.Text, font, brush, new PointF( ( int ) ( item.X - textDimensions.Width / 2 ), item.Y - ( int ) ( textDimensions.Height / 2 ) ) );
            }
        }

        /**
         * Overriden message handlers to provide control painting
         */

        protected override void OnPaint ( PaintEventArgs e )
        {
            // A zero-sized client area is skipped, because a bitmap needs a positive width and
            // height.
            if ( this.ClientSize.Width > 0 )
            {
                if ( this.ClientSize.Height > 0 )
                {
                    // Create a buffer bitmap which we will paint into
                    // This prevents flickering when the control is repainted
                    if ( mPaintBuffer == null ) mPaintBuffer = new Bitmap( this.ClientSize.Width, this.ClientSize.Height );
                    // A new Graphics is made for each paint and disposed once PaintControl
                    // returns; the bitmap itself is kept between paints.
                    mGdi = Graphics.FromImage( mPaintBuffer );
                    
                    // Paint the buffer
                    PaintControl();
                    mGdi.Dispose();
                    
                    // Transfer the bitmap buffer to the screen
                    e.Graphics.DrawImageUnscaled( mPaintBuffer, 0, 0 );
                }
            }
        }
        
        
        protected override void OnSizeChanged ( EventArgs e )
        {
            // Dropping the bitmap on resize makes the next OnPaint create one matching the new
            // client size.
            if ( mPaintBuffer != null )
            {
                mPaintBuffer.Dispose();
                mPaintBuffer = null;
            }
                        
            base.OnSizeChanged( e );
        }
        
        /// <summary>
        /// Left empty because the buffer covers the whole client area; erasing first would make the
        /// control flicker.
        /// </summary>
        protected override void OnPaintBackground ( PaintEventArgs e )
        {
         
        }

        // accessors

        /// <summary>
        /// Get or set the module that will provide the port map,
        /// this must be a child of the TorridonMuxModule class.
        /// </summary>
        public TorridonMuxModule MuxModule
        {
            get 
            {
                return mModule; 
            }
            set 
            {
                this.mModule = value;
            }
        }

        /// <summary>
        /// Get a list of Color objects representing the text color for each port in the display.
        /// </summary>
        public List<Color> PortTextColors
        {
            get
            {
                // Null until the first paint outside design mode.
                return mTextColors;
            }
        }

         
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Sets the control's default size to 724 by 328.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MuxConnectionDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MuxConnectionDisplay";
            this.Size = new System.Drawing.Size( 724, 328 );
            this.ResumeLayout( false );

        }
    }
}
