/*
 * Defines the event surface of the grid control and the small amount of state the control owns
 * directly. Each event has a private delegate field that stays null until a handler is attached.
 * The public event accessors combine and remove handlers under a lock. Protected virtual On*
 * methods raise each event with freshly built arguments. Most raisers only notify, but a few read
 * values back from the arguments and hand them to the caller: a cancel flag, a replacement
 * selection state, a replacement data object and insertion type, or a replacement editor. Theme
 * and Navigation forward to the impl helper, which the constructor creates before anything else
 * runs.
 */
#region Usings
using System;
using System.Drawing.Design;
using System.Drawing;
using Cysavan.Net;
using System.Windows.Forms;
using Cysavan.Net.Data;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Resources;
using Cysavan.Net.Ui.Items;
using Cysavan.Net.Theming;
using Cysavan.Net.AsyncLoading;
using Cysavan.Net.Editors;
#endregion

namespace Cysavan.Net.Ui
{
    [Designer("Cysavan.Net.Design.GridDesigner,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
    [ToolboxBitmap(typeof(Grid), "grid_component.ico")]
    [ComplexBindingProperties("DataSource", "DataMember")]
    [Description("A powerful hierarchical event-driven .Net control with ultimate performance.")]
    public partial class Grid : Control, ISupportInitialize
    {
        /// <summary>
        /// Each delegate field below holds the combined invocation list of one event. It stays null
        /// until the first handler is added and goes back to null once the last one is removed,
        /// which is why the raisers test for null before invoking.
        /// </summary>
        private EventHandler<ScrollEventArgs> scrollHandlers;
        private EventHandler<GridRowEventArgs> rowAppearanceChangedHandlers;
        private EventHandler<GridRowEventArgs> rowHeightChangedHandlers;
        private EventHandler<GridRowEventArgs> rowVisibilityChangedHandlers;
        private EventHandler<GridRowEventArgs> rowExpansionChangedHandlers;
        private EventHandler<GridRowExpansionEventArgs> rowExpansionChangingHandlers;
        private EventHandler<GridRowSelectionEventArgs> selectionChangingHandlers;
        private EventHandler<GridRowEventArgs> selectionChangedHandlers;
        private EventHandler<GridRowEventArgs> rowAddedHandlers;
        private EventHandler<GridRowAddingEventArgs> rowAddingHandlers;
        private EventHandler<GridRowEventArgs> rowRemovingHandlers;
        private EventHandler<GridRowEventArgs> rowRemovedHandlers;
        private EventHandler<GridRowEventArgs> rowMovedHandlers;
        private EventHandler<EventArgs> renderChangedHandler;
        private EventHandler<GridRowUpdateEventArgs> rowUpdatedHandlers;
        private EventHandler<GridCellEventArgs> cellClickingHandlers;
        private EventHandler<GridCellEditableEventArgs> cellEditorHandlers;
        private EventHandler<GridCellBeginEditEventArgs> cellBeginEditHandlers;
        private EventHandler<GridCellEndEditEventArgs> cellEndEditHandlers;
        private EventHandler<GridCellEventArgs> cellClickedHandlers;
        private EventHandler<GridCellEventArgs> cellEnterHandlers;
        private EventHandler<GridCellEventArgs> cellLeaveHandlers;
        private EventHandler<GridCellEventArgs> cellAppearanceChangedHandlers;
        private EventHandler<GridCellEventArgs> cellImageChangedHandlers;
        private EventHandler<GridCellEventArgs> cellFormatChangedHandlers;
        private EventHandler<GridHeaderEventArgs> headerAddedHandlers;
        private EventHandler<GridHeaderEventArgs> headerRemovingHandlers;
        private EventHandler<GridHeaderEventArgs> headerRemovedHandlers;
        private EventHandler<GridHeaderEventArgs> headerVisibilityChangedHandlers;
        private EventHandler<GridHeaderEventArgs> headerHeightChangedHandlers;
        private EventHandler<GridHeaderEventArgs> groupingChangedHandlers;
        private EventHandler<GridColumnEventArgs> columnAddedHandlers;
        private EventHandler<GridColumnEventArgs> columnRemovingHandlers;
        private EventHandler<GridColumnEventArgs> columnRemovedHandlers;
        private EventHandler<GridColumnEventArgs> columnAppearanceChangedHandlers;
        private EventHandler<GridColumnEventArgs> columnWidthChangedHandlers;
        private EventHandler<GridColumnEventArgs> columnVisibilityChangedHandlers;
        private EventHandler<GridColumnEventArgs> columnMovingHandlers;
        private EventHandler<GridColumnEventArgs> columnMovedHandlers;
        private EventHandler<EventArgs> sortChangedHandlers;
        private EventHandler<MeasureCellWidthEventArgs> measureCellWidthHandlers;
        /// <summary>
        /// The drag, paint, appearance and validation delegates follow the same pattern: a null
        /// field means nobody listens.
        /// </summary>
        private EventHandler<DragContentBeginEventArgs> dragBeginHandler;
        private EventHandler<DragContentEndEventArgs> dragEndHandler;
        private EventHandler<DragContentEventArgs> dragEnterContentHandler;
        private EventHandler<DragContentEventArgs> dragOverContentHandler;
        private EventHandler<DragDropContentEventArgs> dragDropContentHandler;
        private EventHandler<PaintBackgroundEventArgs> paintBackgroundHandler;
        private EventHandler<PaintHeaderEventArgs> paintHeaderHandler;
        private EventHandler<PaintRectangleEventArgs> paintRectangleHandler;
        private EventHandler<PaintColumnCaptionEventArgs> paintColumnCaptionHandler;
        private EventHandler<PaintGroupPanelEventArgs> paintGroupPanelHandler;
        private EventHandler<PaintColumnPanelEventArgs> paintColumnPanelHandler;
        private EventHandler<PaintCellEventArgs> paintCellHandler;
        private EventHandler<PaintRowEventArgs> paintRowHandler;
        private EventHandler<PaintGroupRowEventArgs> paintGroupRowHandler;
        private EventHandler<PaintHierarchyEventArgs> paintHierarchyHandler;
        private EventHandler<EventArgs> appearanceChangedHandler;
        private EventHandler<ValidateCellEventArgs> validateCellHandler;

        /// <summary>
        /// Created first in the constructor and never replaced, because it is readonly. Theme and
        /// Navigation dereference it, so it must exist before any property is touched. It is
        /// internal so other types in the assembly can reach the grid's internals through it.
        /// </summary>
        internal readonly Impl impl;

        private IContainer components;

        /// <summary>
        /// A single static comparison shared by all grids. As a Comparison delegate it returns a
        /// negative, zero or positive value to order two SerializationIndexInfo items.
        /// </summary>
        private static Comparison<SerializationIndexInfo> serializationComparer;

        public Grid()
        {
            // Built before InitializeComponent so that any property set during initialization that
            // routes through impl, such as Theme, finds a non-null helper.
            impl = new Impl(this);

            InitializeComponent();

            // Runs after InitializeComponent, so this 400 by 300 default replaces whatever size
            // initialization left behind.
            this.Size = new Size(400, 300);
            // OptimizedDoubleBuffer draws into an off-screen buffer. AllPaintingInWmPaint skips
            // the separate background erase. Together they stop the flicker that repainting many
            // cells would otherwise cause.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Hidden from the property grid and never written by designer serialization.
        /// RefreshProperties.Repaint makes the property grid redraw when it changes. Both accessors
        /// forward to impl.Theme, so any redraw or validation on assignment happens there.
        /// </summary>
        [DefaultValue(null)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Theme Theme
        {
            get
            {
                return impl.Theme;
            }
            set
            {
                impl.Theme = value;
            }
        }

        /// <summary>
        /// The raisers from here on are protected virtual so a derived grid can react first. An
        /// override that skips the base call also stops the public event from firing. Each raise
        /// allocates new arguments carrying the grid and the affected row.
        /// </summary>
        protected virtual void OnRowAppearanceChanged(Row row)
        {
            if (rowAppearanceChangedHandlers != null)
            {
                rowAppearanceChangedHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        protected virtual void OnRowHeightChanged(Row row)
        {
            if (rowHeightChangedHandlers != null)
            {
                rowHeightChangedHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        protected virtual void OnRowVisibilityChanged(Row row)
        {
            if (rowVisibilityChangedHandlers != null)
            {
                rowVisibilityChangedHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        /// <summary>
        /// Returns true when the expansion should be cancelled. With no subscribers it returns
        /// false, so the change goes ahead.
        /// </summary>
        protected virtual bool OnRowExpansionChanging(Row row, bool newValue)
        {
            bool cancel = false;

            if (rowExpansionChangingHandlers != null)
            {
                // All handlers in the invocation list share this one args object and run in order,
                // so the last one to write Cancel decides. For example, if A sets Cancel to true
                // and B then sets it to false, the result is false.
                GridRowExpansionEventArgs e = new GridRowExpansionEventArgs(this, row, newValue);
                rowExpansionChangingHandlers(this, e);

                cancel = e.Cancel; ;
            }

            return cancel ;
        }

        protected virtual void OnRowExpansionChanged(Row row)
        {
            if (rowExpansionChangedHandlers != null)
            {
                rowExpansionChangedHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        /// <summary>
        /// Returns the selection state to apply rather than a cancel flag. With no subscribers the
        /// requested state comes back unchanged.
        /// </summary>
        protected virtual bool OnSelectionChanging(Row row, bool newState)
        {
            if (selectionChangingHandlers != null)
            {
                GridRowSelectionEventArgs e = new GridRowSelectionEventArgs(this, row, newState);
                selectionChangingHandlers(this, e);
                // Whatever NewSelectionState holds after all handlers have run becomes the result.
                // For example, a request for true that a handler flips to false makes the caller
                // receive false.
                newState = e.NewSelectionState;
            }

            return newState;
        }

        protected virtual void OnSelectionChanged(Row row)
        {
            if (selectionChangedHandlers != null)
            {
                selectionChangedHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        protected virtual void OnRowAdded(Row row)
        {
            if (rowAddedHandlers != null)
            {
                rowAddedHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        /// <summary>
        /// Both ref parameters are in-out. Handlers may substitute the data object to add or change
        /// how it is inserted under parentRow. With no subscribers the caller's values stay
        /// untouched.
        /// </summary>
        protected virtual void OnRowAdding(Row parentRow, ref object dataObject, ref InsertionType insertionType)
        {
            if (rowAddingHandlers != null)
            {
                GridRowAddingEventArgs e = new GridRowAddingEventArgs(parentRow, dataObject, insertionType);

                rowAddingHandlers(this, e);

                // Copied back only after every handler has run, so a later handler sees, and can
                // override, an earlier handler's substitution.
                dataObject = e.DataObject;
                insertionType = e.InsertionType;
            }
        }

        protected virtual void OnRowRemoving(Row row)
        {
            if (rowRemovingHandlers != null)
            {
                rowRemovingHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        protected virtual void OnRowRemoved(Row row)
        {
            if (rowRemovedHandlers != null)
            {
                rowRemovedHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        protected virtual void OnRowMoved(Row row)
        {
            if (rowMovedHandlers != null)
            {
                rowMovedHandlers(this, new GridRowEventArgs(this, row));
            }
        }

        /// <summary>
        /// Besides the row, the arguments carry the IDataField that changed, so handlers can react
        /// to one field without rescanning the row.
        /// </summary>
        protected virtual void OnRowUpdated(Row row, IDataField field)
        {
            if (rowUpdatedHandlers != null)
            {
                rowUpdatedHandlers(this, new GridRowUpdateEventArgs(this, row, field));
            }
        }

        /// <summary>
        /// Only notifies. Nothing is read back from the arguments, so a handler cannot veto the
        /// click through this method.
        /// </summary>
        protected virtual void OnCellClicking(Cell cell)
        {
            if (cellClickingHandlers != null)
            {
                cellClickingHandlers(this, new GridCellEventArgs(this, cell));
            }
        }

        protected virtual void OnCellClicked(Cell cell)
        {
            if (cellClickedHandlers != null)
            {
                cellClickedHandlers(this, new GridCellEventArgs(this, cell));
            }
        }

        protected virtual void OnCellEnter(Cell cell)
        {
            if (cellEnterHandlers != null)
            {
                cellEnterHandlers(this, new GridCellEventArgs(this, cell));
            }
        }

        protected virtual void OnCellLeave(Cell cell)
        {
            if (cellLeaveHandlers != null)
            {
                cellLeaveHandlers(this, new GridCellEventArgs(this, cell));
            }
        }

        protected virtual void OnCellAppearanceChanged(Cell cell)
        {
            if (cellAppearanceChangedHandlers != null)
            {
                cellAppearanceChangedHandlers(this, new GridCellEventArgs(this, cell));
            }
        }

        protected virtual void OnCellImageChanged(Cell cell)
        {
            if (cellImageChangedHandlers != null)
            {
                cellImageChangedHandlers(this, new GridCellEventArgs(this, cell));
            }
        }

        protected virtual void OnCellFormatChanged(Cell cell)
        {
            if (cellFormatChangedHandlers != null)
            {
                cellFormatChangedHandlers(this, new GridCellEventArgs(this, cell));
            }
        }

        /// <summary>
        /// Unlike the plain notifiers, the arguments are built even when nobody listens, because
        /// the default begin-edit action lives on them. Unless a handler sets Handled, DoBeginEdit
        /// runs, so with no subscribers editing always starts. An override that skips the base call
        /// prevents editing entirely.
        /// </summary>
        protected virtual void OnCellBeginEdit(Cell cell, Editors.StartEditReason reason, System.Drawing.Design.UITypeEditor editor, Point location)
        {
            GridCellBeginEditEventArgs e = new GridCellBeginEditEventArgs(this, cell, reason, editor, location);

            if (cellBeginEditHandlers != null)
            {
                cellBeginEditHandlers(this, e);
            }

            if (e.Handled == false)
            {
                e.DoBeginEdit();
            }
        }

        /// <summary>
        /// Lets handlers pick the editor for a cell and decide whether the cell may be edited. The
        /// chosen editor is the return value and the editable flag comes back through the ref
        /// parameter. With no subscribers both come back exactly as passed in.
        /// </summary>
        protected virtual UITypeEditor OnCellEditor(Cell cell, UITypeEditor editor, ref bool editable)
        {
            if (cellEditorHandlers != null)
            {
                GridCellEditableEventArgs e = new GridCellEditableEventArgs(this, cell, editor, editable);
                // Assigned explicitly so handlers read the incoming editor through the Editor
                // property before deciding whether to replace it.
                e.Editor = editor;

                cellEditorHandlers(this, e);

                editor = e.Editor;
                editable = e.Editable;
            }

            return editor;
        }

        /// <summary>
        /// Mirrors OnCellBeginEdit: DoEndEdit runs unless a handler sets Handled, so with no
        /// subscribers the edit always ends through the default path for the given StopEditReason.
        /// </summary>
        protected virtual void OnCellEndEdit(Cell cell, Editors.StopEditReason reason, System.Drawing.Design.UITypeEditor editor)
        {
            GridCellEndEditEventArgs e = new GridCellEndEditEventArgs(this, cell, reason, editor);

            if (cellEndEditHandlers != null)
            {
                cellEndEditHandlers(this, e);
            }

            if (e.Handled == false)
            {
                e.DoEndEdit();
            }
        }

        protected virtual void OnHeaderAdded(Header header)
        {
            if (headerAddedHandlers != null)
            {
                headerAddedHandlers(this, new GridHeaderEventArgs(this, header));
            }
        }

        protected virtual void OnHeaderRemoving(Header header)
        {
            if (headerRemovingHandlers != null)
            {
                headerRemovingHandlers(this, new GridHeaderEventArgs(this, header));
            }
        }

        protected virtual void OnHeaderRemoved(Header header)
        {
            if (headerRemovedHandlers != null)
            {
                headerRemovedHandlers(this, new GridHeaderEventArgs(this, header));
            }
        }

        protected virtual void OnHeaderVisibilityChanged(Header header)
        {
            if (headerVisibilityChangedHandlers != null)
            {
                headerVisibilityChangedHandlers(this, new GridHeaderEventArgs(this, header));
            }
        }

        protected virtual void OnHeaderHeightChanged(Header header)
        {
            if (headerHeightChangedHandlers != null)
            {
                headerHeightChangedHandlers(this, new GridHeaderEventArgs(this, header));
            }
        }

        /// <summary>
        /// Grouping changes are reported per header, so handlers receive the header whose grouping
        /// changed, not a single grid-wide notice.
        /// </summary>
        protected virtual void OnGroupingChanged(Header header)
        {
            if (groupingChangedHandlers != null)
            {
                groupingChangedHandlers(this, new GridHeaderEventArgs(this, header));
            }
        }

        protected virtual void OnColumnAdded(Column column)
        {
            if (columnAddedHandlers != null)
            {
                columnAddedHandlers(this, new GridColumnEventArgs(this, column));
            }
        }

        protected virtual void OnColumnRemoving(Column column)
        {
            if (columnRemovingHandlers != null)
            {
                columnRemovingHandlers(this, new GridColumnEventArgs(this, column));
            }
        }

        protected virtual void OnColumnRemoved(Column column)
        {
            if (columnRemovedHandlers != null)
            {
                columnRemovedHandlers(this, new GridColumnEventArgs(this, column));
            }
        }

        protected virtual void OnColumnAppearanceChanged(Column column)
        {
            if (columnAppearanceChangedHandlers != null)
            {
                columnAppearanceChangedHandlers(this, new GridColumnEventArgs(this, column));
            }
        }

        protected virtual void OnColumnWidthChanged(Column column)
        {
            if (columnWidthChangedHandlers != null)
            {
                columnWidthChangedHandlers(this, new GridColumnEventArgs(this, column));
            }
        }

        protected virtual void OnColumnVisibilityChanged(Column column)
        {
            if (columnVisibilityChangedHandlers != null)
            {
                columnVisibilityChangedHandlers(this, new GridColumnEventArgs(this, column));
            }
        }

        /// <summary>
        /// Raised before a column move as a plain notification. No cancel flag is read back, so
        /// handlers cannot stop the move here.
        /// </summary>
        protected virtual void OnColumnMoving(Column column)
        {
            if (columnMovingHandlers != null)
            {
                columnMovingHandlers(this, new GridColumnEventArgs(this, column));
            }
        }

        protected virtual void OnColumnMoved(Column column)
        {
            if (columnMovedHandlers != null)
            {
                columnMovedHandlers(this, new GridColumnEventArgs(this, column));
            }
        }

        /// <summary>
        /// EventArgs.Empty is a shared instance, so raising this event allocates no arguments.
        /// </summary>
        protected virtual void OnSortChanged()
        {
            if (sortChangedHandlers != null)
            {
                sortChangedHandlers(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Takes the arguments from the caller instead of building them and returns nothing. The
        /// caller keeps the object and can read back whatever handlers set on it.
        /// </summary>
        protected virtual void OnMeasureCellWidth(MeasureCellWidthEventArgs e)
        {
            if (measureCellWidthHandlers != null)
            {
                measureCellWidthHandlers(this, e);
            }
        }

        /// <summary>
        /// Every add and remove accessor in this class is marked Synchronized, which locks the grid
        /// instance for the duration. That way two threads adding handlers at once cannot lose one
        /// of the combined delegates. Raising does not take this lock.
        /// </summary>
        public event EventHandler<ScrollEventArgs> Scroll
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { scrollHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { scrollHandlers -= value; }
        }
        public event EventHandler<GridRowEventArgs> RowAppearanceChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowAppearanceChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowAppearanceChangedHandlers -= value; }
        }
        public event EventHandler<GridRowEventArgs> RowHeightChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowHeightChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowHeightChangedHandlers -= value; }
        }
        public event EventHandler<GridRowEventArgs> RowVisibilityChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowVisibilityChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowVisibilityChangedHandlers -= value; }
        }

        /// <summary>
        /// Handlers can veto an expansion or collapse by setting Cancel, which
        /// OnRowExpansionChanging returns to its caller.
        /// </summary>
        public event EventHandler<GridRowExpansionEventArgs> RowExpansionChanging
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowExpansionChangingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowExpansionChangingHandlers -= value; }
        }
        public event EventHandler<GridRowEventArgs> RowExpansionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowExpansionChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowExpansionChangedHandlers -= value; }
        }

        /// <summary>
        /// Handlers can rewrite NewSelectionState to force a different outcome than the one
        /// requested.
        /// </summary>
        public event EventHandler<GridRowSelectionEventArgs> SelectionChanging
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { selectionChangingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { selectionChangingHandlers -= value; }
        }
        public event EventHandler<GridRowEventArgs> SelectionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { selectionChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { selectionChangedHandlers -= value; }
        }

        public event EventHandler<GridRowEventArgs> RowAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowAddedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowAddedHandlers -= value; }
        }
        /// <summary>
        /// Handlers can replace the data object and the insertion type before the row is created.
        /// </summary>
        public event EventHandler<GridRowAddingEventArgs> RowAdding
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowAddingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowAddingHandlers -= value; }
        }
        public event EventHandler<GridRowEventArgs> RowRemoving
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowRemovingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowRemovingHandlers -= value; }
        }
        public event EventHandler<GridRowEventArgs> RowRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowRemovedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowRemovedHandlers -= value; }
        }
        public event EventHandler<GridRowEventArgs> RowMoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowMovedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowMovedHandlers -= value; }
        }
        /// <summary>
        /// Backed by renderChangedHandler, the only event here whose field name is singular.
        /// </summary>
        public event EventHandler<EventArgs> RenderChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { renderChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { renderChangedHandler -= value; }
        }
        public event EventHandler<GridRowUpdateEventArgs> RowUpdated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { rowUpdatedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { rowUpdatedHandlers -= value; }
        }

        public event EventHandler<GridCellEventArgs> CellClicking
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellClickingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellClickingHandlers -= value; }
        }
        /// <summary>
        /// Handlers decide both which UITypeEditor a cell uses and whether it is editable, as
        /// collected by OnCellEditor.
        /// </summary>
        public event EventHandler<GridCellEditableEventArgs> CellEditor
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellEditorHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellEditorHandlers -= value; }
        }
        /// <summary>
        /// Setting Handled in a handler suppresses the default DoBeginEdit call.
        /// </summary>
        public event EventHandler<GridCellBeginEditEventArgs> CellBeginEdit
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellBeginEditHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellBeginEditHandlers -= value; }
        }
        /// <summary>
        /// Setting Handled in a handler suppresses the default DoEndEdit call.
        /// </summary>
        public event EventHandler<GridCellEndEditEventArgs> CellEndEdit
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellEndEditHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellEndEditHandlers -= value; }
        }

        public event EventHandler<GridCellEventArgs> CellClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellClickedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellClickedHandlers -= value; }
        }
        public event EventHandler<GridCellEventArgs> CellEnter
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellEnterHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellEnterHandlers -= value; }
        }
        public event EventHandler<GridCellEventArgs> CellLeave
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellLeaveHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellLeaveHandlers -= value; }
        }
        public event EventHandler<GridCellEventArgs> CellAppearanceChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellAppearanceChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellAppearanceChangedHandlers -= value; }
        }
        public event EventHandler<GridCellEventArgs> CellImageChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellImageChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellImageChangedHandlers -= value; }
        }
        public event EventHandler<GridCellEventArgs> CellFormatChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cellFormatChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cellFormatChangedHandlers -= value; }
        }

        public event EventHandler<GridHeaderEventArgs> HeaderAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { headerAddedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { headerAddedHandlers -= value; }
        }
        public event EventHandler<GridHeaderEventArgs> HeaderRemoving
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { headerRemovingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { headerRemovingHandlers -= value; }
        }
        public event EventHandler<GridHeaderEventArgs> HeaderRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { headerRemovedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { headerRemovedHandlers -= value; }
        }
        public event EventHandler<GridHeaderEventArgs> HeaderVisibilityChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { headerVisibilityChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { headerVisibilityChangedHandlers -= value; }
        }
        public event EventHandler<GridHeaderEventArgs> HeaderHeightChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { headerHeightChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { headerHeightChangedHandlers -= value; }
        }
        public event EventHandler<GridHeaderEventArgs> GroupingChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { groupingChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { groupingChangedHandlers -= value; }
        }

        public event EventHandler<GridColumnEventArgs> ColumnAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { columnAddedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { columnAddedHandlers -= value; }
        }
        public event EventHandler<GridColumnEventArgs> ColumnRemoving
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { columnRemovingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { columnRemovingHandlers -= value; }
        }
        public event EventHandler<GridColumnEventArgs> ColumnRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { columnRemovedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { columnRemovedHandlers -= value; }
        }
        public event EventHandler<GridColumnEventArgs> ColumnAppearanceChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { columnAppearanceChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { columnAppearanceChangedHandlers -= value; }
        }
        public event EventHandler<GridColumnEventArgs> ColumnWidthChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { columnWidthChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { columnWidthChangedHandlers -= value; }
        }
        public event EventHandler<GridColumnEventArgs> ColumnVisibilityChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { columnVisibilityChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { columnVisibilityChangedHandlers -= value; }
        }
        public event EventHandler<GridColumnEventArgs> ColumnMoving
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { columnMovingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { columnMovingHandlers -= value; }
        }
        public event EventHandler<GridColumnEventArgs> ColumnMoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { columnMovedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { columnMovedHandlers -= value; }
        }

        public event EventHandler<EventArgs> SortChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { sortChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { sortChangedHandlers -= value; }
        }

        /// <summary>
        /// Handlers receive the caller's own arguments object, so values they set are visible to
        /// the code that raised it.
        /// </summary>
        public event EventHandler<MeasureCellWidthEventArgs> MeasureCellWidth
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { measureCellWidthHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { measureCellWidthHandlers -= value; }
        }

        /// <summary>
        /// Starts at Point.Empty, that is (0, 0).
        /// </summary>
        Point _lastMouseMove = Point.Empty;

        #region Gestures

        /// <summary>
        /// Null until a context menu for headers is assigned.
        /// </summary>
        HeaderContextMenuStrip _headerContextMenu;

        #endregion

        /// <summary>
        /// Hidden from the property grid. The navigation object is created on first read and then
        /// cached in impl, so later reads return the same instance.
        /// </summary>
        [Browsable(false)]
        public GridNavigarion Navigation
        {
            get
            {
                // Lazy creation: a grid that never asks for navigation never allocates it.
                if (impl.gridNavigation == null)
                {
                    // Stored on impl rather than in a field here, so anything holding impl shares
                    // the cached instance.
                    impl.gridNavigation = new GridNavigarion(this);
                }

                return impl.gridNavigation;
            }
        }
    }
}
