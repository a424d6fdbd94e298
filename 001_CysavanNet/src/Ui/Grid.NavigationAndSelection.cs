/*
 * Implements the grid's mouse-driven column resizing and column-drag hit testing, hot and current
 * cell tracking, keyboard navigation over rows and columns, row selector settings and access to
 * selected rows. The mouse manager methods share its drag state: startPoint, draggingColumn,
 * draggingHeaderRectangle, resizingColumn, _resizingColumnInitialWidth and _initialWidths. Each
 * call measures the live cursor position against these saved values. Navigation methods move focus
 * either through the row index in grid.Rows.PrivateContext.FocusedRow or by setting Row.Focused
 * and Column.Focused, and then call EnsureVisible. Navigation options are bit flags kept in
 * grid.impl.Navigation, and the row selector and selection wrappers forward their state to the
 * grid and its impl.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Data;
using Cysavan.Net.Internal;

#endregion

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// A powerful hierarchical event-driven .Net control with ultimate performance.
    /// </summary>
    public partial class Grid : Control, ISupportInitialize
    {
        #region Nested type: GridMouseManager

        internal partial class GridMouseManager
        {
            #region State enum

            /// <summary>
            /// Mouse gestures the manager tells apart. None is the first member, so it is the value
            /// (0) that an uninitialised State field holds.
            /// </summary>
            public enum State
            {
                None,
                ColumnResize,
                ColumnButtonDown,
                ColumnDrag,
                RowResize,
                CellEdit,
                ColumnFilterEdit,
                HeaderConfigure,
                Lasso,
                DragAndDrop
            }

            #endregion

            /// <summary>
            /// Sets the resizing column's width from the cursor's horizontal distance to
            /// startPoint, always starting from the width saved in _resizingColumnInitialWidth
            /// rather than the current width, so repeated calls during one drag don't add up error.
            /// Only the None and All stretch modes are handled; any other mode, a null
            /// resizingColumn or an empty startPoint leaves every width unchanged.
            /// </summary>
            private void ResizeColumn()
            {
                if (resizingColumn != null && !startPoint.IsEmpty)
                {
                    // Cursor.Position is in screen coordinates; it is converted to client
                    // coordinates so it can be compared with startPoint.
                    Point pt = Cursor.Position;
                    pt = grid.PointToClient(pt);

                    // Fixed-width mode: only the dragged column changes, and the total header
                    // width grows or shrinks with it.
                    if (ColumnStretchMode.None == resizingColumn.Header.StretchMode)
                    {
                        if (pt.X > startPoint.X)
                        {
                            // Growing has no upper limit here. Example: initial width 100, start X
                            // 200, cursor X 230 gives width 130.
                            resizingColumn.Width = _resizingColumnInitialWidth + (pt.X - startPoint.X);
                        }
                        else if (pt.X < startPoint.X)
                        {
                            // Shrinking is clamped at zero. Example: initial width 100, start X
                            // 200, cursor X 50 gives 100 - 150 = -50, which becomes 0.
                            int newWidth = Math.Max(0, _resizingColumnInitialWidth - (startPoint.X - pt.X));

                            if (newWidth != resizingColumn.Width)
                            {
                                // The scroll range, position and page are read before the new
                                // width is applied, because changing the width can alter them.
                                int max = grid.impl.ScrollManager.HorizontalMaxRange;
                                int pos = grid.impl.ScrollManager.HorizontalPosition;
                                int page = grid.impl.ScrollManager.HorizontalPageSize;

                                resizingColumn.Width = newWidth;

                                // Scroll grid to left if it possible
                                if (null == resizeColumnTimer && pos > 0 && (page + pos - 1) == max)
                                {
                                    // The timer is created only while the field is null, the view
                                    // is scrolled right (pos > 0) and it reaches the end of the
                                    // range. Example: max 999, page 300, pos 700 gives 300 + 700 -
                                    // 1 = 999, so the timer starts.
                                    resizeColumnTimer = new Timer();
                                    resizeColumnTimer.Interval = resizeInterval;
                                    // On each tick, while the column's full width plus its
                                    // hierarchical indent is wider than the client area, the saved
                                    // initial width drops by resizeStep and ResizeColumn runs
                                    // again. The column keeps narrowing even if the mouse does not
                                    // move, until it fits and the timer stops.
                                    resizeColumnTimer.Tick += delegate
                                        {
                                            grid.PointToClient(Cursor.Position);
                                            if (resizingColumn != null)
                                            {
                                                int rw = resizingColumn.Header.impl.FullColumnWidth +
                                                         PaintHelper.HierarchicalIndent(grid, resizingColumn.Header.Level);

                                                if (rw > grid.ClientRectangle.Width)
                                                {
                                                    _resizingColumnInitialWidth -= resizeStep;
                                                    // The saved width never drops below
                                                    // Preferences.Grid.ColumnMinimalWidth. Example:
                                                    // saved 35, step 10, minimum 30 gives 25, raised to
                                                    // 30.
                                                    _resizingColumnInitialWidth = Math.Max(Preferences.Grid.ColumnMinimalWidth,
                                                                                           _resizingColumnInitialWidth);
                                                    // Recomputes the width from the reduced saved width
                                                    // and the cursor position at this moment.
                                                    ResizeColumn();
                                                }
                                                else
                                                {
                                                    // The timer is stopped but the field still holds it,
                                                    // so the null check above starts no second timer
                                                    // while this one is stored.
                                                    resizeColumnTimer.Stop();
                                                }
                                            }
                                        };

                                    resizeColumnTimer.Start();
                                }
                            }
                        }
                    }
                    else if (ColumnStretchMode.All == resizingColumn.Header.StretchMode)
                    {
                        // Stretch-all mode: the visible columns share a fixed total, so width
                        // gained or lost by the dragged column is taken from or given to the
                        // columns to its right.
                        Header header = resizingColumn.Header;
                        int x = pt.X;
                        int indent = PaintHelper.HierarchicalIndent(grid, header.Level);
                        // The cursor X is clamped between the header's hierarchical indent and the
                        // client's right edge, so dragging beyond either edge produces no further
                        // change.
                        x = Math.Max(x, indent);
                        x = Math.Min(x, grid.ClientRectangle.Right);

                        int fw = 0;
                        double ratio = 1.0;

                        // fw sums the stored widths of the visible columns. It can differ from the
                        // header's visible width when the columns are stretched.
                        foreach (Column col in header.VisibleColumns)
                        {
                            fw += col.Width;
                        }
                        if (header.impl.VisibleWidth > 0)
                        {
                            // ratio turns pixels of mouse movement into units of stored width.
                            // Example: widths summing to 600 shown in 300 pixels give ratio 2, so
                            // a 10-pixel drag changes the width by 20. With a visible width of 0
                            // the ratio stays 1.
                            ratio = (double)fw/header.impl.VisibleWidth;
                        }

                        int newWidth;
                        if (x > startPoint.X)
                        {
                            // The cast truncates toward zero, so a movement that scales to less
                            // than one unit changes nothing.
                            newWidth = _resizingColumnInitialWidth + (int) (ratio*(x - startPoint.X));
                        }
                        else
                        {
                            newWidth = Math.Max(0, _resizingColumnInitialWidth - (int) (ratio*(startPoint.X - x)));
                        }

                        // minw reserves the minimal width for each column right of the dragged
                        // one. Example: 4 visible columns, dragged index 1, minimum 20 gives 20 *
                        // (4 - 2) = 40.
                        int minw = Math.Max(0,
                                            Preferences.Grid.ColumnMinimalWidth*
                                            (header.VisibleColumns.Count - (resizingColumn.VisibleIndex + 1)));
                        // rw is the total initial width from the dragged column to the last
                        // visible column. Columns with no entry in _initialWidths add nothing.
                        int rw = 0;
                        for (int i = resizingColumn.VisibleIndex; i < header.VisibleColumns.Count; i++)
                        {
                            int w;
                            if (_initialWidths.TryGetValue(header.VisibleColumns[i], out w))
                            {
                                rw += w;
                            }
                        }
                        // Caps the new width so the columns to the right keep at least minw
                        // together. Example: rw 300 and minw 40 allow at most 260.
                        newWidth = Math.Min(rw - minw, newWidth);
                        resizingColumn.Width = newWidth;
                        // Reads Width back so the redistribution below uses the value the column
                        // holds after its setter ran.
                        newWidth = resizingColumn.Width;

                        // The redistribution runs only when at least one visible column lies to
                        // the right of the dragged one.
                        if (resizingColumn.VisibleIndex + 1 < header.VisibleColumns.Count)
                        {
                            // rem is the width the dragged column gave up (positive) or took
                            // (negative) relative to its initial width.
                            int rem = _resizingColumnInitialWidth - newWidth;
                            // Each column to the right gets an equal fraction of rem.
                            double fraction = 1.0/(header.VisibleColumns.Count - (resizingColumn.VisibleIndex + 1));
                            int sharesTotal = 0;
                            for (int i = resizingColumn.VisibleIndex + 1; i < header.VisibleColumns.Count; i++)
                            {
                                Column col = header.VisibleColumns[i];
                                int iw;
                                if (_initialWidths.TryGetValue(col, out iw))
                                {
                                    if (col.VisibleIndex + 1 == header.VisibleColumns.Count)
                                    {
                                        // The last column takes whatever the truncated shares left
                                        // over, so the total stays fixed. Example: rem 10 over
                                        // three columns gives shares 3 and 3, and the last column
                                        // gets 10 - 6 = 4 added to its initial width.
                                        col.Width = iw + rem - sharesTotal;
                                    }
                                    else
                                    {
                                        int share = (int) (fraction*rem);
                                        sharesTotal += share;
                                        col.Width = share + iw;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// During a column drag, finds the column to reveal when scrolling left. The method
            /// probes at the header's hierarchical indent, on the top line of the column panel (the
            /// header rectangle's bottom minus ColumnPanelHeight). It returns the column found
            /// there if its start is cut off, otherwise the visible column before it. It returns
            /// null when no drag is active, nothing is hit, or the hit column is first and fully
            /// shown.
            /// </summary>
            private Column LeftDraggingColumnToEnsureVisible()
            {
                Column col = null;

                if (draggingColumn != null)
                {
                    int hind = PaintHelper.HierarchicalIndent(grid, draggingColumn.Header.Level);

                    Column target =
                        grid.HitTests.ColumnTest(new Point(hind,
                                                           draggingHeaderRectangle.Bottom - draggingColumn.Header.ColumnPanelHeight));

                    if (target != null)
                    {
                        Header.Impl.XVector visibleVector = target.Header.impl.GetVisibleXVector(target);
                        Header.Impl.XVector virtualVector = target.Header.impl.GetVirtualXVector(target);

                        // A visible X that differs from the virtual X means the column's left part
                        // lies outside the view.
                        if (visibleVector != null && virtualVector != null && visibleVector.X != virtualVector.X)
                        {
                            col = target;
                        }
                        else if (target.VisibleIndex > 0)
                        {
                            col = target.Header.VisibleColumns[target.VisibleIndex - 1];
                        }
                    }
                }

                return col;
            }

            /// <summary>
            /// Right-side counterpart used during a column drag: probes the last client pixel
            /// column on the top line of the column panel. It returns the column found there if its
            /// virtual bounds extend past the client's right edge, otherwise the next visible
            /// column. It returns null at the end of the columns, when nothing is hit or when
            /// startPoint is empty.
            /// </summary>
            private Column RightDraggingColumnToEnsureVisible()
            {
                Column col = null;

                if (!startPoint.IsEmpty)
                {
                    int y = draggingHeaderRectangle.Bottom - draggingColumn.Header.ColumnPanelHeight;
                    Rectangle vrect = grid.HitTests.ColumnVirtualBoundsTest(new Point(grid.ClientRectangle.Width - 1, y));
                    Column target = grid.HitTests.ColumnTest(new Point(grid.ClientRectangle.Width - 1, y));

                    if (target != null)
                    {
                        if (vrect.Right > grid.ClientRectangle.Right)
                        {
                            col = target;
                        }
                        else if (target.VisibleIndex + 1 < target.Header.VisibleColumns.Count)
                        {
                            col = target.Header.VisibleColumns[target.VisibleIndex + 1];
                        }
                    }
                }

                return col;
            }

            /// <summary>
            /// Decides whether drop markers apply for the dragged column. The cursor must lie
            /// horizontally within the dragged header rectangle, and vertically from its top to
            /// removeDistance below its bottom. Below the group panel it must also be over a
            /// column; in the group panel it must hit a group slot whose index differs from the
            /// dragged column's GroupIndex. Every other case returns false.
            /// </summary>
            private bool CanShowInsertionArrows()
            {
                if (draggingColumn != null && !startPoint.IsEmpty)
                {
                    Point location = grid.PointToClient(Cursor.Position);

                    if (draggingHeaderRectangle.Height > 0 && draggingHeaderRectangle.Width > 0 &&
                        location.Y >= draggingHeaderRectangle.Y &&
                        location.Y <= draggingHeaderRectangle.Bottom + removeDistance &&
                        location.X >= draggingHeaderRectangle.X &&
                        location.X <= draggingHeaderRectangle.Right)
                    {
                        Rectangle rect = grid.HitTests.ColumnVirtualBoundsTest(location);

                        // The group panel takes the top GroupPanelHeight pixels of the header only
                        // when grouping is enabled; otherwise the whole band counts as the column
                        // panel.
                        if (location.Y >= draggingHeaderRectangle.Y +
                            (draggingColumn.Header.GroupingEnabled ? draggingColumn.Header.GroupPanelHeight : 0))
                        {
                            if (rect.Width > 0 && rect.Height > 0)
                            {
                                // The column is looked up at the top of the virtual bounds under
                                // the cursor X.
                                Column target = grid.HitTests.ColumnTest(new Point(location.X, rect.Y));
                                return target != null;
                            }
                        }
                        else
                        {
                            // Grouping header
                            bool after;
                            int groupInd = HitGroupIndexTest(location, out after);

                            if (groupInd >= 0 && groupInd != draggingColumn.GroupIndex)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Finds the group button in the group panel that the cursor targets while a column is
            /// dragged. For each grouped column it tests the left half of the button, widened 9
            /// pixels to the left, meaning "before", and then the right half, widened 9 pixels to
            /// the right, meaning "after". The first match ends the search. Example: a button at X
            /// 100 and 60 wide matches "before" for X 91..130 and "after" for X 131..168. Returns
            /// that column's GroupIndex, or -1 when nothing matches or the drop would leave the
            /// dragged column in place. after is set in both cases.
            /// </summary>
            private int HitGroupIndexTest(Point location, out bool after)
            {
                after = false;
                int target = -1;
                // The node under the cursor Y chooses which row's group layout is measured: its
                // row's parent, or null when no node is hit.
                Node node = grid.Rows.PrivateContext.Layout.HitTest(location.Y);

                for (int i = 0; i < draggingColumn.Header.GroupedColumns.Count; i++)
                {
                    Column col = draggingColumn.Header.GroupedColumns[i];
                    Rectangle rt = Helper.GetGroupedColumnBounds(grid, col, node != null ? node.Row.Parent : null);

                    if (rt.Height > 0 && rt.Width > 0)
                    {
                        if (location.X >= rt.X - 9 &&
                            location.X <= rt.X + rt.Width/2)
                        {
                            Column prev = i > 0 ? draggingColumn.Header.GroupedColumns[i - 1] : null;

                            // Dropping before a column whose left neighbour is the dragged column,
                            // or onto the dragged column itself, would not change the order, so
                            // target stays -1.
                            if (!ReferenceEquals(prev, draggingColumn) && !ReferenceEquals(col, draggingColumn))
                            {
                                // only if position was changed                             
                                target = col.GroupIndex;
                            }

                            after = false;
                            break;
                        }
                        if (location.X > rt.X + rt.Width/2 &&
                            location.X < rt.Right + 9)
                        {
                            Column next = i < draggingColumn.Header.GroupedColumns.Count - 1
                                              ? draggingColumn.Header.GroupedColumns[i + 1]
                                              : null;

                            // Same rule for the "after" side, checked against the right neighbour.
                            if (!ReferenceEquals(next, draggingColumn) && !ReferenceEquals(col, draggingColumn))
                            {
                                // only if position was changed
                                target = col.GroupIndex;
                            }

                            after = true;
                            break;
                        }
                    }
                }

                return target;
            }

            /// <summary>
            /// True when the cursor is more than removeDistance pixels below the dragged header
            /// rectangle. Example: bottom 50 and removeDistance 20 give true at Y 71 and false at Y
            /// 70. This picks up where the vertical band checked by CanShowInsertionArrows ends. An
            /// empty rectangle or no drag gives false.
            /// </summary>
            private bool MakeColumnInvisible()
            {
                if (draggingColumn != null && draggingHeaderRectangle.Width > 0 &&
                    draggingHeaderRectangle.Height > 0)
                {
                    Point pt = grid.PointToClient(Cursor.Position);

                    return pt.Y - draggingHeaderRectangle.Bottom > removeDistance;
                }

                return false;
            }

            internal Cell GetHotCell()
            {
                return hotCell;
            }

            /// <summary>
            /// Changes the current cell and raises leave for the old cell before enter for the new
            /// one. The static Equals tolerates nulls, so setting the same cell again raises
            /// nothing, and setting null raises only leave.
            /// </summary>
            internal void SetCurrentCell(Cell newCell)
            {
                if (!Equals(currentCell, newCell))
                {
                    if (currentCell != null)
                    {
                        grid.impl.FireCellLeave(currentCell);
                    }

                    currentCell = newCell;

                    if (currentCell != null)
                    {
                        grid.impl.FireCellEnter(currentCell);
                    }
                }
            }

            /// <summary>
            /// Changes the hover cell. The old and new cells are repainted only if they are
            /// attached to a row and a column and are editable, so moving over read-only cells
            /// causes no repaint.
            /// </summary>
            internal void SetHotCell(Cell newCell)
            {
                if (!Equals(hotCell, newCell))
                {
                    if (hotCell != null && hotCell.Row != null && hotCell.Column != null && hotCell.Editable)
                    {
                        hotCell.Invalidate();
                    }

                    hotCell = newCell;

                    if (hotCell != null && hotCell.Row != null && hotCell.Column != null && hotCell.Editable)
                    {
                        hotCell.Invalidate();
                    }
                }
            }

            /// <summary>
            /// True only for a cell with a row, a column and a header, while no cell is being
            /// edited. Either edit-in-place must be off or the cell must not be editable, and no
            /// tooltip may apply: the tooltip object not yet created, tooltips disabled, or an
            /// empty message. Every other case gives false.
            /// </summary>
            private bool CanResizeCell(Cell cell)
            {
                if (cell != null && cell._row != null && cell._column != null && cell._column.Header != null &&
                    grid.impl.editingCell == null)
                {
                    if (!grid.EditInPlace.Enabled || !cell.Editable)
                    {
                        return grid.impl._tooltips == null || !grid.Tooltips.TooltipEnabled ||
                               string.IsNullOrEmpty(cell.TooltipMessage);
                    }
                }

                return false;
            }

            /// <summary>
            /// Keeps _lastHotColumn equal to the visible bounds of the column under pt. On a change
            /// both the old and the new rectangle are invalidated so both repaint. Leaving all
            /// columns invalidates the old area and clears the field. The rectangles are compared
            /// by value.
            /// </summary>
            private void UpdateHotColumn(Point pt)
            {
                Rectangle rect = grid.HitTests.ColumnVisibleBoundsTest(pt);

                if (!rect.IsEmpty)
                {
                    if (!Equals(rect, _lastHotColumn))
                    {
                        if (!_lastHotColumn.IsEmpty)
                        {
                            grid.Invalidate(_lastHotColumn);
                        }

                        _lastHotColumn = rect;
                        grid.Invalidate(_lastHotColumn);
                    }
                }
                else if (!_lastHotColumn.IsEmpty)
                {
                    grid.Invalidate(_lastHotColumn);
                    _lastHotColumn = Rectangle.Empty;
                }
            }
        }

        #endregion

        /// <summary>
        /// Contains properties which define schematic changes of grid.
        /// </summary>
        public sealed class GridNavigarion
        {
            /// <summary>
            /// Every operation reads and changes focus through this grid. The option properties
            /// below store their state as bits in grid.impl.Navigation, not in this object.
            /// </summary>
            private readonly Grid grid;

            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            internal GridNavigarion(Grid grid)
            {
                this.grid = grid;
            }

            /// <summary>
            /// Activates Up navigation.
            /// </summary>
            public void Up()
            {
                // FocusedRow is a row index in the same space as Row.VisibleIndex and
                // grid.Rows[...]. If it is out of range, for example -1 when nothing is focused,
                // the top visible row is focused without scrolling.
                int pos = grid.Rows.PrivateContext.FocusedRow;

                if (pos >= 0 && pos < grid.Rows.Count)
                {
                    if (KeepLevelOnKeyUpDown)
                    {
                        // With KeepLevelOnKeyUpDown the row's PrevVisible is used instead of the
                        // previous index; a null result leaves focus unchanged.
                        Row row = grid.Rows[pos].PrevVisible;

                        if (row != null)
                        {
                            row.Focused = true;
                            row.EnsureVisible();
                        }
                    }
                    else
                    {
                        // Without the option, the focus moves to the previous index; at index 0
                        // nothing happens.
                        pos--;

                        if (pos >= 0)
                        {
                            grid.Rows.PrivateContext.FocusedRow = pos;
                            grid.Rows[pos].EnsureVisible();
                        }
                    }
                }
                else
                {
                    Row row = grid.Rows.TopVisibleRow;

                    if (row != null)
                    {
                        grid.Rows.PrivateContext.FocusedRow = row.VisibleIndex;
                    }
                }
            }

            /// <summary>
            /// Activates down navigation.
            /// </summary>
            public void Down()
            {
                // Mirrors Up: the next index, or NextVisible when KeepLevelOnKeyUpDown is on.
                // Without a valid focus, the bottom fully visible row is focused.
                int pos = grid.Rows.PrivateContext.FocusedRow;

                if (pos >= 0 && pos < grid.Rows.Count)
                {
                    if (KeepLevelOnKeyUpDown)
                    {
                        Row row = grid.Rows[pos].NextVisible;

                        if (row != null)
                        {
                            row.Focused = true;
                            row.EnsureVisible();
                        }
                    }
                    else
                    {
                        pos++;

                        if (pos < grid.Rows.Count)
                        {
                            grid.Rows.PrivateContext.FocusedRow = pos;
                            grid.Rows[pos].EnsureVisible();
                        }
                    }
                }
                else
                {
                    Row row = grid.Rows.BottomFullyVisibleRow;

                    if (row != null)
                    {
                        grid.Rows.PrivateContext.FocusedRow = row.VisibleIndex;
                    }
                }

                // After the move, landing on the add-data row starts a new row through its
                // accessor, but only when no add handler is active and the accessor is a
                // DataIndicatorAccessor.
                if (grid.FocusedRow != null && grid.FocusedRow.node.IsAddDataRow && grid.impl.CurrentAddHandler == null)
                {
                    Impl.BindingListAddHandler.DataIndicatorAccessor accessor =
                        grid.FocusedRow.DataAccessor as Impl.BindingListAddHandler.DataIndicatorAccessor;
                    if (accessor != null)
                    {
                        accessor.BeginAddRow();
                    }
                }
            }

            /// <summary>
            /// Activates paging up navigation.
            /// </summary>
            public void PageUp()
            {
                // Page-up cases, with top row 10 and bottom row 29. Focus at 20 moves to 10. Focus
                // at 35 only scrolls row 35 into view. Focus at 5 is scrolled into view. Focus
                // already at 10 jumps to the first row of the page above row 9. Without a valid
                // focus or visible rows, the top visible row is focused.
                int pos = grid.Rows.PrivateContext.FocusedRow;
                Row top = grid.Rows.TopVisibleRow;
                Row bottom = grid.Rows.BottomVisibleRow;

                if (pos >= 0 && top != null && bottom != null)
                {
                    int ti = top.VisibleIndex;
                    int bi = bottom.VisibleIndex;

                    if (bi >= 0 && pos > bi)
                    {
                        // Current row isn't visible and located below visible region
                        grid.Rows[pos].EnsureVisible();
                    }
                    else
                    {
                        if (pos > ti)
                        {
                            if (pos <= bi)
                            {
                                grid.Rows.PrivateContext.FocusedRow = ti;
                            }
                            grid.ScrollManager.VerticalPosition = ti;
                        }
                        else if (pos < ti)
                        {
                            // Current row isn't visible and located above visible region
                            grid.Rows[pos].EnsureVisible();
                        }
                        else
                        {
                            // When there is no layout or the focus is already on row 0, there is
                            // no page above, so the row is only scrolled into view.
                            if (grid.Rows.PrivateContext.Layout != null && pos > 0)
                            {
                                int page = grid.Rows.PrivateContext.Layout.ComputeFirstPageIndex(pos - 1);
                                if (page >= 0)
                                {
                                    grid.Rows.PrivateContext.FocusedRow = page;
                                    grid.Rows[page].EnsureVisible();
                                }
                            }
                            else
                            {
                                grid.Rows[pos].EnsureVisible();
                            }
                        }
                    }
                }
                else if (top != null)
                {
                    grid.Rows.PrivateContext.FocusedRow = top.VisibleIndex;
                    top.EnsureVisible();
                }
            }

            /// <summary>
            /// Activates paging down navigation.
            /// </summary>
            public void PageDown()
            {
                // Uses the bottom fully visible row, so a partly shown last row is not treated as
                // on screen. Example with top 10 and bottom 29: focus at 5 becomes the scroll
                // position, focus at 15 moves to 29, and focus at 29 moves to the last row of the
                // next page starting at 30, if that index exists.
                int pos = grid.Rows.PrivateContext.FocusedRow;
                Row top = grid.Rows.TopVisibleRow;
                Row bottom = grid.Rows.BottomFullyVisibleRow;

                if (pos >= 0 && top != null && bottom != null)
                {
                    int ti = top.VisibleIndex;
                    int bi = bottom.VisibleIndex;

                    if (pos < ti)
                    {
                        // Current row isn't visible and located above visible region
                        grid.ScrollManager.VerticalPosition = pos;
                    }
                    else
                    {
                        if (pos < bi)
                        {
                            grid.Rows.PrivateContext.FocusedRow = bi;
                        }
                        else if (pos == bi)
                        {
                            int page = grid.Rows.PrivateContext.Layout.ComputeLastPageIndex(bi + 1);
                            if (page < grid.Rows.Count)
                            {
                                grid.Rows.PrivateContext.FocusedRow = page;
                                grid.Rows[page].EnsureVisible();
                            }
                        }
                        else
                        {
                            // Focus below the visible area is only scrolled into view, not moved.
                            grid.Rows[pos].EnsureVisible();
                        }
                    }
                }
                else if (bottom != null)
                {
                    // Without a valid focus, the bottom fully visible row gets focus.
                    grid.Rows.PrivateContext.FocusedRow = bottom.VisibleIndex;
                    bottom.EnsureVisible();
                }
            }

            /// <summary>
            /// Activates home navigation.
            /// </summary>
            public void Home()
            {
                // An empty grid is left unchanged.
                if (grid.Rows.Count > 0)
                {
                    grid.Rows.PrivateContext.FocusedRow = 0;
                    grid.Rows[0].EnsureVisible();
                }
            }

            /// <summary>
            /// Activates end navigation.
            /// </summary>
            public void End()
            {
                // Focuses the last index, Count - 1, and scrolls it into view; an empty grid is
                // left unchanged.
                if (grid.Rows.Count > 0)
                {
                    grid.Rows.PrivateContext.FocusedRow = grid.Rows.Count - 1;
                    grid.Rows[grid.Rows.Count - 1].EnsureVisible();
                }
            }

            /// <summary>
            /// Activates right navigation.
            /// </summary>
            public void Right()
            {
                // In cell mode, Right moves across columns and wraps to the next row. In row mode
                // it expands or descends the hierarchy. If nothing is focused, the top visible row
                // is focused first.
                if (Equals(FocusMode.Cell, grid.FocusSettings.Mode))
                {
                    Row row = grid.FocusedRow;
                    if (row == null)
                    {
                        row = grid.Rows.TopVisibleRow;
                        if (row != null)
                        {
                            row.Focused = true;
                        }
                    }
                    Header header = row != null ? row.Header : null;

                    if (row != null && header != null)
                    {
                        if (header.FocusedColumn != null &&
                            header.VisibleColumns.Count - 1 == header.FocusedColumn.VisibleIndex)
                        {
                            // On the last column, the row expands instead of moving when
                            // ExpandOnKeyRight allows it and the row has non-filtered children.
                            if (ExpandOnKeyRight && !row.Expanded && row.HasNonFilteredChildren)
                            {
                                row.Expanded = true;
                                return;
                            }
                            else if (row.VisibleIndex < grid.Rows.Count - 1)
                            {
                                // Moves to the next row index. The focus is then read again,
                                // because the row that now has focus decides which header's first
                                // column is focused.
                                int ind = grid.FocusedRow != null ? grid.FocusedRow.VisibleIndex + 1 : grid.Rows.BottomVisibleRow.VisibleIndex;
                                if (ind >= 0 && ind < grid.Rows.Count)
                                {
                                    grid.Rows[ind].Focused = true;
                                    grid.Rows[ind].EnsureVisible();
                                }
                                row = grid.FocusedRow;
                                header = row != null ? row.Header : null;
                                if (header != null && header.VisibleColumns.Count > 0)
                                {
                                    header.VisibleColumns[0].Focused = true;
                                    header.VisibleColumns[0].EnsureVisible();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            Column focco = header.FocusedColumn;
                            // With no focused column the first visible column is used; otherwise
                            // the next one, which exists because the last-column case was handled
                            // above.
                            Column col = focco != null ? header.VisibleColumns[focco.VisibleIndex + 1] : header.VisibleColumns[0];
                            if (col != null)
                            {
                                col.Focused = true;
                                col.EnsureVisible();
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Row mode. With no focused row, the top visible row gets focus and nothing
                    // else happens.
                    Row focusedRow = grid.FocusedRow;

                    if (focusedRow == null)
                    {
                        Row row = grid.Rows.TopVisibleRow;

                        if (row != null)
                        {
                            row.Focused = true;
                            return;
                        }
                    }
                    else
                    {
                        bool shouldMove = true;

                        // Expanding keeps the focus in place if the row now shows a visible child;
                        // it moves only when no child appeared.
                        if (ExpandOnKeyRight && !focusedRow.Expanded)
                        {
                            focusedRow.Expanded = true;
                            shouldMove = focusedRow.FirstVisibleChild == null;
                        }

                        if (shouldMove)
                        {
                            // With JumpToLastChildOnKeyRight on a child row: from the last visible
                            // child, or from a row with visible children, focus moves to the next
                            // index. Otherwise it jumps to the parent's last visible child.
                            if (focusedRow.Parent != null && JumpToLastChildOnKeyRight)
                            {
                                if (focusedRow.IsLastVisibleChild)
                                {
                                    int ind = grid.FocusedRow != null ? grid.FocusedRow.VisibleIndex + 1 : grid.Rows.BottomVisibleRow.VisibleIndex;
                                    if (ind >= 0 && ind < grid.Rows.Count)
                                    {
                                        grid.Rows[ind].Focused = true;
                                        grid.Rows[ind].EnsureVisible();
                                        return;
                                    }
                                }
                                else if (focusedRow.FirstVisibleChild != null)
                                {
                                    int ind = grid.FocusedRow != null ? grid.FocusedRow.VisibleIndex + 1 : grid.Rows.BottomVisibleRow.VisibleIndex;
                                    if (ind >= 0 && ind < grid.Rows.Count)
                                    {
                                        grid.Rows[ind].Focused = true;
                                        grid.Rows[ind].EnsureVisible();
                                        return;
                                    }
                                }
                                else
                                {
                                    Row row = focusedRow.Parent.LastVisibleChild;

                                    if (row != null)
                                    {
                                        row.Focused = true;
                                        row.EnsureVisible();
                                        return;
                                    }
                                }
                            }
                            else if (grid.Rows.Count > 0)
                            {
                                // Top-level rows, and the case without the option, move to the
                                // next index when one exists.
                                int ind = grid.FocusedRow != null ? grid.FocusedRow.VisibleIndex + 1 : grid.Rows.BottomVisibleRow.VisibleIndex;
                                if (ind >= 0 && ind < grid.Rows.Count)
                                {
                                    grid.Rows[ind].Focused = true;
                                    grid.Rows[ind].EnsureVisible();
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Activates left navigation.
            /// </summary>
            public void Left()
            {
                // In cell mode, Left moves across columns and wraps to the last column of the
                // previous row. In row mode it collapses or climbs the hierarchy. If nothing is
                // focused, the top visible row is focused first.
                if (Equals(FocusMode.Cell, grid.FocusSettings.Mode))
                {
                    Row row = grid.FocusedRow;

                    if (row == null)
                    {
                        row = grid.Rows.TopVisibleRow;
                        if (row != null)
                        {
                            row.Focused = true;
                        }
                    }

                    Header header = row != null ? row.Header : null;

                    if (row != null && header != null)
                    {
                        if (header.FocusedColumn != null && header.FocusedColumn.VisibleIndex == 0)
                        {
                            if (row.VisibleIndex > 0)
                            {
                                int ind = grid.FocusedRow != null ? grid.FocusedRow.VisibleIndex - 1 : grid.Rows.TopVisibleRow.VisibleIndex;
                                if (ind >= 0 && ind < grid.Rows.Count)
                                {
                                    grid.Rows[ind].Focused = true;
                                    grid.Rows[ind].EnsureVisible();
                                }

                                // Collapse the parent of the focused row when using the left arrow key
                                if (CollapseOnKeyLeft && row.Level > 0 && row.Parent.VisibleIndex == row.VisibleIndex - 1)
                                {
                                    // The parent being directly above means the move just landed
                                    // on it, so it is collapsed while it holds focus.
                                    row.Parent.Expanded = false;
                                }

                                row = grid.FocusedRow;
                                header = row != null ? row.Header : null;
                                if (header != null && header.VisibleColumns.Count > 0)
                                {
                                    // The focus is read again after the move so the last column of
                                    // the newly focused row's own header is focused.
                                    header.VisibleColumns[header.VisibleColumns.Count - 1].Focused = true;
                                    header.VisibleColumns[header.VisibleColumns.Count - 1].EnsureVisible();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // With no focused column the first column is used, and Math.Max keeps
                            // the index at 0. Example: focused index 3 moves to 2.
                            Column focco = header.FocusedColumn ?? (header.VisibleColumns.Count > 0 ? header.VisibleColumns[0] : null);
                            int ind = focco != null ? Math.Max(0, focco.VisibleIndex - 1) : -1;

                            Column col =
                                ind >= 0 && ind < header.VisibleColumns.Count
                                    ? header.VisibleColumns[ind]
                                    : null;

                            if (col != null)
                            {
                                col.Focused = true;
                                col.EnsureVisible();
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Row mode. With no focused row, the top visible row gets focus and nothing
                    // else happens.
                    Row focusedRow = grid.FocusedRow;

                    if (focusedRow == null)
                    {
                        Row row = grid.Rows.TopVisibleRow;
                        if (row != null)
                        {
                            row.Focused = true;
                            return;
                        }
                    }
                    else
                    {
                        // A row with visible children collapses and keeps focus when
                        // CollapseOnKeyLeft is set; the jump rules below then do not run.
                        if (focusedRow.node.VisibleChildren > 0 && CollapseOnKeyLeft)
                        {
                            focusedRow.Expanded = false;
                            return;
                        }

                        if (JumpToFirstChildOnKeyLeft)
                        {
                            if (focusedRow.Parent != null)
                            {
                                Row target;

                                // The first visible child goes up to its parent; any other child
                                // goes to the first visible sibling.
                                if (focusedRow.IsFirstVisibleChild)
                                {
                                    target = focusedRow.Parent;
                                }
                                else
                                {
                                    target = focusedRow.Parent.FirstVisibleChild;
                                }

                                target.Focused = true;
                                target.EnsureVisible();
                                return;
                            }
                            else
                            {
                                // Top-level rows move to the previous index when
                                // JumpToFirstChildOnKeyLeft is set.
                                int ind = grid.FocusedRow != null ? grid.FocusedRow.VisibleIndex - 1 : grid.Rows.TopVisibleRow.VisibleIndex;
                                if (ind >= 0 && ind < grid.Rows.Count)
                                {
                                    grid.Rows[ind].Focused = true;
                                    grid.Rows[ind].EnsureVisible();
                                }
                                return;
                            }
                        }
                        else if (grid.Rows.Count > 0)
                        {
                            // Without the option, the focus moves to the previous index; index 0
                            // stays in place.
                            int ind = grid.FocusedRow != null ? grid.FocusedRow.VisibleIndex - 1 : grid.Rows.TopVisibleRow.VisibleIndex;
                            if (ind >= 0 && ind < grid.Rows.Count)
                            {
                                grid.Rows[ind].Focused = true;
                                grid.Rows[ind].EnsureVisible();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Only in row mode: toggles the focused row. An expanded row collapses only when it
            /// shows a visible child, and a collapsed row expands only when it has non-filtered
            /// children. Other focus modes do nothing.
            /// </summary>
            public void Enter()
            {
                if (Equals(FocusMode.Row, grid.FocusSettings.Mode))
                {
                    Row fr = grid.FocusedRow;

                    if (fr != null)
                    {
                        if (fr.Expanded)
                        {
                            if (fr.FirstVisibleChild != null)
                            {
                                fr.Expanded = false;
                            }
                        }
                        else
                        {
                            if (fr.HasNonFilteredChildren)
                            {
                                fr.Expanded = true;
                            }
                        }
                    }
                }
            }

            public bool ExpandOnKeyRight
            {
                // The getter tests one bit of the shared flag set.
                get { return 0 != (grid.impl.Navigation & Impl.NavigationMode.ExpandOnKeyRight); }
                set
                {
                    if (value)
                    {
                        grid.impl.Navigation |= Impl.NavigationMode.ExpandOnKeyRight;
                    }
                    else
                    {
                        // XOR flips the flag bit and AND with the old value keeps only bits that
                        // were already set, so the flag ends cleared in both cases. Example: 1011
                        // ^ 0010 = 1001, and 1011 & 1001 = 1001. When the bit was already clear:
                        // 1001 ^ 0010 = 1011, and 1001 & 1011 = 1001, unchanged.
                        grid.impl.Navigation &= grid.impl.Navigation ^ Impl.NavigationMode.ExpandOnKeyRight;
                    }
                }
            }

            public bool CollapseOnKeyLeft
            {
                // Same bit test and set/clear pattern as ExpandOnKeyRight, applied to the
                // CollapseOnKeyLeft bit.
                get { return 0 != (grid.impl.Navigation & Impl.NavigationMode.CollapseOnKeyLeft); }
                set
                {
                    if (value)
                    {
                        grid.impl.Navigation |= Impl.NavigationMode.CollapseOnKeyLeft;
                    }
                    else
                    {
                        grid.impl.Navigation &= grid.impl.Navigation ^ Impl.NavigationMode.CollapseOnKeyLeft;
                    }
                }
            }

            public bool KeepLevelOnKeyUpDown
            {
                // Read by Up and Down to choose PrevVisible or NextVisible over plain index steps.
                get { return 0 != (grid.impl.Navigation & Impl.NavigationMode.KeepLevelOnKeyUpDown); }
                set
                {
                    if (value)
                    {
                        grid.impl.Navigation |= Impl.NavigationMode.KeepLevelOnKeyUpDown;
                    }
                    else
                    {
                        grid.impl.Navigation &= grid.impl.Navigation ^ Impl.NavigationMode.KeepLevelOnKeyUpDown;
                    }
                }
            }

            public bool JumpToFirstChildOnKeyLeft
            {
                // Read by Left in row mode to choose jumping within siblings or to the parent.
                get { return 0 != (grid.impl.Navigation & Impl.NavigationMode.JumpToFirstChildOnKeyLeft); }
                set
                {
                    if (value)
                    {
                        grid.impl.Navigation |= Impl.NavigationMode.JumpToFirstChildOnKeyLeft;
                    }
                    else
                    {
                        grid.impl.Navigation &= grid.impl.Navigation ^ Impl.NavigationMode.JumpToFirstChildOnKeyLeft;
                    }
                }
            }

            public bool JumpToLastChildOnKeyRight
            {
                // Read by Right in row mode to choose the jump to the parent's last visible child.
                get { return 0 != (grid.impl.Navigation & Impl.NavigationMode.JumpToLastChildOnKeyRight); }
                set
                {
                    if (value)
                    {
                        grid.impl.Navigation |= Impl.NavigationMode.JumpToLastChildOnKeyRight;
                    }
                    else
                    {
                        grid.impl.Navigation &= grid.impl.Navigation ^ Impl.NavigationMode.JumpToLastChildOnKeyRight;
                    }
                }
            }

            /// <summary>
            /// Gets or sets grid's mouse wheel scrolling behavior.
            /// </summary>
            public MouseWheelBehaviour MouseWheelBehaviour
            {
                // Stored on grid.impl; this object keeps no copy.
                get { return grid.impl.MouseWheelBehaviour; }
                set { grid.impl.MouseWheelBehaviour = value; }
            }
        }

        /// <summary>
        /// Specifies grid's row selector related properties.
        /// </summary>
        [TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
        public sealed class GridRowSelector
        {
            /// <summary>
            /// Built from the Preferences.Grid.RowSelector defaults, with the grid impl's row
            /// selector appearance handler passed in as its change callback.
            /// </summary>
            private readonly ProxyAppearance _appearance;
            private readonly Grid _owner;
            private bool _rowSelectorVisible;
            private bool _resizable;
            /// <summary>
            /// The initial value 20 matches the DefaultValue attribute on Width.
            /// </summary>
            private int _rowSelectorWidth = 20;

            internal GridRowSelector(Grid grid, Impl gridImpl)
            {
                _owner = grid;
                _appearance = new ProxyAppearance(Preferences.Grid.RowSelector, gridImpl.FireAppearanceRowSelectorChanged);
            }

            [
            DefaultValue(false),
            Description("Specifies whether the row selector is visible")
            ]
            public bool Visible
            {
                get { return _rowSelectorVisible; }
                // Setting the current value again does nothing. A real change updates horizontal
                // scrolling and then the layout, so the space the selector takes is recalculated.
                set
                {
                    if (_rowSelectorVisible != value)
                    {
                        _rowSelectorVisible = value;
                        _owner.impl.HeaderCollection.impl.UpdateHorizontalScroll();
                        _owner.impl.GridLayout.Update();
                    }
                }
            }

            [
            DefaultValue(20),
            Description("Specifies width of the row selector")
            ]
            public int Width
            {
                get { return _rowSelectorWidth; }
                // Any int is accepted with no range check. A change updates scrolling and layout
                // the same way as Visible.
                set
                {
                    if (_rowSelectorWidth != value)
                    {
                        _rowSelectorWidth = value;
                        _owner.impl.HeaderCollection.impl.UpdateHorizontalScroll();
                        _owner.impl.GridLayout.Update();
                    }
                }
            }

            [
            Description("Specifies appearance of the row selector")
            ]
            public Appearance Appearance
            {
                get { return _appearance; }
                // Copies the given values into the existing proxy instead of replacing it, so the
                // readonly field keeps its instance and its change callback.
                set { _appearance.Update(value); }
            }

            [
            DefaultValue(false),
            Description("Specifies whether end-users can resize rows in grid")
            ]
            public bool Resizable
            {
                get { return _resizable; }
                // Stored only; changing it causes no scroll or layout update.
                set { _resizable = value; }
            }

            internal bool ShouldSerializeAppearance()
            {
                // Follows the ShouldSerialize naming pattern used by design-time serialization:
                // the appearance is written only when it differs from the preference defaults.
                return !Equals(Preferences.Grid.RowSelector, Appearance);
            }

            internal void CopySettingsFrom(GridRowSelector o)
            {
                // A null source is ignored. Visible and Width go through their setters, so a
                // differing value also updates scrolling and layout.
                if (o != null)
                {
                    _appearance.Update(o._appearance);
                    Resizable = o.Resizable;
                    Visible = o.Visible;
                    Width = o.Width;
                }
            }

            public override bool Equals(object obj)
            {
                GridRowSelector o = obj as GridRowSelector;
                // Two selectors are equal when appearance, visibility, width and resizability all
                // match.
                return o != null &&
                       Equals(o.Appearance, Appearance) && o._rowSelectorVisible.Equals(_rowSelectorVisible) && o._rowSelectorWidth == _rowSelectorWidth &&
                       o._resizable.Equals(_resizable);
            }

            public override int GetHashCode()
            {
                // Combines the same four fields that Equals compares, each step multiplying the
                // running value by 397 and XOR-ing in the next field.
                int result = _appearance != null ? _appearance.GetHashCode() : 0;
                result = (result*397) ^ _rowSelectorVisible.GetHashCode();
                result = (result*397) ^ _rowSelectorWidth;
                result = (result*397) ^ _resizable.GetHashCode();
                return result;
            }
        }

        [
        TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")
        ]
        public partial class GridSelection : IEnumerable<Row>
        {
            private readonly Grid _grid;
            /// <summary>
            /// The lasso defaults to enabled, with a red tint at alpha 60.
            /// </summary>
            private bool _lassoSelectionEnabled = true;
            private Color _lassoSelectionColor = Color.FromArgb(60, Color.Red);

            internal GridSelection(Grid grid)
            {
                _grid = grid;
            }

            [Browsable(false)]
            public int Count
            {
                // The count comes from the impl's selection list, so it reflects the current
                // selection each time it is read.
                get { return _grid.impl.Selection.Count; }
            }

            public Row this[int index]
            {
                get
                {
                    // An out-of-range index returns null instead of throwing. Example: with Count
                    // 3, index 3 gives null.
                    Node node = index >= 0 && index < _grid.impl.Selection.Count ? _grid.impl.Selection[index] : null;
                    return node != null ? node.Row : null;
                }
            }

            [DefaultValue(typeof (Color), "80,10,36,106"),
             Description(
                 "Specifies the color of selected rows. Support for alpha-channel: 255-selection is opaque, 0 - transparent"
                 )]
            public Color Color
            {
                // Stored on grid.impl; this wrapper keeps no copy of the color.
                get { return _grid.impl.SelectionColor; }
                set { _grid.impl.SelectionColor = value; }
            }
        }
    }
}
