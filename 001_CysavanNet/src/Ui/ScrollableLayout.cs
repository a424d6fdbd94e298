using System;
using System.Collections.Generic;
using System.Drawing;
using Cysavan.Net.Threading;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Lays the shown rows out in the grid's row area from the top row of the vertical scroll
    /// position down: each row with its height, the first child of a row below its level's header.
    /// Computed on first use after a change.
    /// </summary>
    public sealed class ScrollableLayout : IContextLayout
    {
        private readonly PrivateContext _context;
        private readonly ScrollManager _scrollManager;
        private readonly IDispatcher _dispatcher;
        private readonly List<Item> _items = new List<Item>();
        private readonly Dictionary<Node, Item> _itemsByNode = new Dictionary<Node, Item>();
        private Rectangle _bounds;
        private bool _dirty = true;
        private int _first = -1;
        private int _bottom = -1;
        private int _bottomFull = -1;

        public ScrollableLayout(PrivateContext scrollableContext, ScrollManager scrollManager, IDispatcher dispatcher)
        {
            _context = scrollableContext;
            _scrollManager = scrollManager;
            _dispatcher = dispatcher;
            _scrollManager.VerticalScrollChanged += delegate { Invalidate(); };
        }

        public event EventHandler<InvalidatedEventArgs> Invalidated;

        public Rectangle Bounds
        {
            get { return _bounds; }
        }

        internal int RowCount
        {
            get { return _context.Rows.Count; }
        }

        public int FirstVisibleIndex
        {
            get
            {
                Ensure();
                return _first;
            }
        }

        /// <summary>
        /// The last row shown, even in part.
        /// </summary>
        public int BottomVisibleIndex
        {
            get
            {
                Ensure();
                return _bottom;
            }
        }

        /// <summary>
        /// The last row shown in full (the top row when not even that one fits).
        /// </summary>
        internal int BottomFullyVisibleIndex
        {
            get
            {
                Ensure();
                return _bottomFull;
            }
        }

        internal void SetBounds(Rectangle bounds)
        {
            if (_bounds != bounds)
            {
                _bounds = bounds;
                Invalidate();
            }
        }

        /// <summary>
        /// Marks the layout for a new computation and asks the grid to repaint the rows.
        /// </summary>
        internal void Invalidate()
        {
            _dirty = true;
            EventHandler<InvalidatedEventArgs> handler = Invalidated;
            if (handler != null && _bounds.Width > 0 && _bounds.Height > 0 && !_dispatcher.SynchronizationRequired)
                using (Region region = new Region(_bounds))
                    handler(this, new InvalidatedEventArgs(region));
        }

        private void Ensure()
        {
            if (!_dirty)
                return;
            _dirty = false;
            _items.Clear();
            _itemsByNode.Clear();
            int count = _context.Rows.Count;
            int top = _scrollManager.VerticalPosition;
            _first = count > 0 ? top : -1;
            _bottom = -1;
            _bottomFull = -1;
            int y = _bounds.Top;
            for (int i = Math.Max(0, top); i < count && y < _bounds.Bottom; i++)
            {
                Node node = _context.Rows[i];
                int headerHeight = SubHeaderHeight(node);
                Item item = new Item(node, y, y + headerHeight, RowHeight(node));
                _items.Add(item);
                _itemsByNode[node] = item;
                y = item.RowTop + item.Height;
                _bottom = i;
                if (y <= _bounds.Bottom || _bottomFull < 0)
                    _bottomFull = i;
            }
            _scrollManager.UpdateVertical(ComputeFirstPageIndex(count - 1), _bottomFull - _first + 1);
        }

        private static int RowHeight(Node node)
        {
            if (node.height > 0)
                return node.height;
            return node.IsGroup ? Preferences.Grid.GroupRowDefaultHeight : Preferences.Grid.RowDefaultHeight;
        }

        /// <summary>
        /// The height of the header drawn above the node: the header of the node's level, above
        /// the first child of a data row.
        /// </summary>
        private static int SubHeaderHeight(Node node)
        {
            Node parent = node.parent;
            if (parent == null || parent is RootNode || parent.IsGroup || node.visibleIndex != parent.visibleIndex + 1)
                return 0;
            if (!parent.CanShowSubHeader)
                return 0;
            Header header = node.Header;
            return header != null ? Helper.GetHeaderHeight(header) : 0;
        }

        /// <summary>
        /// The node drawn at y (its header above it included), or null.
        /// </summary>
        public Node HitTest(int y)
        {
            Ensure();
            foreach (Item item in _items)
                if (y >= item.Top && y < item.RowTop + item.Height)
                    return item.Node;
            return null;
        }

        /// <summary>
        /// The row's rectangle: from its hierarchical indent to the right of the row area, or empty
        /// when the row is not on screen.
        /// </summary>
        internal Rectangle GetRowBounds(Node node)
        {
            Ensure();
            Item item;
            if (!_itemsByNode.TryGetValue(node, out item))
                return Rectangle.Empty;
            int x = PaintHelper.HierarchicalIndent(_context.Grid, node.RealLevel);
            return new Rectangle(x, item.RowTop, Math.Max(0, _bounds.Right - x), item.Height);
        }

        /// <summary>
        /// The first row of the page that ends with the row at index.
        /// </summary>
        public int ComputeFirstPageIndex(int index)
        {
            int count = _context.Rows.Count;
            if (count == 0 || index < 0)
                return 0;
            index = Math.Min(index, count - 1);
            int height = 0;
            for (int i = index; i >= 0; i--)
            {
                Node node = _context.Rows[i];
                height += RowHeight(node) + SubHeaderHeight(node);
                if (height > _bounds.Height)
                    return Math.Min(index, i + 1);
            }
            return 0;
        }

        /// <summary>
        /// The last row of the page that starts with the row at index.
        /// </summary>
        public int ComputeLastPageIndex(int index)
        {
            int count = _context.Rows.Count;
            if (index >= count)
                return count - 1;
            index = Math.Max(0, index);
            int height = 0;
            for (int i = index; i < count; i++)
            {
                Node node = _context.Rows[i];
                height += RowHeight(node) + SubHeaderHeight(node);
                if (height > _bounds.Height)
                    return Math.Max(index, i - 1);
            }
            return count - 1;
        }

        /// <summary>
        /// Scrolls so that the row at index is shown in full.
        /// </summary>
        internal void EnsureVisible(int index)
        {
            Ensure();
            if (index < 0)
                return;
            if (index < _first)
                _scrollManager.VerticalPosition = index;
            else if (index > _bottomFull || (index == _bottom && index != _first && RowBottom(index) > _bounds.Bottom))
                _scrollManager.VerticalPosition = ComputeFirstPageIndex(index);
        }

        private int RowBottom(int index)
        {
            foreach (Item item in _items)
                if (item.Node.visibleIndex == index)
                    return item.RowTop + item.Height;
            return int.MaxValue;
        }

        private sealed class Item
        {
            public readonly Node Node;
            public readonly int Top;
            public readonly int RowTop;
            public readonly int Height;

            public Item(Node node, int top, int rowTop, int height)
            {
                Node = node;
                Top = top;
                RowTop = rowTop;
                Height = height;
            }
        }

        public sealed class InvalidatedEventArgs : EventArgs
        {
            private readonly Region _invalidRect;

            public InvalidatedEventArgs(Region invalidRect)
            {
                _invalidRect = invalidRect;
            }

            public Region InvalidRect
            {
                get { return _invalidRect; }
            }
        }
    }
}
