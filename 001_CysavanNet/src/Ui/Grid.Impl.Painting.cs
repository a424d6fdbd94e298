/*
 * Holds the painting, event-raising and state members of the grid's implementation object, which
 * work out bounds, clip rectangles and PaintPart flags and then hand a filled event-args object to
 * the matching grid.OnPaint* method. Header painting runs from PaintHeaderWithRowSelector through
 * the group panel, column panel and caption methods, and row painting runs through PaintRow,
 * PaintGroupRow, PaintCells and PaintHierarchicalLines. Where a theme is set and the user has not
 * set an appearance, the theme renderer's appearance is used instead. Hot-node and filter changes
 * may be marshalled through the dispatcher, and Dispose detaches every event, timer and
 * parent-form subscription set up by the object.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Text;
using Cysavan.Net.Internal;
using Cysavan.Net.Resources;
using Cysavan.Net.Styles;
using Cysavan.Net.Theming;
using LS=Cysavan.Net.Resources.LocalString;
using Cysavan.Net.Threading;

namespace Cysavan.Net.Ui
{
	/// <summary>
	/// A powerful hierarchical event-driven .Net control with ultimate performance. It allows to represent, manipulate and edit a data structure - tables, hierarchies and object graphs - in a convenient and efficient way.
	/// </summary>
	public partial class Grid : Control, ISupportInitialize
	{    
	    internal sealed partial class Impl : IDisposable
	    {
		/// <summary>
		/// Gets the object which manages mouse events.
		/// </summary>
		internal GridMouseManager MouseManager
		{
			get
			{
				return this.gridMouseManager;
			}
		}
		/// <summary>
		/// Gets the context of the fixed area.
		/// </summary>
		public PrivateContext FixedContext
		{
			get
			{
				return this.fixedContext;
			}
		}
		/// <summary>
		/// Gets the layout of the grid area.
		/// </summary>
		public GridLayout GridLayout
		{
			get
			{
				return this.gridLayout;
			}
		}
		/// <summary>
		/// Gets the context of the scrollable area.
		/// </summary>
		public PrivateContext ScrollableContext
		{
			get
			{
				return this.scrollableContext;
			}
		}
		/// <summary>
		/// Releases the resources used by the grid.
		/// </summary>
		public void Dispose()
		{
			// Content is torn down first, while the mouse manager, timers and theme subscription
			// are still live for anything that rebuilding touches.
			this.RebuildContent(null,null);
			
			this.DisposePositionIndicator();

            if (this._currentAddHandler != null)
                _currentAddHandler.Dispose();

			this.MouseManager.Cancel();

            // DefaultThemeChanged is raised through the Theme type itself, so it is a static
            // event. Its handler list would keep this object reachable, which is why the handler
            // is removed only when the default theme was adopted.
            if ( this._theme is Theme.DefaultTheme )
                Theme.DefaultThemeChanged -= new EventHandler( this.OnDefaultThemeChanged );

			// Passing null removes the VisibleChanged handler from the current parent form and
			// clears the reference.
			this.SetParentForm( null );

			// Gives back the usage taken by this grid from the process-wide license manager.
			Cysavan.Net.Internal.Licensing.LicenseManager.Current.ReleaseUsage();

            // Each timer's Tick handler is removed before the timer is disposed, so no pending
            // tick reaches a half-disposed object.
            this.invalidateTimer.Tick -= new EventHandler(this.OnInvalidateTimerTick);
            this.invalidateTimer.Dispose();

            this.invalidateCleanTimer.Tick -= new EventHandler(this.OnInvalidateCleanTimerTick);
            this.invalidateCleanTimer.Dispose();

            this.cellPartialTextTimer.Dispose();
		}
        /// <summary>
        /// Gets the renderer context.
        /// </summary>
		[Browsable( false )]
		public IRender Render
		{
			get
			{
				return this.render;
			}
			set
			{
				this.render = value;
			}
		}

        public Rectangle HeaderBounds
        {
            // The band sits to the right of the row selector when the selector is shown. With a
            // 20-pixel selector, a client width of 500 and a first-header height of 24, the result
            // is (20, 0, 480, 24). With no headers the result is Rectangle.Empty.
            get
            {
                // get client area
                if (this.HeaderCollection.Count > 0)
                {
                    int height = this.HeaderCollection[0].Height;

                    int indent = grid.RowSelector.Visible ? grid.RowSelector.Width : 0;

                    return new Rectangle(indent, 0, (grid.ClientRectangle.Width - indent), height);
                }

                return Rectangle.Empty;
            }
        }
        /// <summary>
        /// Gets header collection.
        /// </summary>
        public HeaderCollection HeaderCollection
        {
            get
            {
                return this.headerCollection;
            }
        }
        /// <summary>
        /// Gets scroll manager.
        /// </summary>
        public ScrollManager ScrollManager
        {
            get
            {
                return this.scrollManager;
            }
        }

		/// <summary>
		/// Gets or sets the context filter.
		/// </summary>
		public IFilter Filter
		{
            set
            {
                Cysavan.Net.Threading.DelegateTask.CallBack callback = null;
                // When the caller is not on the dispatcher's thread, the assignment runs
                // synchronously through SyncDispatch. Both the stored field and the scrollable
                // context get the same filter, and the getter returns the field.
                if ( DispatcherProvider.Dispatcher.SynchronizationRequired )
                       DispatcherProvider.Dispatcher.SyncDispatch(
                          new Cysavan.Net.Threading.DelegateTask( callback ?? (callback = delegate
                    {
                        filter = value;
                    scrollableContext.Filter = value;
                    } ) ) );
                else
                {
                    filter = value;
                    scrollableContext.Filter = value;
                }
            }
            get
            {
                return this.filter;
            }
		}
		
		/// <summary>
		/// Gets row collection.
		/// </summary>
		public PropertyRows Rows
		{
			get
			{
				return this.rows;
			}
		}
		/// <summary>
		/// Gets cells collection.
		/// </summary>
		public PropertyCells Cells
		{
			get
			{
				return this.cells;
			}
		}
		/// <summary>
		/// Gets the appearance of the cells.
		/// </summary>
		public PropertyAppearance CellAppearance
		{
			get
			{
				return this.cellAppearance;
			}
		}
		/// <summary>
		/// Gets the collection of appearance objects for individual cell.
		/// </summary>
		public PropertyAppearance CellAppearanceInRows
		{
			get
			{
				return this.cellAppearanceInRows;
			}
		}
		internal NavigationMode Navigation
		{
			get
			{
				return this.navigationMode;
			}
			set
			{
				this.navigationMode = value;
			}
		}
		/// <summary>
		/// Gets or sets the mouse wheel scrolling behavior.
		/// </summary>
		public MouseWheelBehaviour MouseWheelBehaviour
		{
			get
			{
				return this.mouseWheelBehaviour;
			}
			set
			{
				this.mouseWheelBehaviour = value;
			}
		}

        /// <summary>
        /// Gets or sets the type of focused regions.
        /// </summary>
		internal FocusMode FocusMode
		{
			get
			{
				return this.focusMode;
			}
			set
			{
				this.focusMode = value;
			}
		}

		/// <summary>
		/// Paint focused row as well.
		/// </summary>
		public bool PaintFocus
		{
			get
			{
				return this.paintFocus;
			}
			set
			{
				this.paintFocus = value;
			}
		}


		/// <summary>
		/// Gets or sets the color of focused region.
		/// </summary>
		internal Color FocusColor
		{
			get
			{
				return this.focusColor;
			}
			set
			{
				this.focusColor = value;
				// The repaint is requested only once the control has a window and before disposal.
				// Before that the new color is simply stored and used at the first paint.
				if (this.grid.Created && !this.grid.IsDisposed)
					this.grid.Invalidate(false);
			}
		}
		/// <summary>
		/// Gets or sets the color of selected region.
		/// </summary>
		public Color SelectionColor
		{
			get
			{
				return this.selectionColor;
			}
			set
			{
				this.selectionColor = value;
				if (this.grid.Created && !this.grid.IsDisposed)
					this.grid.Invalidate(false);
			}
		}

		/// <summary>
		/// Gets storage of row tags.
		/// </summary>
		public PropertyContainer<object> RowTags
		{
			get
			{
				return this.rowTags;
			}
		}
		/// <summary>
		/// Gets the Node closest to mouse.
		/// </summary>
		public Node HotInspectedNode
		{
			get
			{
				return this.hotInspectedNode;
			}
		}

		
		
		/// <summary>
		/// Gets or sets the background color of the control.
		/// </summary>
		public Nullable<Color> BackColor
		{
			get
			{
				return this.backColor;
			}
			set
			{
				this.backColor = value;
			}
		}

        
		/// <summary>
		/// Nothing is built unless a handler is attached to the grid's scroll event.
		/// </summary>
		public void FireScrollEvent(ScrollOrientation orientation, int sbCode, int oldPos, int newPos)
		{
			if (this.grid.scrollHandlers != null)
			{
				ScrollEventType scrollEventType = ScrollEventType.EndScroll;
				// Only the low 16 bits of sbCode are read, and they carry the request code in the
				// same way as the wParam of a Windows scroll message. For example, 0x00500005
				// gives 5, which maps to ThumbTrack. Any code outside 0 to 8 keeps the initial
				// EndScroll.
				switch (sbCode & 0xFFFF)
				{
					case 4:
						scrollEventType = ScrollEventType.ThumbPosition;
						break;
					case 5:
						scrollEventType = ScrollEventType.ThumbTrack;
						break;
					case 0:
						scrollEventType = ScrollEventType.SmallDecrement;
						break;
					case 1:
						scrollEventType = ScrollEventType.SmallIncrement;
						break;
					case 2:
						scrollEventType = ScrollEventType.LargeDecrement;
						break;
					case 3:
						scrollEventType = ScrollEventType.LargeIncrement;
						break;
					case 6:
						scrollEventType = ScrollEventType.First;
						break;
					case 7:
						scrollEventType = ScrollEventType.Last;
						break;
					case 8:
						scrollEventType = ScrollEventType.EndScroll;
						break;
				}

				this.grid.scrollHandlers(this.grid, new ScrollEventArgs(scrollEventType, oldPos, newPos, orientation));
			}
		}
		
		internal void NotifyColumnAppearanceChanged()
		{}
		
		
		internal void NotifyGroupPanelAppearanceChanged()
		{}

        internal void FireFocusedRowChanged(Row prevRow, Row newRow)
        {
            // Raises the grid's internal focused-row event, passing the previous and new rows,
            // only when a handler is attached.
            if (this.grid.impl.internalFocusedRowChanged != null)
                this.grid.impl.internalFocusedRowChanged(this.grid, new FocusedRowEventArgs(this.grid, prevRow, newRow));
        }

		internal void FireColumnFilterChanged(Header header)
		{
			// Both branches refresh the grid's filter, so a null header and a specific header have
			// the same effect.
			if (header == null)
			{
                          this.grid.FilterRefresh();
			}
			else
			{
                          this.grid.FilterRefresh();

			}
		}

		
		
		
		internal void SafeSetHotInspectedNode(Node node)
		{
			// The block runs when there is no hot node yet, or when the new node differs from the
			// current one. Passing the current non-null hot node again repaints nothing.
			if (null == this.hotInspectedNode || (node != this.hotInspectedNode))
			{
				// The old row is repainted only while its node is visible, so its hot look is
				// removed from the screen.
				if (this.hotInspectedNode != null && this.hotInspectedNode.Visible)
					this.hotInspectedNode.Row.Invalidate();

				this.hotInspectedNode = null;

				// A null node leaves no hot node. Otherwise the new node is stored and its row is
				// invalidated to draw the hot look.
				if (null != node)
				{
					this.hotInspectedNode = node;
					node.Row.Invalidate();
				}
			}
		}
		
		internal void SetHotInspectedRow(Row row)
		{
            Cysavan.Net.Threading.DelegateTask.CallBack callback = null;
            {
                // A row that belongs to no grid is treated like a null row and clears the hot
                // node.
                Grid rowGrid = null == row ? null : row.Grid;

                // Same dispatch pattern as the Filter setter: off the dispatcher thread, the
                // update runs synchronously through SyncDispatch, and otherwise it runs inline.
                if ( DispatcherProvider.Dispatcher.SynchronizationRequired )
                       DispatcherProvider.Dispatcher.SyncDispatch(
                          new Cysavan.Net.Threading.DelegateTask( callback ?? (callback = delegate
                    {
				             this.SafeSetHotInspectedNode(null == row || null == rowGrid ? null : row.node);
                    } ) ) );
                else
                {
				             this.SafeSetHotInspectedNode(null == row || null == rowGrid ? null : row.node);
                }
            }
		}		

	    internal void SetParentForm( Form form )
	    {
	        // Setting the same form again is a no-op, so the VisibleChanged handler is never
	        // attached twice. The old form is always unhooked before the new one is hooked.
	        if ( this.parentForm != form )
	        {
                if ( this.parentForm != null )
                    this.parentForm.VisibleChanged -= new EventHandler( this.OnParentFormVisibleChanged );
                this.parentForm = form;
                if ( this.parentForm != null )
                    this.parentForm.VisibleChanged += new EventHandler( this.OnParentFormVisibleChanged );
            }	        
	    }
	    
	    private void OnParentFormVisibleChanged( object sender, EventArgs e )
	    {
	        // Any visibility change of the parent form, showing or hiding, closes an open modal
	        // editor.
	        this.StopEdit();
	    }
	    
	        internal void PaintGroupPanel(PaintHeaderEventArgs e)
	        {
	            // The group panel is the top GroupPanelHeight pixels of the header bounds, and it
	            // is painted only when grouping is on and that height is positive.
	            if (e.Header.GroupingEnabled && e.Header.GroupPanelHeight > 0)
	            {
	                Rectangle clipRectangle = e.Bounds;
	                clipRectangle.Height = e.Header.GroupPanelHeight;
	
	                Rectangle clip;
	                // Example: bounds (0,0,500,60) with GroupPanelHeight 25 give the band
	                // (0,0,500,25). A ClipBounds of (0,10,200,100) then leaves clip (0,10,200,15),
	                // which is non-empty, so painting goes ahead.
	                if ((clip = Rectangle.Intersect(clipRectangle, e.ClipBounds)).Width > 0 &&
	                    clip.Height > 0)
	                {
	                    PaintPart partToPaint = PaintPart.All;
	
	                    // With grouped columns present, their captions are drawn and the panel
	                    // text is dropped. With none, only the panel text taken from Preferences
	                    // is drawn.
	                    if (e.Header.GroupedColumns.Count > 0)
	                        partToPaint &= ~PaintPart.Text;
	                    else
	                        partToPaint &= ~PaintPart.ColumnCaptions;
	
	                    Appearance appearance = e.Header.impl.GetFinalGroupPanelAppearance();
	                    PaintGroupPanelEventArgs args = new PaintGroupPanelEventArgs(
	                        grid,
	                        e.Header,
	                        e.ParentRow,
	                        new ProxyAppearance( appearance, null ),
	                        new TextSettings(Preferences.Grid.GroupPanelTextSettings),
	                        e.Header.Appearance.GroupPanelTextAlignment,
	                        Preferences.Grid.GroupPanelText,
	                        e.Header.Appearance.GroupPanelFont,
	                        Preferences.Grid.ColumnOnGroupPanelDefaultHeight,
	                        clipRectangle,
	                        clip,
	                        e.Graphics,
	                        partToPaint,
	                        grid.impl.Render);
	
	                    this.grid.OnPaintGroupPanel(args);
	                }
	            }
	        }
	
	        internal void PaintColumnPanel(PaintHeaderEventArgs e)
	        {
	            Rectangle clipRectangle = e.Bounds;
	            Rectangle clip = e.ClipBounds;
	            // The column panel is the part of the header below the group panel. Bounds
	            // (0,0,500,60) with a 25-pixel group panel become (0,25,500,35), and the clip is
	            // cut to that area.
	            if (e.Header.GroupingEnabled && e.Header.GroupPanelHeight > 0)
	            {
	                Rectangle group = e.Bounds;
	                group.Height = e.Header.GroupPanelHeight;
	                clipRectangle.Height -= group.Height;
	                clipRectangle.Y = group.Bottom;
	                clip = Rectangle.Intersect(clip, clipRectangle);
	            }
	
	            if (clip.Width > 0 &&
	                clip.Height > 0)
	            {
	                // The first ButtonWidth pixels are kept for the hierarchy indent, and the
	                // captions start after them.
	                int indent = grid.Hierarchy.ButtonWidth;
	                Rectangle columns = clipRectangle;
	                columns.X += indent;
	                columns.Width -= indent;
	
	                Rectangle indentArea = clipRectangle;
	                indentArea.Width = indent;
	                // correct indent if RowSelector is on
	                if (grid.RowSelector.Visible && indentArea.X < grid.RowSelector.Width)
	                {
	                    int rowSelectorOverlap = grid.RowSelector.Width - indentArea.X;
	                    indentArea.Width -= rowSelectorOverlap;
	                    indentArea.X += rowSelectorOverlap;
	                }
	
	
	                // Looks up the last visible column. A null result leaves emptySpace equal to
	                // the whole columns area.
	                Column lastVisibleColumn = e.Header.VisibleColumns[e.Header.VisibleColumns.Count - 1];
	                Header.Impl.XVector lastVisibleColumnVector = lastVisibleColumn != null ? e.Header.impl.GetVisibleXVector(lastVisibleColumn) : null;
	
	                Rectangle emptySpace = columns;
	                if (lastVisibleColumnVector != null)
	                {
	                    // The end of the last column, capped at columns.Right, is added to
	                    // columns.X. With columns X 16, Right 500 and a last vector of X 300,
	                    // width 100, emptySpace gets X 416 and width 84. The width is clamped at
	                    // zero.
	                    emptySpace.X += Math.Min(columns.Right, (lastVisibleColumnVector.X + lastVisibleColumnVector.Width));
	                    emptySpace.Width = Math.Max(0, columns.Right - emptySpace.X);
	                }
	
	                // PaintColumnPanel background - DO NOT SIMPLIFY
	                Appearance columnPanelAppearance = e.Header.Appearance.ColumnPanel;
	                // When a theme is active and the grid's ColumnPanel appearance was never set,
	                // the theme's ColumnNormal appearance is used for the panel background.
	                if (_theme != null && false == grid.Appearance.ShouldSerializeColumnPanel() )
	                    columnPanelAppearance = _theme.Renderer.GridRenderer.Appearance.ColumnNormal;
	                PaintColumnPanelEventArgs args = new PaintColumnPanelEventArgs(
	                    grid,
	                    e.Header,
	                    e.ParentRow,
	                    new ProxyAppearance( columnPanelAppearance, null ),
	                    indentArea,
	                    columns,
	                    emptySpace,
	                    clip,
	                    e.Graphics,
	                    grid.impl.Render,
	                    PaintPart.All);
	
	                this.grid.OnPaintColumnPanel(args);
	            }
	        }
	
	        internal Rectangle PaintHeaderWithRowSelector(Header header, Row parentRow, Rectangle bounds, Rectangle clipBounds, Graphics graphics)
	        {
	            // Stretches the bounds left to x = 0 so the test also covers the row-selector
	            // strip. If that area misses the clip, the clip comes back unchanged and nothing
	            // is painted.
	            Rectangle withRowSelector = bounds;
	            withRowSelector.Width += withRowSelector.X;
	            withRowSelector.X = 0;
	            if (!withRowSelector.IntersectsWith(clipBounds))
	                return clipBounds;
	
	            Rectangle newbounds = bounds;
	            // The header itself gets the bounds minus the top and bottom spacing. The spacing
	            // bands are painted separately as empty space, from the row selector's right edge
	            // across the full client width.
	            newbounds.Height -= header.Spacing.Top + header.Spacing.Bottom;
	
	            GridRowSelector rowSelector = grid.RowSelector;
	            int rowSelectorWidth = rowSelector.Visible ? rowSelector.Width : 0;
	
	
	            if (header.Spacing.Top > 0)
	            {
	                Rectangle top = new Rectangle(Math.Max(rowSelectorWidth, bounds.X), bounds.Y, bounds.Width, header.Spacing.Top);
	                Rectangle clip = Rectangle.Intersect(top, clipBounds);
	                if (clip.Height > 0 && clip.Width > 0)
	                {
	                    int x = rowSelectorWidth;
	                    int y = bounds.Y;
	                    int width = grid.ClientRectangle.Width - rowSelectorWidth;
	                    int height = header.Spacing.Top;
	                    PaintEmptySpace(new Rectangle(x, y, width, height), clip, graphics);
	                }
	                newbounds.Y += header.Spacing.Top;
	            }
	
	            // The header's clip is also widened to x = 0, so the row-selector part of the
	            // header row is painted as well.
	            Rectangle newclip = newbounds;
	            newclip.Width += newclip.X;
	            newclip.X = 0;
	            newclip.Intersect(clipBounds);
	            if (newclip.Width > 0 && newclip.Height > 0)
	            {
	                PaintHeader(newbounds, newclip, header, parentRow, graphics);
	            }
	
	            if (header.Spacing.Bottom > 0)
	            {
	                Rectangle bottom = new Rectangle(Math.Max(rowSelectorWidth, bounds.X), newbounds.Bottom, bounds.Width, header.Spacing.Bottom);
	                Rectangle clip = Rectangle.Intersect(bottom, clipBounds);
	                if (clip.Height > 0 && clip.Width > 0)
	                {
	                    PaintEmptySpace(new Rectangle(rowSelectorWidth, newbounds.Bottom, grid.ClientRectangle.Width - rowSelectorWidth, header.Spacing.Bottom), bottom, graphics);
	                }
	
	                // After the bottom spacing, newbounds describes that band, so newbounds.Bottom
	                // is the bottom of the whole header block, spacing included.
	                newbounds.Y = bottom.Y;
	                newbounds.Height = bottom.Height;
	            }
	
	            // Returns the clip with the painted header block removed from its top. Example:
	            // bounds (20,0,480,50) with spacing 5/5 and clip (0,0,500,300) give
	            // (0,50,500,250), which the caller uses for the rows below.
	            clipBounds.Height -= newbounds.Bottom - clipBounds.Y;
	            clipBounds.Y = newbounds.Bottom;
	
	            return clipBounds;
	        }
	
	        internal void PaintColumnCaption(PaintColumnCaptionEventArgs args)
	        {
	            grid.OnPaintColumnCaption(args);
	        }
	
	        internal void PaintColumnCaptions(PaintColumnPanelEventArgs args)
	        {
	            Header.Impl headerImpl = args.Header.impl;
	            int visibleOffset = args.ClipBounds.X;
	            int drawableOffset = Math.Max(visibleOffset, args.Bounds.X);
	            // Starts at the column under the left edge of the drawable area, measured from
	            // args.Bounds.X. Each step looks up the next visible index, and the loop ends when
	            // that lookup yields null.
	            for (Column column = headerImpl.HitTest(drawableOffset - args.Bounds.X); column != null; column = args.Header.VisibleColumns[column.VisibleIndex + 1])
	            {
	                Header.Impl.XVector visibleXVector;
	                if ( ( visibleXVector = args.Header.impl.GetVisibleXVector( column ) ) != null &&
	                    visibleXVector.Width > 0)
	                {
	                    // The virtual vector is the column's full extent and the visible vector is
	                    // the part actually shown. Both are shifted by args.Bounds.X into panel
	                    // coordinates.
	                    Rectangle virtualBounds = args.Bounds;
	
	                    Header.Impl.XVector virtualXVector = args.Header.impl.GetVirtualXVector( column );
	                    virtualBounds.X = virtualXVector.X;
	                    virtualBounds.Width = virtualXVector.Width;
	                    Rectangle visibleBounds = virtualBounds;
	                    visibleBounds.X = visibleXVector.X;
	                    visibleBounds.Width = visibleXVector.Width;
	
	                    visibleBounds.X = visibleBounds.X + args.Bounds.X;
	                    virtualBounds.X = virtualBounds.X + args.Bounds.X;
	
	                    Rectangle clipBounds;
	                    if ((clipBounds = Rectangle.Intersect(visibleBounds, args.ClipBounds)).Width > 0 &&
	                        clipBounds.Height > 0)
	                    {
	                        PaintPart partToPaint = PaintPart.All;
	                        // Captions are painted without borders here.
	                        partToPaint &= ~PaintPart.Borders;
	
	
	                        Rectangle realClip = Rectangle.Intersect(visibleBounds, virtualBounds);
	
	                        Appearance captionAppearance = column.Appearance.GetFinalCaptionAppearance();
	
	                        // A caption color proxy whose setter was called takes precedence over
	                        // the column's computed caption appearance.
	                        ProxyAppearance appearanceProxy = column.Appearance.CaptionColor as ProxyAppearance;
	                        if ( null != appearanceProxy && appearanceProxy.SetterCalled )
	                        {
	                            captionAppearance = appearanceProxy;
	                        }
	
	                        PaintColumnCaptionEventArgs captionArgs = new PaintColumnCaptionEventArgs(
	                            grid,
	                            args.Header,
	                            column,
	                            new ProxyAppearance( captionAppearance, null ),
	                            new ProxyTextSettings( column.Appearance.CaptionTextSettings, null ),
	                            column.Appearance.CaptionTextAlignment,
	                            new ProxyImageSettings( column.Appearance.CaptionImageSettings, null ),
	                            column.Name,
	                            column.CaptionImage,
	                            column.Appearance.CaptionFont,
	                            virtualBounds,
	                            visibleBounds,
	                            realClip,
	                            args.Graphics,
	                            partToPaint,
	                            args.Render);
	
						    // When the column starts left of its visible part, the caption is
						    // drawn at full virtual width. Meanwhile the Graphics clip is swapped
						    // for the visible intersection, so only the shown part appears. The
						    // previous clip region is restored afterwards and then disposed.
						    if (virtualBounds.X < visibleBounds.X)
							{
								using(Region clipRegion = new Region(realClip))
                                {
                                    Region oldClip = args.Graphics.Clip;
                                    args.Graphics.Clip = clipRegion;        
                                    grid.OnPaintColumnCaption(captionArgs);
                                    args.Graphics.Clip = oldClip;
                                    oldClip.Dispose();
                                }
							}
							else
	                            grid.OnPaintColumnCaption(captionArgs);
	                    }
	                }
	                else if(visibleXVector != null)
	                {
	                    if (args.ClipBounds.Right < (visibleXVector.X))
	                        return;
	                }
	            }
	        }
	
	        internal void PaintCaptionsOnGroupPanel(PaintGroupPanelEventArgs args)
	        {
	            foreach (Column column in args.Header.GroupedColumns)
	            {
	                // Each grouped column's caption box on the panel comes from the helper.
	                // Virtual and visible bounds are the same box, and drawing is limited to its
	                // overlap with the panel.
	                Rectangle bounds = Helper.GetGroupedColumnBounds(grid, column, args.ParentRow);
	                Rectangle textBounds;
	                if ((textBounds = Rectangle.Intersect(bounds, args.Bounds)).Height > 0 &&
	                    textBounds.Width > 0)
	                {
	                    PaintColumnCaptionEventArgs captionArgs = new PaintColumnCaptionEventArgs(
	                        grid,
	                        args.Header,
	                        column,
	                        new ProxyAppearance( column.Appearance.GetFinalCaptionAppearance(), null ),
	                        new ProxyTextSettings( column.Appearance.CaptionTextSettings, null ),
	                        column.Appearance.CaptionTextAlignment,
	                        new ProxyImageSettings( column.Appearance.CaptionImageSettings, null ),
	                        column.Name,
	                        column.CaptionImage,
	                        column.Appearance.CaptionFont,
	                        bounds,
	                        bounds,
	                        textBounds,
	                        args.Graphics,
	                        PaintPart.All,
	                        args.Render);
	                    grid.OnPaintColumnCaption(captionArgs);
	                }
	            }
	        }
	
	        internal void PaintCells(PaintRowEventArgs args)
	        {
	            Header header = args.Row.Header;
	
	            if (header != null)
	            {
	                Header.Impl impl = header.impl;
	                int visibleOffset = args.ClipBounds.X;
	                int drawableOffset = Math.Max(visibleOffset, args.Bounds.X);
	                // Columns are walked the same way as in PaintColumnCaptions. Here the loop
	                // also stops at the first cell whose non-empty visible bounds start past the
	                // clip's right edge.
	                for (Column column = impl.HitTest(drawableOffset - args.Bounds.X); column != null; column = header.VisibleColumns[column.VisibleIndex + 1])
	                {
	
	                    Cell cell = new Cell(args.Row, column);
	                    Rectangle cellBounds = cell.VisibleBounds;
	
	                    if (false == Rectangle.Empty.Equals(cellBounds) && cellBounds.X > args.ClipBounds.Right)
	                        break;
	
	                    Rectangle clip;
	                    if ((clip = Rectangle.Intersect(cellBounds, args.ClipBounds)).Width > 0 && clip.Height > 0)
	                    {
	                        PaintPart partToPaint = PaintPart.All;
	                        if (false == grid.FocusSettings.PaintFocus)
	                            partToPaint &= ~PaintPart.Focus;
						
	
						
	                        Rectangle visibleBounds = cell.VisibleBounds;
	                        Rectangle virtualBounds = cell.VirtualBounds;
	                        // When the cell's virtual start, clamped at 0, lies left of its
	                        // visible start, that hidden strip is excluded from the Graphics clip
	                        // until the cell is painted. For example, virtual X -30 and visible X
	                        // 40 exclude (0, y, 40, height). The saved state is restored
	                        // afterwards.
	                        int virtualX = Math.Max(0, virtualBounds.X);
	                        System.Drawing.Drawing2D.GraphicsState state = null;
	                        if (virtualX < visibleBounds.X)
	                        {
	                            Rectangle hiddenPart = new Rectangle(virtualX, visibleBounds.Y, visibleBounds.X - virtualX, visibleBounds.Height);
	                            state = args.Graphics.Save();
	                            args.Graphics.ExcludeClip(hiddenPart);
	                        }

                            // The drop-down button is drawn for the cell being edited, or for
                            // every cell when AlwaysShowDropButtons is set.
                            bool dropDownButtonVisible =
	                            ( grid.impl.editingCell != null &&
	                              object.Equals( grid.impl.editingCell, cell ) ) ||
	                            grid.EditInPlace.AlwaysShowDropButtons;

                            // With no edit in progress, an editable cell also shows its button
                            // while the mouse cursor, converted to client coordinates, is inside
                            // the cell's virtual bounds.
                            if ( !dropDownButtonVisible &&
	                            cell.Editable &&
	                            grid.impl.editingCell == null)
	                        {
	                            Rectangle virtualCellBounds = cell.VirtualBounds;
	                            dropDownButtonVisible = virtualCellBounds.Contains(grid.PointToClient(Cursor.Position));
	
	                        }
	
	                        if (dropDownButtonVisible)
	                            partToPaint |= PaintPart.Editor;
	
	                        if (grid.impl.gridAppearance.VerticalLines)
	                            partToPaint |= PaintPart.VerticalLines;
	
	                        if (grid.impl.gridAppearance.HorizontalLines)
	                            partToPaint |= PaintPart.HorizontalLines;
	
	                        // A cell-specific appearance is used only if one is stored under the
	                        // key built from the row's node and the column key. Otherwise the
	                        // row's appearance from args is used.
	                        bool cellAppearanceSet = grid.impl.CellAppearance.IsSet(KeyBuilder.GetCellKey(cell._row.node, column.impl._key));
	
	                        ProxyAppearance appearance = new ProxyAppearance(cellAppearanceSet ? cell.Appearance : args.Appearance, null);
						
						
	                        PaintCellEventArgs cellArgs = new PaintCellEventArgs(
	                            grid,
	                            cell,
	                            cell.Text,
	                            column.Appearance.CellFont != null ? column.Appearance.CellFont : args.Font,
	                            new ProxyTextSettings( column.Appearance.CellTextSettings, null ),
	                            PaintHelper.AutoAlignment(column.Appearance.CellTextAlignment, cell.DataField),
	                            cell.Image,
	                            new ProxyImageSettings( column.Appearance.CellImageSettings, null ),
	                            appearance,
	                            partToPaint,
	                            clip,
	                            args.Render,
	                            args.Graphics,
	                            false,
	                            cell.HighlightColor);
	                            
	                        
	                        grid.OnPaintCell(cellArgs);
						
						
	                        // Runs after every painted cell so the highlight tracking reflects
	                        // what was just drawn.
	                        grid.impl.UpdateHighlightVisibleContainer(cell);
	
	
	                        if (state != null)
	                            args.Graphics.Restore(state);
	                    }
	                }
	            }
	
	            // must process column == null => empty space
	            Cell emptySpaceCell = new Cell( args.Row, null );
	            {
	                Rectangle clip = emptySpaceCell.VisibleBounds;
	                clip.Intersect(args.ClipBounds);
	                if (clip.Width > 0 && clip.Height > 0)
	                {
	                    Appearance appearance = args.Appearance;
	
	                    PaintPart partToPaint = PaintPart.All;
	                    if (false == grid.FocusSettings.PaintFocus)
	                        partToPaint &= ~PaintPart.Focus;
	
	
	                    // The empty space gets a horizontal line only when both HorizontalLines
	                    // and HorizontalFullSizeLines are on.
	                    if (grid.impl.gridAppearance.HorizontalLines && gridAppearance.HorizontalFullSizeLines)
	                        partToPaint |= PaintPart.HorizontalLines;
	
	                    PaintCellEventArgs cellArgs = new PaintCellEventArgs(
	                                              grid,
	                                              emptySpaceCell,
	                                              emptySpaceCell.Text,
	                                              null,
	                                              null,
	                                              ContentAlignment.MiddleCenter,
	                                              emptySpaceCell.Image,
	                                              null,
	                                              new ProxyAppearance( appearance, null ),
	                                              partToPaint,
	                                              clip,
	                                              args.Render,
	                                              args.Graphics,
	                                              false,
	                                              emptySpaceCell.HighlightColor);
	
	
	
	                    grid.OnPaintCell(cellArgs);
	
	                }
	            }
	        }
	
	        internal void PaintHierarchicalLines(Row row, Rectangle clipBounds, Graphics graphics)
	        {
	            Rectangle hierarchyBounds = Rectangle.Empty;
	
	            Grid.GridHierarchy hierarchy = grid.Hierarchy;
	
	            // The strip sits at the indent of the parent level (RealLevel - 1) and is one
	            // expansion-button wide.
	            hierarchyBounds.X = PaintHelper.HierarchicalIndent(grid, row.node.RealLevel - 1);
			
	
	            hierarchyBounds.Width = hierarchy.ButtonWidth;
	
	            if (false == ExpansionButtonBehaviour.HideAlways.Equals(hierarchy.ButtonBehaviour))
	            {
	                Rectangle bounds = row.Bounds;
	                hierarchyBounds.Y = bounds.Y;
	
					Header outerHeader = grid.Headers[0];
					if (null != outerHeader)
					{
						// The strip's top is never placed above the bottom of the first header.
						hierarchyBounds.Y = Math.Max(outerHeader.Height, hierarchyBounds.Y);
					}
	
	                // calculating height
	                int index = row.VisibleIndex + row.node.TotalVisibleChildren;
	                Row nextVisibleRow = grid.Rows[index];
	                if (nextVisibleRow.Bounds != Rectangle.Empty)
	                    hierarchyBounds.Height = (nextVisibleRow.Bounds.Bottom - hierarchyBounds.Top);
	                else
	                    hierarchyBounds.Height = (this.grid.impl.GridLayout.ScrollableLayout.Bounds.Bottom - hierarchyBounds.Top);
	
	                // The button area is the top part of the strip, one row high. The full strip
	                // is kept for the hierarchical lines.
	                Rectangle rowHierarchyBounds = hierarchyBounds;
	                rowHierarchyBounds.Height = row.Bounds.Height;
	
	                Rectangle clip = hierarchyBounds;
	                clip.Intersect(clipBounds);
	                if (clip.Width > 0 && clip.Height > 0)
	                {
							// The background is always painted, and lines are added only when
							// EnableHierarchicalLines is set.
							PaintPart partToPaint = PaintPart.Background;
							partToPaint |= (hierarchy.EnableHierarchicalLines ? PaintPart.HierarchicalLines : 0);
	                    if (false == ExpansionButtonBehaviour.HideAlways.Equals(hierarchy.ButtonBehaviour))
	                    {
	                        // ShowAlways adds the button unconditionally. HideWhenNoChildren adds
	                        // it only for a row that has children passing the filter.
	                        if (ExpansionButtonBehaviour.ShowAlways.Equals(hierarchy.ButtonBehaviour))
	                        {
	                            partToPaint |= PaintPart.ExpansionButton;
	                        }
	                        else if (ExpansionButtonBehaviour.HideWhenNoChildren.Equals(hierarchy.ButtonBehaviour) && row.HasNonFilteredChildren)
	                        {
	                            partToPaint |= PaintPart.ExpansionButton;
	                        }
	                    }
							
	                    PaintHierarchyEventArgs args = new PaintHierarchyEventArgs(grid, row, rowHierarchyBounds, hierarchyBounds, clip, partToPaint, graphics, grid.impl.Render);
	                    grid.OnPaintHierarchy(args);
	                }
	            }
	        }
	
	        internal void PaintEmptySpace(Rectangle bounds, Rectangle clipBounds, Graphics graphics)
	        {
	        }
	
	        internal void PaintRow(Row row, Rectangle rowBounds, Rectangle clipBounds, Graphics graphics)
	        {
	            // Same part selection as the cell and group-row paths: focus is dropped when focus
	            // painting is off, and horizontal lines are added when the grid shows them.
	            PaintPart partToPaint = PaintPart.All;
	            if (false == grid.FocusSettings.PaintFocus)
	                partToPaint &= ~PaintPart.Focus;
	
	
	            if (grid.Appearance.HorizontalLines)
	                partToPaint |= PaintPart.HorizontalLines;
	
	
				Appearance rowSelectorAppearance = grid.RowSelector.Appearance;
			
				// The theme's row-selector appearance is used when a theme is active and the
				// selector's own appearance was never set.
				if ( _theme != null && false == grid.RowSelector.ShouldSerializeAppearance() )
					rowSelectorAppearance = _theme.Renderer.GridRenderer.Appearance.RowSelector;
				
	
	            PaintRowEventArgs args = new PaintRowEventArgs(
	                grid,
	                row,
	                grid.impl.Render.DefaultFont,
	                new ProxyAppearance(row.Appearance, null),
	                new ProxyAppearance(rowSelectorAppearance, null),
	                rowBounds,
	                Rectangle.Empty,
	                clipBounds,
	                graphics,
	                grid.impl.Render,
	                partToPaint
	                );
	
	            grid.OnPaintRow(args);
	        }
	        
	        internal void PaintGroupRow(Row row, Rectangle rowBounds, Rectangle clipBounds, Graphics graphics)
	        {
	            PaintPart partToPaint = PaintPart.All;
	            if (false == grid.FocusSettings.PaintFocus)
	                partToPaint &= ~PaintPart.Focus;
	
	
	            if (grid.Appearance.HorizontalLines)
	                partToPaint |= PaintPart.HorizontalLines;
	
	
			
				Header header = row.Header;
				
				// Only group rows whose data accessor is a GroupDataAccessor get caption text. Any
				// other row paints with empty group text and a null column.
				GroupDataAccessor groupAccessor = row.IsGroup ? row.DataAccessor as GroupDataAccessor : null;
				
				StringBuilder textBuilder = new StringBuilder();
				Column column = null;
				if (null != header && null != groupAccessor)
				{
					// GroupId picks the grouped column from the header. The text is formatted from
					// that column's name and the row's text for it, with a null text written as
					// empty.
					column = header[groupAccessor.GroupId];
					if (null != column)
					{
						string valueText = row[column].Text;
						
				  textBuilder.AppendFormat(BabelEncrypt.DecryptString("", 62738), column.Name, valueText ?? string.Empty);
					}
				}
				
	            
				Appearance rowSelectorAppearance = grid.RowSelector.Appearance;
				if ( null != _theme && false == grid.RowSelector.ShouldSerializeAppearance() )
					rowSelectorAppearance = _theme.Renderer.GridRenderer.Appearance.RowSelector;
				
				string groupText = textBuilder.ToString();
				
	            PaintGroupRowEventArgs args = new PaintGroupRowEventArgs(
	                grid,
	                row,
	                grid.impl.Render.DefaultFont,
	                new ProxyAppearance(row.Appearance, null),
	                new ProxyAppearance(rowSelectorAppearance, null),
	                rowBounds,
	                clipBounds,
	                graphics,
	                grid.impl.Render,
	                partToPaint,
	                grid.Appearance.GroupRowsImageSettings,
	                grid.Appearance.GroupRowsTextSettings,
	                grid.Appearance.GroupRowsTextAlignment,
	                null,
					groupText,
				false,
				column,
	                groupAccessor != null ? groupAccessor.GroupValue : null
	                );
				
	
	
	            grid.OnPaintGroupRow(args);
	        }
	
	        internal void PaintLassoSelection(Rectangle clipBounds, Graphics graphics)
	        {
	            if (grid.Selection.LassoSelectionEnabled)
	            {
	                // A lasso with zero width or height draws nothing.
	                Rectangle lassoBounds = MouseManager.LassoBounds;
	                if (lassoBounds.Width > 0 && lassoBounds.Height > 0)
	                {
	                    using (Brush brush = new SolidBrush(grid.Selection.LassoSelectionColor))
	                    {
	                        Rectangle visibleLasso = lassoBounds;
	                        // The fill is limited to the clip and uses the selection color as it
	                        // is. The outline is drawn around the whole lasso with the same color
	                        // forced to alpha 255.
	                        visibleLasso.Intersect(clipBounds);
	                        graphics.FillRectangle(brush, visibleLasso);
	                    }
	                    using (Pen pen = new Pen(Color.FromArgb(255, grid.Selection.LassoSelectionColor)))
	                        graphics.DrawRectangle(pen, lassoBounds);
	                }
	            }
	        }
	
	        internal void MeasureCellAsPaintCall(PaintCellEventArgs args)
	        {
	            // Measurement goes through the same OnPaintCell handler as painting, so both
	            // follow the same cell drawing logic.
	            grid.OnPaintCell(args);
	        }
	
	        public void FireAppearanceChanged()
	        {
	            // Invalidate(false) repaints the grid without child controls, and then the
	            // appearance-changed notification is raised.
	            grid.Invalidate(false);
	            grid.OnAppearanceChanged();
	        }
	
	        public void FireAppearanceHeaderChanged()
	        {
	            grid.Invalidate(false);
	            grid.OnAppearanceChanged();
	        }
	        internal Appearance GetFinalEvenAppearance()
	        {
	
	            // The grid's own EvenRows appearance is used when no theme is active or when it
	            // was explicitly set. Otherwise the theme's even-row appearance is used.
	            // GetFinalOddAppearance follows the same rule for odd rows.
	            if (null == _theme || gridAppearance.ShouldSerializeEvenRows())
					return gridAppearance.EvenRows;
				else
					return _theme.Renderer.GridRenderer.Appearance.EvenRow;
	        }
	
	        internal Appearance GetFinalOddAppearance()
	        {
	            if (null == _theme || gridAppearance.ShouldSerializeOddRows())
					return gridAppearance.OddRows;
				else
					return _theme.Renderer.GridRenderer.Appearance.OddRow;
	        }
	
	        #region Editing
	
	        public void StopEdit()
	        {
	            // Closes the modal editor through the editor service, if one exists. Without a
	            // service this does nothing.
	            if (editorService != null)
	                editorService.StopModal();
	        }
	
	        #endregion
	
	        #region Validation
	
	        public void FireValidateCell(ValidateCellEventArgs e)
	        {
	            // Hands the validation arguments to the grid's OnValidateCell.
	            grid.OnValidateCell (e);
	        }
	        #endregion

	        private static IntPtr CustomWndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
	        {
	            // Passes every message straight to the system's default window procedure.
	            return NativeUnsafeMethods.DefWindowProc(hWnd, msg, wParam, lParam);
	        }
        }
	}
}
