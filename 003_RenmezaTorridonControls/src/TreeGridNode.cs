using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Renmeza.Controls.TreeGrid
{
    /// <summary>
    /// A row of a TreeGridView that holds child nodes. A node is sited (a row of the grid) while
    /// its parent is sited and expanded; the grid's hidden root is always sited and expanded, so
    /// every top-level node has it as Parent.
    /// </summary>
    public class TreeGridNode : DataGridViewRow
    {
        private TreeGridNodeCollection mNodes;
        private bool mIsExpanded;
        private bool mExpanding;

        public TreeGridNode()
        {
            mNodes = new TreeGridNodeCollection(this);
        }

        internal TreeGridNode(TreeGridView Grid) : this()
        {
            this.Grid = Grid;
            mIsExpanded = true;
            IsSited = true;
        }

        public TreeGridNodeCollection Nodes
        {
            get { return mNodes; }
        }

        public TreeGridNode Parent { get; internal set; }

        public bool HasChildren
        {
            get { return mNodes.Count > 0; }
        }

        public bool IsExpanded
        {
            get { return mIsExpanded; }
        }

        public bool IsSited { get; internal set; }

        internal TreeGridView Grid { get; set; }

        /// <summary>
        /// 1 for a top-level node, 0 for the root.
        /// </summary>
        internal int Level
        {
            get { return Parent == null ? 0 : Parent.Level + 1; }
        }

        /// <summary>
        /// Grid index of the last row shown for this node and its descendants.
        /// </summary>
        internal int LastRowIndex
        {
            get { return (mIsExpanded && HasChildren) ? mNodes.Last.LastRowIndex : Index; }
        }

        /// <summary>
        /// Shows the children under this node unless a NodeExpanding handler cancels. A call made
        /// while the node's own NodeExpanding handler runs (e.g. from a message box it shows) is
        /// ignored.
        /// </summary>
        public void Expand()
        {
            if (mIsExpanded || mExpanding) { return; }
            bool mProceed;
            mExpanding = true;
            try { mProceed = Grid.RaiseExpanding(this); }
            finally { mExpanding = false; }
            if (!mProceed) { return; }
            mIsExpanded = true;
            if (IsSited)
            {
                int mRow = Index + 1;
                foreach (TreeGridNode mChild in mNodes) { Grid.SiteNode(mChild, ref mRow); }
            }
            Grid.RaiseExpanded(this);
        }

        /// <summary>
        /// Hides the children under this node unless a NodeCollapsing handler cancels.
        /// </summary>
        public void Collapse()
        {
            if (!mIsExpanded || !Grid.RaiseCollapsing(this)) { return; }
            if (IsSited) { Grid.UnsiteNode(this, false); }
            mIsExpanded = false;
            Grid.RaiseCollapsed(this);
        }
    }

    /// <summary>
    /// The child nodes of a TreeGridNode, kept in display order.
    /// </summary>
    public class TreeGridNodeCollection : IEnumerable<TreeGridNode>
    {
        private List<TreeGridNode> mList;
        private TreeGridNode mOwner;

        internal TreeGridNodeCollection(TreeGridNode Owner)
        {
            mList = new List<TreeGridNode>();
            mOwner = Owner;
        }

        public int Count
        {
            get { return mList.Count; }
        }

        internal TreeGridNode Last
        {
            get { return mList[mList.Count - 1]; }
        }

        public TreeGridNode Add()
        {
            return Add(new object[0]);
        }

        /// <summary>
        /// Adds a last child whose cells, made from the grid's columns, take Values in column
        /// order. Its row goes into the grid at once if the owner's row is shown and expanded.
        /// </summary>
        public TreeGridNode Add(params object[] Values)
        {
            TreeGridNode mNode = new TreeGridNode();
            mNode.Grid = mOwner.Grid;
            mNode.Parent = mOwner;
            mNode.CreateCells(mOwner.Grid, Values);
            int mRow = (mList.Count > 0) ? Last.LastRowIndex + 1 : mOwner.Index + 1;
            mList.Add(mNode);
            if (mOwner.IsSited && mOwner.IsExpanded) { mOwner.Grid.SiteNode(mNode, ref mRow); }
            return mNode;
        }

        public void Remove(TreeGridNode Node)
        {
            if (Node.IsSited) { mOwner.Grid.UnsiteNode(Node, true); }
            mList.Remove(Node);
            Node.Parent = null;
        }

        public void Clear()
        {
            while (mList.Count > 0) { Remove(Last); }
        }

        internal bool IsLast(TreeGridNode Node)
        {
            return mList.Count > 0 && Last == Node;
        }

        public IEnumerator<TreeGridNode> GetEnumerator()
        {
            return mList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mList.GetEnumerator();
        }
    }
}
