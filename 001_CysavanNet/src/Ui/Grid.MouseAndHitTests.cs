/*
 * Turns left and right mouse presses and releases on the grid into selection, row expansion, row
 * and column resizing, sorting, in-place editing, column filter editing and header context menus,
 * and maps client points to the grid's parts. GridMouseManager keeps the current gesture in its
 * _state field. DoMouseDown either starts a gesture, through Begin or by setting _state directly,
 * or acts at once. DoMouseUp then finishes the gesture according to _state and calls Cancel, which
 * clears the gesture's fields. Every decision rests on GridHitTests, which resolves a point to a
 * header, column, cell, separator or bounds rectangle. It shifts by the hierarchical indent and,
 * for nested headers, measures from the top of the row under the point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;

using Cysavan.Net.Editors;
using Cysavan.Net.Design;
using Cysavan.Net.Data;
using Cysavan.Net.Internal;
using Cysavan.Net.ColumnFilters;

using Action=System.Action;
using Color=System.Drawing.Color;
using Cursor=System.Windows.Forms.Cursor;
using Point=System.Drawing.Point;
using Rectangle=System.Drawing.Rectangle;
using Impl=Cysavan.Net.Ui.Grid.Impl;
using Cysavan.Net.Internal.EditInPlace;

namespace Cysavan.Net.Ui
{
    public partial class Grid : Control, System.ComponentModel.ISupportInitialize
    {
        internal partial class GridMouseManager
        {
            private const int dragDistance = 5;
            private const int initialTimerInterval = 700;
            private const int removeDistance = 50;
            private const int resizeStep = 5;
            private const int resizeInterval = 15;
            private const int timerInterval = 500;

            public GridMouseManager(Grid grid)
            {
                this.grid = grid;
            }

            #region Private Fields

            Cysavan.Net.Internal.TransparentImageHolder arrowDown;
            Cysavan.Net.Internal.TransparentImageHolder arrowLeft;
            Cysavan.Net.Internal.TransparentImageHolder arrowRight;
            Cysavan.Net.Internal.TransparentImageHolder arrowUp;
            Cell currentCell;
            Timer dragColumnTimer;
            Bitmap draggingBitmap;
            Rectangle draggingHeaderRectangle = Rectangle.Empty;
            Column draggingColumn;
            Cysavan.Net.Internal.TransparentImageHolder draggingImage;
            Point draggingImageLocation = Point.Empty;
            Cell hotCell;
            Cysavan.Net.Internal.TransparentImageHolder iconDelete;
            readonly Grid grid;
            Timer resizeColumnTimer;
            Column resizingColumn;
            int _resizingColumnInitialWidth;
            Dictionary<Column, int> _initialWidths = new Dictionary<Column, int>();
            Row resizingRow;
            int resizingRowInitialHeight;
            private Point? _dragRowStartPoint;
            private bool _dragPreventSelectionChanging;
            private bool _dragStartSelected;
            private int _lassoXScroll;
            private int _lassoYScroll;
            private Point? _lastLassoPoint;
            private Timer _scrollTimer;
            private Timer _dragRowTimer;
            Point startPoint = Point.Empty;
            State _state;
            #endregion Private Fields 

            #region Private Methods

            /// <summary>
            /// Applies the standard list-click rules to one row from the live keyboard state.
            /// GetKeyState's high bit (0x8000) means the key is held down now. In single-selection
            /// mode a plain click selects only this row, and Ctrl toggles it after the rest is
            /// cleared. In multi-selection mode Shift sets every row between the focused row and
            /// this one to the opposite of this row's previous state, then forces this row
            /// selected. Ctrl alone toggles this row, and a plain click clears everything and
            /// selects just this row. The row always ends up focused.
            /// </summary>
            private void UpdateFocusAndSelection(Row row)
            {
                if(row != null)
                {
                    bool ctrl = (SafeNativeMethods.GetKeyState((int) Keys.ControlKey) & 0x8000) != 0;
                    if( !grid.Selection.MultipleEnabled )
                    {
                        bool select = row.Selected;
                        this.grid.Selection.Clear();
                        row.Selected = ctrl ? !select : true;
                    }
                    else
                    {
                        bool shift = (SafeNativeMethods.GetKeyState((int) Keys.ShiftKey) & 0x8000) != 0;
                        if (shift)
                        {
                            Row focusedRow = grid.FocusedRow;
                            if (focusedRow != null)
                            {
                                bool select = row.Selected;
                                // Example: focused row at visible index 7 and clicked row at 3
                                // gives start 3 and end 7, so rows 3 through 7 are all flipped to
                                // !select.
                                int start = Math.Min(focusedRow.VisibleIndex, row.VisibleIndex);
                                int end = Math.Max(focusedRow.VisibleIndex, row.VisibleIndex);
                                for (int i = start; i <= end; i++)
                                {
                                    grid.Rows[i].Selected = !select;
                                }
                                row.Selected = true;
                            }
                            else
                            {
                                row.Selected = true;
                            }
                        }
                        else if(ctrl)
                        {
                            row.Selected = !row.Selected;
                        }
                        else
                        {
                            this.grid.Selection.Clear();
                            row.Selected = true;
                        }
                    }
                    row.Focused = true;
                }  
            }

            /// <summary>
            /// Cell-level wrapper that also moves column focus. Unless force is set, a press on an
            /// already selected row while drag-and-drop is enabled sets
            /// _dragPreventSelectionChanging. The press then leaves a multi-row selection intact so
            /// it can be dragged. Cancel later applies the held-back selection with force = true.
            /// </summary>
            private void UpdateFocusAndSelection(Cell cell, bool force)
            {
                if(!force && _dragRowStartPoint.HasValue && grid.impl.DragAndDrop.Enabled)
                {
                    Row row = grid.HitTests.RowTest(_dragRowStartPoint.Value);
                    if(row != null && row.Selected)
                    {
                        this._dragPreventSelectionChanging = true;
                    }
                }
                if (!this._dragPreventSelectionChanging && cell != null)
                {
                    this.UpdateFocusAndSelection(cell.Row);
                    if (cell.Row != null)
                    {
                        // A real column takes focus. The virtual cell past the last column (Column
                        // == null) instead clears focus from the header's focused column.
                        if (cell.Column != null) cell.Column.Focused = true;
                        else if (cell.Row.Header != null && cell.Row.Header.FocusedColumn != null) cell.Row.Header.FocusedColumn.Focused = false;
                    }
                }
            }  


            #endregion Private Methods 

            #region Properties

            public bool IsCaptured
            {
                // Any state other than None counts as captured. Begin and the left-button branch
                // of DoMouseDown do nothing new while captured.
                get { return !(_state == State.None); }
            }

            internal bool IsColumnDragging
            {
                get { return _state == State.ColumnDrag; }
            }

            #endregion Properties 

            public State ManagerState { get { return _state; } }

            /// <summary>
            /// Starts a gesture only when none is running, so a second Begin during a resize or
            /// drag is ignored. startPoint is taken from the current cursor position converted to
            /// client coordinates, not from the event arguments.
            /// </summary>
            void Begin(State newState)
            {
                if (!IsCaptured)
                {
                    _state = newState;
                    startPoint = grid.PointToClient(Cursor.Position);
                }
            }

            /// <summary>
            /// Ends whatever gesture is running and resets the gesture fields. The
            /// deferred-selection step must run before _state is cleared because it reads
            /// IsCaptured.
            /// </summary>
            public void Cancel()
            {
                // A press on a selected row held back the selection change. When no gesture is
                // running (a plain click that did not become a drag), the flag becomes false and
                // the forced call applies the click's selection now. While a gesture is still
                // captured the flag stays true and the selection is left untouched.
                if (_dragPreventSelectionChanging && _dragRowStartPoint.HasValue)
                {
                    _dragPreventSelectionChanging = IsCaptured;
                    UpdateFocusAndSelection(grid.HitTests.CellTest(_dragRowStartPoint.Value), true);
                }
                _state = State.None;
                startPoint = Point.Empty;
                Cursor.Current = Cursors.Default;
                resizingRow = null;
                resizingRowInitialHeight = 0;
                _dragPreventSelectionChanging = false;
                _dragStartSelected = false;
                // Releases the column-drag images, bitmap and timer, then the resize snapshot and
                // timer, then the lasso state.
                CancelColumnDragging();
                CancelColumnResizing();
                CancelLassoSelection();
            }

            /// <summary>
            /// Drops the column being resized, its starting width and the per-column width snapshot
            /// taken when the resize began, and disposes the resize timer if one was created.
            /// </summary>
            void CancelColumnResizing()
            {
                resizingColumn = null;
                _resizingColumnInitialWidth = 0;
                _initialWidths.Clear();
                if (resizeColumnTimer != null)
                {
                    resizeColumnTimer.Dispose();
                    resizeColumnTimer = null;
                }
            }

            /// <summary>
            /// Disposes every image holder, the drag bitmap and the drag timer that a column drag
            /// may have created, and nulls each one. This makes it safe to call repeatedly and at
            /// the start of every mouse press.
            /// </summary>
            void CancelColumnDragging()
            {
                if (draggingImage != null)
                {
                    draggingImage.Dispose();
                    draggingImage = null;
                }
                if (arrowDown != null)
                {
                    arrowDown.Dispose();
                    arrowDown = null;
                }
                if (arrowUp != null)
                {
                    arrowUp.Dispose();
                    arrowUp = null;
                }
                if (arrowLeft != null)
                {
                    arrowLeft.Dispose();
                    arrowLeft = null;
                }
                if (arrowRight != null)
                {
                    arrowRight.Dispose();
                    arrowRight = null;
                }
                if (iconDelete != null)
                {
                    iconDelete.Dispose();
                    iconDelete = null;
                }

                draggingImage = null;

                draggingColumn = null;
                draggingHeaderRectangle = Rectangle.Empty;

                if (draggingBitmap != null)
                {
                    draggingBitmap.Dispose();
                    draggingBitmap = null;
                }

                draggingImageLocation = Point.Empty;

                if (dragColumnTimer != null)
                {
                    dragColumnTimer.Dispose();
                    dragColumnTimer = null;
                }
            }

            /// <summary>
            /// Lasso rectangle measured against the cursor's current client position, not a stored
            /// point, so it follows the mouse between events.
            /// </summary>
            public Rectangle LassoBounds
            {
                get
                {
                    return GetLassoBounds(grid.PointToClient(Cursor.Position));
                }
            }

            private Rectangle _lastHotColumn = Rectangle.Empty;

            /// <summary>
            /// Sets _state to CellEdit while the editor starts, so IsCaptured reads true during
            /// cell.Edit. Cancel then returns the manager to None, because editing is not a
            /// drag-style gesture that waits for mouse up.
            /// </summary>
            public void DoEditCell(Cell cell, Point location)
            {
                _state = State.CellEdit;
                if (cell != null)
                {
                    cell.Edit(StartEditReason.LButtonClick, location);
                }
                Cancel();
            }

            /// <summary>
            /// Entry point for a mouse press. First it clears the per-press resize snapshot, the
            /// selection-deferral flags, any column drag and any lasso. This keeps leftovers of an
            /// earlier gesture out of this press, and it guarantees the _initialWidths.Add calls
            /// below never meet an existing key.
            /// </summary>
            public void DoMouseDown(MouseEventArgs e)
            {
                UpdateHotColumn(e.Location);
                resizingColumn = null;
                _resizingColumnInitialWidth = 0;
                _initialWidths.Clear();
                _dragPreventSelectionChanging = false;
                _dragStartSelected = false;
                CancelColumnDragging();
                CancelLassoSelection();

                switch (e.Button)
                {
                    case MouseButtons.Left:
                        // The grid takes keyboard focus on every left press, before hit-testing,
                        // so key state and focus visuals are current for the selection logic.
                        grid.Focus();
                        HitTestInfo hitInfo;

                        // A left press during a running gesture is otherwise ignored. Right
                        // presses are handled separately below.
                        if (!IsCaptured)
                        {
                            hitInfo = grid.HitTest(e.Location);
                            switch (hitInfo)
                            {
                                // A press on the header's selector area removes that header's
                                // column filters.
                                case HitTestInfo.HeaderSelector:
                                    Header header = grid.HitTests.HeaderTest(e.Location);
                                    if (header != null) header.impl.FilterRemove();
                                    break;

                                case HitTestInfo.Column:
                                case HitTestInfo.GroupedColumn:
                                    // A column press records the start point and repaints the
                                    // caption pressed. Sorting waits for mouse up, and then only if
                                    // the release lands on the same column.
                                    startPoint = e.Location;
                                    _state = State.ColumnButtonDown;
                                    grid.Invalidate(grid.HitTests.ColumnVisibleBoundsTest(e.Location));
                                    break;
                                // The expansion button toggles the row under the point right away.
                                // No gesture state is entered.
                                case HitTestInfo.ExpansionButton:
                                    Row expandRow = grid.HitTests.RowTest(e.Location);
                                    if (expandRow != null)
                                        expandRow.Expanded = !expandRow.Expanded;
                                    break;

                                // On a horizontal cell border, in-place editing wins over row
                                // resizing: an editable cell starts editing when no other cell is
                                // being edited. Otherwise the row resize needs
                                // RowSelector.Resizable and CanResizeCell to pass. It then records
                                // the row and its height so ResizeRow can work from the starting
                                // height.
                                case HitTestInfo.CellHorizontalSeparator:
                                    Cell rowResizeCell = grid.HitTests.CellTest(e.Location);
                                    if (rowResizeCell != null && grid.EditInPlace.Enabled && rowResizeCell.Editable && grid.impl.editingCell == null)
                                    {
                                        _state = State.CellEdit;
                                        rowResizeCell.Edit(StartEditReason.LButtonClick, e.Location);
                                        Cancel();
                                    }
                                    else if (grid.RowSelector.Resizable
                                        && rowResizeCell != null
                                        && CanResizeCell(rowResizeCell))
                                    {
                                        Cursor.Current = Cursors.HSplit;
                                        Begin(State.RowResize);
                                        resizingRow = rowResizeCell._row;
                                        resizingRowInitialHeight = rowResizeCell._row.Height;
                                    }
                                    break;

                                // A press in the bottom band of a row, as found by
                                // RowSeparatorTest, starts a row resize when row selectors are
                                // resizable.
                                case HitTestInfo.RowSeparator:
                                    Row resizeRow = grid.HitTests.RowSeparatorTest(e.Location);
                                    if (resizeRow != null && grid.RowSelector.Resizable)
                                    {
                                        Cursor.Current = Cursors.HSplit;
                                        Begin(State.RowResize);
                                        resizingRow = resizeRow;
                                        resizingRowInitialHeight = resizeRow.Height;
                                    }
                                    break;

                                // The add-new-row indicator row is skipped here entirely: no
                                // selection and no drag start point. Any other row, or empty space
                                // with no row, records the press point as a possible drag start.
                                case HitTestInfo.GroupRow:
                                case HitTestInfo.RowSelector:
                                    Row row = grid.HitTests.RowTest(e.Location);
                                    if (row == null || !(row.DataAccessor is Grid.Impl.BindingListAddHandler.DataIndicatorAccessor))
                                    {
                                        if (row != null)
                                        {
                                            this.UpdateFocusAndSelection(row);
                                        }
                                        _dragRowStartPoint = e.Location;
                                    }
                                    break;

                                // A vertical cell border follows the same edit-first rule.
                                // Resizing through cells is allowed only when the column's header
                                // is not visible, since a visible header offers its own column
                                // separator. Every visible column's width is snapshotted along
                                // with the resized column's.
                                case HitTestInfo.CellVerticalSeparator:
                                    Cell columnResizeCell = grid.HitTests.CellTest(e.Location);
                                    if (columnResizeCell != null && grid.EditInPlace.Enabled && columnResizeCell.Editable && grid.impl.editingCell == null)
                                    {
                                        _state = State.CellEdit;
                                        columnResizeCell.Edit(StartEditReason.LButtonClick, e.Location);
                                        Cancel();
                                    }
                                    else if (columnResizeCell != null && CanResizeCell(columnResizeCell) && columnResizeCell.Column.Resizable && columnResizeCell.Column.Header.CanResizeColumns && !columnResizeCell.Column.Header.Visible)
                                    {
                                        Cursor.Current = Cursors.VSplit;
                                        Begin(State.ColumnResize);
                                        resizingColumn = columnResizeCell.Column;
                                        _resizingColumnInitialWidth = columnResizeCell.Column.Width;
                                        foreach (Column column in columnResizeCell.Column.Header.VisibleColumns)
                                        {
                                            _initialWidths.Add(column, column.Width);
                                        }
                                    }
                                    break;

                                // The header's column separator starts a column resize when the
                                // header allows resizing and the column is resizable. Widths of
                                // all visible columns are recorded for ResizeColumn.
                                case HitTestInfo.ColumnSeparator:
                                    Column resizeColumn = grid.HitTests.ColumnSeparatorTest(e.Location);
                                    if (resizeColumn != null && resizeColumn.Header != null && resizeColumn.Header.CanResizeColumns && resizeColumn.Resizable)
                                    {
                                        Cursor.Current = Cursors.VSplit;
                                        Begin(State.ColumnResize);
                                        resizingColumn = resizeColumn;
                                        _resizingColumnInitialWidth = resizeColumn.Width;
                                        foreach (Column column in resizeColumn.Header.VisibleColumns)
                                        {
                                            _initialWidths.Add(column, column.Width);
                                        }
                                    }
                                    break;

                                // Three outcomes for a cell press: the add-row indicator row
                                // begins adding a row; an editable cell enters in-place editing;
                                // any other cell records a drag start and updates selection. That
                                // last outcome may be held back for a selected row, and
                                // _dragStartSelected marks that this press went through selection
                                // handling.
                                case HitTestInfo.Cell:
                                    Cell cell = grid.HitTests.CellTest(e.Location);
                                    if (cell != null)
                                    {
                                        if (cell.Row != null && cell.Row.DataAccessor is Grid.Impl.BindingListAddHandler.DataIndicatorAccessor)
                                        {
                                            Grid.Impl.BindingListAddHandler.DataIndicatorAccessor indicatorAccessor = (Grid.Impl.BindingListAddHandler.DataIndicatorAccessor)cell.Row.DataAccessor;
                                            indicatorAccessor.BeginAddRow();
                                        }
                                        else if (grid.EditInPlace.Enabled && cell.Editable)
                                        {
                                            DoEditCell(cell, e.Location);
                                        }
                                        else
                                        {
                                            _dragRowStartPoint = e.Location;
                                            this.UpdateFocusAndSelection(cell, false);
                                            _dragStartSelected = true;
                                        }
                                    }
                                    else
                                    {
                                        // A point that classified as a cell but resolves to no
                                        // Cell still records a drag start, for example for a
                                        // lasso.
                                        _dragRowStartPoint = e.Location;
                                    }
                                    break;

                                // Opens the column's filter editor when Helper.CanShowColumnFilter
                                // allows it. State is ColumnFilterEdit only while the editor runs,
                                // and Cancel then restores None.
                                case HitTestInfo.ColumnFilterIcon:
                                    if (!IsCaptured)
                                    {
                                        Column column = grid.HitTests.ColumnTest(e.Location);
                                        if (Helper.CanShowColumnFilter(column))
                                        {
                                            _state = State.ColumnFilterEdit;
                                            EditColumnFilter(column, e.Location);
                                            Cancel();
                                        }
                                    }
                                    break;

                                // Empty space to the right of a row acts like the row itself. On
                                // the add-row indicator it begins adding a row; otherwise it
                                // records a drag start and selects through the virtual cell
                                // CellTest returns there.
                                case HitTestInfo.RowEmptyRight:
                                    Row emptyRightRow = grid.HitTests.RowTest(e.Location);
                                    if (emptyRightRow != null && emptyRightRow.DataAccessor is Grid.Impl.BindingListAddHandler.DataIndicatorAccessor)
                                    {
                                        Grid.Impl.BindingListAddHandler.DataIndicatorAccessor indicatorAccessor = (Grid.Impl.BindingListAddHandler.DataIndicatorAccessor)emptyRightRow.DataAccessor;
                                        indicatorAccessor.BeginAddRow();
                                    }
                                    else
                                    {
                                        _dragRowStartPoint = e.Location;
                                        this.UpdateFocusAndSelection(grid.HitTests.CellTest(e.Location), false);
                                        _dragStartSelected = true;
                                    }
                                    break;

                                // A press below the last row clears the selection. The focused row
                                // loses focus only when the grid does not keep a current row
                                // (SupportCurrent false). The press point is still kept as a drag
                                // start.
                                case HitTestInfo.EmptyBottom:
                                    grid.Selection.Clear();
                                    if (grid.FocusedRow != null && !grid.impl.SupportCurrent)
                                        grid.FocusedRow.Focused = false;
                                    _dragRowStartPoint = e.Location;
                                    break;

                            }
                        }
                        break;

                    case MouseButtons.Right:
                        // A right press during any gesture aborts it, so right-click doubles as a
                        // cancel for drags and resizes.
                        if (IsCaptured) Cancel();
                        else
                        {
                            hitInfo = grid.HitTest(e.Location);
                            switch (hitInfo)
                            {
                                case HitTestInfo.HeaderEmptyRight:
                                case HitTestInfo.Column:
                                case HitTestInfo.ColumnSeparator:
                                    Header header = grid.HitTests.HeaderTest(e.Location);
                                    if (header != null && header.Configurable)
                                    {
                                        // The menu is shown at the bottom edge of the header's
                                        // visible bounds, keeping the pointer's X, so it opens
                                        // below the header instead of over it. Configure still
                                        // receives the original pointer location.
                                        Point point = e.Location;
                                        Rectangle headerBounds = grid.HitTests.HeaderVisibleBoundsTest(point);
                                        if (!headerBounds.IsEmpty)
                                        {
                                            point.Y = headerBounds.Bottom;
                                        }
                                        grid._headerContextMenu.Configure(header, e.Location);
                                        grid._headerContextMenu.Show(grid, point);
                                    }
                                    break;
                            }
                        }
                        break;
                }

                // The cell under the pointer is repainted after every press so pressed or edit
                // visuals update, whichever branch ran.
                Cell cellUnderPointer = grid.HitTests.CellTest(e.Location);
                if (cellUnderPointer != null) cellUnderPointer.Invalidate();

            }

            /// <summary>
            /// Shows the column's filter UITypeEditor through an editor service placed over the
            /// column's visible bounds, with FilterEditing true for the whole edit. If EditValue
            /// returns anything other than the column itself, that result becomes the filter; a
            /// result that is not an IFilter clears it. The column is repainted in every case.
            /// </summary>
            private void EditColumnFilter(Column column, Point location)
            {
                UITypeEditor filter = column != null ? column.Filter : null;
                if (filter != null)
                {
                    Rectangle columnBounds = grid.HitTests.ColumnVisibleBoundsTest(location);
                    // The using block disposes the editor service once EditValue has returned.
                    using (Cysavan.Net.Internal.EditInPlace.WindowsFormsEditorService editorService = new Cysavan.Net.Internal.EditInPlace.WindowsFormsEditorService(grid, filter, columnBounds, false, null, false))
                    {
                        column.impl.FilterEditing = true;
                        // A filter that is its own editor (StringFilter) filters while it is typed in.
                        if (column.impl.Filter == null)
                            column.impl.Filter = filter as IFilter;
                        object val = filter.EditValue(editorService, column);
                        column.impl.FilterEditing = false;
                        if (column != val)
                        {
                            column.impl.Filter = val as IFilter;
                        }
                        column.Invalidate();
                    }
                }
            }

            /// <summary>
            /// Finishes the gesture DoMouseDown started. Resize and drag states apply their result
            /// from the release point, then Cancel. Every listed state, None included, goes through
            /// Cancel, so a deferred selection from the press is resolved here.
            /// </summary>
            public void DoMouseUp(MouseEventArgs e)
            {
                UpdateHotColumn(e.Location);
                switch (_state)
                {
                    case State.ColumnResize:
                        ResizeColumn();
                        Cancel();
                        break;

                    case State.RowResize:
                        ResizeRow();
                        Cancel();
                        break;

                    case State.ColumnDrag:
                        EndDragColumn(e.Location);
                        Cancel();
                        break;

                    // Sorting happens only when both the press point and the release resolve to
                    // the same sortable column. For example, pressing on column A and releasing on
                    // column B does nothing, and so does a release on a non-column area.
                    // Right-button releases never sort.
                    case State.ColumnButtonDown:
                        switch (e.Button)
                        {
                            case MouseButtons.Left:
                                HitTestInfo hitInfo = grid.HitTest(e.Location);
                                if (hitInfo == HitTestInfo.Column || hitInfo == HitTestInfo.GroupedColumn)
                                {
                                    // startPoint.IsEmpty means no press position was recorded, so
                                    // no column comparison is possible.
                                    if (!startPoint.IsEmpty)
                                    {
                                        Column hit = grid.HitTests.ColumnTest(startPoint);
                                        Column column = grid.HitTests.ColumnTest(e.Location);
                                        if (column != null && column == hit && column.Sortable)
                                            GridSort.UpdateSort(column);
                                    }
                                }
                                break;
                            case MouseButtons.Right:
                                break;
                        }
                        Cancel();
                        break;

                    case State.Lasso:
                        Cancel();
                        break;

                    case State.None:
                        Cancel();
                        break;
                }

                // The cell under the release point is repainted to clear any pressed appearance.
                Cell cell = grid.HitTests.CellTest(e.Location);
                if (cell != null) cell.Invalidate();

            }
        }

        #region Nested Types (1) 

        public sealed partial class GridHitTests
        {
            /// <summary>
            /// Finds the cell under a point: the row from RowTest, then the column from the row's
            /// header. When the row is nested deeper than its header's level, columns are shifted
            /// right by the extra indent. The column found from the header's geometry may then be
            /// the wrong one, so the following visible columns are scanned until one's
            /// VisibleBounds contains the point. A point past the last visible column but still
            /// inside the row yields a virtual Cell with a null Column. Anything else returns null.
            /// </summary>
            public Cell CellTest(Point pt)
            {
                Row row = this.RowTest(pt);
                if (row != null)
                {
                    Header header = row.Header;
                    if (header != null)
                    {
                        int effIndent = PaintHelper.HierarchicalIndent(grid, row.node.RealLevel);
                        int headerIndent = PaintHelper.HierarchicalIndent(grid, header.Level);// header virtual indent
                        // Headers above level 0 are drawn at the row's own indent, so for them
                        // both indents are equal and the scan below is skipped.
                        if (header.Level > 0) headerIndent = effIndent;
                        int pos;
                        Column column = this.ColumnTest(header, pt, out pos);
                        if (column != null && headerIndent < effIndent)
                        {
                            int i = column.VisibleIndex;
                            while (column != null && i < header.VisibleColumns.Count)
                            {
                                Cell c = row[column];
                                Rectangle cellRect = c.VisibleBounds;
                                if (cellRect.Contains(pt)) return c;
                                // Moves to the next visible column; after the last one column
                                // becomes null, which ends the loop.
                                column = (i + 1) < header.VisibleColumns.Count ? header.VisibleColumns[i + 1] : null;
                                i++;
                            }
                            // No shifted cell contained the point, so the code falls through to
                            // the virtual-cell check.
                            column = null;
                        }
                        if (column != null)
                        {
                            return row[column];
                        }

                        //virtual cell
                        column = header.VisibleColumns[header.VisibleColumns.Count - 1];
                        if (column != null)
                        {
                            // The virtual cell starts at the right edge of the last visible column
                            // (X + Width, added to the indent) and runs to the row's right bound.
                            Header.Impl.XVector xVector = header.impl.GetVisibleXVector(column);
                            headerIndent += xVector.X + xVector.Width;
                            if (pt.X >= headerIndent
                                && pt.X < row.Bounds.Right)
                            {
                                return new Cell(row, null);
                            }
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// The top header matches only while it is visible and 0 &lt;= Y &lt; its Height.
            /// Otherwise, inside the scrollable area, a point above the top of the row whose layout
            /// node covers that Y belongs to the nested header drawn above that row. The result is
            /// null outside both.
            /// </summary>
            public Header HeaderTest(Point pt)
            {
                Header header0 = grid.Headers.Count > 0 ? grid.Headers[0] : null;
                if (header0 != null && header0.Visible && pt.Y >= 0 && pt.Y < header0.Height)
                {
                    return header0;
                }
                IContextLayout contextLayout = grid.impl.GridLayout.ScrollableLayout;
                if (contextLayout.Bounds.Contains(pt))
                {
                    Node node = grid.Rows.PrivateContext.Layout.HitTest(pt.Y);
                    Row row = node != null ? node.Row : null;
                    if (row != null)
                    {
                        if (pt.Y < row.Bounds.Top) return row.Header;
                    }
                }
                return null;
            }

            /// <summary>
            /// Resolves the column under a point. Grouped-column boxes are tested first and take
            /// precedence. Then the header's column strip is tested at the X position relative to
            /// the indent. For nested headers the indent comes from the node's level and the bottom
            /// edge is the row's top. The Y test keeps only the column panel band: with header
            /// Height 40 and ColumnPanelHeight 20, top-level columns hit for Y 20 to 39.
            /// </summary>
            public Column ColumnTest(Point pt)
            {
                Header header = HeaderTest(pt);
                if (header != null)
                {
                    int headerOffset = PaintHelper.HierarchicalIndent(grid, 0);
                    int headerOffsetY = header.Height;
                    Row parent = null;
                    if (header.Level > 0)
                    {
                        IContextLayout contextLayout = grid.impl.GridLayout.ScrollableLayout;
                        if (contextLayout != null && contextLayout.Bounds.Contains(pt))
                        {
                            Node node = grid.Rows.PrivateContext.Layout.HitTest(pt.Y);
                            if (node != null)
                            {
                                Row row = node.Row;
                                headerOffset = PaintHelper.HierarchicalIndent(grid, node.RealLevel);
                                headerOffsetY = row.Bounds.Top;
                                parent = row.Parent;
                            }
                        }
                    }
                    foreach (Column group in header.GroupedColumns)
                    {
                        Rectangle bounds = Helper.GetGroupedColumnBounds(grid, group, parent);
                        if (bounds.Contains(pt)) return group;
                    }
                    if (pt.X >= headerOffset && pt.X < grid.ClientRectangle.Width)
                    {
                        Column hit = header.impl.HitTest(pt.X - headerOffset);
                        if (hit != null && pt.Y >= headerOffsetY - header.ColumnPanelHeight) return hit;
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the row when the point lies in the bottom 4 pixels of it. For example, a row
            /// whose Bounds.Bottom is 120 matches Y from 116 to 119. RowTest may return a virtual
            /// row here.
            /// </summary>
            public Row RowSeparatorTest(Point pt)
            {
                int indent = grid.RowSelector.Visible ? grid.RowSelector.Width : 0;
                Row row = this.RowTest(pt); // virtual row
                if (row != null)
                {
                    Rectangle bounds = row.Bounds;
                    if (pt.Y >= bounds.Bottom - 4 && pt.Y < bounds.Bottom) return row;
                }
                return null;
            }

            /// <summary>
            /// Finds a column whose right edge the point is on. When the point is not in a header,
            /// the header of the cell's column is used, so separators can also be hit between
            /// cells. A grouped-column box under the point is returned as is. Otherwise the hit is
            /// the last 4 pixels before the column's right edge in virtual coordinates. Example: X
            /// 100, indent 16 and Width 80 give an edge at 196, so X 192 to 195 matches.
            /// </summary>
            public Column ColumnSeparatorTest(Point pt)
            {
                Header header = HeaderTest(pt);
                if (header == null)
                {
                    Cell cellTest = CellTest(pt);
                    if (cellTest != null && cellTest.Column != null)
                    {
                        header = cellTest.Column.Header;
                    }
                }
                if (header != null)
                {
                    int headerOffset = PaintHelper.HierarchicalIndent(grid, 0);
                    int headerOffsetY = header.Height;
                    Row parent = null;
                    if (header.Level > 0)
                    {
                        IContextLayout contextLayout = grid.impl.GridLayout.ScrollableLayout;
                        if (contextLayout != null && contextLayout.Bounds.Contains(pt))
                        {
                            Node node = grid.Rows.PrivateContext.Layout.HitTest(pt.Y);
                            if (node != null)
                            {
                                Row row = node.Row;
                                headerOffset = PaintHelper.HierarchicalIndent(grid, node.RealLevel);
                                headerOffsetY = row.Bounds.Top;
                                parent = row.Parent;
                            }
                        }
                    }
                    foreach (Column group in header.GroupedColumns)
                    {
                        Rectangle bounds = Helper.GetGroupedColumnBounds(grid, group, parent);
                        if (bounds.Contains(pt)) return group;
                    }
                    if (pt.X >= headerOffset && pt.X < grid.ClientRectangle.Width)
                    {
                        Column hit = header.impl.HitTest(pt.X - headerOffset);
                        if (hit != null && pt.Y >= headerOffsetY - header.ColumnPanelHeight)
                        {
                            Header.Impl.XVector xVector = header.impl.GetVirtualXVector(hit);
                            int span = xVector.X + headerOffset + xVector.Width;
                            if (pt.X >= span - 4 && pt.X < span) return hit;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the band a header occupies on screen. It spans from the indent to the
            /// client's right edge, is header.Height tall and ends at the top header's height or at
            /// the nested row's top. Rectangle.Empty means no header is under the point.
            /// </summary>
            public Rectangle HeaderVisibleBoundsTest(Point pt)
            {
                Header header = HeaderTest(pt);
                if (header != null)
                {
                    int headerOffset = PaintHelper.HierarchicalIndent(grid, 0);
                    int headerOffsetY = header.Height;
                    if (header.Level > 0)
                    {
                        IContextLayout contextLayout = grid.impl.GridLayout.ScrollableLayout;
                        if (contextLayout != null && contextLayout.Bounds.Contains(pt))
                        {
                            Node node = grid.Rows.PrivateContext.Layout.HitTest(pt.Y);
                            if (node != null)
                            {
                                Row row = node.Row;
                                headerOffset = PaintHelper.HierarchicalIndent(grid, node.RealLevel);
                                headerOffsetY = row.Bounds.Top;
                            }
                        }
                    }


                    if (pt.X >= headerOffset
                        && pt.X < grid.ClientRectangle.Width
                        && pt.Y >= headerOffsetY - header.Height)
                    {
                        return new Rectangle(headerOffset, headerOffsetY - header.Height, grid.ClientRectangle.Width - headerOffset, header.Height);
                    }
                }
                return Rectangle.Empty;
            }

            /// <summary>
            /// Same resolution as ColumnTest, but it returns where the column is drawn. That is a
            /// grouped-column box, or the column's visible X span over the column panel band.
            /// Rectangle.Empty means no column is under the point.
            /// </summary>
            public Rectangle ColumnVisibleBoundsTest(Point pt)
            {
                Header header = HeaderTest(pt);
                if (header != null)
                {
                    int headerOffset = PaintHelper.HierarchicalIndent(grid, 0);
                    int headerOffsetY = header.Height;
                    Row parent = null;
                    if (header.Level > 0)
                    {
                        IContextLayout contextLayout = grid.impl.GridLayout.ScrollableLayout;
                        if (contextLayout != null && contextLayout.Bounds.Contains(pt))
                        {
                            Node node = grid.Rows.PrivateContext.Layout.HitTest(pt.Y);
                            if (node != null)
                            {
                                Row row = node.Row;
                                headerOffset = PaintHelper.HierarchicalIndent(grid, node.RealLevel);
                                headerOffsetY = row.Bounds.Top;
                                parent = row.Parent;
                            }
                        }
                    }
                    foreach (Column group in header.GroupedColumns)
                    {
                        Rectangle bounds = Helper.GetGroupedColumnBounds(grid, group, parent);
                        if (bounds.Contains(pt)) return bounds;
                    }
                    if (pt.X >= headerOffset && pt.X < grid.ClientRectangle.Width)
                    {
                        Column hit = header.impl.HitTest(pt.X - headerOffset);
                        if (hit != null && pt.Y >= headerOffsetY - header.ColumnPanelHeight)
                        {
                            Header.Impl.XVector xv = header.impl.GetVisibleXVector(hit);
                            return new Rectangle(xv.X + headerOffset, headerOffsetY - header.ColumnPanelHeight, xv.Width, header.ColumnPanelHeight);
                        }
                    }
                }
                return Rectangle.Empty;
            }

            /// <summary>
            /// Like ColumnVisibleBoundsTest but in virtual coordinates. A grouped-column box keeps
            /// its position but takes the group column's full Width, and header columns use the
            /// virtual X vector instead of the visible one.
            /// </summary>
            public Rectangle ColumnVirtualBoundsTest(Point pt)
            {
                Header header = HeaderTest(pt);
                if (header != null)
                {
                    int headerOffset = PaintHelper.HierarchicalIndent(grid, 0);
                    int headerOffsetY = header.Height;
                    Row parent = null;
                    if (header.Level > 0)
                    {
                        IContextLayout contextLayout = grid.impl.GridLayout.ScrollableLayout;
                        if (contextLayout != null && contextLayout.Bounds.Contains(pt))
                        {
                            Node node = grid.Rows.PrivateContext.Layout.HitTest(pt.Y);
                            if (node != null)
                            {
                                Row row = node.Row;
                                headerOffset = PaintHelper.HierarchicalIndent(grid, node.RealLevel);
                                headerOffsetY = row.Bounds.Top;
                                parent = row.Parent;
                            }
                        }
                    }
                    foreach (Column group in header.GroupedColumns)
                    {
                        Rectangle bounds = Helper.GetGroupedColumnBounds(grid, group, parent);
                        if (bounds.Contains(pt)) { bounds.Width = group.Width; return bounds; }
                    }
                    Column hit = header.impl.HitTest(pt.X - headerOffset);
                    if (hit != null && pt.Y >= headerOffsetY - header.ColumnPanelHeight)
                    {
                        Header.Impl.XVector xv = header.impl.GetVirtualXVector(hit);
                        return new Rectangle(xv.X + headerOffset, headerOffsetY - header.ColumnPanelHeight, xv.Width, header.ColumnPanelHeight);
                    }
                }
                return Rectangle.Empty;
            }

            #region Internal Methods (1) 

            /// <summary>
            /// Column hit test against a given header, which also reports relativePos, the point's
            /// X offset from the column's visible left edge. Example: indent 16, column X 100 and
            /// point X 130 give relativePos 14. relativePos stays 0 when nothing is hit.
            /// </summary>
            internal Column ColumnTest(Header header, Point pt, out int relativePos)
            {
                relativePos = 0;
                if (header != null)
                {
                    int headerOffset = PaintHelper.HierarchicalIndent(grid, 0);
                    int headerOffsetY = header.Height;
                    if (header.Level > 0)
                    {
                        IContextLayout contextLayout = grid.impl.GridLayout.ScrollableLayout;
                        if (contextLayout != null && contextLayout.Bounds.Contains(pt))
                        {
                            Node node = grid.Rows.PrivateContext.Layout.HitTest(pt.Y);
                            if (node != null)
                            {
                                Row row = node.Row;
                                int level = node.RealLevel;
                                // Group rows add indent levels that a data row's header does not
                                // share. For a data row, each ancestor that is a group removes one
                                // level. Example: RealLevel 3 under two group rows gives level 1.
                                if (!row.IsGroup)
                                {
                                    for(Row parent = row.Parent; parent != null && parent.IsGroup; parent = parent.Parent)
                                    {
                                        level--;
                                    }
                                }
                                headerOffset = PaintHelper.HierarchicalIndent(grid, level);
                                headerOffsetY = row.Bounds.Top;
                            }
                        }
                    }
                    if (pt.X >= headerOffset && pt.X < grid.ClientRectangle.Width)
                    {
                        Column hit = header.impl.HitTest(pt.X - headerOffset);
                        if (hit != null && pt.Y >= headerOffsetY - header.ColumnPanelHeight)
                        {
                            Header.Impl.XVector xv = header.impl.GetVisibleXVector(hit);
                            relativePos = pt.X - headerOffset - xv.X;
                            return hit;
                        }
                    }
                }
                return null;
            }

            #endregion Internal Methods 
        }

        #endregion Nested Types 
    }
}
