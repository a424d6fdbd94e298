/*
 * Wraps one grid node and answers everything about it by asking the node, its PrivateContext, the
 * layout and the grid each time, so a Row holds no state of its own apart from those two
 * references. Tree members walk the node's parent, its children and the context's flat Rows list,
 * and a node counts as shown when its visibleIndex is not negative. The height is stored on the
 * node, falling back to preference defaults. An appearance set on a row is kept in the grid's row
 * table under the node's key, and every change repaints the row and raises a grid event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cysavan.Net.Data;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// A row of the grid: a light view over a node. Two rows over the same node are equal.
    /// </summary>
    public sealed class Row
    {
        /// <summary>
        /// Never null, because the constructor rejects null; no member checks it again.
        /// </summary>
        private readonly Node _node;
        /// <summary>
        /// May be null; then Bounds is empty and a height change does not invalidate any layout.
        /// </summary>
        private readonly ScrollableLayout _layout;

        public Row(Node node, ScrollableLayout layout)
        {
            // Rejecting null here lets every member use _node without a check.
            if (node == null)
                throw new ArgumentNullException("node");
            _node = node;
            _layout = layout;
        }

        #region Identity

        public Node node
        {
            get { return _node; }
        }

        public Grid Grid
        {
            get { return _node.Grid; }
        }

        public Header Header
        {
            get { return _node.Header; }
        }

        public IDataAccessor DataAccessor
        {
            get { return _node.DataAccessor; }
        }

        public object DataObject
        {
            // Null when the node has no data accessor.
            get { return _node.DataAccessor != null ? _node.DataAccessor.DataObject : null; }
        }

        public bool IsGroup
        {
            get { return _node.IsGroup; }
        }

        /// <summary>
        /// The data level of the row: 0 for the top rows, group rows left out.
        /// </summary>
        public int Level
        {
            get { return _node.DataLevel; }
        }

        /// <summary>
        /// Equality compares node references only, so Row instances created by separate calls
        /// (indexers, Parent, Children) over one node are equal whatever layout they carry.
        /// </summary>
        public override bool Equals(object obj)
        {
            Row row = obj as Row;
            return row != null && row._node == _node;
        }

        public override int GetHashCode()
        {
            // Equal rows share one node and so one Id, which keeps this consistent with Equals.
            return _node.Id;
        }

        #endregion

        #region Cells

        public Cell this[Column column]
        {
            // Each access creates a new Cell; the column is not checked against the row's header.
            get { return new Cell(this, column); }
        }

        /// <summary>
        /// The cell of the index-th visible column of the row's header, or null.
        /// </summary>
        public Cell this[int index]
        {
            get
            {
                Header header = Header;
                // Null when the row has no header.
                Column column = header != null ? header.VisibleColumns[index] : null;
                return column != null ? new Cell(this, column) : null;
            }
        }

        /// <summary>
        /// The cell of the header's column with the given id, or null.
        /// </summary>
        public Cell this[string id]
        {
            get
            {
                Header header = Header;
                Column column = header != null ? header[id] : null;
                return column != null ? new Cell(this, column) : null;
            }
        }

        #endregion

        #region Tree

        public Row Parent
        {
            get
            {
                Node parent = _node.parent;
                // The context's RootNode is hidden, so top-level rows report no parent, just like
                // detached nodes.
                return parent == null || parent is RootNode ? null : new Row(parent, _layout);
            }
        }

        public IEnumerable<Row> Children
        {
            get
            {
                // Iterates over an array copied when enumeration starts, so children added or
                // removed during the loop do not affect it.
                foreach (Node child in _node.children.ToArray())
                    yield return new Row(child, _layout);
            }
        }

        public bool Expanded
        {
            get { return _node.Expanded; }
            set { _node.Expanded = value; }
        }

        public bool HasNonFilteredChildren
        {
            get { return _node.HasShownChildren; }
        }

        public Row FirstVisibleChild
        {
            get
            {
                // A hidden row reports no visible children.
                if (Visible)
                    foreach (Node child in _node.children)
                        if (child.visibleIndex >= 0)
                            return new Row(child, _layout);
                return null;
            }
        }

        public Row LastVisibleChild
        {
            get
            {
                if (Visible)
                    for (int i = _node.children.Count - 1; i >= 0; i--)
                        if (_node.children[i].visibleIndex >= 0)
                            return new Row(_node.children[i], _layout);
                return null;
            }
        }

        public bool IsFirstVisibleChild
        {
            get
            {
                Node parent = _node.parent;
                // Top-level rows still have the RootNode as parent, so they are checked like any
                // other row.
                if (parent == null || !Visible)
                    return false;
                // The first shown sibling decides the answer: true only when it is this node.
                foreach (Node child in parent.children)
                    if (child.visibleIndex >= 0)
                        return child == _node;
                return false;
            }
        }

        public bool IsLastVisibleChild
        {
            get
            {
                Node parent = _node.parent;
                if (parent == null || !Visible)
                    return false;
                for (int i = parent.children.Count - 1; i >= 0; i--)
                    if (parent.children[i].visibleIndex >= 0)
                        return parent.children[i] == _node;
                return false;
            }
        }

        /// <summary>
        /// The nearest shown row above with the same level.
        /// </summary>
        public Row PrevVisible
        {
            get { return FindVisible(-1); }
        }

        /// <summary>
        /// The nearest shown row below with the same level.
        /// </summary>
        public Row NextVisible
        {
            get { return FindVisible(1); }
        }

        /// <summary>
        /// Walks the context's display list from this row's visibleIndex in the direction of step,
        /// skipping rows whose RealLevel differs, and it does not stop at a shallower row. With
        /// A(0), A1(1), A2(1), B(0), B1(1), NextVisible of A2 skips B and returns B1. It compares
        /// RealLevel, not the data Level exposed above.
        /// </summary>
        private Row FindVisible(int step)
        {
            PrivateContext context = _node.PrivateContext;
            if (context == null || !Visible)
                return null;
            int level = _node.RealLevel;
            for (int i = _node.visibleIndex + step; i >= 0 && i < context.Rows.Count; i += step)
            {
                Node node = context.Rows[i];
                if (node.RealLevel == level)
                    return new Row(node, _layout);
            }
            return null;
        }

        /// <summary>
        /// Adds a child row for the data object.
        /// </summary>
        public Row Add(object dataObject)
        {
            // The new node goes after this row's existing children.
            return _node.Insert(dataObject, InsertionType.End);
        }

        public void Remove()
        {
            _node.Remove();
        }

        #endregion

        #region State

        public bool Visible
        {
            get { return _node.Visible; }
        }

        public int VisibleIndex
        {
            // A hidden row reports -1 whatever its node's visibleIndex holds.
            get { return _node.Visible ? _node.visibleIndex : -1; }
        }

        public bool Selected
        {
            get { return _node.Selected; }
            set { _node.Selected = value; }
        }

        public bool Focused
        {
            get
            {
                PrivateContext context = _node.PrivateContext;
                // A hidden row never reports focus, even if the context still points at its node.
                return context != null && context.FocusedNode == _node && Visible;
            }
            set
            {
                PrivateContext context = _node.PrivateContext;
                if (context == null)
                    return;
                // Setting true on a hidden row does nothing; setting false clears focus
                // (FocusedRow -1) only when this row holds it.
                if (value)
                {
                    if (Visible)
                        context.FocusedRow = _node.visibleIndex;
                }
                else if (context.FocusedNode == _node)
                    context.FocusedRow = -1;
            }
        }

        public void EnsureVisible()
        {
            _node.EnsureVisible();
        }

        #endregion

        #region Layout and painting

        public int Height
        {
            get
            {
                // A height of zero or less means none was set, so the default for group or regular
                // rows is used.
                if (_node.height > 0)
                    return _node.height;
                return _node.IsGroup ? Preferences.Grid.GroupRowDefaultHeight : Preferences.Grid.RowDefaultHeight;
            }
            set
            {
                // Clamped up to the preference minimum, then compared with the effective height,
                // so setting the current default on a row with no stored height stores nothing and
                // raises no event. With a minimum of 10, a value of 3 becomes 10.
                int height = Math.Max(Preferences.Grid.RowMinimalHeight, value);
                if (height != Height)
                {
                    _node.height = height;
                    // The layout is invalidated before the event fires, so handlers see row
                    // positions that will be recomputed.
                    if (_layout != null)
                        _layout.Invalidate();
                    Grid grid = Grid;
                    if (grid != null)
                        grid.impl.FireRowHeightChanged(this);
                }
            }
        }

        /// <summary>
        /// Fits the height to the highest cell text.
        /// </summary>
        public void Adjust()
        {
            Header header = Header;
            Grid grid = Grid;
            if (header == null || grid == null)
                return;
            // Starting from the default means Adjust never makes a row lower than the default
            // height.
            int height = _node.IsGroup ? Preferences.Grid.GroupRowDefaultHeight : Preferences.Grid.RowDefaultHeight;
            using (Graphics graphics = grid.CreateGraphics())
            {
                foreach (Column column in header.VisibleColumns)
                {
                    Cell cell = new Cell(this, column);
                    string text = cell.Text;
                    // Empty cells do not count towards the height.
                    if (string.IsNullOrEmpty(text))
                        continue;
                    Font font = column.Appearance.CellFont ?? grid.impl.Render.DefaultFont;
                    using (StringFormat format = column.Appearance.CellTextSettings.CreateFormat(PaintHelper.AutoAlignment(column.Appearance.CellTextAlignment, cell.DataField)))
                    {
                        // Each text is measured wrapped to its column width, at least 1 pixel so a
                        // zero-width column still measures; 4 pixels are added after rounding up,
                        // so a measured 15.2 gives 20.
                        SizeF size = graphics.MeasureString(text, font, Math.Max(1, column.Width), format);
                        height = Math.Max(height, (int)Math.Ceiling(size.Height) + 4);
                    }
                }
            }
            // Goes through the setter, so the minimum clamp, layout invalidation and event all
            // apply.
            Height = height;
        }

        /// <summary>
        /// The row's rectangle on the grid, from its hierarchical indent to the right edge, or empty
        /// when the row is not on screen.
        /// </summary>
        public Rectangle Bounds
        {
            get { return _layout != null ? _layout.GetRowBounds(_node) : Rectangle.Empty; }
        }

        public Rectangle RowSelectorBounds
        {
            get
            {
                Grid grid = Grid;
                Rectangle bounds = Bounds;
                if (grid == null || bounds.IsEmpty || !grid.RowSelector.Visible)
                    return Rectangle.Empty;
                // The selector starts at x 0 and spans the row's vertical extent.
                return new Rectangle(0, bounds.Y, grid.RowSelector.Width, bounds.Height);
            }
        }

        /// <summary>
        /// The indent between the row selector and the row.
        /// </summary>
        public Rectangle HierarchicalIndent
        {
            get
            {
                Grid grid = Grid;
                Rectangle bounds = Bounds;
                if (grid == null || bounds.IsEmpty)
                    return Rectangle.Empty;
                int left = grid.RowSelector.Visible ? grid.RowSelector.Width : 0;
                // The width is clamped to 0 so that a row starting left of the selector's edge
                // gives no negative width.
                return new Rectangle(left, bounds.Y, Math.Max(0, bounds.X - left), bounds.Height);
            }
        }

        /// <summary>
        /// The expansion button's area: the last step of the indent.
        /// </summary>
        public Rectangle ExpandButtonBounds
        {
            get
            {
                Grid grid = Grid;
                Rectangle bounds = Bounds;
                if (grid == null || bounds.IsEmpty || grid.Hierarchy.ButtonBehaviour == ExpansionButtonBehaviour.HideAlways)
                    return Rectangle.Empty;
                // With HideWhenNoChildren, rows with no shown children get no button area.
                if (grid.Hierarchy.ButtonBehaviour == ExpansionButtonBehaviour.HideWhenNoChildren && !HasNonFilteredChildren)
                    return Rectangle.Empty;
                // The x comes from the indent of the level above, so the button fills the last
                // indent step before the row, ButtonWidth pixels wide.
                int x = PaintHelper.HierarchicalIndent(grid, _node.RealLevel - 1);
                return new Rectangle(x, bounds.Y, grid.Hierarchy.ButtonWidth, bounds.Height);
            }
        }

        /// <summary>
        /// The row's own appearance if one was set, else the group rows' one for a group, else the
        /// even or odd rows' one of its header.
        /// </summary>
        public Appearance Appearance
        {
            get
            {
                Grid grid = Grid;
                if (grid == null)
                    return Preferences.Grid.EvenRowsAppearance;
                long key = KeyBuilder.GetRowKey(_node);
                // A row's own appearance takes precedence over group and even/odd appearances.
                if (grid.impl.Rows.IsSet(key))
                    return grid.impl.Rows[key];
                if (_node.IsGroup)
                    return grid.Appearance.GroupRows;
                // Parity comes from VisibleIndex; a hidden row has -1, and -1 % 2 is -1 in C#, so
                // it counts as odd.
                bool even = VisibleIndex % 2 == 0;
                Header header = Header;
                if (header != null)
                    return even ? header.Appearance.EvenRows : header.Appearance.OddRows;
                return even ? grid.impl.GetFinalEvenAppearance() : grid.impl.GetFinalOddAppearance();
            }
            set
            {
                Grid grid = Grid;
                if (grid == null)
                    return;
                long key = KeyBuilder.GetRowKey(_node);
                // Null removes the row's own appearance, so the getter falls back again.
                if (value == null)
                    grid.impl.Rows.Remove(key);
                else
                    grid.impl.Rows[key] = value;
                // Repaints before raising the event.
                Invalidate();
                grid.impl.FireRowAppearanceChanged(this);
            }
        }

        public void Invalidate()
        {
            Grid grid = Grid;
            Rectangle bounds = Bounds;
            // The whole client width over the row's height is invalidated, so the row selector and
            // indent repaint too; false leaves child controls out of the invalidation.
            if (grid != null && !bounds.IsEmpty && grid.IsHandleCreated && !grid.IsDisposed)
                grid.Invalidate(new Rectangle(0, bounds.Y, grid.ClientRectangle.Width, bounds.Height), false);
        }

        #endregion
    }
}
