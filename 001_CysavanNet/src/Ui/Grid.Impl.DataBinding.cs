/*
 * Connects the grid's internal implementation to Windows Forms data binding, and keeps track of
 * which rows are selected. SetDataSource records the source and member. While BeginInit/EndInit is
 * open it defers all work; otherwise it rebuilds columns and content. RebuildContent turns an
 * IListSource, a member list or a plain IList into BindingListHandler objects on the scrollable
 * root node, then UpdateBindingListAddHandler adds an add-row indicator when there is exactly one
 * handler and new items are allowed. A BindingSource's CurrencyManager and the focused row follow
 * each other both ways, with _currentChanging stopping the echo. Selection lives in two
 * dictionaries plus a lazily sorted cache; each invalidation of the cache bumps selectionVersion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;
using Cysavan.Net.Internal;
using Cysavan.Net.Internal.Licensing;

namespace Cysavan.Net.Ui
{
	public partial class Grid : Control, ISupportInitialize
	{
		public partial class ThemeAppearance
		{
			/// <summary>
			/// In both constructors shown, every appearance is wrapped in a ProxyAppearance with a
			/// null callback.
			/// </summary>
			private readonly ProxyAppearance _columnNormal;
			private readonly ProxyAppearance _columnPressed;
			private readonly ProxyAppearance _columnHover;
			private readonly ProxyAppearance _groupPanel;
			private readonly ProxyAppearance _rowSelector;
			private readonly ProxyAppearance _evenRow;
			private readonly ProxyAppearance _oddRow;
			/// <summary>
			/// The default constructor takes these three colors from Preferences.Grid; the other
			/// constructor takes them from the source theme.
			/// </summary>
			private Color _selection;
			private Color _focus;
			private Color _backColor;
			private readonly ProxyAppearance.AppearanceCallback _callback;

			/// <summary>
			/// Initializes a new instance of the <see cref="ThemeAppearance"/> class.
			/// </summary>
			public ThemeAppearance()
			{
				_columnNormal = new ProxyAppearance(new Appearance(), null);
				_columnPressed = new ProxyAppearance(new Appearance(), null);
				_columnHover = new ProxyAppearance(new Appearance(), null);
				_groupPanel = new ProxyAppearance(new Appearance(), null);
				_rowSelector = new ProxyAppearance(new Appearance(), null);
				_evenRow = new ProxyAppearance(new Appearance(), null);
				_oddRow = new ProxyAppearance(new Appearance(), null);
				_selection = Preferences.Grid.SelectionColor;
				_focus = Preferences.Grid.FocusColor;
				_backColor = Preferences.Grid.BackColor;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ThemeAppearance"/> class.
			/// </summary>
			/// <param name="appearance">The appearance.</param>
			public ThemeAppearance(ThemeAppearance appearance)
			{
				// Each slot wraps a new Appearance built from the matching appearance of the
				// source theme. A null source throws when its first property is read.
				_columnNormal = new ProxyAppearance(new Appearance(appearance.ColumnNormal), null);
				_columnPressed = new ProxyAppearance(new Appearance(appearance.ColumnPressed), null);
				_columnHover = new ProxyAppearance(new Appearance(appearance.ColumnHover), null);
				_groupPanel = new ProxyAppearance(new Appearance(appearance.GroupPanel), null);
				_rowSelector = new ProxyAppearance(new Appearance(appearance.RowSelector), null);
				_evenRow = new ProxyAppearance(new Appearance(appearance.EvenRow), null);
				_oddRow = new ProxyAppearance(new Appearance(appearance.OddRow), null);
				_selection = appearance.Selection;
				_focus = appearance.Focus;
				_backColor = appearance.BackColor;
			}

			/// <summary>
			/// Passes all ten values on, with null as the extra final argument of the longer
			/// overload.
			/// </summary>
			public ThemeAppearance(Appearance columnNormal, Appearance columnHover, Appearance columnPressed,
				Appearance groupPanel, Appearance rowSelector, Appearance evenRow, Appearance oddRow, Color selection,
				Color focus, Color backColor)
				: this(columnNormal, columnHover, columnPressed, groupPanel, rowSelector, evenRow, oddRow, selection,
				focus, backColor, null)
			{
			}
		}

		#region Internal
		internal sealed partial class Impl : IDisposable
		{
			#region Construction
			/// <summary>
			/// Pushes the header collection's scroll offset, maximum scroll width and page width
			/// into the scroll manager. Invalidate(false) then repaints the grid without
			/// invalidating child controls.
			/// </summary>
			private void OnHeaderWidthChanged(object sender, EventArgs e)
			{
				scrollManager.SetHorizontalScroll(headerCollection.impl.HorzontalScroll, headerCollection.impl.MaxScrollWidth,
					headerCollection.impl.PageWidth);
				grid.Invalidate(false);
			}
			#endregion Construction

			#region Methods
			#region Public

			#region Interface ISupportInitialize
			public void BeginInit()
			{
				// While this flag is set, SetDataSource only records the source and member, so a
				// designer-generated sequence of property sets causes no rebuilds.
				_initializing = true;
			}

			public void EndInit()
			{
				_initializing = false;
				// Rebuilds once from the stored source and member, whether or not they changed.
				// _forceRebuildContent is not reset here, so if it was set during initialization,
				// the next non-design SetDataSource call rebuilds again even with the same values.
				RebuildContent(_dataSource, _dataMember);
			}
			#endregion Interface ISupportInitialize

			#region Data source
			public void SetDataSource(object dataSource, string dataMember, bool design)
			{
				// In design mode columns can be regenerated, but content is never built from the
				// source.
				if (design)
				{
					if (!_initializing)
						ReBuildColumns(dataSource, dataMember);
					_dataSource = dataSource;
					_dataMember = dataMember;
					return;
				}
				if (!_initializing)
				{
					// Columns are generated only when the grid has none and AutoGenerate is on.
					if (grid.Headers.Count == 0 && grid.Headers.AutoGenerate)
						ReBuildColumns(dataSource, dataMember);
					// Going from no source to no source only updates the member; nothing is
					// rebuilt.
					if (_dataSource == null && dataSource == null)
					{
						_dataMember = dataMember;
						return;
					}
					// Equality is by reference for the source and by string for the member. The
					// flag covers a change recorded while initialization was open.
					if (_dataSource != dataSource || _dataMember != dataMember || _forceRebuildContent)
					{
						_dataSource = dataSource;
						_dataMember = dataMember;
						RebuildContent(dataSource, dataMember);
					}
					_forceRebuildContent = false;
				}
				else
				{
					// Marks that the values changed during initialization, so the first
					// SetDataSource after it rebuilds even if it passes the same values.
					if (_dataSource != dataSource || _dataMember != dataMember)
						_forceRebuildContent = true;
					_dataSource = dataSource;
					_dataMember = dataMember;
				}
			}
			#endregion Data source
			#endregion Public

			#region Internal
			/// <summary>
			/// Rebuilds the content of the control based on data source and data member properties.
			/// </summary>
			/// <param name="dataSource">The data source.</param>
			/// <param name="dataMember">The data member.</param>
			private void RebuildContent(object dataSource, string dataMember)
			{
				// Unhooks the previous manager so events from the old source no longer reach
				// OnCurrentChanged.
				if (_currencyManager != null)
				{
					_currencyManager.CurrentChanged -= OnCurrentChanged;
					_currencyManager = null;
				}
				if (_listHandlers != null)
				{
					// Slots may be null, because the member-list branch below leaves a null entry
					// for every item that is not an IList.
					foreach (Node.BindingListHandler handler in _listHandlers)
					{
						if (handler != null)
							handler.Dispose();
					}
					_listHandlers = null;
				}
				if (dataSource != null)
				{
					IListSource listSource = dataSource as IListSource;
					if (listSource != null)
					{
						if (!listSource.ContainsListCollection)
						{
							// A source that is not a list collection is replaced by its list,
							// which gets a single handler.
							dataSource = listSource.GetList();
							if (dataSource != null)
							{
								_listHandlers = new Node.BindingListHandler[1];
								_listHandlers[0] = new Node.BindingListHandler(scrollableContext.Root, dataSource as IList);
							}
						}
						else if (String.IsNullOrEmpty(dataMember))
						{
							// With several lists and no member, the source is treated as null for
							// the add row and currency manager. Each element that is an IList gets
							// its own handler at the same index. Example: three elements of which
							// two are ILists give an array of length three with one null slot. The
							// array is kept only if at least one handler was made.
							dataSource = null;
							IList list = listSource.GetList();
							if (list != null)
							{
								Node.BindingListHandler[] newListHandlers = new Node.BindingListHandler[list.Count];
								bool any = false;
								for (int i = 0; i < list.Count; i++)
								{
									IList innerList = list[i] as IList;
									if (innerList != null)
									{
										any = true;
										newListHandlers[i] = new Node.BindingListHandler(scrollableContext.Root, innerList);
									}
								}
								if (any)
									_listHandlers = newListHandlers;
							}
						}
						else
						{
							// A fresh BindingContext resolves the member to a CurrencyManager.
							// When it has a list, that list replaces the source and the member is
							// cleared, so the add handler below works against the list directly.
							// Without a list, nothing is bound.
							BindingContext context = new BindingContext();
							CurrencyManager manager = context[dataSource, dataMember] as CurrencyManager;
							if (manager != null)
							{
								if (manager.List != null)
								{
									dataSource = manager.List;
									dataMember = null;
									_listHandlers = new Node.BindingListHandler[1];
									_listHandlers[0] = new Node.BindingListHandler(scrollableContext.Root, manager.List);
								}
							}
						}
					}
					else
					{
						// Any other object is used only if it is an IList; otherwise no handlers
						// exist and BoundRows stays empty.
						IList list = dataSource as IList;
						if (list != null)
						{
							_listHandlers = new Node.BindingListHandler[1];
							_listHandlers[0] = new Node.BindingListHandler(scrollableContext.Root, list);
						}
					}
					// Receives the possibly unwrapped source, so the add row is built against the
					// same list the handler shows.
					UpdateBindingListAddHandler(dataSource, dataMember);
					BindingSource source = dataSource as BindingSource;
					// A currency manager is kept only when the final source is a BindingSource.
					_currencyManager = source != null ? source.CurrencyManager : null;
					if (_currencyManager != null)
					{
						_currencyManager.CurrentChanged += OnCurrentChanged;
						// Applies the manager's current position right away, so focus matches the
						// source from the start.
						OnCurrentChanged(_currencyManager, EventArgs.Empty);
					}
				}
				else
				{
					// No source: the add-row indicator and any pending add go with the old one.
					UpdateBindingListAddHandler(null, dataMember);
				}
			}

			/// <summary>
			/// Updates the binding list add handler.
			/// </summary>
			/// <param name="dataSource">The data source.</param>
			/// <param name="dataMember">The data member.</param>
			public void UpdateBindingListAddHandler(object dataSource, string dataMember)
			{
				// A pending add is cancelled first, so an item created by AddNew is rolled back
				// before its handler goes away. Disposing the old handler removes its indicator
				// row.
				if (_currentAddHandler != null)
					_currentAddHandler.CancelAddRow();
				_currentAddHandler = null;
				if (_bindingListAddHandler != null)
				{
					_bindingListAddHandler.Dispose();
					_bindingListAddHandler = null;
				}
				IBindingList bindingList = dataSource as IBindingList;
				// The add row needs the grid's DataConnection.AllowNew, an IBindingList that
				// allows new items, and exactly one handler. Sources split into several member
				// lists never get one.
				if (grid.DataConnection.AllowNew && bindingList != null && bindingList.AllowNew && _listHandlers != null
					&& _listHandlers.Length == 1)
				{
					if (_listHandlers[0] != null)
					{
						BindingSource source = dataSource as BindingSource;
						// The BindingSource's own manager is reused so that AddNew and the edit
						// calls go through it. Otherwise a fresh BindingContext supplies one.
						BindingManagerBase manager = source != null ? source.CurrencyManager : null;
						if (manager == null)
						{
							BindingContext context = new BindingContext();
							manager = context[dataSource, dataMember];
						}
						_bindingListAddHandler = new BindingListAddHandler(grid, scrollableContext.Root, _listHandlers[0], manager);
					}
				}
			}

			private void ReBuildColumns(object dataSource, string dataMember)
			{
				// Since && binds tighter than ||, this rebuilds when a non-null source meets an
				// empty header set, or when a stored source is replaced by a different one.
				// Example: replacing source A with null clears the headers and adds none.
				if (dataSource != null && grid.Headers.Count == 0 || _dataSource != null && _dataSource != dataSource)
				{
					grid.Headers.Clear();
					if (dataSource != null)
					{
						BindingContext context = new BindingContext();
						BindingManagerBase manager = context[dataSource, dataMember];
						CurrencyManager cManager = manager as CurrencyManager;
						// The item properties of the resolved CurrencyManager become one Header
						// added to the grid. A manager of any other type leaves the headers empty.
						PropertyDescriptorCollection pdc = cManager != null ? cManager.GetItemProperties() : null;
						if (pdc != null)
						{
							Header header = Header.FromPropertyDescriptorCollection(pdc);
							grid.Headers.Add(header);
						}
					}
				}
			}

			#region Node Selector
			/// <summary>
			/// Gets a value indicating whether this <see cref="Grid"/> supports currency manager.
			/// </summary>
			/// <value>
			/// 	<c>true</c> if support current; otherwise, <c>false</c>.
			/// </value>
			public bool SupportCurrent
			{
				get { return _currencyManager != null; }
			}

			/// <summary>
			/// Updates the current.
			/// </summary>
			public void UpdateCurrent()
			{
				// Reapplies the manager's position to the focused row. It does nothing without a
				// BindingSource.
				if (_currencyManager != null)
					OnCurrentChanged(_currencyManager, EventArgs.Empty);
			}

			/// <summary>
			/// Change current node of the currency manager.
			/// </summary>
			/// <param name="node">The node.</param>
			public void ChangeCurrent(Node node)
			{
				// _currentChanging blocks re-entry. Setting Position raises CurrentChanged, and
				// OnCurrentChanged would otherwise move focus again while this call is still
				// running.
				if (_listHandlers != null && _currencyManager != null && !_currentChanging)
				{
					if (node != null)
					{
						foreach (Node.BindingListHandler listHandler in _listHandlers)
						{
							// Only the handler bound to the very list instance of the manager is
							// used. Its node index must fall inside the list before it becomes the
							// position.
							if (listHandler.BoundList == _currencyManager.List)
							{
								int index = listHandler.GetNodeIndex(node);
								if (index >= 0 && index < _currencyManager.List.Count)
								{
									_currentChanging = true;
									_currencyManager.Position = index;
									_currentChanging = false;
								}
							}
						}
					}
					else
					{
						_currentChanging = true;
						// A null node clears the manager's position to -1.
						_currencyManager.Position = -1;
						_currentChanging = false;
					}
				}
			}

			private void OnCurrentChanged(object sender, EventArgs e)
			{
				CurrencyManager manager = sender as CurrencyManager;
				if (_listHandlers != null && manager != null && !_currentChanging)
				{
					foreach (Node.BindingListHandler listHandler in _listHandlers)
					{
						if (listHandler.BoundList == manager.List)
						{
							// Takes the node at the manager's position. Only a visible node gets
							// focus; the selection is then replaced by its row. The flag stops the
							// Focused and Selected setters from pushing the position back through
							// ChangeCurrent.
							Node node = listHandler.GetNode(manager.Position);
							if (node != null && node.Visible)
							{
								_currentChanging = true;
								node.Row.Focused = true;
								grid.Selection.Clear();
								node.Row.Selected = true;
								_currentChanging = false;
								return;
							}
						}
					}
				}
			}
			#endregion

			#region Rubber band selector
			/// <summary>
			/// Gets the clip rectangles.
			/// </summary>
			/// <returns></returns>
			internal Rectangle[] GetClipRectangles()
			{
				LicenseValidator.CheckLicenseRegistry(false);
				// Stays null when the handle is zero, region creation fails, or the update region
				// reports any result other than the two accepted below.
				Rectangle[] rects = null;
				if (grid.Handle.ToInt32() != 0)
				{
					// An empty region that GetUpdateRgn fills with the window's pending update
					// area.
					IntPtr rgn = SafeNativeMethods.CreateRectRgn(0, 0, 0, 0);
					if (rgn.ToInt32() != 0)
					{
						int result = SafeNativeMethods.GetUpdateRgn(grid.Handle, rgn, 0);
						if (result == 2 || result == 3)
						{
							// A first call with a size of zero returns the byte size needed. The
							// data is copied only when it fits in the preallocated rgnData.
							int dataSize = SafeNativeMethods.GetRegionData(rgn, 0, 0);
							if (dataSize <= SafeNativeMethods.RegionData.GetSize())
							{
								SafeNativeMethods.GetRegionData(rgn, dataSize, ref rgnData);
								int count = rgnData.rdh.nCount;
								rects = new Rectangle[count];
								for (int n = 0; n < count; n++)
								{
									// Buffer holds four ints per rectangle, laid out as left, top,
									// right, bottom; width and height are derived from them.
									// Example: 10, 20, 110, 70 give Rectangle(10, 20, 100, 50).
									rects[n] = new Rectangle(rgnData.Buffer[4 * n], rgnData.Buffer[(4 * n) + 1],
										rgnData.Buffer[(4 * n) + 2] - rgnData.Buffer[(4 * n)],
										rgnData.Buffer[(4 * n) + 3] - rgnData.Buffer[(4 * n) + 1]);
								}
							}
							else
							{
								// When the region data does not fit, the single bounding rectangle
								// of the update area is returned instead.
								SafeNativeMethods.NativeRect rect = new SafeNativeMethods.NativeRect();
								if (SafeNativeMethods.GetUpdateRect(grid.Handle, ref rect, 0) != 0)
								{
									rects = new Rectangle[] {
								new Rectangle(rect.left, rect.top, rect.right-rect.left, rect.bottom-rect.top)
							 };
								}
							}
						}
						// The region is deleted on both paths once it has been read.
						SafeNativeMethods.DeleteObject(rgn);
					}
				}
				return rects;
			}
			#endregion Rubber band selector

			#region Selector

			#region Selection
			internal int SelectionVersion
			{
				// Changes whenever the visible selection or the sorted cache is invalidated.
				// Comparing it before and after shows whether Selection may differ.
				get { return selectionVersion; }
			}

			/// <summary>
			/// Gets or sets a value indicating whether to [sort selection].
			/// </summary>
			/// <value><c>true</c> if [sort selection]; otherwise, <c>false</c>.</value>
			internal bool SortSelection
			{
				get { return sortSelection; }
				set
				{
					if (sortSelection != value)
					{
						// Only switching sorting on drops the cache and bumps the version.
						// Switching it off keeps the current list until the next invalidation.
						if (!sortSelection)
						{
							sortedSelection = null;
							selectionVersion++;
						}
						sortSelection = value;
					}
				}
			}

			/// <summary>
			/// Gets the selection.
			/// </summary>
			/// <value>The selection.</value>
			internal IList<Node> Selection
			{
				get
				{
					if (sortedSelection == null)
					{
						// Built lazily from the keys of visibleSelection and cached until a change
						// resets it. Callers get the cache itself. Without sorting, the order is
						// the dictionary's enumeration order.
						sortedSelection = new List<Node>(visibleSelection.Keys);
						if (sortSelection)
						{
							// Orders rows by ascending RowIndex, comparing instead of subtracting,
							// and returns -1, 0 or +1.
							sortedSelection.Sort(delegate(Node n1, Node n2)
							{
								int i1 = n1.RowIndex;
								int i2 = n2.RowIndex;
								if (i1 != i2)
								{
									if (i1 < i2)
										return -1;
									else
										return +1;
								}
								else
									return 0;
							});
						}
					}
					return sortedSelection;
				}
			}

			/// <summary>
			/// Updates the selection regarding specified arguments.
			/// </summary>
			/// <param name="startFocus">The start focus.</param>
			/// <param name="newFocus">The new focus.</param>
			/// <param name="shift">if set to <c>true</c> [shift].</param>
			internal void UpdateSelection(Row startFocus, Row newFocus, bool shift)
			{
				if (selectionEnabled)
				{
					if (!shift)
					{
						// Without shift, the selection is cleared unless focus stays on the same
						// visible index. In single-selection mode it is cleared again before the
						// new visible row is selected, so only that row remains. Nothing happens
						// while selection is disabled.
						if (startFocus == null || newFocus == null || startFocus.VisibleIndex != newFocus.VisibleIndex)
							SelectionClear();
						if (newFocus != null && newFocus.Visible)
						{
							if (!multiSelectionEnabled)
								SelectionClear();
							newFocus.Selected = true;
						}
					}
					else
					{
						if (startFocus != null && startFocus.Visible && newFocus != null && newFocus.Visible)
						{
							// Shift selects every row between the two visible indexes, ends
							// included, without clearing first. Example: indexes 7 and 3 select
							// rows 3 through 7, five rows.
							int min = Math.Min(startFocus.VisibleIndex, newFocus.VisibleIndex);
							int max = Math.Max(startFocus.VisibleIndex, newFocus.VisibleIndex);
							for (int n = min; n <= max; n++)
							{
								Row row = grid.Rows[n];
								row.Selected = true;
							}
						}
					}
				}
			}

			/// <summary>
			/// Updates the selector.
			/// </summary>
			/// <param name="node">The node.</param>
			internal void UpdateSelection(Node node)
			{
				// visibleSelection holds nodes that are both selected and visible; fullSelection
				// holds every selected node. The dictionaries serve as sets, with each node as
				// both key and value. Only changes to the visible set reset the cache and bump the
				// version.
				if (node.Selected && node.Visible)
				{
					if (!visibleSelection.ContainsKey(node))
					{
						visibleSelection.Add(node, node);
						sortedSelection = null;
						selectionVersion++;
					}
				}
				else
				{
					if (visibleSelection.ContainsKey(node))
					{
						visibleSelection.Remove(node);
						sortedSelection = null;
						selectionVersion++;
					}
				}
				if (node.Selected)
				{
					if (!fullSelection.ContainsKey(node))
						fullSelection.Add(node, node);
				}
				else
				{
					if (fullSelection.ContainsKey(node))
						fullSelection.Remove(node);
				}
			}

			/// <summary>
			/// Internals the remove selection.
			/// </summary>
			/// <param name="node">The node.</param>
			internal void InternalRemoveSelection(Node node)
			{
				// Drops the node from both sets without touching its Selected flag, the cache or
				// the version.
				fullSelection.Remove(node);
				visibleSelection.Remove(node);
			}

			/// <summary>
			/// Selections the move.
			/// </summary>
			/// <param name="node">The node.</param>
			internal void SelectionMove(Node node)
			{
				// A moved node changes the order only when sorting is on, so the cache is reset
				// just then.
				if (sortSelection)
				{
					sortedSelection = null;
					selectionVersion++;
				}
			}

			/// <summary>
			/// Selections the clear.
			/// </summary>
			internal void SelectionClear()
			{
				// Takes a copy of the keys before both sets are cleared, so the loop does not walk
				// dictionaries being emptied.
				List<Node> deselection = new List<Node>(fullSelection.Keys);
				visibleSelection.Clear();
				fullSelection.Clear();
				sortedSelection = null;
				selectionVersion++;
				foreach (Node node in deselection)
				{
					node.Selected = false;
					// If the node still reports selected after the setter, it is registered again,
					// so the sets stay consistent with the flag.
					if (node.Selected)
						UpdateSelection(node);
				}
			}
			#endregion Selection

			#endregion Selector

			#endregion Internal
			#endregion Methods

			#region Properties
			#region Add row and bound rows
			internal BindingListAddHandler CurrentAddHandler
			{
				get { return _currentAddHandler; }
			}

			internal IList<Row> BoundRows
			{
				get
				{
					// Rows are exposed only for a single handler; every other case returns the
					// shared empty collection.
					if (_listHandlers == null || _listHandlers.Length != 1 || _listHandlers[0] == null)
						return _emptyCollection;
					else
						return _listHandlers[0].BoundRows;
				}
			}
			#endregion Add row and bound rows

			#region Data binding
			public object DataSource
			{
				get { return _dataSource; }
			}

			public string DataMember
			{
				get { return _dataMember; }
			}

			public GridDataConnection DataConnection
			{
				get
				{
					// Created on first access and reused afterwards.
					return _dataConnection ?? (_dataConnection = new GridDataConnection(grid));
				}
			}

			public int GetDataRowIndex(Node node)
			{
				int rowIndex = -1;
				if (_listHandlers != null)
				{
					foreach (Node.BindingListHandler listHandler in _listHandlers)
					{
						if (listHandler != null)
						{
							// The first non-null handler that knows the node supplies the index. A
							// null node, or one no handler knows, gives -1.
							rowIndex = node != null ? listHandler.GetNodeIndex(node) : -1;
							if (rowIndex >= 0)
								break;
						}
					}
				}
				return rowIndex;
			}
			#endregion
			#endregion Properties

			#region Nested Types

			#region Internal
			/// <summary>
			/// Powers of two so modes can be combined. Default sets every flag except
			/// KeepLevelOnKeyUpDown.
			/// </summary>
			[Flags]
			internal enum NavigationMode
			{
				ExpandOnKeyRight = 1,
				CollapseOnKeyLeft = 2,
				KeepLevelOnKeyUpDown = 4,
				JumpToFirstChildOnKeyLeft = 8,
				JumpToLastChildOnKeyRight = 16,

				Default = ExpandOnKeyRight | CollapseOnKeyLeft | JumpToFirstChildOnKeyLeft | JumpToLastChildOnKeyRight
			}
			#endregion Internal

			#region Private
			/// <summary>
			/// Helper add row handler while data bound.
			/// </summary>
			internal sealed class BindingListAddHandler : IDisposable
			{
				#region Fields
				/// <summary>
				/// _indicator is the placeholder row docked at the bottom of _parent. _adding is
				/// true from AddNew until the add is ended or cancelled. _addingNode is the node
				/// the list handler made for the new item.
				/// </summary>
				private readonly BindingManagerBase _bindingManager;
				private readonly Grid _grid;
				private readonly Node.BindingListHandler _handler;
				private readonly Node _indicator;
				private readonly Node _parent;

				private bool _adding;
				private Node _addingNode;
				private int _editedFields;
				#endregion Fields

				#region Construction
				public BindingListAddHandler(Grid grid, Node parent, Node.BindingListHandler handler, BindingManagerBase bindingManager)
				{
					_parent = parent;
					_handler = handler;
					_bindingManager = bindingManager;
					_grid = grid;
					// The indicator row uses an accessor with no fields; if AddRow returns no row,
					// _indicator stays null.
					Row indicatorRow = _parent.AddRow(new DataIndicatorAccessor(this));
					_indicator = indicatorRow != null ? indicatorRow.node : null;
					if (_indicator != null)
					{
						_indicator.Dock = RowDockStyle.Bottom;
						_indicator.SetAddDataRowFlag();
					}
				}
				#endregion Construction

				#region Properties
				public int EditedFields
				{
					// Reset to zero by BeginAddRow; otherwise only stored here.
					get { return _editedFields; }
					set { _editedFields = value; }
				}
				#endregion Properties

				#region Methods

				#region Public
				public void Dispose()
				{
					// Removes the indicator from whatever parent holds it, then rolls back any add
					// still pending.
					if (_indicator != null && _indicator.Parent != null)
						_indicator.Parent.RemoveChild(_indicator);
					CancelAddRow();
				}

				/// <summary>
				/// Begins the add row.
				/// </summary>
				public void BeginAddRow()
				{
					// Calling this while an add is already pending only resets the counter.
					_editedFields = 0;
					if (!_adding)
					{
						// Only one add runs at a time across the grid, so another handler's
						// pending add is cancelled first.
						if (_grid.impl._currentAddHandler != null && _grid.impl._currentAddHandler != this)
							_grid.impl._currentAddHandler.CancelAddRow();
						_grid.impl._currentAddHandler = this;
						_bindingManager.AddNew();
						_adding = true;
						// After AddNew, the list handler's most recently added node is taken as
						// the node for the new item.
						_addingNode = _handler.LastAddedNode;
						if (_addingNode != null && _addingNode.DataAccessor != null && _grid != null)
						{
							// The indicator is hidden while the new row takes its place at the
							// bottom. A hierarchical row is expanded, and editing starts on the
							// first cell at the cursor's client position. With no usable node, the
							// AddNew is rolled back.
							_indicator.Filtered = true;
							_addingNode.Dock = RowDockStyle.Bottom;
							_addingNode.SetAddDataRowFlag();
							_addingNode.EnsureVisible();
							if (_addingNode.DataAccessor.HierarchicalFields != null)
								_addingNode.Expanded = true;
							Cell cell = _addingNode.Row[0];
							if (cell != null)
							{
								_grid.impl.MouseManager.DoEditCell(cell, _grid.PointToClient(Cursor.Position));
							}
						}
						else
							CancelAddRow();
					}
				}

				/// <summary>
				/// Cancels the add row.
				/// </summary>
				public void CancelAddRow()
				{
					if (_adding)
					{
						_adding = false;
						// CancelCurrentEdit discards the pending new item. The indicator is shown
						// again and the grid no longer points at this handler. A second call does
						// nothing.
						_bindingManager.CancelCurrentEdit();
						_addingNode = null;
						_indicator.Filtered = false;
						_indicator.EnsureVisible();
						_grid.impl._currentAddHandler = null;
					}
				}

				/// <summary>
				/// Ends the add row.
				/// </summary>
				public void EndAddRow()
				{
					if (_adding)
					{
						_adding = false;
						Node addingNode = _addingNode;
						// Commits the new item. If the handler now reports a different last-added
						// node, the kept node is removed from its parent. If it is still the last
						// one, it loses the add-row flag, and it and its child rows are repainted
						// as ordinary rows.
						_bindingManager.EndCurrentEdit();
						if (addingNode != null)
						{
							if (addingNode.Parent != null && addingNode != _handler.LastAddedNode)
								addingNode.Parent.RemoveChild(addingNode);
							else if (addingNode.Parent != null)
							{
								addingNode.DropAddDataRowFlag();
								addingNode.Row.Invalidate();
								foreach (Row row in addingNode.Row.Children)
									row.Invalidate();
							}
							_addingNode = null;
						}
						_indicator.Filtered = false;
						_indicator.EnsureVisible();
						_grid.impl._currentAddHandler = null;
					}
				}
				#endregion Public

				#endregion Methods

				#region Nested Types
				/// <summary>
				/// Field-less accessor behind the indicator row. It enumerates nothing, has Count
				/// zero, and its indexers return placeholder fields with null values. Its
				/// BeginAddRow forwards to the owner, so activating the indicator starts an add.
				/// </summary>
				internal class DataIndicatorAccessor : IEnumerable<IDataField>, IDataAccessor
				{
					private readonly BindingListAddHandler _owner;

					public DataIndicatorAccessor(BindingListAddHandler owner)
					{
						_owner = owner;
					}

					public IEnumerator<IDataField> GetEnumerator()
					{
						return new Enumerator();
					}

					IEnumerator IEnumerable.GetEnumerator()
					{
						return GetEnumerator();
					}

					IDataField IDataAccessor.this[string id]
					{
						get { return new DataField(this, id); }
					}

					IDataField IDataAccessor.this[int index]
					{
						get { return new DataField(this, index); }
					}

					public bool SupportsIdentifiers
					{
						get { return false; }
					}

					public bool SupportsNotifications
					{
						get { return false; }
					}

					public IList<IDataField> HierarchicalFields
					{
						get { return null; }
					}

					public int Count
					{
						get { return 0; }
					}

					public object DataObject
					{
						get { return null; }
					}

					public event EventHandler<FieldChangedEventArgs> FieldChanged
					{
						add { }
						remove { }
					}

					public void BeginAddRow()
					{
						_owner.BeginAddRow();
					}

					/// <summary>
					/// Holds either an id or an index, depending on the constructor; the other
					/// keeps its default. Writes to Value are discarded.
					/// </summary>
					private class DataField : IDataField
					{
						private readonly string _id;
						private readonly int _index;
						private readonly DataIndicatorAccessor _owner;

						public DataField(DataIndicatorAccessor owner, string id)
						{
							_owner = owner;
							_id = id;
						}

						public DataField(DataIndicatorAccessor owner, int index)
						{
							_owner = owner;
							_index = index;
						}

						public string Id
						{
							get { return _id; }
						}

						public int Index
						{
							get { return _index; }
						}

						public string DisplayName
						{
							get { return null; }
						}

						public string Description
						{
							get { return null; }
						}

						public IFormat Format
						{
							get { return null; }
						}

						public bool Browsable
						{
							get { return false; }
						}

						public bool Bindable
						{
							get { return false; }
						}

						public bool Readonly
						{
							get { return false; }
						}

						public UITypeEditor Editor
						{
							get { return null; }
						}

						public Type FieldType
						{
							get { return typeof(object); }
						}

						public IDataAccessor DataAccessor
						{
							get { return _owner; }
						}

						public bool IsComposite
						{
							get { return false; }
						}

						public bool IsHierarchical
						{
							get { return false; }
						}

						public object Value
						{
							get { return null; }
							set { }
						}

						public void NotifyUpdate()
						{
							// no implementation
						}
					}

					/// <summary>
					/// MoveNext always returns false, so enumerating the accessor yields no fields.
					/// </summary>
					private class Enumerator : IEnumerator<IDataField>
					{
						public Enumerator()
						{
						}

						public void Dispose()
						{
						}

						public bool MoveNext()
						{
							return false;
						}

						public void Reset()
						{
						}

						public IDataField Current
						{
							get { return null; }
						}

						object IEnumerator.Current
						{
							get { return Current; }
						}
					}
				}
				#endregion Nested Types
			}

			/// <summary>
			/// Immutable value holding an end time, an interval and a color; nothing in this file
			/// reads it.
			/// </summary>
			private struct HighlightInfo
			{
				private readonly DateTime endTime;
				private readonly TimeSpan interval;
				private readonly Color color;

				#region Construction
				public HighlightInfo(DateTime endTime, TimeSpan interval, Color color)
				{
					this.endTime = endTime;
					this.interval = interval;
					this.color = color;
				}
				#endregion Construction

				#region Properties
				public DateTime EndTime
				{
					get { return endTime; }
				}

				public TimeSpan Interval
				{
					get { return interval; }
				}

				public Color Color
				{
					get { return color; }
				}
				#endregion Properties
			}

			private sealed class ImageIndicator : TransparentImageHolder
			{
				private readonly Grid _owner;

				public ImageIndicator(Grid owner)
				{
					_owner = owner;
					// AllowDrop is needed for the drag events below, which pass straight to the
					// owning grid, so a drop on the image acts like a drop on the grid.
					AllowDrop = true;
				}

				public void SetNewImage(Bitmap newImage)
				{
					// The image is detached before the old one is disposed, so the control never
					// holds a disposed image. The indicator disposes every image it replaces;
					// passing null just clears it.
					Image oldImage = BackgroundImage;
					BackgroundImage = null;
					if (oldImage != null)
						oldImage.Dispose();
					BackgroundImage = newImage;
				}

				protected override void Dispose(bool disposing)
				{
					// Disposes the current image along with the control.
					SetNewImage(null);
					base.Dispose(disposing);
				}

				protected override void OnDragEnter(DragEventArgs drgevent)
				{
					_owner.OnDragEnter(drgevent);
				}

				protected override void OnDragOver(DragEventArgs drgevent)
				{
					_owner.OnDragOver(drgevent);
				}

				protected override void OnDragLeave(EventArgs e)
				{
					_owner.OnDragLeave(e);
				}

				protected override void OnDragDrop(DragEventArgs drgevent)
				{
					_owner.OnDragDrop(drgevent);
				}
			}
			#endregion Private

			#endregion Nested Types
		}
		#endregion Internal

		/// <summary>
		/// Immutable pair of an integer id and a Header.
		/// </summary>
		private class SerializationIndexInfo
		{
			private readonly Header _header;
			private readonly int _id;

			public SerializationIndexInfo(int id, Header header)
			{
				_id = id;
				_header = header;
			}

			public int Id
			{
				get { return _id; }
			}

			public Header Header
			{
				get { return _header; }
			}
		}
	}
}
