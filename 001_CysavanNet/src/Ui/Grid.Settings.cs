/*
 * Holds the groups of options that a Grid exposes as expandable properties: data connection,
 * data-object lookup, drag and drop, in-place editing, focus, hierarchy, highlighting and hit
 * tests, plus the XML writer for the appearance serialization state. Most groups keep a reference
 * to the owning Grid, and their setters store a value only when it changes and then repaint,
 * relayout or forward it to grid.impl. Each CopySettingsFrom copies values through the public
 * setters, so the same repaint side effects fire during a copy. Lookups that read grid rows run
 * through DispatcherProvider.Dispatcher.SyncDispatch when SynchronizationRequired is true, and run
 * inline otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Cysavan.Net.Exceptions;
using Cysavan.Net.Internal;
using Cysavan.Net.Threading;

namespace Cysavan.Net.Ui
{
    #region ##### GRID #####

    public partial class Grid : Control, ISupportInitialize
    {
        #region # Serialization

        public partial class GridAppearanceSerializationState : ISerializable, IXmlSerializable
        {
            /// <summary>
            /// Writes the appearance state as attributes on the element the caller has already
            /// opened, because XmlSerializer writes the start and end element around
            /// IXmlSerializable.WriteXml. Each attribute name comes from BabelEncrypt.DecryptString
            /// and is passed through XmlConvert.EncodeLocalName, which escapes any character that
            /// is not allowed in an XML name. Attributes appear in the order of the statements
            /// below.
            /// </summary>
            public void WriteXml(XmlWriter writer)
            {
                // Null and empty strings are both skipped, so an empty appearance and an unset one
                // produce the same XML: the attribute is left out.
                if (!string.IsNullOrEmpty(_evenRowAppearance))
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("55C874FE697A4A48916695B037799F74", 58331)), _evenRowAppearance);

                if (!string.IsNullOrEmpty(_oddRowAppearance))
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("E3184E283F7640A7B2A7952E630AA655", 59170)), _oddRowAppearance);

                if (!string.IsNullOrEmpty(_groupRowAppearance))
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("D6AFC123459848ADAD4B29D329C67C9E", 62186)), _groupRowAppearance);

                if (!string.IsNullOrEmpty(_groupPanelAppearance))
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("94464EAA358E414A8E164E1AA75FBABA", 57673)), _groupPanelAppearance);

                if (!string.IsNullOrEmpty(_columnPanelAppearance))
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("C1A30E14FDA943CA8C21528DF5E59D91", 58266)), _columnPanelAppearance);

                // Colour values are written exactly as stored strings; no parsing or reformatting
                // happens here.
                if (!string.IsNullOrEmpty(_verticalLinesColor))
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("AD4FFB02CE194D3DABDB3FED588377C5", 62125)), _verticalLinesColor);

                if (!string.IsNullOrEmpty(_horizontalLinesColor))
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("4BF9CC76F08647A79CA6B185C29AC9F8", 57839)), _horizontalLinesColor);

                // Bool.ToString with the invariant culture gives "True", and this flag is written
                // only when it is true. A false value therefore leaves the attribute out rather
                // than writing "False".
                if (_verticalLines)
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("059C80571B3442008BBC77163D72BD7B", 57361)), _verticalLines.ToString(CultureInfo.InvariantCulture));

                if (_horizontalLines)
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("382FDAA0FF9F40E7B55B11A347899D08", 63457)), _horizontalLines.ToString(CultureInfo.InvariantCulture));

                if (_verticalFullSizeLines)
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("C7DAB2EB54C8421194C14982936F0F26", 58480)), _verticalFullSizeLines.ToString(CultureInfo.InvariantCulture));

                // This flag follows the opposite rule from the three flags above. It is written
                // only when false, so the attribute, when present, always holds "False" and its
                // absence means true.
                if (!_horizontalFullSizeLines)
                    writer.WriteAttributeString(XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("E9C5AFA1A67940328E5E8C0E6263FC0E", 61040)), _horizontalFullSizeLines.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion

        #region . Grid data connection .

        /// <summary>
        /// Represents a group of properties associated with the Grid.DataSource and the Grid.DataMember
        /// </summary>
        [TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
        public sealed class GridDataConnection
        {
            /// <summary>
            /// Back reference to the owning grid, used only by AllowNew to reach grid.impl and the
            /// current DataSource and DataMember.
            /// </summary>
            private readonly Grid _grid;
            /// <summary>
            /// These three flags are internal fields, so assembly code can read or write them
            /// directly. A direct write to _allowNew skips the UpdateBindingListAddHandler call
            /// that the AllowNew setter makes.
            /// </summary>
            internal bool _allowRemove = false;
            internal bool _allowEdit = true;
            internal bool _allowNew = true;

            internal GridDataConnection(Grid grid)
            {
                _grid = grid;
            }

            /// <summary>
            /// The getter always returns false and the setter discards its value. The property is
            /// also hidden from the property grid and from designer serialization, so it has no
            /// effect on the grid.
            /// </summary>
            [Description("Specifies whether the grid should handle BindingManagerBase.CurrentChanged event that causes selection changing and ensures the current row visible")]
            [DefaultValue(false)]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            [Obsolete]
            public bool HandleCurrentChangedEvent
            {
                get { return false; }
                set
                {
                }
            }

            /// <summary>
            /// Stored only; changing it triggers no repaint or rebinding here.
            /// </summary>
            [Description("Specifies whether you can update items in the datasource")]
            [DefaultValue(true)]
            public bool AllowEdit
            {
                get { return _allowEdit; }
                set { _allowEdit = value; }
            }

            /// <summary>
            /// The getter always returns true and the setter discards its value, so assigning false
            /// has no effect.
            /// </summary>
            [Description("Specifies whether a new row should always be added to the end of the grid regardless of value in the ListChangedEventArgs")]
            [DefaultValue(true)]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            [Obsolete]
            public bool AddNewRowToEnd
            {
                get { return true; }
                set
                {

                }
            }

            [Description("Specifies whether you can add items to the datasource")]
            [DefaultValue(true)]
            public bool AllowNew
            {
                get { return _allowNew; }
                set
                {
                    // Acts only on a real change, so assigning the current value does not touch
                    // the binding list handler.
                    if (_allowNew != value)
                    {
                        _allowNew = value;
                        // Re-registers the add handler against the current DataSource and
                        // DataMember after the flag is stored, so the handler sees the new value.
                        _grid.impl.UpdateBindingListAddHandler(_grid.DataSource, _grid.DataMember);
                    }
                }
            }

            /// <summary>
            /// Unlike AllowEdit and AllowNew, removal is off by default; the value is stored only.
            /// </summary>
            [Description("Specifies whether you can remove items from the datasource")]
            [DefaultValue(false)]
            public bool AllowRemove
            {
                get { return _allowRemove; }
                set { _allowRemove = value; }
            }

            /// <summary>
            /// Returns a Row from the collection bound by the grid given by index.
            /// </summary>
            /// <param name="indexInDataSource">-1 is out of range</param>
            /// <returns>null if a specified index is out of range</returns>
            [Obsolete("Use Grid.DataSourceRows instead")]
            public Row FindRow(Int32 indexInDataSource)
            {
                // Declared outside the lambda so the dispatched task can assign it and the method
                // can return it afterwards.
                Row retRow = null;

                // When the caller is on a thread that needs synchronization, the lookup is wrapped
                // in a DelegateTask and run through SyncDispatch; otherwise the same lookup runs
                // inline. The two branches carry identical range checks and must be changed
                // together.
                if (DispatcherProvider.Dispatcher.SynchronizationRequired)
                    DispatcherProvider.Dispatcher.SyncDispatch(new DelegateTask(() =>
                    {
                        IList<Row> list = _grid.DataSourceRows;
                        // An index outside the list gives null rather than an exception. For
                        // example, with 3 rows, index 2 returns the third row, while 3 or -1
                        // returns null.
                        retRow = indexInDataSource >= 0 && indexInDataSource < list.Count
                                     ? list[indexInDataSource]
                                     : null;
                    }));
                else
                {
                    IList<Row> list = _grid.DataSourceRows;
                    retRow = indexInDataSource >= 0 && indexInDataSource < list.Count
                                 ? list[indexInDataSource]
                                 : null;
                }

                // retRow is read after SyncDispatch returns, so in the dispatched case the result
                // depends on the task having run by then.
                return retRow;
            }
        }

        #endregion

        #region . Grid data objects .

        /// <summary>
        /// Looks up rows by the business object they display. Both methods reject value types,
        /// delegate the search to grid.impl.ScrollableContext, and use the same dispatcher handling
        /// as FindRow.
        /// </summary>
        public sealed class GridDataObjects
        {
            private readonly Grid grid;

            internal GridDataObjects(Grid grid)
            {
                this.grid = grid;
            }

            /// <summary>
            /// Finds the first row associated with the specified business object.
            /// </summary>
            /// <exception cref="ArgumentException">If the object is of ValueType</exception>
            public Row FindFirstRow(Object dataObject)
            {
                // A value type passed as object arrives boxed, so FindFirstRow(5) reaches this
                // check as a boxed Int32 and ExceptionManager.Throw is called. Null is not a
                // ValueType and passes through to ScrollableContext unchanged.
                if (dataObject is ValueType)
                    ExceptionManager.Throw(ArgumentExceptionType.CanNotBeOfValueType);

                Row retRow = null;

                // The search runs on the dispatcher when synchronization is required and inline
                // otherwise; the captured retRow carries the result out of the delegate.
                if (DispatcherProvider.Dispatcher.SynchronizationRequired)
                    DispatcherProvider.Dispatcher.SyncDispatch(new DelegateTask(delegate { retRow = grid.impl.ScrollableContext.FindFirstRow(dataObject); }));
                else
                    retRow = grid.impl.ScrollableContext.FindFirstRow(dataObject);

                return retRow;
            }

            /// <summary>
            /// Finds all rows associated with the specified business object.
            /// </summary>
            /// <exception cref="ArgumentException">If the object is of ValueType</exception>
            public IList<Row> Find(Object dataObject)
            {
                // Same value-type rule as FindFirstRow: boxed structs are rejected, while null and
                // reference types go on to the search.
                if (dataObject is ValueType)
                    ExceptionManager.Throw(ArgumentExceptionType.CanNotBeOfValueType);

                IList<Row> rows = null;

                // The list is produced by ScrollableContext.Find in either branch; this method
                // neither copies nor filters it.
                if (DispatcherProvider.Dispatcher.SynchronizationRequired)
                    DispatcherProvider.Dispatcher.SyncDispatch(new DelegateTask(delegate { rows = grid.impl.ScrollableContext.Find(dataObject); }));
                else
                    rows = grid.impl.ScrollableContext.Find(dataObject);

                // Returns whatever ScrollableContext.Find produced, in the same order and without
                // wrapping.
                return rows;
            }
        }

        #endregion

        #region . Grid drag and drop .

        /// <summary>
        /// Represents a group of properties associated with the drag & drop behaviour
        /// </summary>
        [TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
        public class GridDragAndDrop
        {
            /// <summary>
            /// Dragging is off by default, while the other flags start as true, matching their
            /// DefaultValue attributes.
            /// </summary>
            private bool _enabled;
            private bool _expandTargetRowAfterDropping = true;
            private bool _linkWithHierarchy = true;
            private bool _ensureVisibleDroppingRow = true;
            /// <summary>
            /// Both effect masks start with Copy, Move and Link combined. The drag mask is what the
            /// source grid permits and the drop mask is what the target grid permits.
            /// </summary>
            private DragDropEffects _allowedDropEffects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
            private DragDropEffects _allowedDragEffects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
            private GridDropMode _dropMode = GridDropMode.FlatAndAsChild;

            /// <summary>
            /// This group holds no reference to a grid, so its setters only store values and
            /// trigger no repaint or layout.
            /// </summary>
            internal GridDragAndDrop()
            {
            }

            /// <summary>
            /// Indicates whether the user can drag the content from the grid
            /// </summary>
            [Description("Indicates whether the user can drag the content from the grid")]
            [DefaultValue(false)]
            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }

            /// <summary>
            /// Indicates whether the target row should be expanded when the content is added as child to this row
            /// </summary>
            [Description("Indicates whether the target row should be expanded when the content is added as child to this row")]
            [DefaultValue(true)]
            public Boolean ExpandTargetRowAfterDropping
            {
                get { return _expandTargetRowAfterDropping; }
                set { _expandTargetRowAfterDropping = value; }
            }

            /// <summary>
            /// Indicates whether the content should be linked with the whole hierarchy
            /// </summary>
            [Description("Indicates whether the content should be linked with the whole hierarchy")]
            [DefaultValue(true)]
            public Boolean LinkWithHierarchy
            {
                get { return _linkWithHierarchy; }
                set { _linkWithHierarchy = value; }
            }

            /// <summary>
            /// Indicates that after the drag & drop operation the target row should remain 
            /// in the visible area of the grid
            /// </summary>
            [Description("Indicates that after the drag & drop operation the target row should remain in the visible area of the grid")]
            [DefaultValue(true)]
            public bool EnsureVisibleDroppingRow
            {
                get { return _ensureVisibleDroppingRow; }
                set { _ensureVisibleDroppingRow = value; }
            }

            /// <summary>
            /// DragDrop effects permitted by the source grid
            /// </summary>
            [Description("DragDrop effects permitted by the source grid")]
            [DefaultValue(DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link)]
            public DragDropEffects AllowedDragEffects
            {
                get { return _allowedDragEffects; }
                set { _allowedDragEffects = value; }
            }

            /// <summary>
            /// DragDrop effects permitted by the target grid
            /// </summary>
            [Description("DragDrop effects permitted by the target grid")]
            [DefaultValue(DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link)]
            public DragDropEffects AllowedDropEffects
            {
                get { return _allowedDropEffects; }
                set { _allowedDropEffects = value; }
            }

            /// <summary>
            /// Indicates how the content should be added to the grid during drag and drop operation
            /// </summary>
            [Description("Indicates how the content should be added to the grid during drag and drop operation")]
            [DefaultValue(GridDropMode.FlatAndAsChild)]
            public GridDropMode DropMode
            {
                get { return _dropMode; }
                set { _dropMode = value; }
            }

            /// <summary>
            /// A null source is ignored. Otherwise all seven settings are copied through the public
            /// setters.
            /// </summary>
            internal void CopySettingsFrom(GridDragAndDrop o)
            {
                if (o != null)
                {
                    Enabled = o.Enabled;
                    ExpandTargetRowAfterDropping = o.ExpandTargetRowAfterDropping;
                    LinkWithHierarchy = o.LinkWithHierarchy;
                    EnsureVisibleDroppingRow = o.EnsureVisibleDroppingRow;
                    AllowedDragEffects = o.AllowedDragEffects;
                    AllowedDropEffects = o.AllowedDropEffects;
                    DropMode = o.DropMode;
                }
            }

            /// <summary>
            /// Two instances are equal when all seven fields match. Because the class is not
            /// sealed, the `as` cast also accepts a derived instance. The enum fields are compared
            /// through Object.Equals, which boxes them and compares their values.
            /// </summary>
            public override bool Equals(object obj)
            {
                var rhs = obj as GridDragAndDrop;
                return
                    (rhs != null) &&
                    (
                        rhs._enabled.Equals(_enabled) &&
                        rhs._expandTargetRowAfterDropping.Equals(_expandTargetRowAfterDropping) &&
                        rhs._linkWithHierarchy.Equals(_linkWithHierarchy) &&
                          rhs._ensureVisibleDroppingRow.Equals(_ensureVisibleDroppingRow) &&
                        Object.Equals(rhs._allowedDropEffects, _allowedDropEffects) &&
                        Object.Equals(rhs._allowedDragEffects, _allowedDragEffects) &&
                        Object.Equals(rhs._dropMode, _dropMode));
            }

            public override int GetHashCode()
            {
                // Each step multiplies the running value by 397 and XORs in the next field's hash,
                // so the field order affects the result. For example, Enabled false (0) and
                // ExpandTargetRowAfterDropping true (1) give 0 * 397 ^ 1 = 1, then the next true
                // flag gives 1 * 397 ^ 1 = 396. Overflow wraps around in the default unchecked
                // context.
                Int32 hashResult = _enabled.GetHashCode();
                hashResult = (hashResult * 397) ^ _expandTargetRowAfterDropping.GetHashCode();
                hashResult = (hashResult * 397) ^ _linkWithHierarchy.GetHashCode();
                hashResult = (hashResult * 397) ^ _ensureVisibleDroppingRow.GetHashCode();
                hashResult = (hashResult * 397) ^ _allowedDropEffects.GetHashCode();
                hashResult = (hashResult * 397) ^ _allowedDragEffects.GetHashCode();
                hashResult = (hashResult * 397) ^ _dropMode.GetHashCode();
                // The hash covers the same fields as Equals, so any setter call changes it. An
                // instance used as a dictionary key must not be modified while it is stored there.
                return hashResult;
            }
        }

        #endregion

        #region . Grid editing .

        /// <summary>
        /// Represents the in-place editing behaviour associated with the grid cells.
        /// </summary>
        [TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
        public sealed class GridEditInPlace
        {
            /// <summary>
            /// Drop buttons are shown only on demand by default, while editing, navigation, the hot
            /// frame, the drop-down text editor and post-edit adjustment all start enabled, with a
            /// blue hot frame.
            /// </summary>
            private Boolean alwaysShowDropButtons;
            private readonly Grid owner;
            private Boolean adjustAfterEdit = true;
            private Color editHotFrameColor = Color.Blue;
            private Boolean editHotFrameEnabled = true;
            private Boolean editInPlaceEnabled = true;
            private Boolean dropDownTextEditor = true;
            private Boolean navigationEnabled = true;

            internal GridEditInPlace(Grid owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Enables navigation between editors
            /// </summary>
            [Description("Enables navigation between editors")]
            [DefaultValue(true)]
            public Boolean NavigationEnabled
            {
                get { return navigationEnabled; }
                set { navigationEnabled = value; }
            }

            /// <summary>
            /// Reads the editing cell straight from owner.impl without dispatcher marshalling; it
            /// is hidden from the property grid.
            /// </summary>
            [Browsable(false)]
            public Cell EditingCell
            {
                get { return owner.impl.editingCell; }
            }

            /// <summary>
            /// Specifies whether cells can be edited
            /// </summary>
            [Description("Specifies whether cells can be edited")]
            [DefaultValue(true)]
            public Boolean Enabled
            {
                get { return editInPlaceEnabled; }
                set
                {
                    // Repaints only when the value actually changes.
                    if (editInPlaceEnabled != value)
                    {
                        editInPlaceEnabled = value;
                        // Invalidate(false) marks the grid for repainting without invalidating its
                        // child controls.
                        owner.Invalidate(false);
                    }
                }
            }

            /// <summary>
            /// Specifies whether a hot frame around the edited cell is enabled
            /// </summary>
            [Description("Specifies whether a hot frame around the edited cell is enabled")]
            [DefaultValue(true)]
            public Boolean HotFrameEnabled
            {
                get { return editHotFrameEnabled; }
                set
                {
                    if (editHotFrameEnabled != value)
                    {
                        editHotFrameEnabled = value;
                        // Cursor.Position is in screen coordinates, so it is converted to client
                        // coordinates before the hit test. Only the cell under the mouse pointer
                        // is repainted, and when the pointer is over no cell nothing is
                        // invalidated.
                        Cell cell = owner.HitTests.CellTest(owner.PointToClient(Cursor.Position));
                        if (cell != null)
                            cell.Invalidate();
                    }
                }
            }

            /// <summary>
            /// Specifies color of the hot frame
            /// </summary>
            [Description("Specifies color of the hot frame")]
            [DefaultValue(typeof(Color), "Blue")]
            public Color HotFrameColor
            {
                get { return editHotFrameColor; }
                set
                {
                    // Equals here resolves to the static Object.Equals, which boxes both Color
                    // values and compares them.
                    if (!Equals(editHotFrameColor, value))
                    {
                        editHotFrameColor = value;
                        // As with HotFrameEnabled, only the cell currently under the pointer is
                        // repainted after a colour change.
                        Cell cell = owner.HitTests.CellTest(owner.PointToClient(Cursor.Position));
                        if (cell != null)
                            cell.Invalidate();
                    }
                }
            }

            /// <summary>
            /// Specifies whether the grid should always show drop buttons in editable cells
            /// </summary>
            [Description("Specifies whether the grid should always show drop buttons in editable cells")]
            [DefaultValue(false)]
            public Boolean AlwaysShowDropButtons
            {
                get { return alwaysShowDropButtons; }
                set
                {
                    // A change repaints the whole grid, because drop buttons may appear or vanish
                    // in any editable cell.
                    if (!Equals(alwaysShowDropButtons, value))
                    {
                        alwaysShowDropButtons = value;
                        owner.Invalidate(false);
                    }
                }
            }

            /// <summary>
            /// Specifies whether cell size should be auto-adjusted to optimal after editing
            /// </summary>
            [Description("Specifies whether cell size should be auto-adjusted to optimal after editing")]
            [DefaultValue(true)]
            public Boolean AdjustAfterEdit
            {
                get { return adjustAfterEdit; }
                // Stored only; it is read elsewhere when an edit finishes.
                set { adjustAfterEdit = value; }
            }

            /// <summary>
            /// Specifies whether cells with a dropdown editor can be edited with the textbox editor
            /// </summary>
            [Description("Specifies whether cells with a dropdown editor can be edited with the textbox editor")]
            [DefaultValue(true)]
            public Boolean DropDownTextEditor
            {
                get { return dropDownTextEditor; }
                set { dropDownTextEditor = value; }
            }

            /// <summary>
            /// Copies through the setters, so Enabled, HotFrameEnabled, HotFrameColor and
            /// AlwaysShowDropButtons repaint only for the values that actually differ. A null
            /// source is ignored.
            /// </summary>
            internal void CopySettingsFrom(GridEditInPlace o)
            {
                if (o != null)
                {
                    AdjustAfterEdit = o.AdjustAfterEdit;
                    AlwaysShowDropButtons = o.AlwaysShowDropButtons;
                    DropDownTextEditor = o.DropDownTextEditor;
                    Enabled = o.Enabled;
                    HotFrameColor = o.HotFrameColor;
                    HotFrameEnabled = o.HotFrameEnabled;
                    NavigationEnabled = o.NavigationEnabled;
                }
            }
        }

        #endregion

        #region ..Grid focus..

        /// <summary>
        /// Represents the focus schema 
        /// </summary>
        [TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
        public sealed class GridFocus
        {
            private readonly Grid grid;

            #region Constructors

            internal GridFocus(Grid grid)
            {
                this.grid = grid;
            }

            #endregion

            /// <summary>
            /// Specifies focused row or cell color. Supports the alpha-channel: 255-focus is opaque, 0 - transparent
            /// </summary>
            [Description("Specifies focused row or cell color. Supports the alpha-channel: 255-focus is opaque, 0 - transparent")]
            [DefaultValue(typeof (Color), "10,10,36,106")]
            public Color Color
            {
                // The colour lives in grid.impl rather than in this object, and setting it here
                // triggers no repaint of its own.
                get { return grid.impl.FocusColor; }
                set { grid.impl.FocusColor = value; }
            }

            /// <summary>
            /// Specifies focus mode
            /// </summary>
            [Description("Specifies focus mode")]
            [DefaultValue(FocusMode.Row)]
            public FocusMode Mode
            {
                get { return grid.impl.FocusMode; }
                set
                {
                    // Compares the new value against the current mode read from grid.impl; an
                    // unchanged value causes no repaint and no event.
                    if (!Equals(value, Mode))
                    {
                        grid.impl.FocusMode = value;
                        // Repaints the focused row so it is drawn with the new mode; if no row is
                        // focused, nothing is invalidated.
                        if (grid.FocusedRow != null)
                            grid.FocusedRow.Invalidate();

                        // Raised after impl has been updated, so handlers read the new mode. The
                        // sender is this GridFocus object, not the grid.
                        if (grid.impl.internalFocusModeChanged != null)
                            grid.impl.internalFocusModeChanged(this, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Specifies whether the grid should paint focused row or cell
            /// </summary>
            [Description("Specifies whether the grid should paint focused row or cell")]
            [DefaultValue(true)]
            public Boolean PaintFocus
            {
                get { return grid.impl.PaintFocus; }
                set { grid.impl.PaintFocus = value; }
            }

            /// <summary>
            /// Sets focus to null
            /// </summary>
            public void Clear()
            {
                // Clearing focus is the same as assigning null to Grid.FocusedRow, so any side
                // effects of that setter apply.
                grid.FocusedRow = null;
            }

            /// <summary>
            /// A null source is ignored. Mode is copied through its setter, so a differing mode
            /// also repaints the focused row and raises the internal mode-changed event.
            /// </summary>
            internal void CopySettingsFrom(GridFocus o)
            {
                if (o != null)
                {
                    Color = o.Color;
                    Mode = o.Mode;
                    PaintFocus = o.PaintFocus;
                }
            }
        }

        #endregion

        #region . Grid hierarchy .

        /// <summary>
        /// Provides parameters for defining the behavior of Grid's hierarchical rows
        /// </summary>
        [TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
        public sealed class GridHierarchy
        {
            private readonly Grid _owner;
            /// <summary>
            /// Left at the enum's default value; the DefaultValue attribute on ButtonBehaviour
            /// controls only what the designer treats as the default.
            /// </summary>
            private ExpansionButtonBehaviour _expansionButtonBehaviour;
            private Boolean _enableHierarchicalLines = true;
            private Boolean _enableHierarchicalFields = true;
            /// <summary>
            /// Default expansion-button width, matching the DefaultValue of 11 on ButtonWidth.
            /// </summary>
            private Int32 _expansionButtonWidth = 11;
            private Color _hierarchicalLinesColor = Color.Black;

            internal GridHierarchy(Grid owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Expansion button behavior
            /// </summary>
            [Description("Expansion button behavior")]
            [DefaultValue(ExpansionButtonBehaviour.HideWhenNoChildren)]
            public ExpansionButtonBehaviour ButtonBehaviour
            {
                get { return _expansionButtonBehaviour; }
                set
                {
                    // A behaviour change alters row layout, so the header collection's horizontal
                    // scroll is updated first and then the grid layout is rebuilt; a plain repaint
                    // would not be enough.
                    if (_expansionButtonBehaviour != value)
                    {
                        _expansionButtonBehaviour = value;
                        _owner.impl.HeaderCollection.impl.UpdateHorizontalScroll();
                        _owner.impl.GridLayout.Update();
                    }
                }
            }

            /// <summary>
            /// Width of the expansion button
            /// </summary>
            [Description("Width of the expansion button")]
            [DefaultValue(11)]
            public Int32 ButtonWidth
            {
                get { return _expansionButtonWidth; }
                set
                {
                    // Unlike ButtonBehaviour, a width change only repaints and does not update the
                    // layout. The value is stored as given, with no range check here.
                    if (_expansionButtonWidth != value)
                    {
                        _expansionButtonWidth = value;
                        _owner.Invalidate(false);
                    }
                }
            }

            /// <summary>
            /// Specifies whether the hierarchical lines between expansion buttons are visible
            /// </summary>
            [Description("Specifies whether the hierarchical lines between expansion buttons are visible")]
            [DefaultValue(true)]
            public Boolean EnableHierarchicalLines
            {
                get { return _enableHierarchicalLines; }
                set
                {
                    // A change repaints the grid so the lines are drawn or removed.
                    if (_enableHierarchicalLines != value)
                    {
                        _enableHierarchicalLines = value;
                        _owner.Invalidate(false);
                    }
                }
            }

            /// <summary>
            /// Color of the hierarchical lines
            /// </summary>
            [Description("Color of the hierarchical lines")]
            [DefaultValue(typeof(Color), "Black")]
            public Color HierarchicalLinesColor
            {
                get { return _hierarchicalLinesColor; }
                set
                {
                    if (!Equals(_hierarchicalLinesColor, value))
                    {
                        _hierarchicalLinesColor = value;
                        // The repaint is skipped while hierarchical lines are disabled, since the
                        // colour is not visible then; the new colour is still stored for later.
                        if (EnableHierarchicalLines) _owner.Invalidate(false);
                    }
                }
            }

            [Description("Specifies whether the grid should build a hierarchy if the business object has properties with the HierarchicalField attribute")]
            [DefaultValue(true)]
            public Boolean EnableHierarchicalFields
            {
                get
                {
                    return _enableHierarchicalFields;
                }
                set
                {
                    // Stored unconditionally, with no repaint or hierarchy rebuild triggered here.
                    _enableHierarchicalFields = value;
                }
            }

            public void ExpandAll()
            {
                // Delegates to the root of the scrollable context, without dispatcher marshalling,
                // so it must be called on the grid's thread. CollapseAll below follows the same
                // rule.
                _owner.impl.ScrollableContext.Root.ExpandAll();
            }

            public void CollapseAll()
            {
                _owner.impl.ScrollableContext.Root.CollapseAll();
            }

            /// <summary>
            /// A null source is ignored. Each value goes through its setter, so a differing
            /// ButtonBehaviour still updates scroll and layout, and width or line changes still
            /// repaint.
            /// </summary>
            internal void CopySettingsFrom(GridHierarchy o)
            {
                if (o != null)
                {
                    ButtonBehaviour = o.ButtonBehaviour;
                    ButtonWidth = o.ButtonWidth;
                    EnableHierarchicalFields = o.EnableHierarchicalFields;
                    EnableHierarchicalLines = o.EnableHierarchicalLines;
                    HierarchicalLinesColor = o.HierarchicalLinesColor;
                }
            }
        }

        #endregion

        #region . Grid highlightning .

        /// <summary>
        /// Represents the highlighting behaviour applied to the grid cells.
        /// </summary>
        [TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
        public sealed class GridHighlighting
        {
            private readonly Grid _grid;
            /// <summary>
            /// Default highlight is SystemColors.Highlight with alpha 200, computed when the object
            /// is constructed.
            /// </summary>
            private Color _highlightColor = Color.FromArgb(200, SystemColors.Highlight);
            private Boolean _highlightingEnabled = true;
            private Boolean _highlightFading = true;
            /// <summary>
            /// Total highlight duration defaults to two seconds, and the repaint step to 30
            /// milliseconds.
            /// </summary>
            private TimeSpan _highlightInterval = new TimeSpan(0, 0, 2);
            private TimeSpan _highlightRefreshInterval = new TimeSpan(0, 0, 0, 0, 30);

            internal GridHighlighting(Grid grid)
            {
                _grid = grid;
            }

            /// <summary>
            /// Specifies whether highlighting is enabled
            /// </summary>
            [Description("Specifies whether highlighting is enabled")]
            [DefaultValue(true)]
            public Boolean Enabled
            {
                get { return _highlightingEnabled; }
                set
                {
                    // Any change repaints the whole grid so highlighted cells reflect the new
                    // state.
                    if (_highlightingEnabled != value)
                    {
                        _highlightingEnabled = value;
                        _grid.Invalidate(false);
                    }
                }
            }

            /// <summary>
            /// Specifies cell highlighting interval (Total duration of highlighting)
            /// </summary>
            [Description("Specifies cell highlighting interval (Total duration of highlighting)")]
            [DefaultValue(typeof(TimeSpan), "00:00:02")]
            public TimeSpan Interval
            {
                get { return _highlightInterval; }
                set
                {
                    // A new duration repaints the grid; the invalidate timer interval is not
                    // affected.
                    if (!Equals(_highlightInterval, value))
                    {
                        _highlightInterval = value;
                        _grid.Invalidate(false);
                    }
                }
            }

            /// <summary>
            /// Specifies invalidating interval after which the cell should be repainted
            /// </summary>
            [Description("Specifies invalidating interval after which the cell should be repainted")]
            [DefaultValue(typeof(TimeSpan), "00:00:00.03")]
            public TimeSpan RefreshInterval
            {
                get { return _highlightRefreshInterval; }
                set
                {
                    if (!Equals(_highlightRefreshInterval, value))
                    {
                        _highlightRefreshInterval = value;
                        // The cast truncates fractional milliseconds, and the result is clamped to
                        // at least 15 ms before it reaches the timer. For example, 10 ms stores a
                        // TimeSpan of 10 ms but sets the timer to 15, while 30.7 ms sets it to 30.
                        // The grid is not repainted here.
                        Int32 milliseconds = (Int32)value.TotalMilliseconds;
                        milliseconds = Math.Max(15, milliseconds);
                        // The timer belongs to grid.impl, so this setting directly changes how
                        // often the grid invalidates during highlighting.
                        _grid.impl.invalidateTimer.Interval = milliseconds;
                    }
                }
            }

            /// <summary>
            /// Specifies cell highlighting color. Supports the alpha channel.
            /// </summary>
            [Description("Specifies cell highlighting color. Supports the alpha channel.")]
            public Color Color
            {
                get { return _highlightColor; }
                set
                {
                    // A changed colour repaints the grid. The property has no DefaultValue
                    // attribute; designer serialization relies on ShouldSerializeColor instead.
                    if (_highlightColor != value)
                    {
                        _highlightColor = value;
                        _grid.Invalidate(false);
                    }
                }
            }

            /// <summary>
            /// Specifies whether fading effect is enabled
            /// </summary>
            [Description("Specifies whether fading effect is enabled")]
            [DefaultValue(true)]
            public Boolean Fading
            {
                get { return _highlightFading; }
                set
                {
                    if (_highlightFading != value)
                    {
                        _highlightFading = value;
                        _grid.Invalidate(false);
                    }
                }
            }

            /// <summary>
            /// The default depends on the system highlight colour, so it cannot be a constant
            /// attribute value. The designer writes Color only when it differs from a freshly
            /// computed default. If the system colour changes after construction, the original
            /// default will then differ from it and be serialized.
            /// </summary>
            private Boolean ShouldSerializeColor()
            {
                return !Equals(_highlightColor, Color.FromArgb(200, SystemColors.Highlight));
            }

            /// <summary>
            /// A null source is ignored. RefreshInterval is copied last, and only a differing value
            /// updates the shared timer.
            /// </summary>
            internal void CopySettingsFrom(GridHighlighting o)
            {
                if (o != null)
                {
                    Color = o.Color;
                    Enabled = o.Enabled;
                    Fading = o.Fading;
                    Interval = o.Interval;
                    RefreshInterval = o.RefreshInterval;
                }
            }

            /// <summary>
            /// Equality covers the five highlight settings and ignores which grid owns the object.
            /// </summary>
            public override Boolean Equals(object obj)
            {
                var rhs = obj as GridHighlighting;
                return (rhs != null) &&
                       (rhs._highlightColor.Equals(this._highlightColor) &&
                        rhs._highlightingEnabled.Equals(this._highlightingEnabled) &&
                        rhs._highlightFading.Equals(this._highlightFading) &&
                        rhs._highlightInterval.Equals(_highlightInterval) &&
                        rhs._highlightRefreshInterval.Equals(_highlightRefreshInterval));
            }

            public override int GetHashCode()
            {
                // Uses the same multiply-by-397 and XOR chain as GridDragAndDrop, over the fields
                // Equals compares, so equal objects give equal hashes.
                Int32 hashResult = _highlightColor.GetHashCode();
                hashResult = (hashResult * 397) ^ _highlightingEnabled.GetHashCode();
                hashResult = (hashResult * 397) ^ _highlightFading.GetHashCode();
                hashResult = (hashResult * 397) ^ _highlightInterval.GetHashCode();
                hashResult = (hashResult * 397) ^ _highlightRefreshInterval.GetHashCode();
                return hashResult;
            }
        }

        #endregion

        #region ..Grid hit tests..

        /// <summary>
        /// Contains all test-functions of the grid
        /// </summary>
        public sealed partial class GridHitTests
        {
            private readonly Grid grid;

            internal GridHitTests(Grid grid)
            {
                this.grid = grid;
            }

            /// <summary>
            /// Returns the row located at the specified point of the scrollable area, or null if there is none.
            /// </summary>
            public Row RowTest(Point pt)
            {
                // Only the scrollable layout is tested; with no scrollable layout, or a point
                // outside its bounds, the result is null.
                IContextLayout contextLayout = grid.impl.GridLayout.ScrollableLayout;
                if (contextLayout != null)
                {
                    Rectangle rect = contextLayout.Bounds;
                    if (rect.Contains(pt))
                    {
                        // The hit test uses only the Y coordinate; the X coordinate was checked
                        // solely against the layout bounds above.
                        Node node = grid.Rows.PrivateContext.Layout.HitTest(pt.Y);
                        Row row = node != null ? node.Row : null;
                        if (row != null)
                        {
                            // The row's vertical bounds are half-open. For a row with Top 40 and
                            // Bottom 60, Y = 59 returns the row while Y = 60 does not, so a point
                            // on the boundary belongs to the row below.
                            if (pt.Y >= row.Bounds.Top && pt.Y < row.Bounds.Bottom)
                                return row;
                        }
                    }
                }
                // Also reached when the hit node has no row or the point falls outside the row's
                // bounds.
                return null;
            }
        }

        #endregion
    }
    #endregion
}
