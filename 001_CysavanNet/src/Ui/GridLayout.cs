using System;
using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Divides the grid's client area: the top header, then the row area, with the scroll bars on
    /// the right and the bottom edges.
    /// </summary>
    public sealed class GridLayout
    {
        private readonly HeaderCollection _headers;
        private readonly PrivateContext _fixedContext;
        private readonly PrivateContext _scrollableContext;
        private readonly ScrollableLayout _scrollableLayout;
        private readonly Grid _grid;
        private Rectangle _clientRectangle;

        public GridLayout(HeaderCollection headerCollection, PrivateContext fixedContext, PrivateContext scrollableContext,
            ScrollableLayout scrollLayout, Grid grid)
        {
            _headers = headerCollection;
            _fixedContext = fixedContext;
            _scrollableContext = scrollableContext;
            _scrollableLayout = scrollLayout;
            _grid = grid;
        }

        public IContextLayout ScrollableLayout
        {
            get { return _scrollableLayout; }
        }

        public void SetBounds(Rectangle clientRectangle)
        {
            _clientRectangle = clientRectangle;
            Update();
        }

        /// <summary>
        /// Lays the areas out again after a change of the header, the row selector, the hierarchy
        /// or the scroll bars.
        /// </summary>
        public void Update()
        {
            Header mainHeader = _headers[0];
            int top = mainHeader != null ? Helper.GetHeaderHeight(mainHeader) : 0;
            ScrollManager scrollManager = _grid.impl.ScrollManager;
            _scrollableLayout.SetBounds(new Rectangle(
                _clientRectangle.X,
                _clientRectangle.Y + top,
                Math.Max(0, _clientRectangle.Width - scrollManager.VerticalBarWidth),
                Math.Max(0, _clientRectangle.Height - top - scrollManager.HorizontalBarHeight)));
            scrollManager.Arrange(_clientRectangle);
            _scrollableContext.InvalidateRows();
            _fixedContext.InvalidateRows();
        }

        public void SortChanged()
        {
            _scrollableLayout.Invalidate();
        }
    }
}
