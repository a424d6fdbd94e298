/*
 * Handles the grid's raw mouse input: moves, double-clicks, lasso selection, column dragging and
 * row resizing. Each move refreshes the hot column, hot cell and current cell. If the mouse is not
 * captured, the move then picks a cursor or starts drag-and-drop or lasso selection; if it is
 * captured, the move advances the operation recorded in _state. Lasso selection runs on two
 * timers, one that re-applies the selection at the cursor and one that keeps scrolling while the
 * pointer is outside the grid. Column dragging renders the caption into a floating bitmap with
 * arrows and a delete icon around it, and EndDragColumn turns the drop point into a visible index
 * or a group index. These methods share state through _state, startPoint, _dragRowStartPoint,
 * _lastLassoPoint, draggingColumn and draggingHeaderRectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Cysavan.Net.Internal;
using Cysavan.Net.Ui.Internal;

namespace Cysavan.Net.Ui
{
	// Mouse events raw processing. High level code must be placed in grid.impl class.
	public partial class Grid : Control, ISupportInitialize
	{
		internal partial class GridMouseManager
		{			
			/// <summary>
			/// A null buttons value is treated as "no button information": drags never start, a
			/// capture is not cancelled on it, and a lasso keeps going because the lifted
			/// comparison (null &amp; Left) != 0 is true.
			/// </summary>
			public void DoMouseMove(Point location, MouseButtons? buttons)
			{
				// Runs before any branch, so the header hover keeps following the pointer even
				// while a capture is active.
				UpdateHotColumn(location); // update hot column anyway

				// update hot cell
				var cell = grid.HitTests.CellTest(location);
				// There is a hot cell only while no cell is being edited and in-place editing is
				// on; otherwise null is passed, which clears it.
				var newHotCell = grid.impl.editingCell == null && grid.EditInPlace.Enabled ? cell : null;
				SetHotCell(newHotCell);
				if (newHotCell != null)
				{
					// Stopping and then starting restarts the countdown, so on every move over a
					// hot cell the partial-text timer waits a full interval again.
					grid.impl.cellPartialTextTimer.Stop();
					grid.impl.cellPartialTextTimer.Start();
				}
				else
					grid.impl.cellPartialTextTimer.Stop();            

				// Gets the raw hit cell even when the hot cell was left null above.
				SetCurrentCell(cell);
								
				if (!IsCaptured)
				{                
					// With no capture, the hit-test result only picks the cursor, except in the
					// default case, which may also start a drag gesture.
					var hit = grid.HitTest(location);

					switch (hit)
					{
						case HitTestInfo.CellHorizontalSeparator:
							// suppress cell resizing when editing cell
							if (cell != null && grid.EditInPlace.Enabled && cell.Editable)
								Cursor.Current = Cursors.Arrow;
							else if (grid.RowSelector.Resizable && CanResizeCell(cell))
								Cursor.Current = Cursors.HSplit;
							break;
						case HitTestInfo.RowSeparator:
						case HitTestInfo.GroupRow:
							if (grid.RowSelector.Resizable)
								Cursor.Current = Cursors.HSplit;
							break;
						case HitTestInfo.CellVerticalSeparator:
							// suppress column resizing when editing cell
							if (cell != null && grid.EditInPlace.Enabled && cell.Editable)
								Cursor.Current = Cursors.Arrow;
							else
							{							
								// Column width can be changed from a cell separator only when the
								// column header is hidden; with a visible header, resizing goes
								// through the ColumnSeparator case.
								if (cell != null && CanResizeCell(cell) && cell.Column.Resizable && cell.Column.Header.CanResizeColumns && !cell.Column.Header.Visible)
									Cursor.Current = Cursors.VSplit;
							}
							break;
						case HitTestInfo.ColumnSeparator:
							// The separator belongs to the column found here, which may differ
							// from the cell's column.
							var separatingColumn = grid.HitTests.ColumnSeparatorTest(location);
							
							if (separatingColumn != null && separatingColumn.Header != null && separatingColumn.Header.CanResizeColumns &&
								separatingColumn.Resizable)
									Cursor.Current = Cursors.VSplit;
							break;
						// Ordinary areas get the arrow cursor, and a left-button drag that started
						// on a row is handled here.
						default:
							Cursor.Current = Cursors.Arrow;

							// process high level events
							if (_dragRowStartPoint != null && buttons != null && (buttons.Value & MouseButtons.Left) != 0)
							{
								var p = this._dragRowStartPoint.Value;								
								// Movement counts as a drag once either axis moves more than
								// dragDistance. For example, with dragDistance 4, a move of 3 px
								// right and 5 px down starts a drag.
								if (!(Math.Abs(p.X - location.X) <= dragDistance && Math.Abs(_dragRowStartPoint.Value.Y - location.Y) <= dragDistance))
								{
									// Order of choice: drag-and-drop if the press was on a
									// selected row, else a lasso if multiple selection allows it,
									// else the selection change held back at press time is applied
									// for the press point.
									if (_dragStartSelected && grid.impl.DragAndDrop.Enabled)
										DoDragAndDrop();
									else
										if (grid.Selection.LassoSelectionEnabled && grid.Selection.Enabled && grid.Selection.MultipleEnabled)
											BeginLassoSelection(location);
										else 
											if (_dragPreventSelectionChanging)
												UpdateFocusAndSelection(grid.HitTests.CellTest(_dragRowStartPoint.Value), true);
								}
							}
							else
								if (_dragPreventSelectionChanging && _dragRowStartPoint != null)
									UpdateFocusAndSelection(grid.HitTests.CellTest(_dragRowStartPoint.Value), true);                
							break;
					}
				}
				else
				{
					// cancel any capture mode if button released
					if (buttons != null && (buttons.Value & MouseButtons.Left) == 0 && 
						(object.Equals(_state, State.ColumnResize) || object.Equals(_state, State.ColumnButtonDown) || object.Equals(_state, State.ColumnDrag) || 
						object.Equals(_state, State.RowResize) || object.Equals(_state, State.Lasso) || object.Equals(_state, State.DragAndDrop)))
					{
						// The switch below still runs on whatever _state Cancel leaves behind.
						Cancel();
					}

					switch (_state)
					{
						case State.ColumnResize:
							ResizeColumn();
							break;
						case State.RowResize:
							// ResizeRow reads the cursor position itself instead of using
							// location.
							ResizeRow();
							break;
						case State.ColumnButtonDown:
							// Turns into a column drag once the pointer is dragDistance or more
							// from the press on either axis; the column is looked up at the press
							// point, not at the current one.
							if (Math.Abs(location.X - startPoint.X) >= dragDistance || Math.Abs(location.Y - startPoint.Y) >= dragDistance)
							{
								var column = grid.HitTests.ColumnTest(startPoint);
								if (column != null && column.Movable)
								{
									// _state is set first so that the following moves go to
									// DoDragColumn.
									_state = State.ColumnDrag;
									BeginColumnDrag();
								}
							}
							break;
						case State.ColumnDrag:
							DoDragColumn(location);
							break;
						case State.Lasso:
							// With buttons null, (null & Left) != 0 is true, so the lasso
							// continues rather than being cancelled.
							if ((buttons & MouseButtons.Left) != 0)
								DoLassoSelection(location);
							else
								Cancel();
							break;
						case State.DragAndDrop:
							if ((buttons & MouseButtons.Left) == 0)
								Cancel(); // mouse up
							break;
					}
				}
				
				// process tooltips
				if (!IsCaptured && grid.impl._tooltips != null && grid.Tooltips.TooltipEnabled)
				{
					// The tooltip is only touched when the pointer reaches a cell other than
					// Tooltips.CurrentCell, so moves within one cell do not show it again; it is
					// hidden only if the previous cell had a message.
					if (cell != null && !object.Equals(cell, grid.Tooltips.CurrentCell))
					{
						string text = cell.TooltipMessage;
						if (!String.IsNullOrEmpty(text))
							grid.Tooltips.ShowTooltip(cell, text, this.grid.Tooltips.TooltipDuration);
						else 
							if ((grid.Tooltips.CurrentCell != null && !String.IsNullOrEmpty(grid.Tooltips.CurrentCell.TooltipMessage)))
								grid.Tooltips.HideTooltip();
					}
					// Leaving every cell hides any tooltip.
					if (cell == null) 
						grid.Tooltips.HideTooltip();
				}
			}

			/// <summary>
			/// In design mode the state is left alone, but the held-back selection flag is cleared
			/// in both cases, so DoMouseMove stops applying the press-time selection afterwards.
			/// </summary>
			private void DoDragAndDrop()
			{
				if (!grid.DesignMode)
				{
					_state = State.DragAndDrop;
					grid.impl.DoDragDrop();
				}
				_dragPreventSelectionChanging = false;
			}
			
			/// <summary>
			/// Starts a lasso unless the grid is in design mode, replacing any earlier polling
			/// timer so that only one Tick handler runs.
			/// </summary>
			private void BeginLassoSelection(Point location)
			{				
				if (!grid.DesignMode)
				{
					if (_dragRowTimer != null)
					{
						_dragRowTimer.Dispose();						
						_dragRowTimer = null;
					}

					// The 10 ms timer re-runs the lasso at the current cursor position even when
					// no move events arrive.
					_dragRowTimer = new Timer();
					_dragRowTimer.Interval = 10;					
					_dragRowTimer.Tick += delegate
					{
						DoLassoSelection(grid.PointToClient(Cursor.Position));
					};
					_dragRowTimer.Start();

					// Must be set before DoLassoSelection, which does nothing unless the state is
					// Lasso.
					_state = State.Lasso;

					DoLassoSelection(location);
				}
			}

			/// <summary>
			/// The first call, with _lastLassoPoint null, only invalidates LassoBounds and records
			/// the point; later calls with a new point update the row selection.
			/// </summary>
			private void DoLassoSelection(Point pt)
			{				
				if (_state == State.Lasso && _dragRowStartPoint != null)
				{
					if (_lastLassoPoint != null && !object.Equals(_lastLassoPoint.Value, pt)) 
					{
						Rectangle rc = GetLassoBounds(pt);
						Rectangle rcLast = GetLassoBounds(_lastLassoPoint.Value);
						// The union of the old and new rectangles, grown by 1 px, covers both
						// outlines, so the old outline is erased and the new one drawn.
						Rectangle r = Rectangle.Union(rc, rcLast);
						r.Inflate(1, 1);
						grid.Invalidate(r);
						Node last = null;
						// Walks every pixel row of the union and skips consecutive pixels that hit
						// the same layout node. Each row found has its selection set to whether it
						// meets the new rectangle, so rows the lasso has left become unselected
						// again.
						for (int y = r.Top; y <= r.Bottom; y++)
						{
							Node n = grid.impl.ScrollableContext.Layout.HitTest(y);							
							if (!Object.ReferenceEquals(last, n))
							{
								Row row = n != null ? n.Row : null;
								if (row != null)
								{									
									// Example: start (50,100), last point (80,160), new point
									// (80,130); a row lying wholly between y 131 and 160 becomes
									// unselected.
									row.Selected = row.Bounds.IntersectsWith(rc);									
								}
							}
							last = n;
						}

						// auto scroll if visible area exceeds
						if (this.grid.ClientRectangle.Contains(pt))
						{
							// Inside the client area no auto-scroll is wanted, so the scroll timer
							// is dropped. Its speeds are zeroed only when a new timer is made.
							if (this._scrollTimer != null)
							{
								this._scrollTimer.Dispose();
								this._scrollTimer = null;
							}
						}
						else
						{
							// Pointer outside: a new scroll timer waits 2000 ms before its first
							// tick. A later call with a different point shortens the interval to
							// 100 ms, so scrolling speeds up once the pointer moves outside.
							if (this._scrollTimer != null)
								this._scrollTimer.Interval = 100;
							else
							{
								this._lassoXScroll = 0;
								this._lassoYScroll = 0;
								this._scrollTimer = new Timer();
								this._scrollTimer.Interval = 2000;
								this._scrollTimer.Tick += delegate
								{
									DoLassoScroll();
								};
								this._scrollTimer.Start();
							}
						}
					}
					else 
					{
						// Same point as last time: only the current lasso area is repainted.
						grid.Invalidate(LassoBounds);
					}

					// Recorded on both paths, so the next call compares against this point.
					_lastLassoPoint = pt;
				}
			}

			/// <summary>
			/// Each tick grows the scroll speed toward the side the pointer has left: vertical by 1
			/// up to 200, horizontal by 5 up to 60. Below the grid for 10 ticks, the vertical
			/// position advances 1+2+…+10 = 55.
			/// </summary>
			private void DoLassoScroll()
			{
				Point pt = grid.PointToClient(Cursor.Position);

				const int maxYScroll = 200;
				const int maxXScroll = 60;
				if (pt.Y < this.grid.ClientRectangle.Top)
					this._lassoYScroll = Math.Max(-maxYScroll, this._lassoYScroll - 1);
				if (pt.X < this.grid.ClientRectangle.Left)
					this._lassoXScroll = Math.Max(-maxXScroll, this._lassoXScroll - 5);
				if (pt.Y > this.grid.ClientRectangle.Bottom)
					this._lassoYScroll = Math.Min(maxYScroll, this._lassoYScroll + 1);
				if (pt.X > this.grid.ClientRectangle.Right)
					this._lassoXScroll = Math.Min(maxXScroll, this._lassoXScroll + 5);

				// The visible range is read before scrolling so that the rows which scroll into
				// view can be selected afterwards.
				int start = grid.impl.ScrollableContext.Layout.FirstVisibleIndex;
				int end = grid.impl.ScrollableContext.Layout.BottomVisibleIndex;
				this.grid.ScrollManager.VerticalPosition += this._lassoYScroll;
				this.grid.ScrollManager.HorizontalPosition += this._lassoXScroll;
				
				// Scrolled up: rows from the new first visible index up to the old one are
				// selected. Scrolled down: rows from the old bottom index through the new one are
				// selected.
				if (grid.impl.ScrollableContext.Layout.FirstVisibleIndex < start)
				{
					for (int i = grid.impl.ScrollableContext.Layout.FirstVisibleIndex; i < start; i++)
					{
						var row = this.grid.Rows[i];
						if (row != null)
							row.Selected = true;
					}
				}
				else
				{
					if (grid.impl.ScrollableContext.Layout.BottomVisibleIndex > end)
					{
						for (int i = end; i <= grid.impl.ScrollableContext.Layout.BottomVisibleIndex; i++)
						{
							var row = this.grid.Rows[i];
							if (row != null)
								row.Selected = true;
						}
					}
				}
			}

			/// <summary>
			/// Repaints the whole grid only if a lasso or row drag had begun, then disposes both
			/// timers.
			/// </summary>
			private void CancelLassoSelection()
			{
				if (_dragRowStartPoint != null || _lastLassoPoint != null)
					grid.Invalidate();

				// Clearing the start point also stops DoMouseMove from detecting a row drag or
				// applying the press-time selection.
				_dragRowStartPoint = null;
				_lastLassoPoint = null;

				// Only a lasso state is reset; any other capture state is left for its own
				// handling.
				if (_state == State.Lasso)
					_state = State.None;

				if (this._dragRowTimer != null)
				{
					this._dragRowTimer.Dispose();
					this._dragRowTimer = null;
				}

				if (this._scrollTimer != null)
				{
					this._scrollTimer.Dispose();
					this._scrollTimer = null;
				}
			}

			/// <summary>
			/// Returns an empty rectangle unless a lasso is active.
			/// </summary>
			private Rectangle GetLassoBounds(Point pt)
			{
				if (_state == State.Lasso && _dragRowStartPoint != null)
				{
					// The pointer is clamped to the scrollable area, minus the row selector width
					// and a 1 px inset. The start point is not clamped.
					Rectangle clientArea = grid.impl.ScrollableContext.Bounds;
					int indent = grid.RowSelector.Visible ? grid.RowSelector.Width : 0;
					clientArea.X += indent;
					clientArea.Width -= indent;
					clientArea.Inflate(-1, -1);

					pt.X = Math.Max(pt.X, clientArea.Left);
					pt.X = Math.Min(pt.X, clientArea.Right);
					pt.Y = Math.Max(pt.Y, clientArea.Top);
					pt.Y = Math.Min(pt.Y, clientArea.Bottom);

					// Example: bounds (0,0,300,200), selector width 20, start (40,50), pointer
					// (10,300). The area becomes X 21..299, Y 1..199, the pointer becomes
					// (21,199), and the result is (21,50,19,149).
					return new Rectangle(
						Math.Min(pt.X, _dragRowStartPoint.Value.X), Math.Min(pt.Y, _dragRowStartPoint.Value.Y),
						Math.Abs(pt.X - _dragRowStartPoint.Value.X), Math.Abs(pt.Y - _dragRowStartPoint.Value.Y));
				}
				else
					return Rectangle.Empty;
			}
		
			/// <summary>
			/// Only left double-clicks are handled.
			/// </summary>
			public void DoMouseDoubleClick(MouseEventArgs e)
			{
				UpdateHotColumn(e.Location);
				switch (e.Button)
				{
					case MouseButtons.Left:
						// Also accepted while a column or row resize capture is active, so
						// separator double-clicks still reach the auto-size branches below.
						if (!IsCaptured || object.Equals(_state, State.ColumnResize) || object.Equals(_state, State.RowResize))
						{						
							switch (grid.HitTest(e.Location))
							{
								// Double-clicks on the selector or the hierarchy indent do not
								// toggle expansion.
								case HitTestInfo.RowSelector:
								case HitTestInfo.RowHierarchicalIndent:
									break;
								// Any other row area toggles Expanded.
								case HitTestInfo.Cell:
								case HitTestInfo.RowEmptyRight:
								case HitTestInfo.GroupRow:
									Row row = grid.HitTests.RowTest(e.Location);
									if (row != null)
										row.Expanded = !row.Expanded;
									break;
								case HitTestInfo.CellVerticalSeparator:
									Cell cell = grid.HitTests.CellTest(e.Location);
									// Same test that shows the VSplit cursor in DoMouseMove for
									// cell separators under a hidden header.
									if (cell != null && CanResizeCell(cell) && cell.Column.Resizable && cell.Column.Header.CanResizeColumns && !cell.Column.Header.Visible)
										cell._column.Adjust(true, true);
									break;
								case HitTestInfo.ColumnSeparator:
									Column column = grid.HitTests.ColumnSeparatorTest(e.Location);
									// Auto-sizing from the header separator is refused while a
									// cell is being edited.
									if (column != null && column.Resizable && grid.impl.editingCell == null)
										column.Adjust(true, true);
									break;
								case HitTestInfo.CellHorizontalSeparator:
									Cell rowResizeCell = grid.HitTests.CellTest(e.Location);
									if (grid.RowSelector.Resizable && CanResizeCell(rowResizeCell) && rowResizeCell._row != null)
										rowResizeCell._row.Adjust();
									break;
								case HitTestInfo.RowSeparator:
									if (grid.RowSelector.Resizable && grid.impl.editingCell == null)
									{
										Row resizeRow = grid.HitTests.RowSeparatorTest(e.Location);
										if (resizeRow != null)
											resizeRow.Adjust();
									}
									break;
							}
						}
						break;
				}
			}
		
			/// <summary>
			/// Clears any earlier drag first. The column and its visible bounds come from
			/// startPoint, and a drag only starts for a column with a header and a non-empty
			/// visible area; otherwise draggingHeaderRectangle is emptied.
			/// </summary>
			private void BeginColumnDrag()
			{
				CancelColumnDragging();

				draggingColumn = grid.HitTests.ColumnTest(startPoint);				
				Rectangle rcScreen = grid.HitTests.ColumnVisibleBoundsTest(startPoint);
				if (draggingColumn != null && draggingColumn.Header != null && rcScreen.Width > 0 && rcScreen.Height > 0)
				{                    
					draggingHeaderRectangle = grid.HitTests.HeaderVisibleBoundsTest(startPoint);

					int indent = PaintHelper.HierarchicalIndent(grid, draggingColumn.Header.Level);
					// The arrow and delete holders are made once and reused for every later drag.
					if (arrowUp == null)
					{
						arrowUp = new TransparentImageHolder(); 
						arrowUp.BackgroundImage = Resources.arrow_up;
					}
					if (arrowDown == null)
					{
						arrowDown = new TransparentImageHolder(); 
						arrowDown.BackgroundImage = Resources.arrow_down;
					}
					if (arrowLeft == null)
					{
						arrowLeft = new TransparentImageHolder(); 
						arrowLeft.BackgroundImage = Resources.arrow_left;
					}
					if (arrowRight == null)
					{
						arrowRight = new TransparentImageHolder(); 
						arrowRight.BackgroundImage = Resources.arrow_right;
					}
					if (iconDelete == null)
					{
						iconDelete = new TransparentImageHolder(); 
						iconDelete.BackgroundImage = Resources.icon_delete;
					}

					// y is the top of the column panel, the band at the bottom of the header.
					// Example: header bottom 60, panel height 24, arrow height 16 gives y 36 and
					// an arrow top of 40.
					int y = draggingHeaderRectangle.Bottom - draggingColumn.Header.ColumnPanelHeight;
					arrowLeft.Location = 
						grid.PointToScreen(
							new Point(indent, y + 
							(draggingColumn.Header.ColumnPanelHeight - arrowLeft.Height) / 2));
					arrowRight.Location = 
						grid.PointToScreen(
						new Point(
						grid.ClientRectangle.Right - arrowRight.Width, 
						y + (draggingColumn.Header.ColumnPanelHeight - arrowRight.Height) / 2));

					
					// The bitmap is the size of the visible part of the column.
					draggingBitmap = new System.Drawing.Bitmap(rcScreen.Size.Width, rcScreen.Size.Height);
					using (Graphics g = Graphics.FromImage(draggingBitmap))
					{
						Rectangle rc = new Rectangle(0, 0, rcScreen.Size.Width, rcScreen.Size.Height);
						Rectangle rcVector = rc;
						// For a visible column, the caption rectangle is shifted by the
						// scrolled-off amount and given the full virtual width, so a partly hidden
						// column draws its caption as if whole, cut to the bitmap.
						if (draggingColumn.Visible)
						{
							var visibleVector = this.draggingColumn.Header.impl.GetVisibleXVector(this.draggingColumn);
							var virtualVector = this.draggingColumn.Header.impl.GetVirtualXVector(this.draggingColumn);
							rcVector.X += virtualVector.X - visibleVector.X;
							rcVector.Width = virtualVector.Width;
						}
						
                        PaintColumnCaptionEventArgs pe = new PaintColumnCaptionEventArgs(grid, 
							draggingColumn.Header, draggingColumn, 
							new ProxyAppearance(draggingColumn.Appearance.GetFinalCaptionAppearance(), null),
                            new ProxyTextSettings(draggingColumn.Appearance.CaptionTextSettings, null), 
							draggingColumn.Appearance.CaptionTextAlignment, 
							new ImageSettings(draggingColumn.Appearance.CaptionImageSettings),
							draggingColumn.Name, draggingColumn.CaptionImage, draggingColumn.Appearance.CaptionFont, 
							rcVector, rc, rc, g, PaintPart.All, grid.impl.Render);
						grid.OnPaintColumnCaption(pe);
					}

					// The floating image starts over the column; its client position is kept so
					// DoDragColumn can offset it by the pointer delta.
					draggingImage = new TransparentImageHolder(); 
					draggingImage.Location = grid.PointToScreen(rcScreen.Location);					
					draggingImageLocation = rcScreen.Location;
					draggingImage.BackgroundImage = draggingBitmap;
					draggingImage.ShowNonActive();
					
					
					// The timer starts at its default interval. Each tick then uses timerInterval,
					// scrolls toward a hidden column when the pointer is past the right edge or
					// left of the indent below the group panel, and refreshes the arrows.
					dragColumnTimer = new Timer();
					dragColumnTimer.Start();
					dragColumnTimer.Tick += delegate
					{
						var mouseLocation = grid.PointToClient(Cursor.Position);
						UpdateHotColumn(mouseLocation);

						dragColumnTimer.Interval = timerInterval;
						var pointMouse = grid.PointToClient(Cursor.Position);
						bool mouseInHeader = 
							draggingColumn != null && draggingColumn.Header != null && 
							draggingHeaderRectangle.Width > 0 && draggingHeaderRectangle.Height > 0 &&
							pointMouse.Y >= draggingHeaderRectangle.Y + (draggingColumn.Header.GroupingEnabled ? 
							draggingColumn.Header.GroupPanelHeight : 0);
						
						if (mouseInHeader && draggingColumn != null)
						{
							if (mouseLocation.X > grid.ClientRectangle.Width)
							{
								var scrollColumn = RightDraggingColumnToEnsureVisible();
								if (scrollColumn != null)
									scrollColumn.EnsureVisible();
							}
							else
								if (mouseLocation.X < indent)
								{
									var scrollColumn = LeftDraggingColumnToEnsureVisible();
									if (scrollColumn != null)
										scrollColumn.EnsureVisible();
								}
						}
						UpdateHeaderDragArrows();
					};
				}
				else
					draggingHeaderRectangle = Rectangle.Empty;
			}

			/// <summary>
			/// Moves the image by the pointer's offset from startPoint and centres the delete icon
			/// on it, showing the icon only while MakeColumnInvisible holds.
			/// </summary>
			private void DoDragColumn(Point newLocation)
			{
				if (draggingImage != null && draggingColumn != null)
				{
					draggingImage.Location = grid.PointToScreen(
						new Point(draggingImageLocation.X + (newLocation.X - startPoint.X),
						draggingImageLocation.Y + (newLocation.Y - startPoint.Y)));

					iconDelete.Location = new Point(
						draggingImage.Left + (draggingImage.Width - iconDelete.Width) / 2, 
						draggingImage.Top + (draggingImage.Height - iconDelete.Height) / 2);
					if (MakeColumnInvisible())
						iconDelete.ShowNonActive();
					else
						iconDelete.Visible = false;

					// Toggling Enabled restarts the countdown. Together with initialTimerInterval,
					// this means auto-scroll ticks come only after the pointer pauses, and then at
					// timerInterval.
					dragColumnTimer.Enabled = false;
					dragColumnTimer.Enabled = true;
					dragColumnTimer.Interval = initialTimerInterval;

					UpdateHeaderDragArrows();
				}
			}

			/// <summary>
			/// Applies a finished column drag.
			/// </summary>
			private void EndDragColumn(Point newLocation)
			{
				if (draggingColumn != null && draggingColumn.Header != null)
				{
					// Hiding happens first; a drop in the column panel further down shows the
					// column again.
					if (MakeColumnInvisible())
					{
						draggingColumn.Visible = false;
						draggingColumn.Grouped = false;
					}
					// The column panel is the bottom ColumnPanelHeight band of the header
					// rectangle, and the group panel is the part above it.
					bool mouseInHeader =
						draggingHeaderRectangle.Contains(newLocation) && !(newLocation.Y < draggingHeaderRectangle.Bottom - draggingColumn.Header.ColumnPanelHeight);
					bool mouseInGroupPanel =
						!mouseInHeader && draggingHeaderRectangle.Contains(newLocation) && newLocation.Y < draggingHeaderRectangle.Bottom - draggingColumn.Header.ColumnPanelHeight;					
					if (mouseInHeader)
					{
						if (draggingColumn.Header.VisibleColumns.Count == 0 || CanShowInsertionArrows()) // locus column
						{							
							var rcScreen = grid.HitTests.ColumnVisibleBoundsTest(newLocation);
							Column column = grid.HitTests.ColumnTest(newLocation);
							if (column != null && rcScreen.Width > 0 && rcScreen.Height > 0)
							{
								int newIndex;
								// A drop on the right half of the target goes after it, and on the
								// left half before it, corrected for the dragged column's own
								// slot. Example: dragging index 1 to the right half of index 3
								// gives 3; to the right half of index 0 gives 1, so nothing
								// changes; to the left half of index 3 gives 2.
								if (newLocation.X >= rcScreen.X + rcScreen.Width / 2)
									newIndex = column.VisibleIndex + (column.VisibleIndex < draggingColumn.VisibleIndex ? 1 : 0);
								else
									newIndex = column.VisibleIndex - (column.VisibleIndex > draggingColumn.VisibleIndex ? 1 : 0);							
								// A hidden dragged column adds one.
								newIndex += draggingColumn.Visible ? 0 : 1;							
								draggingColumn.Visible = true;								
								if (newIndex != draggingColumn.VisibleIndex)
									draggingColumn.VisibleIndex = newIndex;
							}
							// Even with no column under the pointer, such as an empty header, the
							// column is shown and ungrouped.
							draggingColumn.Visible = true;
							draggingColumn.Grouped = false;							
							return;						
						}
					}
					if (mouseInGroupPanel)
					{
						bool grouping;
						// HitGroupIndexTest gives the hit group slot and the grouping flag;
						// UpdateHeaderDragArrows puts the marker right of the hit column when the
						// flag is true and left when it is false.
						int groupIndex = HitGroupIndexTest(newLocation, out grouping);
						if (groupIndex >= 0) // locus grouping column
						{
							// For an already grouped column, the slot is moved by one to allow for
							// its own old position.
							if (draggingColumn.Grouped)
							{
								if (!grouping && draggingColumn.GroupIndex < groupIndex)
									groupIndex--;
								else if (grouping && draggingColumn.GroupIndex > groupIndex)
									groupIndex++;
							}
							// An ungrouped column with the flag set adds one; the result is never
							// below 0.
							groupIndex += draggingColumn.Grouped || !grouping ? 0 : 1;
							groupIndex = Math.Max(0, groupIndex);
						}
						// With no slot hit, a groupable column is still grouped but keeps its
						// GroupIndex.
						if (draggingColumn.Groupable)
						{
							draggingColumn.Grouped = true;
							if (groupIndex >= 0)
								draggingColumn.GroupIndex = groupIndex;
							draggingColumn.Visible = false;
						}
					}
				}
			}

			/// <summary>
			/// Shows or hides the scroll arrows and the insertion arrows for the current cursor
			/// position.
			/// </summary>
			private void UpdateHeaderDragArrows()
			{
				var mouseLocation = grid.PointToClient(Cursor.Position);

				int indent = PaintHelper.HierarchicalIndent(grid, draggingColumn.Header.Level);

				bool mouseInHeader = 
					draggingColumn != null && draggingColumn.Header != null && 
					draggingHeaderRectangle.Width > 0 && draggingHeaderRectangle.Height > 0 &&
					mouseLocation.Y >= draggingHeaderRectangle.Y + (draggingColumn.Header.GroupingEnabled ? 
					draggingColumn.Header.GroupPanelHeight : 0);
				
				
				// Scroll arrows show only when a column exists to scroll toward on that side.
				if (mouseInHeader && mouseLocation.X < indent && this.LeftDraggingColumnToEnsureVisible() != null) // show scroll left arrow
					arrowLeft.ShowNonActive();
				else
					arrowLeft.Visible = false;

				if (mouseInHeader && mouseLocation.X > grid.ClientRectangle.Width && this.RightDraggingColumnToEnsureVisible() != null) // show scroll right arrow
					arrowRight.ShowNonActive();
				else
					arrowRight.Visible = false;

				// Insertion arrows are shown whenever a column is under the pointer, in either
				// panel.
				if (this.CanShowInsertionArrows())
				{
					var rcScreen = grid.HitTests.ColumnVisibleBoundsTest(mouseLocation);
					Column column = grid.HitTests.ColumnTest(mouseLocation);
					if (column != null && rcScreen.Width > 0 && rcScreen.Height > 0)
					{
						if (mouseInHeader)
						{
							// On the right half, the arrows mark the column's right edge: the down
							// arrow sits above the top edge and the up arrow below the bottom
							// edge.
							if (mouseLocation.X >= rcScreen.X + rcScreen.Width / 2)
							{
								arrowDown.Location = grid.PointToScreen(new Point(rcScreen.Right  - arrowDown.Width / 2, rcScreen.Top - arrowDown.Height));
								arrowUp.Location = grid.PointToScreen(new Point(rcScreen.Right - arrowUp.Width / 2, rcScreen.Bottom));
							}
							else
							{
								arrowDown.Location = grid.PointToScreen(new Point(rcScreen.Left - arrowDown.Width / 2, rcScreen.Top - arrowDown.Height));
								arrowUp.Location = grid.PointToScreen(new Point(rcScreen.Left - arrowUp.Width / 2, rcScreen.Bottom));
							}
						}
						else
						{
							bool grouping;
							int hitIndex = HitGroupIndexTest(mouseLocation, out grouping);
							
							// In the group panel, the arrows move only for a valid slot other than
							// the dragged column's own; otherwise they stay where they were.
							if (hitIndex >= 0 && hitIndex < draggingColumn.Header.GroupedColumns.Count && 
								hitIndex != draggingColumn.GroupIndex)
							{
								Column groupColumn = draggingColumn.Header.GroupedColumns[hitIndex];
								if (groupColumn != null && draggingHeaderRectangle.Width > 0 && 
									draggingHeaderRectangle.Height > 0)
								{
									// The marker sits 4 px outside the hit group column and is
									// centred horizontally on that point.
									const int groupingArrowOffset = 4;
									int x = (grouping ? 
										rcScreen.Right + groupingArrowOffset : 
										rcScreen.Left - groupingArrowOffset - 1) - arrowDown.Width / 2;
									arrowDown.Location = grid.PointToScreen(new Point(x, draggingHeaderRectangle.Top - arrowDown.Height));
									arrowUp.Location = grid.PointToScreen(new Point(x, draggingHeaderRectangle.Bottom - draggingColumn.Header.ColumnPanelHeight));
								}
							}
						}
						arrowDown.ShowNonActive();
						arrowUp.ShowNonActive();
						return;
					}
				}
				else
				{
					arrowUp.Visible = false;
					arrowDown.Visible = false;
				}
			}

			/// <summary>
			/// Uses the cursor position rather than an event point, and does nothing before a start
			/// point is set.
			/// </summary>
			private void ResizeRow()
			{
				if (resizingRow != null && startPoint != Point.Empty)
				{
					Point pt = System.Windows.Forms.Cursor.Position;                
					pt = grid.PointToClient(pt);
					// Equal y leaves the height untouched.
					if (pt.Y > startPoint.Y)
						resizingRow.Height = resizingRowInitialHeight + (pt.Y - startPoint.Y);
					else
						if (pt.Y < startPoint.Y)
						{
							// Shrinking stops at 0: initial 20, start y 100, cursor at 85 gives 5;
							// cursor at 70 gives 0.
							resizingRow.Height = Math.Max(0, resizingRowInitialHeight - (startPoint.Y - pt.Y));
						}
				}
			}
		}
	}
}
