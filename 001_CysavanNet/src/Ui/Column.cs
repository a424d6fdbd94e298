/*
 * Describes one column of a header and forwards state changes to that header and the grid.
 * Sorting, grouping, focus and visible order are kept by the header and only read or requested
 * here; while the column has no header, these return defaults and their setters do nothing. Width,
 * visibility and caption changes notify the header or repaint a vertical strip of the grid. The
 * nested Impl gives each column a process-wide key for the grid's per-cell stores. It also holds
 * the active filter and reports filter changes to the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Threading;
using System.Windows.Forms;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// A column of a header. Its cells show the field with the column's id of each row.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// A counter shared by all columns. Because the first increment gives 1, no column ever
        /// gets key 0.
        /// </summary>
        private static int lastKey;

        private readonly Impl _impl;
        private readonly ColumnAppearance _appearance;
        /// <summary>
        /// Set outside this class. It is null while the column belongs to no header.
        /// </summary>
        internal Header _header;
        private string _id;
        private string _name;
        private int _width = Preferences.Grid.ColumnDefaultWidth;
        private bool _visible = true;
        private bool _editable;
        private bool _sortable = true;
        private bool _movable = true;
        private bool _resizable = true;
        private bool _configurable = true;
        private bool _groupable = true;
        private Image _captionImage;
        private UITypeEditor _editor;
        private UITypeEditor _filter;
        private IFormat _format;

        public Column()
        {
            _impl = new Impl(this);
            _appearance = new ColumnAppearance(this);
        }

        public Column(string id, string name, int width, ContentAlignment? cellTextAlignment)
            : this()
        {
            _id = id;
            _name = name;
            // A width below ColumnMinimalWidth is raised to that minimum, just as in the Width
            // setter.
            _width = Math.Max(Preferences.Grid.ColumnMinimalWidth, width);
            _appearance.CellTextAlignment = cellTextAlignment;
        }

        public Column(string id, string name, int width, ContentAlignment cellTextAlignment)
            : this(id, name, width, (ContentAlignment?)cellTextAlignment)
        {
        }

        public Column(string id, string name, int width, ContentAlignment cellTextAlignment, bool visible, bool resizable)
            : this(id, name, width, (ContentAlignment?)cellTextAlignment)
        {
            _visible = visible;
            _resizable = resizable;
        }

        #region Properties

        [Browsable(false)]
        public Impl impl
        {
            get { return _impl; }
        }

        [Browsable(false)]
        public Header Header
        {
            get { return _header; }
        }

        private Grid Grid
        {
            get { return _header != null ? _header.Grid : null; }
        }

        /// <summary>
        /// The id of the data field the column shows.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    InvalidateCells();
                }
            }
        }

        /// <summary>
        /// The caption.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(60)]
        public int Width
        {
            get { return _width; }
            set
            {
                // Clamping happens before the comparison, so a too-small value on a column already
                // at the minimum changes nothing and notifies no one.
                int width = Math.Max(Preferences.Grid.ColumnMinimalWidth, value);
                if (_width != width)
                {
                    _width = width;
                    if (_header != null)
                        _header.OnColumnWidthChanged(this);
                }
            }
        }

        [DefaultValue(true)]
        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    if (_header != null)
                        _header.OnColumnVisibilityChanged(this);
                }
            }
        }

        /// <summary>
        /// The position among the visible columns of the header, -1 when hidden.
        /// </summary>
        [Browsable(false)]
        public int VisibleIndex
        {
            // IndexOf gives -1 for a hidden column.
            get { return _header != null ? _header.VisibleColumns.IndexOf(this) : -1; }
            set
            {
                // Hidden columns, and moves to the current position, are ignored.
                if (_header != null && _visible && value != VisibleIndex)
                    _header.MoveColumn(this, value);
            }
        }

        [DefaultValue(false)]
        public bool Editable
        {
            get { return _editable; }
            set { _editable = value; }
        }

        [DefaultValue(null)]
        public UITypeEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }

        /// <summary>
        /// The format of the cells; when null the field's format is used.
        /// </summary>
        [DefaultValue(null)]
        public IFormat Format
        {
            get { return _format; }
            set
            {
                // The cells are repainted on every set, even when the value is the same.
                _format = value;
                InvalidateCells();
            }
        }

        /// <summary>
        /// The editor of the column's filter, opened from the filter icon on the caption.
        /// </summary>
        [DefaultValue(null)]
        public UITypeEditor Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                // Removing the filter editor also drops the active filter, which makes the grid
                // filter again and raises its filter-changed event.
                if (value == null)
                    _impl.Filter = null;
                Invalidate();
            }
        }

        public Image CaptionImage
        {
            get { return _captionImage; }
            set
            {
                _captionImage = value;
                Invalidate();
            }
        }

        public ColumnAppearance Appearance
        {
            get { return _appearance; }
        }

        [DefaultValue(true)]
        public bool Sortable
        {
            get { return _sortable; }
            set { _sortable = value; }
        }

        [DefaultValue(true)]
        public bool Movable
        {
            get { return _movable; }
            set { _movable = value; }
        }

        [DefaultValue(true)]
        public bool Resizable
        {
            get { return _resizable; }
            set { _resizable = value; }
        }

        /// <summary>
        /// Whether the header menu and the configurator offer the column.
        /// </summary>
        [DefaultValue(true)]
        public bool Configurable
        {
            get { return _configurable; }
            set { _configurable = value; }
        }

        [DefaultValue(true)]
        public bool Groupable
        {
            get { return _groupable; }
            set { _groupable = value; }
        }

        [DefaultValue(SortDirection.Undefined)]
        public SortDirection SortDirection
        {
            get { return _header != null ? _header.GetSortDirection(this) : SortDirection.Undefined; }
            set
            {
                if (_header != null)
                    _header.SetSortDirection(this, value);
            }
        }

        /// <summary>
        /// The position of the column among the sorted columns, -1 when unsorted.
        /// </summary>
        [Browsable(false)]
        public int SortLevel
        {
            get { return _header != null ? _header.SortedColumns.IndexOf(this) : -1; }
        }

        public bool Grouped
        {
            get { return _header != null && _header.GroupedColumns.IndexOf(this) >= 0; }
            set
            {
                if (_header != null && value != Grouped)
                    _header.SetGrouped(this, value, -1);
            }
        }

        /// <summary>
        /// The position of the column in the group panel, -1 when not grouped.
        /// </summary>
        [Browsable(false)]
        public int GroupIndex
        {
            get { return _header != null ? _header.GroupedColumns.IndexOf(this) : -1; }
            set
            {
                if (_header != null)
                    _header.SetGrouped(this, true, value);
            }
        }

        [Browsable(false)]
        public bool Focused
        {
            get { return _header != null && _header.FocusedColumn == this; }
            set
            {
                // True focuses this column. False clears the focus only when this column holds it,
                // and otherwise passes the current focused column back unchanged.
                if (_header != null)
                    _header.SetFocusedColumn(value ? this : (Focused ? null : _header.FocusedColumn));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fits the width to the cells and, with captions, to the caption; visibleRowsOnly measures
        /// only the rows on screen.
        /// </summary>
        public void Adjust(bool captions, bool visibleRowsOnly)
        {
            Grid grid = Grid;
            if (grid == null)
                return;
            // The caption needs its text width plus 8, plus the image width plus 4, plus the sort
            // icon plus 4 when the column is sorted. For example, 50 of text and a 16-pixel image
            // need 78.
            int width = Preferences.Grid.ColumnMinimalWidth;
            if (captions)
            {
                Font font = _appearance.CaptionFont ?? grid.impl.Render.DefaultFont;
                width = Math.Max(width, TextRenderer.MeasureText(_name ?? string.Empty, font).Width + 8
                    + (_captionImage != null ? _captionImage.Width + 4 : 0)
                    + (SortLevel >= 0 ? grid.impl.Render.SortIconMetrics().Width + 4 : 0));
            }
            int first = 0;
            int last = grid.Rows.Count - 1;
            // With visibleRowsOnly, only the rows between the first and bottom visible indexes are
            // measured, provided a scrollable layout exists.
            if (visibleRowsOnly && grid.impl.GridLayout.ScrollableLayout != null)
            {
                first = grid.Rows.PrivateContext.Layout.FirstVisibleIndex;
                last = grid.Rows.PrivateContext.Layout.BottomVisibleIndex;
            }
            for (int i = Math.Max(0, first); i <= last; i++)
            {
                Row row = grid.Rows[i];
                // Group rows and rows of other headers are skipped.
                if (row != null && !row.IsGroup && row.Header == _header)
                    width = Math.Max(width, new Cell(row, this).OptimalWidth);
            }
            // Going through the setter applies the minimum and notifies the header.
            Width = width;
        }

        /// <summary>
        /// Scrolls the grid horizontally so that the column is shown.
        /// </summary>
        public void EnsureVisible()
        {
            Grid grid = Grid;
            if (grid == null || !_visible)
                return;
            Header.Impl.XVector vector = _header.impl.GetVirtualXVector(this);
            int visibleWidth = _header.impl.VisibleWidth;
            IScrollManager scroll = grid.ScrollManager;
            // Overflow to the right scrolls by the smaller of the overflow and X, so a column
            // wider than the view shows its left edge. For example, with a view of 300, X 250 and
            // width 100 scroll 50, while X 100 and width 500 scroll 100.
            if (vector.X < 0)
                scroll.HorizontalPosition += vector.X;
            else if (vector.X + vector.Width > visibleWidth)
                scroll.HorizontalPosition += Math.Min(vector.X, vector.X + vector.Width - visibleWidth);
        }

        /// <summary>
        /// Repaints the caption and the cells of the column.
        /// </summary>
        public void Invalidate()
        {
            // A top of 0 includes the caption; InvalidateCells starts below it, at the top of the
            // scrollable area.
            InvalidateStrip(0);
        }

        public void InvalidateCells()
        {
            Grid grid = Grid;
            if (grid != null)
                InvalidateStrip(grid.impl.GridLayout.ScrollableLayout.Bounds.Top);
        }

        private void InvalidateStrip(int top)
        {
            Grid grid = Grid;
            if (grid == null || !grid.IsHandleCreated || grid.IsDisposed)
                return;
            // A hidden column has no strip, so the whole grid is repainted.
            if (!_visible)
            {
                grid.Invalidate(false);
                return;
            }
            Header.Impl.XVector vector = _header.impl.GetVirtualXVector(this);
            int x = PaintHelper.HierarchicalIndent(grid, _header.Level) + vector.X;
            // The strip is widened by one pixel on each side and runs to the bottom of the client
            // area.
            grid.Invalidate(new Rectangle(x - 1, top, vector.Width + 2, grid.ClientRectangle.Height - top), false);
            // Nested headers and grouped columns repaint the whole grid as well.
            if (_header.Level > 0 || Grouped)
                grid.Invalidate(false);
        }

        #endregion

        /// <summary>
        /// The column's internal state: its key in the property stores, its filter and a pending
        /// width adjustment of a header not shown yet.
        /// </summary>
        public sealed class Impl
        {
            private readonly Column _owner;
            /// <summary>
            /// Unique per column across threads, and used by Cell to build its store keys.
            /// </summary>
            private readonly int _keyValue = Interlocked.Increment(ref lastKey);
            private IFilter _filter;
            private bool _filterEditing;

            /// <summary>
            /// A pending adjustment of the kind named by AdjustType, kept for a header that is not
            /// shown yet.
            /// </summary>
            internal AdjustType _adjustType = AdjustType.None;

            internal Impl(Column owner)
            {
                _owner = owner;
            }

            public enum AdjustType
            {
                None,
                Cells,
                CellsAndCaptions
            }

            public int _key
            {
                get { return _keyValue; }
            }

            /// <summary>
            /// The column's active filter, made by its filter editor; the grid filters its rows
            /// again whenever it changes or reports an update.
            /// </summary>
            public IFilter Filter
            {
                get { return _filter; }
                set
                {
                    // Setting the same filter again does nothing. Otherwise the old filter is
                    // unsubscribed, so it no longer refilters the grid, and one change notice is
                    // fired for the swap.
                    if (ReferenceEquals(_filter, value))
                        return;
                    if (_filter != null)
                        _filter.FilterUpdated -= OnFilterUpdated;
                    _filter = value;
                    if (_filter != null)
                        _filter.FilterUpdated += OnFilterUpdated;
                    OnFilterUpdated(this, EventArgs.Empty);
                }
            }

            public bool FilterEditing
            {
                get { return _filterEditing; }
                set
                {
                    _filterEditing = value;
                    // Repaints the column so its caption shows the editing state.
                    _owner.Invalidate();
                }
            }

            private void OnFilterUpdated(object sender, EventArgs e)
            {
                Grid grid = _owner.Grid;
                // The grid is told which header's filter changed. The column is repainted even
                // without a grid.
                if (grid != null)
                    grid.impl.FireColumnFilterChanged(_owner._header);
                _owner.Invalidate();
            }
        }
    }
}
