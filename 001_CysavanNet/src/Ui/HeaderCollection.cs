using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The grid's headers: Headers[n] serves the rows of level n. An index out of range gives null.
    /// </summary>
    public sealed class HeaderCollection : IEnumerable<Header>
    {
        private readonly Grid _grid;
        private readonly List<Header> _headers = new List<Header>();
        private readonly Impl _impl;
        private bool _autoGenerate = true;

        public HeaderCollection(Grid grid, ScrollManager scrollManager)
        {
            _grid = grid;
            _impl = new Impl(this, scrollManager);
        }

        internal Grid Grid
        {
            get { return _grid; }
        }

        [Browsable(false)]
        public Impl impl
        {
            get { return _impl; }
        }

        public int Count
        {
            get { return _headers.Count; }
        }

        public Header this[int index]
        {
            get { return index >= 0 && index < _headers.Count ? _headers[index] : null; }
        }

        /// <summary>
        /// Whether binding a data source to a grid without headers makes a header from the data's
        /// properties.
        /// </summary>
        [DefaultValue(true)]
        public bool AutoGenerate
        {
            get { return _autoGenerate; }
            set { _autoGenerate = value; }
        }

        public int IndexOf(Header header)
        {
            return _headers.IndexOf(header);
        }

        public void Add(Header header)
        {
            if (header == null)
                throw new ArgumentNullException("header");
            if (header._owner != null)
                throw new InvalidOperationException("The header belongs to a grid already.");
            header._owner = this;
            _headers.Add(header);
            _grid.impl.FireHeaderAdded(header);
            OnHeadersChanged();
        }

        public void RemoveAt(int index)
        {
            Header header = this[index];
            if (header == null)
                throw new ArgumentOutOfRangeException("index");
            _grid.impl.FireHeaderRemoving(header);
            _headers.RemoveAt(index);
            header._owner = null;
            _grid.impl.FireHeaderRemoved(header);
            OnHeadersChanged();
        }

        public void Clear()
        {
            while (_headers.Count > 0)
                RemoveAt(_headers.Count - 1);
        }

        private void OnHeadersChanged()
        {
            _grid.impl.ScrollableContext.HeadersChanged();
            _impl.FireRebuildLayout();
            _impl.UpdateHorizontalScroll();
        }

        public IEnumerator<Header> GetEnumerator()
        {
            return _headers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The widths shared by the headers: the grid's width and the horizontal scroll range.
        /// </summary>
        public sealed class Impl
        {
            private readonly HeaderCollection _owner;
            private readonly ScrollManager _scrollManager;
            private int _screenWidth;

            internal Impl(HeaderCollection owner, ScrollManager scrollManager)
            {
                _owner = owner;
                _scrollManager = scrollManager;
            }

            public event EventHandler WidthChanged;

            /// <summary>
            /// The width of the grid's client area.
            /// </summary>
            public int ScreenWidth
            {
                get { return _screenWidth; }
                set
                {
                    if (_screenWidth != value)
                    {
                        _screenWidth = value;
                        UpdateHorizontalScroll();
                    }
                }
            }

            /// <summary>
            /// The width left for the headers beside the vertical scroll bar.
            /// </summary>
            public int PageWidth
            {
                get { return Math.Max(0, _screenWidth - _scrollManager.VerticalBarWidth); }
            }

            /// <summary>
            /// The widest header with its indent.
            /// </summary>
            public int MaxScrollWidth
            {
                get
                {
                    int width = 0;
                    Grid grid = _owner._grid;
                    foreach (Header header in _owner._headers)
                        if (header.StretchMode == ColumnStretchMode.None)
                            width = Math.Max(width, PaintHelper.HierarchicalIndent(grid, header.Level) + header.impl.FullColumnWidth);
                    return width;
                }
            }

            /// <summary>
            /// The horizontal position, kept within the range.
            /// </summary>
            public int HorzontalScroll
            {
                get { return Math.Max(0, Math.Min(_scrollManager.HorizontalPosition, MaxScrollWidth - PageWidth)); }
            }

            /// <summary>
            /// The header heights changed: the rows are laid out again.
            /// </summary>
            public void FireRebuildLayout()
            {
                Grid grid = _owner._grid;
                if (grid.impl != null)
                {
                    grid.impl.GridLayout.Update();
                    grid.Invalidate(false);
                }
            }

            /// <summary>
            /// The column widths changed: the horizontal scroll range follows.
            /// </summary>
            public void UpdateHorizontalScroll()
            {
                EventHandler handler = WidthChanged;
                if (handler != null)
                    handler(_owner, EventArgs.Empty);
            }
        }
    }
}
