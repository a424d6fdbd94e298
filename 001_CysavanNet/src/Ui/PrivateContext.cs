/*
 * Keeps a tree of nodes under a root and derives from it the flat, display-ordered list of shown
 * rows. That list is rebuilt lazily: changes to the tree, sorting or filters only mark it dirty,
 * and the next read of a count, an index or the focused row rebuilds it. Filtering records each
 * row whose pass state flips, and InvalidateRows raises RowVisibilityChanged for those rows once
 * the list is current. While AttachingRow is true, rebuilds and these events are held back until
 * it is set to false. Focus and selection are kept as nodes, so a rebuild re-applies the selection
 * and a detached node is dropped from both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Cysavan.Net.Data;
using Cysavan.Net.Threading;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The tree of nodes behind Grid.Rows and Grid.Nodes: it adds, removes, sorts, groups and
    /// filters the nodes and keeps the flat list of the rows that are shown.
    /// </summary>
    public sealed class PrivateContext
    {
        private readonly Grid _grid;
        private readonly HeaderCollection _headers;
        private readonly IDispatcher _dispatcher;
        private readonly RootNode _root;
        private readonly RowCollection _rowCollection;
        private readonly NodeCollection _nodes;
        private readonly VisibleRows _rows;
        /// <summary>
        /// The selected nodes, kept in step by OnSelectionChanged, so that each rebuild can
        /// re-apply their selection.
        /// </summary>
        private readonly HashSet<Node> _selectedNodes = new HashSet<Node>();
        /// <summary>
        /// A snapshot of each header's grouped columns, taken by UpdateGroupsCollection. Grouping
        /// is built from it rather than from the live header, so a grouping change only takes
        /// effect once that method runs again.
        /// </summary>
        private readonly Dictionary<Header, IList<Column>> _groupedColumns = new Dictionary<Header, IList<Column>>();
        /// <summary>
        /// Rows whose filter result flipped since the last InvalidateRows; that method raises the
        /// events for them.
        /// </summary>
        private readonly List<Row> _visibilityChanges = new List<Row>();
        /// <summary>
        /// Stays null until Initialize is called. Focus changes and selection moves reach the grid
        /// only once it is set.
        /// </summary>
        private ScrollableLayout _layout;
        private IFilter _filter;
        private Node _focusedNode;
        /// <summary>
        /// While true, EnsureRows does nothing and InvalidateRows raises no events.
        /// </summary>
        private bool _attaching;

        public PrivateContext(Grid grid, HeaderCollection headerCollection, IDispatcher dispatcher)
        {
            _grid = grid;
            _headers = headerCollection;
            _dispatcher = dispatcher;
            // The root is created before the collections, which all take this context.
            _root = new RootNode(this, dispatcher);
            _rows = new VisibleRows(this);
            _rowCollection = new RowCollection(this);
            _nodes = new NodeCollection(this);
        }

        public void Initialize(ScrollableLayout scrollLayout)
        {
            _layout = scrollLayout;
        }

        #region Properties

        internal Grid Grid
        {
            get { return _grid; }
        }

        internal IDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public Node Root
        {
            get { return _root; }
        }

        public RowCollection RowCollection
        {
            get { return _rowCollection; }
        }

        public NodeCollection Nodes
        {
            get { return _nodes; }
        }

        internal VisibleRows Rows
        {
            get { return _rows; }
        }

        /// <summary>
        /// The vertical layout of the rows; null for a context that is not shown.
        /// </summary>
        public ScrollableLayout Layout
        {
            get { return _layout; }
        }

        public Rectangle Bounds
        {
            get { return _layout != null ? _layout.Bounds : Rectangle.Empty; }
        }

        /// <summary>
        /// While true, changes of the tree only mark the shown rows for a rebuild.
        /// </summary>
        public bool AttachingRow
        {
            get { return _attaching; }
            set
            {
                _attaching = value;
                // Leaving attach mode rebuilds the shown rows and raises the visibility events
                // held back while attaching.
                if (!value)
                    InvalidateRows();
            }
        }

        /// <summary>
        /// The index of the focused row among the shown rows, -1 for none.
        /// </summary>
        public int FocusedRow
        {
            get
            {
                // Rebuilds first so that visibleIndex matches the current list.
                EnsureRows();
                return _focusedNode != null ? _focusedNode.visibleIndex : -1;
            }
            set
            {
                EnsureRows();
                // Any index outside 0..Count-1 gives null, which clears the focus.
                Node node = value >= 0 && value < _rows.Count ? _rows[value] : null;
                // Setting the same row again raises no events.
                if (node == _focusedNode)
                    return;
                Node previous = _focusedNode;
                _focusedNode = node;
                Row previousRow = previous != null ? previous.Row : null;
                Row newRow = node != null ? node.Row : null;
                // Both the old and the new row are repainted, so the focus mark moves.
                if (previousRow != null)
                    previousRow.Invalidate();
                if (newRow != null)
                    newRow.Invalidate();
                if (_layout != null)
                {
                    _grid.impl.ChangeCurrent(node);
                    _grid.impl.FireFocusedRowChanged(previousRow, newRow);
                }
            }
        }

        internal Node FocusedNode
        {
            get { return _focusedNode; }
        }

        public IFilter Filter
        {
            get { return _filter; }
            set
            {
                // Unsubscribes from the previous filter first, so only the current filter can
                // trigger FilterRefresh. Filters are run again even if the same filter is
                // assigned, and null leaves only the column filters.
                if (_filter != null)
                    _filter.FilterUpdated -= OnFilterUpdated;
                _filter = value;
                if (_filter != null)
                    _filter.FilterUpdated += OnFilterUpdated;
                Refilter();
            }
        }

        #endregion

        #region Headers, sorting and grouping

        /// <summary>
        /// The header of a data level: Headers[level], or the last header for deeper levels.
        /// </summary>
        internal Header GetHeader(int level)
        {
            int count = _headers.Count;
            if (count == 0)
                return null;
            // Levels deeper than the header count share the last header. For example, with 3
            // headers, level 5 gives Headers[2].
            return _headers[Math.Min(level, count - 1)];
        }

        internal IList<Column> GetGroupedColumns(Header header)
        {
            IList<Column> columns;
            // Uses the snapshot when one exists; otherwise it returns a fresh copy of the header's
            // current grouping, or an empty list if grouping is off.
            if (header == null || !_groupedColumns.TryGetValue(header, out columns))
                columns = header != null && header.GroupingEnabled ? new List<Column>(header.GroupedColumns) : new List<Column>();
            return columns;
        }

        /// <summary>
        /// Takes the grouped columns of every header as the grouping to build from now on.
        /// </summary>
        public void UpdateGroupsCollection()
        {
            _groupedColumns.Clear();
            foreach (Header header in _headers)
                _groupedColumns[header] = header.GroupingEnabled ? new List<Column>(header.GroupedColumns) : new List<Column>();
        }

        public void SortChanged()
        {
            // Re-sorts the whole tree, then rebuilds the shown list. The selection move with null
            // runs after the indices have changed.
            _root.SortRecursively(this);
            InvalidateRows();
            _grid.impl.SelectionMove(null);
        }

        /// <summary>
        /// Regroups, sorts and filters every node again after headers were added or removed.
        /// </summary>
        internal void HeadersChanged()
        {
            // Takes the grouping first, then filters every data node. SortChanged comes last
            // because it also rebuilds the rows, which raises the collected visibility events.
            UpdateGroupsCollection();
            foreach (Node node in _root.DataDescendants())
                EvaluateFilter(node);
            SortChanged();
        }

        /// <summary>
        /// Sorts nodes in place by the header's sorted columns; equal nodes keep their order.
        /// </summary>
        internal void Sort(List<Node> nodes, Header header)
        {
            if (header == null || header.SortedColumns.Count == 0 || nodes.Count < 2)
                return;
            Column[] columns = new Column[header.SortedColumns.Count];
            for (int i = 0; i < columns.Length; i++)
                columns[i] = header.SortedColumns[i];
            // List.Sort is not stable, so the original position is kept as the final tie-break.
            // With the sorted columns A ascending and B descending, nodes equal on both keep their
            // input order.
            Dictionary<Node, int> order = new Dictionary<Node, int>();
            for (int i = 0; i < nodes.Count; i++)
                order[nodes[i]] = i;
            nodes.Sort(delegate(Node x, Node y)
            {
                foreach (Column column in columns)
                {
                    // The first column that tells two nodes apart decides the order. A descending
                    // column negates that column's result only.
                    int result = CompareValues(GetValue(x, column.Id), GetValue(y, column.Id));
                    if (result != 0)
                        return column.SortDirection == SortDirection.Descending ? -result : result;
                }
                return order[x].CompareTo(order[y]);
            });
        }

        private static object GetValue(Node node, string id)
        {
            // A node without a data accessor, a null id or a missing field compares as null.
            IDataField field = node.DataAccessor != null && id != null ? node.DataAccessor[id] : null;
            return field != null ? field.Value : null;
        }

        internal int CompareValues(object x, object y)
        {
            // Null and DBNull count as equal and sort before every other value.
            if (x == null || x is DBNull)
                return y == null || y is DBNull ? 0 : -1;
            if (y == null || y is DBNull)
                return 1;
            IComparable comparable = x as IComparable;
            // IComparable is used only when both values have the same runtime type; other pairs
            // are compared as text in the current culture. For example, int 2 against long 10
            // compares "2" with "10" and puts 2 after 10.
            if (comparable != null && x.GetType() == y.GetType())
                return comparable.CompareTo(y);
            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Whether a change of the field can move a child of dataParent: the field is sorted or
        /// grouped in the children's header (a null field may be any field).
        /// </summary>
        internal bool AffectsOrder(Node dataParent, IDataField field)
        {
            // Children of the root are at level 0; the children of any other node are one level
            // below it.
            Header header = GetHeader(dataParent is RootNode ? 0 : dataParent.DataLevel + 1);
            if (header == null)
                return false;
            foreach (Column column in header.SortedColumns)
                if (field == null || column.Id == field.Id)
                    return true;
            foreach (Column column in GetGroupedColumns(header))
                if (field == null || column.Id == field.Id)
                    return true;
            return false;
        }

        #endregion

        #region Filtering

        private void OnFilterUpdated(object sender, EventArgs e)
        {
            _grid.FilterRefresh();
        }

        /// <summary>
        /// Runs the grid's filter and the column filters of the node's header over a data node.
        /// </summary>
        internal void EvaluateFilter(Node node)
        {
            // Group rows, the add-data row and nodes without data always pass and are never
            // recorded as changed.
            if (node.IsGroup || node.IsAddDataRow || node.DataAccessor == null)
            {
                node.passesFilter = true;
                return;
            }
            Row row = node.Row;
            // The grid's filter runs first. Column filters of the node's header run only if it
            // passes, and the first column filter that rejects the row stops the loop.
            bool filtered = _filter != null && _filter.IsFiltered(row);
            Header header = node.Header;
            if (!filtered && header != null)
                foreach (Column column in header)
                {
                    IFilter columnFilter = column.impl.Filter;
                    if (columnFilter != null && columnFilter.IsFiltered(row))
                    {
                        filtered = true;
                        break;
                    }
                }
            // Equality here means the result flipped (passing but now filtered, or the reverse).
            // Only then is the row queued for a RowVisibilityChanged event.
            if (node.passesFilter == filtered)
            {
                node.passesFilter = !filtered;
                _visibilityChanges.Add(row);
            }
        }

        /// <summary>
        /// Runs the filters over every node again.
        /// </summary>
        internal void Refilter()
        {
            foreach (Node node in _root.DataDescendants())
                EvaluateFilter(node);
            InvalidateRows();
        }

        #endregion

        #region Shown rows

        /// <summary>
        /// The tree changed: the shown rows are rebuilt (at once, unless rows are being attached)
        /// and laid out again; then RowVisibilityChanged is raised for the rows the filters hid or
        /// showed.
        /// </summary>
        internal void InvalidateRows()
        {
            // The list is marked dirty before EnsureRows, so it is rebuilt now, unless rows are
            // being attached.
            _rows.Invalidate();
            EnsureRows();
            if (_layout != null)
                _layout.Invalidate();
            if (_attaching)
                return;
            // The queue is copied and cleared before the handlers run, so a change recorded while
            // they run waits for the next call.
            Row[] changed = _visibilityChanges.ToArray();
            _visibilityChanges.Clear();
            foreach (Row row in changed)
                _grid.impl.FireRowVisibilityChanged(row);
        }

        internal void EnsureRows()
        {
            if (!_attaching)
                _rows.Ensure();
        }

        internal void OnRowsRebuilt()
        {
            // Re-applies the selection of each selected node, since its visible index may have
            // changed.
            foreach (Node node in _selectedNodes)
                _grid.impl.UpdateSelection(node);
            if (_layout != null)
                _grid.impl.SelectionMove(null);
        }

        internal void OnSelectionChanged(Node node)
        {
            if (node.Selected)
                _selectedNodes.Add(node);
            else
                _selectedNodes.Remove(node);
        }

        internal void OnNodeDetached(Node node)
        {
            _selectedNodes.Remove(node);
            // A detached node leaves the selection set and the grid's selection.
            _grid.impl.InternalRemoveSelection(node);
            if (_focusedNode == node)
            {
                _focusedNode = null;
                if (_layout != null)
                    _grid.impl.FireFocusedRowChanged(node.Row, null);
            }
            // Marks the node as no longer in the shown list.
            node.visibleIndex = -1;
        }

        #endregion

        #region Finding rows

        public IList<Row> Find(object dataObject)
        {
            List<Row> rows = new List<Row>();
            foreach (Node node in _root.DataDescendants())
                if (node.DataAccessor != null && ReferenceEquals(node.DataAccessor.DataObject, dataObject))
                    rows.Add(node.Row);
            return rows;
        }

        public Row FindFirstRow(object dataObject)
        {
            foreach (Node node in _root.DataDescendants())
                if (node.DataAccessor != null && ReferenceEquals(node.DataAccessor.DataObject, dataObject))
                    return node.Row;
            return null;
        }

        #endregion

        /// <summary>
        /// The rows shown, in display order: the nodes that pass the filters under expanded
        /// parents.
        /// </summary>
        internal sealed class VisibleRows
        {
            private readonly PrivateContext _context;
            private readonly List<Node> _nodes = new List<Node>();
            private bool _dirty = true;

            public VisibleRows(PrivateContext context)
            {
                _context = context;
            }

            public int Count
            {
                get
                {
                    // Every read goes through EnsureRows, so a dirty list is rebuilt before it is
                    // read.
                    _context.EnsureRows();
                    return _nodes.Count;
                }
            }

            public Node this[int index]
            {
                get
                {
                    _context.EnsureRows();
                    // An index out of range gives null instead of throwing.
                    return index >= 0 && index < _nodes.Count ? _nodes[index] : null;
                }
            }

            public void Clear()
            {
                // Resets each node's visibleIndex to -1, so nodes dropped from the list do not
                // keep a stale index.
                foreach (Node node in _nodes)
                    node.visibleIndex = -1;
                _nodes.Clear();
                _dirty = true;
            }

            internal void Invalidate()
            {
                _dirty = true;
            }

            internal void Ensure()
            {
                if (!_dirty)
                    return;
                // Cleared before rebuilding, so a Count or indexer read made during Add or
                // OnRowsRebuilt does not start a second rebuild.
                _dirty = false;
                Clear();
                // Clear has just marked the list dirty again, so the flag is reset a second time.
                // Without this, the next read would rebuild again.
                _dirty = false;
                Add(_context._root);
                _context.OnRowsRebuilt();
            }

            private void Add(Node parent)
            {
                // Depth-first, parents before children. A child is added only if it is shown, and
                // its children only if it is expanded. For example, an expanded A with children a1
                // and a2, followed by B, gives A=0, a1=1, a2=2, B=3.
                foreach (Node node in parent.children)
                    if (node.IsShown)
                    {
                        node.visibleIndex = _nodes.Count;
                        _nodes.Add(node);
                        if (node.Expanded)
                            Add(node);
                    }
            }
        }
    }
}
