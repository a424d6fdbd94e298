/*
 * Holds the internal state behind a Grid and forwards notifications from its parts to it. The
 * constructor builds those parts in dependency order: appearance, scroll manager, header
 * collection, a fixed and a scrollable row context, the layout that joins them, then mouse
 * handling, timers, selection and focus. Most Fire methods pass straight through to the grid's On
 * methods. A few first update contexts or layout so that handlers see the new state. A static
 * constructor registers a native window class once per process, and the static drag fields are
 * shared by all grids in the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Threading;
using Cysavan.Net.Data;
using Cysavan.Net.Editors;
using Cysavan.Net.Internal;
using Cysavan.Net.Internal.Licensing;
using LicenseManager = Cysavan.Net.Internal.Licensing.LicenseManager;
using Cysavan.Net.Threading;
using Cysavan.Net.Theming;
using Cysavan.Net.Ui.Binding;
using Cysavan.Net.Internal.Infrastructure;
using Cysavan.Net.Internal.EditInPlace;
using System.Windows.Forms;
using Cysavan.Net.Properties;
using Cysavan.Net.Variant;
using Timer = System.Windows.Forms.Timer;

namespace Cysavan.Net.Ui
{
    public partial class Grid
    {
        internal sealed partial class Impl : IDisposable
        {
            #region private fields

            internal const int ExpandAndScrollTimerInterval = 50;
            internal const int ExpandMinInterval = 1000;
            internal const int ScrollMinInterval = 100;
            internal const int ScrollDistance = 70;
            private int _scrollCoefficient = 1;
            private Point _lastExpandAndScrollTimerPosition = Point.Empty;

            /// <summary>
            /// Windows Forms timers tick on the UI thread; both Tick handlers are attached in the
            /// constructor.
            /// </summary>
            internal Timer invalidateCleanTimer = new Timer();
            internal Timer invalidateTimer = new Timer();

            internal const int separatorWidth = 4;
            internal const int columnFilterIconWidth = 12;

            #region theme

            private Theme _theme;

            #endregion

            #region navigation

            #region navigator

            internal GridNavigarion gridNavigation;

            #endregion

            #region row selector

            internal GridRowSelector gridRowSelector;

            #endregion

            #region sort

            internal GridSort gridSort;

            #endregion

            #region hierarchy

            internal GridHierarchy gridHierarchy;

            #endregion

            /// <summary>
            /// volatile, so a value written on one thread is seen by reads on another without being
            /// cached.
            /// </summary>
            internal volatile bool asynchronousUpdates;

            #region drag and drop
            private GridDragAndDrop _dragAndDrop;

            /// <summary>
            /// Static: the drag source, its rows and the allowed effects are one set for every grid
            /// in the process, not per instance.
            /// </summary>
            internal static Grid DragSource;
            internal static IEnumerable<Row> DragContent;
            internal static DragDropEffects DragAllowedEffects;

            #endregion

            private static Impl.ImageIndicator FlatIndicator;

            #endregion
            #endregion
            #region expand and scroll

            internal Timer ExpandAndScrollTimer;
            private DateTime? _lastExpandAndScrollTime;

            /// <summary>
            /// Static like the drag fields, so every grid sees the same value.
            /// </summary>
            internal static Grid LastTargetGrid;

            #endregion

            #region highlighting

            internal GridHighlighting gridHighlighting;
            private readonly Dictionary<long, HighlightInfo> highlightContainer = new Dictionary<long, HighlightInfo>();
            private readonly Dictionary<long, Cell> highlightVisibleCells = new Dictionary<long, Cell>();

            #endregion

            #region row cloning

            internal bool illegalLicenseInvalidated;

            #endregion

            #region public hit test

            internal GridHitTests hitTests;

            #endregion

            #region appearance

            internal GridAppearance gridAppearance;

            #endregion
            #region focus

            private FocusMode focusMode;

            internal GridFocus gridFocus;

            #endregion

            #region events

            internal EventHandler<FocusedRowEventArgs> internalFocusedRowChanged;
            internal EventHandler<EventArgs> internalFocusModeChanged;

            #endregion

            #region edit in place

            internal Cell editingCell;

            internal GridEditInPlace editInPlace;
            internal WindowsFormsEditorService editorService;

            /// <summary>
            /// One static editor instance used by every grid.
            /// </summary>
            internal static readonly ConvertibleValueEditor defaultStringEditor = new ConvertibleValueEditor();

            #endregion

            #region validation and compile

            internal bool ParentFormChecked;
            internal bool designModeChecked;

            #endregion

            #region clipping

            internal Rectangle[] internalClipBounds;

            #endregion

            #region row painting support

            private SafeNativeMethods.RegionData rgnData;

            #endregion
            private readonly GridMouseManager gridMouseManager;

            private readonly PrivateContext fixedContext;

            private readonly GridLayout gridLayout;
            private readonly PrivateContext scrollableContext;

            private readonly Grid grid;
            private readonly HeaderCollection headerCollection;

            private readonly ScrollManager scrollManager;
            #region selection

            private IFilter filter;
            private Color? backColor;
            private Node hotInspectedNode;
            private Form parentForm;

            internal GridSelection gridSelection;
            private int selectionVersion;
            private List<Node> sortedSelection;
            /// <summary>
            /// A single read-only empty list for all instances; adding to it through IList throws
            /// NotSupportedException.
            /// </summary>
            private static readonly IList<Row> _emptyCollection = new ReadOnlyCollection<Row>(new List<Row>());

            private readonly Dictionary<Node, Node> fullSelection = new Dictionary<Node, Node>();
            private readonly Dictionary<Node, Node> visibleSelection = new Dictionary<Node, Node>();
            internal bool multiSelectionEnabled = true;
            internal bool selectionEnabled = true;
            private bool sortSelection = true;

            #endregion

            #region data binding

            internal GridDataObjects _gridDataObjects;
            private BindingListAddHandler _bindingListAddHandler;
            private BindingListAddHandler _currentAddHandler;
            private string _dataMember;
            private object _dataSource;
            private bool _forceRebuildContent;
            private bool _initializing;
            private Node.BindingListHandler[] _listHandlers;
            private GridDataConnection _dataConnection;
            private CurrencyManager _currencyManager;
            private bool _currentChanging;

            #endregion

            #region tooltips

            internal GridTooltips _tooltips;

            #endregion

            #region appearance

            /// <summary>
            /// Starts as the shared GDIPlusRender instance; the field stays writable, so a grid can
            /// be given another renderer.
            /// </summary>
            internal IRender render = GDIPlusRender.Instance;
            private readonly PropertyAppearance cellAppearance = new PropertyAppearance();
            private readonly PropertyAppearance cellAppearanceInRows = new PropertyAppearance();

            #endregion

            #region navigation

            /// <summary>
            /// Colours are copied from Preferences when the Impl is created; later changes to
            /// Preferences do not reach these fields.
            /// </summary>
            private Color focusColor = Preferences.Grid.FocusColor;
            private Color selectionColor = Preferences.Grid.SelectionColor;

            private readonly PropertyCells cells = new PropertyCells();
            private readonly PropertyRows rows = new PropertyRows();

            internal bool paintFocus = true;

            internal bool internalEditEnabled = true;
            private NavigationMode navigationMode = NavigationMode.Default;
            private MouseWheelBehaviour mouseWheelBehaviour = MouseWheelBehaviour.Scroll;

            #endregion

            #region row tags

            private readonly PropertyContainer<object> rowTags = new PropertyContainer<object>();

            #endregion

            #region cell partial text

            /// <summary>
            /// Its interval is set in the constructor, and its tick handler stops it first, so each
            /// start gives at most one tick.
            /// </summary>
            internal readonly Timer cellPartialTextTimer = new Timer();

            #endregion

            // Held for the life of the process: the registered window class calls it from native code.
            private static NativeUnsafeMethods.WindowProcedure customWndProc;

            /// <summary>
            /// Runs once per process before the first Impl is used and registers the window class
            /// GridWindowClass only when GetClassInfoEx reports that it is not yet registered.
            /// </summary>
            static Impl()
            {
                IntPtr instance = Marshal.GetHINSTANCE(typeof(Grid).Module);
                NativeUnsafeMethods.WindowClassEx windowClass = new NativeUnsafeMethods.WindowClassEx();
                // cbSize has to hold the structure size before GetClassInfoEx or RegisterClassEx
                // will accept the structure.
                windowClass.cbSize = Marshal.SizeOf(typeof(NativeUnsafeMethods.WindowClassEx));
                if (!NativeUnsafeMethods.GetClassInfoEx(instance, "GridWindowClass", ref windowClass))
                {
                    windowClass.style = 11;
                    windowClass.lpfnWndProc = customWndProc = new NativeUnsafeMethods.WindowProcedure(CustomWndProc);
                    windowClass.cbClsExtra = 0;
                    windowClass.cbWndExtra = 0;
                    windowClass.hInstance = instance;
                    windowClass.hIcon = IntPtr.Zero;
                    // The arrow cursor's handle becomes the class cursor.
                    windowClass.hCursor = Cursors.Arrow.Handle;
                    windowClass.lpszMenuName = null;
                    windowClass.lpszClassName = "GridWindowClass";
                    NativeUnsafeMethods.RegisterClassEx(ref windowClass);
                }
            }

            public Impl(Grid grid)
            {
                this.grid = grid;
                // Reads EditorProvider.SystemEditors on a pool thread and discards the value, so
                // any work done on its first access runs off the calling thread; nothing waits for
                // it.
                System.Threading.ThreadPool.QueueUserWorkItem(p => { var editors = EditorProvider.SystemEditors; });

                #region appearance settings

                gridAppearance = new GridAppearance(this);

                #endregion

                #region scroll manager

                scrollManager = new ScrollManager(grid);

                #endregion

                #region header collection

                // Takes the scroll manager, so the scroll manager must be created before it.
                headerCollection = new HeaderCollection(grid, scrollManager);
                // Header width changes reach OnHeaderWidthChanged on this instance.
                headerCollection.impl.WidthChanged += OnHeaderWidthChanged;

                #endregion

                #region context

                // The fixed context is initialized without a layout, and the scrollable one gets a
                // ScrollableLayout bound to the scroll manager; both share the header collection
                // and dispatcher.
                fixedContext = new PrivateContext(grid, headerCollection, DispatcherProvider.Dispatcher);
                fixedContext.Initialize(null);

                scrollableContext = new PrivateContext(grid, headerCollection, DispatcherProvider.Dispatcher);
                ScrollableLayout scrollLayout = new ScrollableLayout(scrollableContext, scrollManager, DispatcherProvider.Dispatcher);
                scrollableContext.Initialize(scrollLayout);

                #endregion

                #region paint region

                // Built only after both contexts and the scroll layout exist, since it takes all
                // of them.
                gridLayout = new GridLayout(headerCollection, fixedContext, scrollableContext, scrollLayout, grid);

                #endregion

                #region mouse and keyboard handling

                gridMouseManager = new GridMouseManager(grid);

                #endregion

                #region manager events

                // A horizontal scroll repaints the whole grid.
                scrollManager.HorizontalScrollChanged += (s, e) => grid.Invalidate();
                scrollLayout.Invalidated += (sender, e) =>
                {
                    // Invalidation is skipped once the grid is disposed; false keeps child
                    // controls out of the invalidated area.
                    if (!grid.IsDisposed)
                        grid.Invalidate(e.InvalidRect, false);
                };

                #endregion

                #region rows

                invalidateTimer.Tick += OnInvalidateTimerTick;
                invalidateCleanTimer.Tick += OnInvalidateCleanTimerTick;

                gridSelection = new GridSelection(grid);
                gridFocus = new GridFocus(grid);

                #endregion

                #region cell partial text tip timer

                cellPartialTextTimer.Tick += OnCellPartialTextTimerTick;

                // ExpandMinInterval is 1000 ms, so the partial-text tick comes one second after
                // the timer starts.
                cellPartialTextTimer.Interval = ExpandMinInterval;
                #endregion
                // License usage is acquired and validated at verbose level only when a debugger is
                // attached at construction.
                if (Debugger.IsAttached)
                {
                    LicenseManager.Current.AcquireUsage();
                    LicenseManager.Current.ValidateLicense(DebugLevel.Verbose);
                }
            }

            #region drawing

            /// <summary>
            /// Changing the theme repaints the grid and keeps the default-theme subscription in
            /// step with the current value.
            /// </summary>
            public Theme Theme
            {
                get { return _theme; }
                set
                {
                    // Assigning the same instance again does nothing, so there is no duplicate
                    // subscription and no extra repaint.
                    if (!ReferenceEquals(_theme, value))
                    {
                        // The old default theme's subscription is removed before the switch;
                        // otherwise the static DefaultThemeChanged event would go on calling this
                        // instance and keep it reachable.
                        if(_theme is Theme.DefaultTheme)
                            Theme.DefaultThemeChanged -= OnDefaultThemeChanged;
                        _theme = value;
                        if (_theme is Theme.DefaultTheme)
                            Theme.DefaultThemeChanged += OnDefaultThemeChanged;
                        // Repaints only when a window handle exists and the grid is not disposed.
                        if (grid.IsHandleCreated && !grid.IsDisposed)
                            grid.Invalidate();
                    }
                }
            }

            /// <summary>
            /// Called from a static event, so it runs for every subscribed grid; the guard skips
            /// grids that are disposed or have no handle.
            /// </summary>
            private void OnDefaultThemeChanged(object sender, EventArgs e)
            {
                if (!grid.IsDisposed && grid.IsHandleCreated)
                {
                    grid.Invalidate();
                }
            }
            #endregion

            #region notification

            internal void FireRowAppearanceChanged(Row row)
            {
                grid.OnRowAppearanceChanged(row);
            }

            internal void FireRowHeightChanged(Row row)
            {
                grid.OnRowHeightChanged(row);
            }

            internal void FireRowVisibilityChanged(Row row)
            {
                grid.OnRowVisibilityChanged(row);
            }

            /// <summary>
            /// Returns the grid's result unchanged.
            /// </summary>
            internal bool FireRowExpansionChanging(Row row, bool newValue)
            {
                return grid.OnRowExpansionChanging(row, newValue);
            }

            internal void FireRowExpansionChanged(Row row)
            {
                grid.OnRowExpansionChanged(row);
            }

            internal void FireSelectionChanged(Row row)
            {
                grid.OnSelectionChanged(row);
            }

            public bool FireSelectionChanging(Row row, bool selected)
            {
                return grid.OnSelectionChanging(row, selected);
            }

            internal void FireRowAdded(Row row)
            {
                grid.OnRowAdded(row);
            }

            /// <summary>
            /// dataObject and insertionType are passed by reference, so whatever the grid's
            /// handling assigns to them flows back to the caller.
            /// </summary>
            internal void FireRowAdding(Row parentRow, ref object dataObject, ref InsertionType insertionType)
            {
                grid.OnRowAdding(parentRow, ref dataObject, ref insertionType);
            }

            internal void FireRowRemoving(Row row)
            {
                grid.OnRowRemoving(row);
            }

            internal void FireRowRemoved(Row row)
            {
                grid.OnRowRemoved(row);
            }

            internal void FireRowMoved(Row row)
            {
                grid.OnRowMoved(row);
            }

            internal void FireInvalidated(Rectangle rectangle)
            {
                grid.OnInvalidated(new InvalidateEventArgs(rectangle));
            }

            internal void FireRowUpdated(Row row, IDataField field)
            {
                grid.OnRowUpdated(row, field);
            }

            internal void FireCellClicking(Cell cell)
            {
                grid.OnCellClicking(cell);
            }

            internal void FireCellClicked(Cell cell)
            {
                grid.OnCellClicked(cell);
            }

            internal void FireCellEnter(Cell cell)
            {
                grid.OnCellEnter(cell);
            }

            internal void FireCellLeave(Cell cell)
            {
                grid.OnCellLeave(cell);
            }

            internal void FireCellAppearanceChanged(Cell cell)
            {
                grid.OnCellAppearanceChanged(cell);
            }

            internal void FireCellImageChanged(Cell cell)
            {
                grid.OnCellImageChanged(cell);
            }

            internal void FireCellFormatChanged(Cell cell)
            {
                grid.OnCellFormatChanged(cell);
            }

            internal void FireCellBeginEdit(Cell cell, StartEditReason reason, UITypeEditor editor, Point location)
            {
                grid.OnCellBeginEdit(cell, reason, editor, location);
            }

            internal void FireCellEndEdit(Cell cell, StopEditReason reason, UITypeEditor editor)
            {
                grid.OnCellEndEdit(cell, reason, editor);
            }

            /// <summary>
            /// editable is passed by reference, so the grid's handling can change it; the returned
            /// editor comes from the grid, not from the argument.
            /// </summary>
            internal UITypeEditor FireCellEditor(Cell cell, UITypeEditor editor, ref bool editable)
            {
                return grid.OnCellEditor(cell, editor, ref editable);
            }

            internal void FireHeaderAdded(Header header)
            {
                grid.OnHeaderAdded(header);
            }

            internal void FireHeaderRemoving(Header header)
            {
                grid.OnHeaderRemoving(header);
            }

            internal void FireHeaderRemoved(Header header)
            {
                grid.OnHeaderRemoved(header);
            }

            internal void FireHeaderVisibilityChanged(Header header)
            {
                grid.OnHeaderVisibilityChanged(header);
            }

            /// <summary>
            /// The header collection rebuilds its layout before the event is raised, so handlers
            /// see the rebuilt layout.
            /// </summary>
            internal void FireHeaderHeightChanged(Header header)
            {
                headerCollection.impl.FireRebuildLayout();
                grid.OnHeaderHeightChanged(header);
            }

            /// <summary>
            /// Rebuilds the scrollable rows for the new grouping in a set order: refresh groups and
            /// group snapshots, reset focus, clear rows, regroup the node tree, show rows, repaint,
            /// update the nodes collected as expandable, and only then raise the event.
            /// </summary>
            internal void FireGroupingChanged(Header header)
            {
                scrollableContext.UpdateGroupsCollection();
                scrollableContext.Root.UpdateGroupSnapshotsRecurcively();
                // Focus is set to -1 before the rows it indexes are cleared.
                scrollableContext.FocusedRow = -1;
                // AttachingRow stays true while rows are cleared and regrouped, and it is turned
                // off before ShowChildren.
                scrollableContext.AttachingRow = true;
                scrollableContext.Rows.Clear();

                List<Node> expandableNodes = new List<Node>();
                IDictionary<Node, Node> restoreSelection = new Dictionary<Node, Node>();
                // Fills expandableNodes and restoreSelection while walking the tree.
                scrollableContext.Root.UpdateGroupRecurcively(expandableNodes, restoreSelection);

                scrollableContext.AttachingRow = false;
                scrollableContext.Root.ShowChildren();
                grid.Invalidate(false);

                // Expandable nodes are updated only after the rows are shown and the grid is
                // invalidated.
                foreach (Node node in expandableNodes)
                {
                    node.Update(null, false);
                }
                grid.OnGroupingChanged(header);
            }

            internal void FireColumnAdded(Column column)
            {
                grid.OnColumnAdded(column);
            }

            internal void FireColumnRemoving(Column column)
            {
                grid.OnColumnRemoving(column);
            }

            internal void FireColumnRemoved(Column column)
            {
                grid.OnColumnRemoved(column);
            }

            internal void FireColumnAppearanceChanged(Column column)
            {
                grid.OnColumnAppearanceChanged(column);
            }

            internal void FireColumnWidthChanged(Column column)
            {
                grid.OnColumnWidthChanged(column);
            }

            internal void FireColumnVisibilityChanged(Column column)
            {
                grid.OnColumnVisibilityChanged(column);
            }

            internal void FireColumnMoving(Column column)
            {
                grid.OnColumnMoving(column);
            }

            internal void FireColumnMoved(Column column)
            {
                grid.OnColumnMoved(column);
            }

            /// <summary>
            /// Both contexts and the layout take the new sort before OnSortChanged runs, so its
            /// handlers see the sorted state.
            /// </summary>
            internal void FireSortChanged()
            {
                scrollableContext.SortChanged();
                fixedContext.SortChanged();
                gridLayout.SortChanged();

                grid.OnSortChanged();
            }

            internal void FireMeasureCellWidth(MeasureCellWidthEventArgs e)
            {
                grid.OnMeasureCellWidth(e);
            }

            private void OnCellPartialTextTimerTick(object sender, EventArgs e)
            {
                // Stopped at once, so the tick fires once per start.
                cellPartialTextTimer.Stop();
                // Hit-tests the cursor's current screen position converted to client coordinates.
                Cell cell = grid.HitTests.CellTest(grid.PointToClient(Cursor.Position));
                if (cell != null)
                {
                    Column column = cell.Column;
                    Row row = cell.Row;

                    // Only cells whose row is not a group row and that have both a column and a
                    // row pass this check.
                    if (column != null && row != null && !row.IsGroup)
                    {
                        int cellOptimalWidth = cell.OptimalWidth;
                        Rectangle cellBounds = cell.VirtualBounds;
                    }
                }
            }
            #endregion

            #region row selector notification

            internal void FireAppearanceRowSelectorChanged()
            {
                grid.Invalidate(false);
            }

            #endregion

            public GridDragAndDrop DragAndDrop
            {
                // Created on first read, and the same instance is returned after that.
                get { return _dragAndDrop ?? (_dragAndDrop = new GridDragAndDrop()); }
            }

            #region drag and drop

            /// <summary>
            /// Copies the selection, puts it in on-screen order and hands it to OnDragBegin.
            /// </summary>
            public void DoDragDrop()
            {
                // A copy, so sorting it leaves grid.Selection as it is.
                List<Row> dragContent = new List<Row>(grid.Selection);
                // A sorted selection is used as it stands; otherwise rows are put in ascending
                // VisibleIndex order, so indexes 5, 2, 9 become 2, 5, 9. Equal indexes compare as
                // 0, and List.Sort is not stable, so such rows keep no fixed order.
                if (!grid.Selection.Sorted)
                    dragContent.Sort((r1, r2) =>
                                       {
                                           int i1 = r1.VisibleIndex;
                                           int i2 = r2.VisibleIndex;
                                           if (i1 != i2)
                                               return i1 < i2 ? -1 : 1;
                                           return 0;
                                       });
                // The event arguments carry the grid and the ordered rows.
                DragContentBeginEventArgs e = new DragContentBeginEventArgs(grid, dragContent);
                grid.OnDragBegin(e);
            }

            #endregion
        }
    }
}
