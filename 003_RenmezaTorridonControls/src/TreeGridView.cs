using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Renmeza.Controls.TreeGrid
{
    public delegate void ExpandingEventHandler(object sender, ExpandingEventArgs e);
    public delegate void ExpandedEventHandler(object sender, ExpandedEventArgs e);
    public delegate void CollapsingEventHandler(object sender, CollapsingEventArgs e);
    public delegate void CollapsedEventHandler(object sender, CollapsedEventArgs e);

    /// <summary>
    /// Raised before a node shows its children; setting Cancel keeps it collapsed.
    /// </summary>
    public class ExpandingEventArgs : CancelEventArgs
    {
        public ExpandingEventArgs(TreeGridNode Node) { this.Node = Node; }
        public TreeGridNode Node { get; private set; }
    }

    public class ExpandedEventArgs : System.EventArgs
    {
        public ExpandedEventArgs(TreeGridNode Node) { this.Node = Node; }
        public TreeGridNode Node { get; private set; }
    }

    /// <summary>
    /// Raised before a node hides its children; setting Cancel keeps it expanded.
    /// </summary>
    public class CollapsingEventArgs : CancelEventArgs
    {
        public CollapsingEventArgs(TreeGridNode Node) { this.Node = Node; }
        public TreeGridNode Node { get; private set; }
    }

    public class CollapsedEventArgs : System.EventArgs
    {
        public CollapsedEventArgs(TreeGridNode Node) { this.Node = Node; }
        public TreeGridNode Node { get; private set; }
    }

    /// <summary>
    /// A DataGridView whose rows form a tree. Nodes holds the top-level rows (the children of a
    /// hidden root node); a node's children are rows of the grid only while every ancestor is
    /// expanded. The TreeGridColumn's cells draw the indentation and the +/- glyph, and a click on
    /// the glyph expands or collapses the node.
    /// </summary>
    public class TreeGridView : DataGridView
    {
        private TreeGridNode mRoot;

        public event ExpandingEventHandler NodeExpanding;
        public event ExpandedEventHandler NodeExpanded;
        public event CollapsingEventHandler NodeCollapsing;
        public event CollapsedEventHandler NodeCollapsed;

        public TreeGridView()
        {
            mRoot = new TreeGridNode(this);
            ShowLines = true;
        }

        public TreeGridNodeCollection Nodes
        {
            get { return mRoot.Nodes; }
        }

        /// <summary>
        /// Held for the designer; the nodes draw their column's DefaultNodeImage.
        /// </summary>
        public ImageList ImageList { get; set; }

        /// <summary>
        /// Draws dotted lines joining each node to its parent and siblings.
        /// </summary>
        public bool ShowLines { get; set; }

        internal bool RaiseExpanding(TreeGridNode Node)
        {
            ExpandingEventArgs e = new ExpandingEventArgs(Node);
            if (NodeExpanding != null) { NodeExpanding(this, e); }
            return !e.Cancel;
        }

        internal void RaiseExpanded(TreeGridNode Node)
        {
            if (NodeExpanded != null) { NodeExpanded(this, new ExpandedEventArgs(Node)); }
        }

        internal bool RaiseCollapsing(TreeGridNode Node)
        {
            CollapsingEventArgs e = new CollapsingEventArgs(Node);
            if (NodeCollapsing != null) { NodeCollapsing(this, e); }
            return !e.Cancel;
        }

        internal void RaiseCollapsed(TreeGridNode Node)
        {
            if (NodeCollapsed != null) { NodeCollapsed(this, new CollapsedEventArgs(Node)); }
        }

        /// <summary>
        /// Inserts the node's row at RowIndex, followed by its visible descendants, and moves
        /// RowIndex past them.
        /// </summary>
        internal void SiteNode(TreeGridNode Node, ref int RowIndex)
        {
            Rows.Insert(RowIndex++, Node);
            Node.IsSited = true;
            if (Node.IsExpanded)
            {
                foreach (TreeGridNode mChild in Node.Nodes) { SiteNode(mChild, ref RowIndex); }
            }
        }

        /// <summary>
        /// Removes the rows of the node's visible descendants, and the node's own row unless it is
        /// the hidden root.
        /// </summary>
        internal void UnsiteNode(TreeGridNode Node, bool Self)
        {
            foreach (TreeGridNode mChild in Node.Nodes)
            {
                if (mChild.IsSited) { UnsiteNode(mChild, true); }
            }
            if (Self)
            {
                Rows.Remove(Node);
                Node.IsSited = false;
            }
        }

        /// <summary>
        /// Rows are enumerated by position, as on Windows, where a loop over the rows may expand
        /// or collapse a node (Mono's own enumerator throws once rows are inserted).
        /// </summary>
        protected override DataGridViewRowCollection CreateRowsInstance()
        {
            return new TreeGridRowCollection(this);
        }

        private class TreeGridRowCollection : DataGridViewRowCollection, IEnumerable
        {
            public TreeGridRowCollection(DataGridView Grid) : base(Grid) { }

            IEnumerator IEnumerable.GetEnumerator()
            {
                for (int i = 0; i < Count; i++) { yield return this[i]; }
            }
        }

        /// <summary>
        /// A cell with no value shows its column's NullValue image, as on Windows; Mono's image
        /// cells ignore NullValue (and its inherited style replaces it with "") and draw a red X.
        /// </summary>
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            object mNullValue = Columns[e.ColumnIndex].DefaultCellStyle.NullValue;
            if (!e.FormattingApplied && e.Value == null && mNullValue is Image) { e.Value = mNullValue; e.FormattingApplied = true; }
        }

        /// <summary>
        /// A press on a tree cell's glyph toggles its node before the grid handles the press.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            HitTestInfo mHit = HitTest(e.X, e.Y);
            if (mHit.Type == DataGridViewHitTestType.Cell)
            {
                TreeGridNode mNode = Rows[mHit.RowIndex] as TreeGridNode;
                TreeGridCell mCell = Rows[mHit.RowIndex].Cells[mHit.ColumnIndex] as TreeGridCell;
                Rectangle mBounds = GetCellDisplayRectangle(mHit.ColumnIndex, mHit.RowIndex, false);
                if (mNode != null && mCell != null && mNode.HasChildren && mCell.LocationWithinGlyphBounds(new Point(e.X - mBounds.X, e.Y - mBounds.Y)))
                {
                    if (mNode.IsExpanded) { mNode.Collapse(); }
                    else { mNode.Expand(); }
                }
            }
            base.OnMouseDown(e);
        }
    }
}
