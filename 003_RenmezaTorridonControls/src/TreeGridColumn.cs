using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Renmeza.Controls.TreeGrid
{
    /// <summary>
    /// The column of a TreeGridView that shows the tree: its cells are TreeGridCells.
    /// </summary>
    public class TreeGridColumn : DataGridViewTextBoxColumn
    {
        public TreeGridColumn()
        {
            CellTemplate = new TreeGridCell();
        }

        /// <summary>
        /// Drawn after the glyph of every node in this column when set.
        /// </summary>
        public Image DefaultNodeImage { get; set; }

        public override object Clone()
        {
            TreeGridColumn mColumn = (TreeGridColumn)base.Clone();
            mColumn.DefaultNodeImage = DefaultNodeImage;
            return mColumn;
        }
    }

    /// <summary>
    /// A text cell indented by its node's level, with the +/- glyph of a node that has children
    /// (and the tree lines when the grid shows them) drawn in the indentation.
    /// </summary>
    public class TreeGridCell : DataGridViewTextBoxCell
    {
        private const int INDENT_WIDTH = 16;
        private const int GLYPH_SIZE = 8;

        private TreeGridNode Node
        {
            get { return OwningRow as TreeGridNode; }
        }

        private Image NodeImage
        {
            get { return (OwningColumn is TreeGridColumn) ? ((TreeGridColumn)OwningColumn).DefaultNodeImage : null; }
        }

        /// <summary>
        /// Left edge of the node's glyph slot within the cell.
        /// </summary>
        private int GlyphLeft
        {
            get { return (Node == null) ? 0 : (Node.Level - 1) * INDENT_WIDTH; }
        }

        /// <summary>
        /// Width before the text: indentation, glyph slot and image.
        /// </summary>
        private int TextIndent
        {
            get { return GlyphLeft + INDENT_WIDTH + ((NodeImage != null) ? NodeImage.Width + 2 : 0); }
        }

        /// <summary>
        /// True when Location, relative to the cell's top left corner, is in the glyph's slot.
        /// </summary>
        public bool LocationWithinGlyphBounds(Point Location)
        {
            return Node != null && Location.X >= GlyphLeft && Location.X < GlyphLeft + INDENT_WIDTH && Location.Y >= 0 && Location.Y < OwningRow.Height;
        }

        protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
        {
            Size mSize = base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
            return new Size(mSize.Width + TextIndent, mSize.Height);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            TreeGridNode mNode = Node;
            if (mNode == null || mNode.Parent == null)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                return;
            }
            Padding mPadding = cellStyle.Padding;
            cellStyle.Padding = new Padding(mPadding.Left + TextIndent, mPadding.Top, mPadding.Right, mPadding.Bottom);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

            int mMidX = cellBounds.Left + GlyphLeft + INDENT_WIDTH / 2;
            int mMidY = cellBounds.Top + cellBounds.Height / 2;
            if (((TreeGridView)DataGridView).ShowLines)
            {
                using (Pen mPen = new Pen(SystemColors.ControlDark))
                {
                    mPen.DashStyle = DashStyle.Dot;
                    // This node's branch: up to the parent (not above the first top-level row),
                    // down to the next sibling, and across to the text.
                    int mTop = (mNode.Level == 1 && rowIndex == 0) ? mMidY : cellBounds.Top;
                    int mBottom = mNode.Parent.Nodes.IsLast(mNode) ? mMidY : cellBounds.Bottom;
                    graphics.DrawLine(mPen, mMidX, mTop, mMidX, mBottom);
                    graphics.DrawLine(mPen, mMidX, mMidY, mMidX + INDENT_WIDTH / 2, mMidY);
                    // The lines of ancestors that have later siblings pass through this row.
                    int mX = mMidX;
                    for (TreeGridNode mAncestor = mNode.Parent; mAncestor.Parent != null; mAncestor = mAncestor.Parent)
                    {
                        mX -= INDENT_WIDTH;
                        if (!mAncestor.Parent.Nodes.IsLast(mAncestor)) { graphics.DrawLine(mPen, mX, cellBounds.Top, mX, cellBounds.Bottom); }
                    }
                }
            }
            if (mNode.HasChildren)
            {
                Rectangle mGlyph = new Rectangle(mMidX - GLYPH_SIZE / 2, mMidY - GLYPH_SIZE / 2, GLYPH_SIZE, GLYPH_SIZE);
                graphics.FillRectangle(SystemBrushes.Window, mGlyph);
                graphics.DrawRectangle(SystemPens.ControlDark, mGlyph);
                graphics.DrawLine(SystemPens.ControlText, mGlyph.Left + 2, mMidY, mGlyph.Right - 2, mMidY);
                if (!mNode.IsExpanded) { graphics.DrawLine(SystemPens.ControlText, mMidX, mGlyph.Top + 2, mMidX, mGlyph.Bottom - 2); }
            }
            if (NodeImage != null)
            {
                graphics.DrawImage(NodeImage, cellBounds.Left + GlyphLeft + INDENT_WIDTH, mMidY - NodeImage.Height / 2);
            }
        }
    }
}
