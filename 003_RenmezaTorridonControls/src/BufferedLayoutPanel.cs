/*
 * Table layout panel with double buffering switched on at construction, to reduce repaint flicker.
 */
using System.Windows.Forms;

namespace Renmeza.Torridon.Controls
{
    public class BufferedLayoutPanel : TableLayoutPanel
    {

        public BufferedLayoutPanel()
        {
            this.DoubleBuffered = true;
        }
    }
}
