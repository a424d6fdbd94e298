/*
 * Gives a lightweight, rebuildable view of one row and column. Per-cell settings are not stored in
 * the Cell object but in the grid's stores, keyed by a value built from the row's node and the
 * column's key. Any new Cell for the same row and column therefore sees the same format,
 * appearance, image, tooltip and validation context. Reads fall back through the column and the
 * data field when no per-cell entry exists. Setters write the entry, repaint the cell's visible
 * rectangle and then raise the matching grid event. Editing starts through Edit, and a refused
 * value is stored rather than thrown.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using Cysavan.Net.Data;
using Cysavan.Net.Editors;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The meeting of a row and a column: a light view whose value is the row's data field with the
    /// column's id. A cell without a column is the empty area right of the last column.
    /// </summary>
    public sealed class Cell
    {
        private readonly Row _rowValue;
        private readonly Column _columnValue;

        public Cell(Row row, Column column)
        {
            if (row == null)
                throw new ArgumentNullException("row");
            _rowValue = row;
            _columnValue = column;
        }

        #region Identity

        /// <summary>
        /// Returns the same row as Row. The two names are interchangeable.
        /// </summary>
        public Row _row
        {
            get { return _rowValue; }
        }

        public Column _column
        {
            get { return _columnValue; }
        }

        public Row Row
        {
            get { return _rowValue; }
        }

        public Column Column
        {
            get { return _columnValue; }
        }

        private Grid Grid
        {
            get { return _rowValue.Grid; }
        }

        /// <summary>
        /// A missing column uses 0. Column keys come from Interlocked.Increment starting at 1, so 0
        /// stands for no column.
        /// </summary>
        private long Key
        {
            get { return KeyBuilder.GetCellKey(_rowValue.node, _columnValue != null ? _columnValue.impl._key : 0); }
        }

        public override bool Equals(object obj)
        {
            Cell cell = obj as Cell;
            // The column is compared by reference. GetHashCode mixes in the column key, which is
            // consistent because equal cells share the same column object.
            return cell != null && cell._rowValue.Equals(_rowValue) && cell._columnValue == _columnValue;
        }

        public override int GetHashCode()
        {
            return _rowValue.GetHashCode() ^ (_columnValue != null ? _columnValue.impl._key : 0);
        }

        #endregion

        #region Value

        public IDataField DataField
        {
            get
            {
                IDataAccessor accessor = _rowValue.DataAccessor;
                // Null when the row has no accessor, when there is no column, or when the column
                // has no id.
                return accessor != null && _columnValue != null && _columnValue.Id != null ? accessor[_columnValue.Id] : null;
            }
        }

        /// <summary>
        /// The field's value. A value set while the cell is edited and refused by the data object is
        /// kept as the cell's validation context instead of being thrown.
        /// </summary>
        public object Value
        {
            get
            {
                IDataField field = DataField;
                return field != null ? field.Value : null;
            }
            set
            {
                IDataField field = DataField;
                if (field == null)
                    return;
                Grid grid = Grid;
                // The exception is kept only when this cell is the one being edited, which is
                // checked with Equals so a freshly built Cell matches. The error is then stored
                // under the cell key as the validation context, and the method returns without
                // notifying. Otherwise, including when there is no grid, the exception is
                // rethrown.
                try
                {
                    field.Value = value;
                }
                catch (Exception ex)
                {
                    if (grid == null || !Equals(grid.impl.editingCell))
                        throw;
                    grid.impl.Cells.Validation[Key] = new ValidateCellEventArgs(grid, this, ex.Message, value, ex);
                    return;
                }
                // Accessors that do not raise their own notifications get an explicit update, so
                // views refresh after the write.
                if (field.DataAccessor == null || !field.DataAccessor.SupportsNotifications)
                    field.NotifyUpdate();
            }
        }

        /// <summary>
        /// The cell's format: its own, else the column's, else the field's.
        /// </summary>
        public IFormat Format
        {
            get
            {
                Grid grid = Grid;
                // The store is checked with IsSet rather than a null result. Setting null removes
                // the entry, which brings back the column-then-field fallback.
                if (grid != null && grid.impl.Cells.Formats.IsSet(Key))
                    return grid.impl.Cells.Formats[Key];
                if (_columnValue != null && _columnValue.Format != null)
                    return _columnValue.Format;
                IDataField field = DataField;
                return field != null ? field.Format : null;
            }
            set
            {
                Grid grid = Grid;
                if (grid == null)
                    return;
                if (value == null)
                    grid.impl.Cells.Formats.Remove(Key);
                else
                    grid.impl.Cells.Formats[Key] = value;
                Invalidate();
                grid.impl.FireCellFormatChanged(this);
            }
        }

        /// <summary>
        /// The value as shown: formatted by the cell's format, else its string form.
        /// </summary>
        public string Text
        {
            get
            {
                IDataField field = DataField;
                if (field == null)
                    return string.Empty;
                IFormat format = Format;
                // A format that returns null shows as an empty string.
                if (format != null)
                    return format.Format(field) ?? string.Empty;
                object value = field.Value;
                return value != null ? value.ToString() : string.Empty;
            }
        }

        #endregion

        #region Appearance

        public Appearance Appearance
        {
            get
            {
                Grid grid = Grid;
                // With no per-cell entry the row's appearance is used; the column is not
                // consulted.
                if (grid != null && grid.impl.CellAppearance.IsSet(Key))
                    return grid.impl.CellAppearance[Key];
                return _rowValue.Appearance;
            }
            set
            {
                Grid grid = Grid;
                if (grid == null)
                    return;
                if (value == null)
                    grid.impl.CellAppearance.Remove(Key);
                else
                    grid.impl.CellAppearance[Key] = value;
                Invalidate();
                grid.impl.FireCellAppearanceChanged(this);
            }
        }

        public Image Image
        {
            get
            {
                Grid grid = Grid;
                return grid != null ? grid.impl.Cells.Images[Key] : null;
            }
            set
            {
                Grid grid = Grid;
                if (grid == null)
                    return;
                if (value == null)
                    grid.impl.Cells.Images.Remove(Key);
                else
                    grid.impl.Cells.Images[Key] = value;
                Invalidate();
                grid.impl.FireCellImageChanged(this);
            }
        }

        /// <summary>
        /// The colour the cell is highlighted with, Color.Empty when it is not.
        /// </summary>
        public Color HighlightColor
        {
            get
            {
                Grid grid = Grid;
                // The filler area with no column is never highlighted.
                return grid != null && _columnValue != null ? grid.impl.GetHighlightColor(Key) : Color.Empty;
            }
        }

        public void Highlight(TimeSpan interval, Color color)
        {
            Grid grid = Grid;
            if (grid != null)
                grid.impl.UpdateHighlight(this, interval, color);
        }

        /// <summary>
        /// The cell's message, shown with an icon and in a tooltip.
        /// </summary>
        public string TooltipMessage
        {
            get
            {
                Grid grid = Grid;
                return grid != null ? grid.Tooltips._cellMessages[Key] : null;
            }
            set
            {
                Grid grid = Grid;
                if (grid == null)
                    return;
                // An empty string clears the entry just as null does.
                if (string.IsNullOrEmpty(value))
                    grid.Tooltips._cellMessages.Remove(Key);
                else
                    grid.Tooltips._cellMessages[Key] = value;
                Invalidate();
            }
        }

        #endregion

        #region Bounds

        /// <summary>
        /// The cell's full rectangle on the grid, left of the row's bounds where the row is indented
        /// deeper than its header.
        /// </summary>
        public Rectangle VirtualBounds
        {
            get
            {
                Grid grid = Grid;
                Header header = _rowValue.Header;
                Rectangle rowBounds = _rowValue.Bounds;
                if (grid == null || header == null || rowBounds.IsEmpty)
                    return Rectangle.Empty;
                // Under a nested header, a data row is indented by its real level minus its group
                // depth, and a group row by its full level. For example, RealLevel 3 with
                // GroupDepth 2 indents a data row at level 1 and a group row at level 3. A
                // top-level header always uses level 0.
                int indent = header.Level > 0
                    ? PaintHelper.HierarchicalIndent(grid, _rowValue.node.RealLevel - (_rowValue.IsGroup ? 0 : _rowValue.node.GroupDepth))
                    : PaintHelper.HierarchicalIndent(grid, 0);
                if (_columnValue == null)
                {
                    // The filler starts at the right edge of the last visible column plus the
                    // indent, and is clamped to the row. For example, an indent of 20 and a last
                    // column at X 100, width 60, give a left of 180. A row spanning 0 to 500 then
                    // yields a width of 320.
                    Column last = header.VisibleColumns[header.VisibleColumns.Count - 1];
                    int left = indent;
                    if (last != null)
                    {
                        Header.Impl.XVector lastVector = header.impl.GetVirtualXVector(last);
                        left += lastVector.X + lastVector.Width;
                    }
                    left = Math.Max(left, rowBounds.X);
                    return new Rectangle(left, rowBounds.Y, Math.Max(0, rowBounds.Right - left), rowBounds.Height);
                }
                // A hidden column, or one belonging to another header, has no bounds in this row.
                if (!_columnValue.Visible || _columnValue.Header != header)
                    return Rectangle.Empty;
                Header.Impl.XVector vector = header.impl.GetVirtualXVector(_columnValue);
                return new Rectangle(indent + vector.X, rowBounds.Y, vector.Width, rowBounds.Height);
            }
        }

        /// <summary>
        /// The part of the cell that is shown.
        /// </summary>
        public Rectangle VisibleBounds
        {
            get
            {
                Rectangle bounds = VirtualBounds;
                if (bounds.IsEmpty)
                    return bounds;
                Rectangle rowBounds = _rowValue.Bounds;
                Rectangle client = Grid.ClientRectangle;
                // The left edge is clipped to both the row and the client area, and the right edge
                // to the client area. For example, bounds 400 to 560 in a 500-wide client give 400
                // to 500.
                int left = Math.Max(bounds.X, Math.Max(rowBounds.X, client.X));
                int right = Math.Min(bounds.Right, client.Right);
                if (right <= left)
                    return Rectangle.Empty;
                return new Rectangle(left, bounds.Y, right - left, bounds.Height);
            }
        }

        public void Invalidate()
        {
            Grid grid = Grid;
            Rectangle bounds = VisibleBounds;
            // Repainting is skipped before the window handle exists, after disposal, and for cells
            // that are not shown.
            if (grid != null && !bounds.IsEmpty && grid.IsHandleCreated && !grid.IsDisposed)
                grid.Invalidate(bounds, false);
        }

        public void EnsureVisible()
        {
            _rowValue.EnsureVisible();
            if (_columnValue != null)
                _columnValue.EnsureVisible();
        }

        /// <summary>
        /// The width the cell needs for its content, measured the way it is painted; a
        /// MeasureCellWidth handler has the last word.
        /// </summary>
        public int OptimalWidth
        {
            get
            {
                Grid grid = Grid;
                if (grid == null || _columnValue == null)
                    return 0;
                int width;
                // The 1x1 bitmap only provides a Graphics to measure with. The paint arguments
                // mirror the ones used when painting, and MeasureCellAsPaintCall fills
                // RequiredWidth.
                using (Bitmap bitmap = new Bitmap(1, 1))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    Rectangle bounds = new Rectangle(0, 0, _columnValue.Width, _rowValue.Height);
                    PaintCellEventArgs args = new PaintCellEventArgs(
                        grid,
                        this,
                        Text,
                        _columnValue.Appearance.CellFont ?? grid.impl.Render.DefaultFont,
                        new ProxyTextSettings(_columnValue.Appearance.CellTextSettings, null),
                        PaintHelper.AutoAlignment(_columnValue.Appearance.CellTextAlignment, DataField),
                        Image,
                        new ProxyImageSettings(_columnValue.Appearance.CellImageSettings, null),
                        new ProxyAppearance(Appearance, null),
                        PaintPart.All,
                        bounds,
                        grid.impl.Render,
                        graphics,
                        true,
                        Color.Empty);
                    grid.impl.MeasureCellAsPaintCall(args);
                    width = args.RequiredWidth;
                }
                // A handler may replace the measured width; its value is returned.
                MeasureCellWidthEventArgs e = new MeasureCellWidthEventArgs(this, width);
                grid.impl.FireMeasureCellWidth(e);
                return e.Width;
            }
        }

        #endregion

        #region Editing

        /// <summary>
        /// The editor of the cell: the column's, else the field's, else the default one for the field type.
        /// </summary>
        public UITypeEditor Editor
        {
            get
            {
                if (_columnValue != null && _columnValue.Editor != null)
                    return _columnValue.Editor;
                IDataField field = DataField;
                if (field == null)
                    return null;
                return field.Editor ?? EditorProvider.GetEditor(field.FieldType);
            }
        }

        public bool Editable
        {
            get
            {
                // Group rows, the filler cell and non-editable columns are never editable.
                if (_columnValue == null || !_columnValue.Editable || _rowValue.IsGroup)
                    return false;
                Grid grid = Grid;
                // With a data source bound, the connection's AllowEdit flag can forbid editing for
                // every cell.
                if (grid != null && !grid.DataConnection.AllowEdit && grid.DataSource != null)
                    return false;
                IDataField field = DataField;
                return field != null && !field.Readonly;
            }
        }

        /// <summary>
        /// Starts editing the cell: the CellEditor event may change the editor or refuse the edit,
        /// then CellBeginEdit runs the edit.
        /// </summary>
        public void Edit(StartEditReason reason, Point location)
        {
            Grid grid = Grid;
            // Edit is ignored while in-place editing is disabled or another cell is already being
            // edited.
            if (grid == null || !grid.EditInPlace.Enabled || grid.impl.editingCell != null)
                return;
            bool editable = Editable;
            // The handler gets editable by reference and may refuse or allow the edit; it may also
            // return a different editor.
            UITypeEditor editor = grid.impl.FireCellEditor(this, Editor, ref editable);
            if (editable)
                grid.impl.FireCellBeginEdit(this, reason, editor, location);
        }

        public Cell NextEditableCell
        {
            get { return FindEditable(1); }
        }

        public Cell PrevEditableCell
        {
            get { return FindEditable(-1); }
        }

        /// <summary>
        /// The next (or previous) editable cell: first in the same row, then in the following (or
        /// preceding) shown rows.
        /// </summary>
        private Cell FindEditable(int step)
        {
            Grid grid = Grid;
            if (grid == null)
                return null;
            Row row = _rowValue;
            // The search starts one step past this column. Without a column it starts at 0 going
            // forward, while int.MaxValue marks the last column going backward. That marker is
            // resolved per header, because headers can differ in column count.
            int start = _columnValue != null ? _columnValue.VisibleIndex + step : (step > 0 ? 0 : int.MaxValue);
            while (row != null)
            {
                Header header = row.Header;
                if (header != null)
                {
                    int count = header.VisibleColumns.Count;
                    if (start == int.MaxValue)
                        start = count - 1;
                    // Leaving the range ends the scan of this row. For example, stepping back from
                    // visible index 0 gives -1, so the scan moves to the previous row starting at
                    // its last column.
                    for (int i = start; i >= 0 && i < count; i += step)
                    {
                        Cell cell = new Cell(row, header.VisibleColumns[i]);
                        if (cell.Editable)
                            return cell;
                    }
                }
                // The walk stops when the row lookup gives null.
                row = grid.Rows[row.VisibleIndex + step];
                start = step > 0 ? 0 : int.MaxValue;
            }
            return null;
        }

        public ValidateCellEventArgs ValidationContext
        {
            get
            {
                Grid grid = Grid;
                return grid != null ? grid.impl.Cells.Validation[Key] : null;
            }
        }

        /// <summary>
        /// Removing the context lets a later read return null for this cell.
        /// </summary>
        public void ClearValidationContext()
        {
            Grid grid = Grid;
            if (grid != null)
                grid.impl.Cells.Validation.Remove(Key);
        }

        #endregion
    }
}
