/*
 * Keeps the grid's vertical position as a top-row index and its horizontal position as a pixel
 * offset, both clamped to ranges that the layout supplies through UpdateVertical and
 * SetHorizontalScroll. Changes come from the position setters, from Windows scroll messages and
 * from two child scroll bars that are created on first need. All of these paths go through
 * ScrollVertically or ScrollHorizontally, which raise the change events, move the bar's thumb and
 * fire the grid's scroll event. When a bar appears or disappears, the grid layout is updated
 * because the space left for the rows changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The grid's scrolling: vertically by rows (the position is the index of the top row),
    /// horizontally by pixels. It shows scroll bars on the grid when the content does not fit and
    /// raises the grid's Scroll event.
    /// </summary>
    public sealed class ScrollManager : IScrollManager
    {
        private readonly Grid _grid;
        /// <summary>
        /// Both bars are created together in EnsureBars, so either both exist or neither does.
        /// </summary>
        private VScrollBar _vBar;
        private HScrollBar _hBar;
        /// <summary>
        /// May exceed the current maximum after rows are removed; VerticalPosition clamps it on
        /// every read.
        /// </summary>
        private int _vertical;
        private int _horizontal;
        /// <summary>
        /// Width of the content in pixels; _horizontalPage below is the visible width.
        /// </summary>
        private int _horizontalMax;
        private int _horizontalPage;
        private bool _vVisible;
        private bool _hVisible;
        /// <summary>
        /// Set while code writes bar properties, so the bars' Scroll handlers ignore those changes.
        /// </summary>
        private bool _updatingBars;

        public ScrollManager(Grid grid)
        {
            _grid = grid;
        }

        public event EventHandler HorizontalScrollChanged;

        internal event EventHandler VerticalScrollChanged;

        private ScrollableLayout Layout
        {
            get { return _grid.impl != null ? _grid.impl.ScrollableContext.Layout : null; }
        }

        #region Vertical

        public int VerticalPosition
        {
            get { return Math.Max(0, Math.Min(_vertical, VerticalMaxRange)); }
            set { ScrollVertically(value, -1); }
        }

        /// <summary>
        /// The highest top row: the first row of the last page.
        /// </summary>
        public int VerticalMaxRange
        {
            get
            {
                ScrollableLayout layout = Layout;
                return layout != null ? layout.ComputeFirstPageIndex(layout.RowCount - 1) : 0;
            }
        }

        internal int VerticalBarWidth
        {
            get { return _vVisible ? SystemInformation.VerticalScrollBarWidth : 0; }
        }

        internal int HorizontalBarHeight
        {
            get { return _hVisible ? SystemInformation.HorizontalScrollBarHeight : 0; }
        }

        private void ScrollVertically(int position, int code)
        {
            // The old value is the clamped one, so a stale _vertical above the range does not
            // count as a change.
            int old = VerticalPosition;
            _vertical = Math.Max(0, Math.Min(position, VerticalMaxRange));
            if (_vertical != old)
            {
                EventHandler handler = VerticalScrollChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
                // A WinForms ScrollBar throws when Value is set outside Minimum..Maximum, hence
                // the range check.
                if (_vBar != null && _vBar.Value != _vertical && _vertical <= _vBar.Maximum)
                    _vBar.Value = _vertical;
            }
            // When a scroll code came in, the event fires even if the position did not move (a
            // line-up at the top). Setter calls pass -1, fire only on a change and report code 4.
            if (code >= 0 || _vertical != old)
                _grid.impl.FireScrollEvent(ScrollOrientation.VerticalScroll, code >= 0 ? code : 4, old, _vertical);
        }

        /// <summary>
        /// Shows the vertical bar when the rows do not fit: count rows, maxTop the highest top row,
        /// page the rows of a page.
        /// </summary>
        internal void UpdateVertical(int maxTop, int page)
        {
            // The bar is shown only when the rows need more than one page.
            bool visible = maxTop > 0;
            if (visible)
            {
                EnsureBars();
                _updatingBars = true;
                _vBar.Minimum = 0;
                _vBar.SmallChange = 1;
                _vBar.LargeChange = Math.Max(1, page);
                // A scroll bar lets the user reach only Maximum - LargeChange + 1, so this makes
                // maxTop reachable: with maxTop 30 and page 10, Maximum is 39 and the highest
                // value is 30.
                _vBar.Maximum = maxTop + _vBar.LargeChange - 1;
                _vBar.Value = Math.Min(VerticalPosition, maxTop);
                _updatingBars = false;
            }
            // Showing or hiding the bar changes the width left for the content, so header
            // scrolling and grid layout are recomputed.
            if (visible != _vVisible)
            {
                _vVisible = visible;
                if (_vBar != null)
                    _vBar.Visible = visible;
                _grid.impl.HeaderCollection.impl.UpdateHorizontalScroll();
                _grid.impl.GridLayout.Update();
            }
        }

        public void OnVScrollMessage(ref Message m)
        {
            // For WM_VSCROLL the low word of WParam is the scroll code and the high word is the
            // 16-bit thumb position.
            int code = (int)((long)m.WParam & 0xFFFF);
            int thumb = (int)(((long)m.WParam >> 16) & 0xFFFF);
            // A page is the number of fully visible rows, at least 1: first row 5 and bottom fully
            // visible row 14 give 10.
            int page = Math.Max(1, Layout != null ? Layout.BottomFullyVisibleIndex - Layout.FirstVisibleIndex + 1 : 1);
            ScrollVertically(NewPosition(code, thumb, VerticalPosition, 1, page, VerticalMaxRange), code);
        }

        #endregion

        #region Horizontal

        public int HorizontalPosition
        {
            get { return _horizontal; }
            set { ScrollHorizontally(value, -1); }
        }

        /// <summary>
        /// The last pixel of the scroll range (the width of the widest header, less one).
        /// </summary>
        public int HorizontalMaxRange
        {
            get { return Math.Max(0, _horizontalMax - 1); }
        }

        public int HorizontalPageSize
        {
            get { return _horizontalPage; }
        }

        private void ScrollHorizontally(int position, int code)
        {
            int old = _horizontal;
            // The offset is clamped to max - page, where the content's right edge meets the
            // view's: max 800 with page 300 allows 0 to 500, and a page at least as wide as the
            // content allows only 0.
            _horizontal = Math.Max(0, Math.Min(position, _horizontalMax - _horizontalPage));
            if (_horizontal != old)
            {
                if (_hBar != null && _hBar.Value != _horizontal && _horizontal <= _hBar.Maximum)
                    _hBar.Value = _horizontal;
                EventHandler handler = HorizontalScrollChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
            if (code >= 0 || _horizontal != old)
                _grid.impl.FireScrollEvent(ScrollOrientation.HorizontalScroll, code >= 0 ? code : 4, old, _horizontal);
        }

        /// <summary>
        /// Sets the horizontal range: the content is max pixels wide and page pixels are shown.
        /// </summary>
        public void SetHorizontalScroll(int position, int max, int page)
        {
            _horizontalMax = Math.Max(0, max);
            _horizontalPage = Math.Max(0, page);
            // The bar is needed only when the content is wider than a view that has some width.
            bool visible = _horizontalMax > _horizontalPage && _horizontalPage > 0;
            _horizontal = Math.Max(0, Math.Min(position, _horizontalMax - _horizontalPage));
            if (visible)
            {
                EnsureBars();
                _updatingBars = true;
                _hBar.Minimum = 0;
                _hBar.SmallChange = 10;
                _hBar.LargeChange = Math.Max(1, _horizontalPage);
                // With LargeChange set to the page, the highest reachable value is Maximum - page
                // + 1: for 800 and 300 that is 799 - 300 + 1 = 500, matching the clamp.
                _hBar.Maximum = Math.Max(0, _horizontalMax - 1);
                _hBar.Value = _horizontal;
                _updatingBars = false;
            }
            if (visible != _hVisible)
            {
                _hVisible = visible;
                if (_hBar != null)
                    _hBar.Visible = visible;
                _grid.impl.GridLayout.Update();
            }
        }

        public void OnHScrollMessage(ref Message m)
        {
            int code = (int)((long)m.WParam & 0xFFFF);
            int thumb = (int)(((long)m.WParam >> 16) & 0xFFFF);
            // A line is 10 pixels and a page is the view width; the range ends at max - page.
            ScrollHorizontally(NewPosition(code, thumb, _horizontal, 10, Math.Max(1, _horizontalPage), _horizontalMax - _horizontalPage), code);
        }

        #endregion

        #region Scroll bars

        /// <summary>
        /// The new position for a scroll code (SB_LINEUP 0 ... SB_BOTTOM 7).
        /// </summary>
        private static int NewPosition(int code, int thumb, int position, int line, int page, int max)
        {
            switch (code)
            {
                // Results are not clamped here; ScrollVertically and ScrollHorizontally clamp
                // them.
                case 0: return position - line;
                case 1: return position + line;
                case 2: return position - page;
                case 3: return position + page;
                case 4:
                // Thumb position and thumb track both jump to the thumb value.
                case 5: return thumb;
                case 6: return 0;
                case 7: return max;
                // Any other code, such as SB_ENDSCROLL (8), keeps the position.
                default: return position;
            }
        }

        /// <summary>
        /// Places the bars along the right and bottom edges of the client area.
        /// </summary>
        internal void Arrange(Rectangle client)
        {
            // Each bar is shortened by the other bar's size, so they do not overlap in the corner.
            if (_vBar != null)
                _vBar.Bounds = new Rectangle(client.Right - SystemInformation.VerticalScrollBarWidth, client.Top,
                    SystemInformation.VerticalScrollBarWidth, Math.Max(0, client.Height - HorizontalBarHeight));
            if (_hBar != null)
                _hBar.Bounds = new Rectangle(client.Left, client.Bottom - SystemInformation.HorizontalScrollBarHeight,
                    Math.Max(0, client.Width - VerticalBarWidth), SystemInformation.HorizontalScrollBarHeight);
        }

        private void EnsureBars()
        {
            if (_vBar != null)
                return;
            _vBar = new VScrollBar();
            _vBar.Visible = false;
            _vBar.Cursor = Cursors.Arrow;
            // Scrolling ends any edit, routes the move through ScrollVertically and writes the
            // clamped position back to e.NewValue so the thumb shows it; EndScroll is skipped so
            // releasing the thumb raises no extra event.
            _vBar.Scroll += delegate(object sender, ScrollEventArgs e)
            {
                if (!_updatingBars && e.Type != ScrollEventType.EndScroll)
                {
                    _grid.impl.StopEdit();
                    ScrollVertically(e.NewValue, ToCode(e.Type));
                    e.NewValue = _vertical;
                }
            };
            _hBar = new HScrollBar();
            _hBar.Visible = false;
            _hBar.Cursor = Cursors.Arrow;
            _hBar.Scroll += delegate(object sender, ScrollEventArgs e)
            {
                if (!_updatingBars && e.Type != ScrollEventType.EndScroll)
                {
                    _grid.impl.StopEdit();
                    ScrollHorizontally(e.NewValue, ToCode(e.Type));
                    e.NewValue = _horizontal;
                }
            };
            _grid.Controls.Add(_vBar);
            _grid.Controls.Add(_hBar);
            // The bars become child controls of the grid and are placed at once for the current
            // client area.
            Arrange(_grid.ClientRectangle);
        }

        private static int ToCode(ScrollEventType type)
        {
            // Maps bar events to the same codes NewPosition and the window messages use, so both
            // sources report alike in the grid's scroll event.
            switch (type)
            {
                case ScrollEventType.SmallDecrement: return 0;
                case ScrollEventType.SmallIncrement: return 1;
                case ScrollEventType.LargeDecrement: return 2;
                case ScrollEventType.LargeIncrement: return 3;
                case ScrollEventType.ThumbPosition: return 4;
                case ScrollEventType.ThumbTrack: return 5;
                case ScrollEventType.First: return 6;
                case ScrollEventType.Last: return 7;
                default: return 8;
            }
        }

        #endregion
    }
}
