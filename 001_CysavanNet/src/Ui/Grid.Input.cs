/*
 * Handles the grid's keyboard, mouse wheel, mouse, window message and drag-and-drop input, and
 * exposes the settings objects that the designer serializes. Keys and wheel notches become
 * Navigation calls followed by selection updates, while mouse events go to impl.MouseManager. A
 * drag started in one grid stores its source, content and allowed effects in static Grid.Impl
 * fields, so the grid under the cursor reads them in its own OnDragEnter, OnDragOver and
 * OnDragDrop. Moving, resizing, scrolling, hiding or destroying the control calls impl.StopEdit
 * first. Most settings objects are created on first access and cached on impl, and each has a
 * ShouldSerialize method comparing it with defaults.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Cysavan.Net.Internal;
using Cysavan.Net.Internal.PrivateContext;
using Cysavan.Net.Threading;
using Cysavan.Net.Theming;
using H = Cysavan.Net.Internal.SafeNativeMethods;
namespace Cysavan.Net.Ui
{
	/// <summary>
	/// A scrollable grid to visualize tabular data with hierarchical expanding and sorting support.
	/// </summary>
	/// <seealso href="Html/0455a4df-b8c0-4c13-b476-17c2ef535a2c.htm">Basic knowledge</seealso>
	public partial class Grid:Control,ISupportInitialize
	{
		#region Misk. Sets/Tests

		/// <summary>
		/// See base
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			// Returning true makes WinForms deliver these keys to OnKeyDown instead of using them
			// for dialog navigation. Only the plain A key is listed, so any combination not listed
			// here, Ctrl+A included, is decided by the base class.
			switch (keyData)
			{
				case Keys.Prior:
				case Keys.Next:
				case Keys.End:
				case Keys.Home:
				case Keys.Left:
				case Keys.Up:
				case Keys.Right:
				case Keys.Down:
				case Keys.Space:
				case Keys.Return:
				case Keys.Shift | Keys.Down:
				case Keys.Shift | Keys.Prior:
				case Keys.Shift | Keys.End:
				case Keys.Shift | Keys.Right:
				case Keys.Shift | Keys.Next:
				case Keys.Shift | Keys.Up:
				case Keys.Shift | Keys.Home:
				case Keys.Shift | Keys.Left:
				case Keys.Escape:
				case Keys.A:
				case Keys.Control | Keys.Up:
				case Keys.Control | Keys.Down:
				case Keys.Control | Keys.Left:
				case Keys.Control | Keys.Right:
					return true;
				default:
					return base.IsInputKey(keyData);
			}
		}

		/// <summary>
		/// See base
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{ 
			// A behaviour of None skips all wheel handling, but base.OnMouseWheel still runs.
			MouseWheelBehaviour wheelBehaviour = Navigation.MouseWheelBehaviour;
			if (!Object.Equals(MouseWheelBehaviour.None, wheelBehaviour))
			{
				// The Control state is read at the time of the wheel event and tested against the
				// 0x8000 bit. When the bit is set, the wheel moves focus by exactly one row in
				// either direction, whatever the size of the turn.
				bool control = (H.GetKeyState((int)Keys.ControlKey) & 0x8000) != 0;
				if (control)
				{
					// Integer division by 120 counts whole notches only, so a partial notch of 60
					// gives 0 and neither branch runs. A positive delta means the wheel turned
					// away from the user.
					int delta = SystemInformation.MouseWheelScrollLines * (e.Delta / 120);
					if (delta < 0)
					{
						Navigation.Down();
					}
					else if (delta > 0)
					{
						Navigation.Up();
					}
				}
				else
				{
					// Example: with 3 scroll lines, a Delta of -240 gives delta -6, and a row at
					// VisibleIndex 10 becomes index 16. A Delta of 120 gives delta 3 and index 7.
					int delta = SystemInformation.MouseWheelScrollLines * (e.Delta / 120);
					if (delta != 0 && Rows.Count > 0)
					{
						Row row = FocusedRow;
						// With Scroll behaviour, or when nothing has focus, the starting row is
						// the edge row in the direction of travel. Making the row delta steps
						// beyond that edge visible then moves the viewport by about delta rows.
						if (row == null || Object.Equals(MouseWheelBehaviour.Scroll, wheelBehaviour))
						{
							row = delta < 0 ? Rows.BottomFullyVisibleRow : Rows.TopVisibleRow;
						}
						if (row != null)
						{
							int index = row.VisibleIndex - delta;
							// The target index is clamped to 0..Rows.Count-1, so a large turn near
							// either end stops at the first or last row.
							index = Math.Min(index, Rows.Count - 1);
							index = Math.Max(index, 0);
							Rows[index].EnsureVisible();
							if (Object.Equals(MouseWheelBehaviour.MoveFocus, wheelBehaviour) || Object.Equals(MouseWheelBehaviour.MoveFocusAndSelection, wheelBehaviour))
							{
								Rows[index].Focused = true;
							}
							if (Object.Equals(MouseWheelBehaviour.MoveFocusAndSelection, wheelBehaviour))
							{
								GridSelection selection = Selection;
								// Selection is rebuilt only when it is not already exactly the
								// target row, which avoids clearing and reselecting that same row
								// on every notch.
								if (selection == null ||  selection.Count!= 1 || selection[0].VisibleIndex != index)
								{
									if (selection != null)
									{
										selection.Clear();
									}
									Rows[index].Selected = true;
								}
							}

						}

					}
				}

			}
			base.OnMouseWheel(e);
		}   

		/// <summary>
		/// See base
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			#region Keys navigation implementation
			// Without Control, the focused row is captured before the navigation call, so
			// UpdateSelection receives both the old and the new focus and can extend the selection
			// when Shift is held. With Control, only focus moves and the selection is left as it
			// is.
			switch (e.KeyCode)
			{
				case Keys.Down:
				case Keys.Shift | Keys.Down:
					if (!e.Control)
					{
						Row current = FocusedRow;
						Navigation.Down();
						impl.UpdateSelection(current, FocusedRow, e.Shift);
					}
					else
					{
						Navigation.Down();
					}
					break;
				case Keys.Up:
				case Keys.Shift | Keys.Up:
					if (!e.Control)
					{
						Row current = FocusedRow;
						Navigation.Up();
						impl.UpdateSelection(current, FocusedRow, e.Shift);
					}
					else
					{
						Navigation.Up();
					}
					break;
				case Keys.Next:
				case Keys.Shift | Keys.Next:
					if (!e.Control)
					{
						Row current = FocusedRow;
						Navigation.PageDown();
						impl.UpdateSelection(current, FocusedRow, e.Shift);
					}
					else
					{
						Navigation.PageDown();
					}
					break;
				case Keys.Prior:
				case Keys.Shift | Keys.Prior:
					if (!e.Control)
					{
						Row current = FocusedRow;
						Navigation.PageUp();
						impl.UpdateSelection(current, FocusedRow, e.Shift);
					}
					else
					{
						Navigation.PageUp();
					}
					break;
				case Keys.Home:
				case Keys.Shift | Keys.Home:
					if (!e.Control)
					{
						Row current = FocusedRow;
						Navigation.Home();
						impl.UpdateSelection(current, FocusedRow, e.Shift);
					}
					else
					{
						Navigation.Home();
					}
					break;
				case Keys.End:
				case Keys.Shift | Keys.End:
					if (!e.Control)
					{
						Row current = FocusedRow;
						Navigation.End();
						impl.UpdateSelection(current, FocusedRow, e.Shift);
					}
					else
					{
						Navigation.End();
					}
					break;
				case Keys.Right:
				case Keys.Shift | Keys.Right:
					if (!e.Control)
					{
						Row current = FocusedRow;
						Navigation.Right();
						impl.UpdateSelection(current, FocusedRow, e.Shift);
					}
					else
					{
						Navigation.Right();
					}
					break;
				case Keys.Left:
				case Keys.Shift | Keys.Left:
					if (!e.Control)
					{
						Row current = FocusedRow;
						Navigation.Left();
						impl.UpdateSelection(current, FocusedRow, e.Shift);
					}
					else
					{
						Navigation.Left();
					}
					break;
				case Keys.Return:
					Navigation.Enter();
					break;
				case Keys.Escape:
					#region Escape cancel pattern
				{
						// Focus is cleared only when impl.SupportCurrent is false. Selection is
						// always cleared, and any mouse operation in progress is cancelled.
						if (!impl.SupportCurrent)
							FocusedRow = null;
						Selection.Clear();
						impl.MouseManager.Cancel();
					}
					#endregion
					break;
				case Keys.Space:
					// Space pages down and Shift+Space pages up, both with a false extend flag, so
					// holding Shift here does not extend the selection.
					if (e.Shift)
					{
						Row row = FocusedRow;
						Navigation.PageUp();
						impl.UpdateSelection(row, FocusedRow, false);
					}
					else
					{
						Row row = FocusedRow;
						Navigation.PageDown();
						impl.UpdateSelection(row, FocusedRow, false);
					}
					break;
				case Keys.A:
					// Every row is selected only when selection is enabled and allows multiple
					// rows.
					if (e.Control && Selection.Enabled && Selection.MultipleEnabled) 
					{
						foreach (Row row in Rows)
							row.Selected = true;
					}
					break;

			}
			#endregion

			// The base handler runs after navigation, so KeyDown subscribers see focus and
			// selection already updated.
			base.OnKeyDown(e);
		}


		#endregion
		#region RowSelector
		/// <summary>
		/// Row selector settings
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Behavior")]
		[Description("Row selector settings")]
		public GridRowSelector RowSelector
		{
			get
			{
                // The selector is created on first read and cached on impl, so every later read
                // returns the same instance.
                if (impl.gridRowSelector == null)
                    impl.gridRowSelector = new GridRowSelector(this, impl);
				return impl.gridRowSelector;
			}
		}

		private bool ShouldSerializeRowSelector()
		{
			// The selector is serialized only when it is not Object.Equals to a newly built
			// GridRowSelector for this grid.
			return !Object.Equals(new GridRowSelector(this, impl), RowSelector);
		}
		#endregion
		#region Sorting
		/// <summary>
		/// Sorting settings
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Behavior")]
		[Description("Sorting settings")]
		public GridSort Sort
		{
			get
			{
				if (impl.gridSort == null)
					impl.gridSort = new GridSort(this);
				return impl.gridSort;
			}
		}

		private bool ShouldSerializeSort()
		{

			// The result is false only when Enabled and MultipleEnabled are both true. Any other
			// combination is serialized.
			return !(Sort.Enabled && Sort.MultipleEnabled);
		}
		#endregion
		#region Hierarchy
		/// <summary>
		/// Hierarchy settings
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Behavior")]
		[Description("Hierarchy settings")]
		public GridHierarchy Hierarchy
		{
			get
			{
				if (impl.gridHierarchy == null)
					impl.gridHierarchy = new GridHierarchy(this);
				return impl.gridHierarchy;
			}
		}
		private bool ShouldSerializeHierarchy()
		{
			// Hierarchy is serialized when any of these five values differs from
			// HideWhenNoChildren, a button width of 11, lines on, fields on and black lines.
			return
				!Object.Equals(ExpansionButtonBehaviour.HideWhenNoChildren, Hierarchy.ButtonBehaviour) ||
				!Object.Equals(11, Hierarchy.ButtonWidth) ||
				!Hierarchy.EnableHierarchicalLines ||
				!Hierarchy.EnableHierarchicalFields ||
				!Object.Equals(Color.Black, Hierarchy.HierarchicalLinesColor);
		}

		#endregion
		#region Threadsafety
		/// <summary>
		/// Specifies threadsafety parameters of the grid
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Threadsafety")]
		[Description("Specifies threadsafety parameters of the grid")]
		public GridThreadsafety Threadsafety
		{
			get
			{
				// A new GridThreadsafety wrapper is built on every read, so nothing is cached on
				// impl for this property.
				return new GridThreadsafety(this);
			}
		}

		private bool ShouldSerializeThreadsafety()
		{
			// Threadsafety settings are written only when asynchronous updates are on.
			return Threadsafety.AsynchronousUpdates;
		}

		#endregion
		#region DragAndDrop
		/// <summary>
		/// Drad and drop settings
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Behavior")]
		[Description("Drad and drop settings")]
		public GridDragAndDrop DragAndDrop
		{
			get
			{
				return impl.DragAndDrop;
			}
		}


		/// <summary>
		/// Occurs when user fires Drag-and-Drop opearation. OnMouseDown() may cancel an operation that otherwise will happen
		/// </summary>
		public event System.EventHandler<DragContentBeginEventArgs> DragBegin
		{
			// Synchronized accessors take a lock on the grid instance, so handlers added or
			// removed from several threads do not overwrite each other.
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.dragBeginHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.dragBeginHandler -= value;
			}
		}



		/// <summary>
		/// Occurs after Drag-and-Drop operation has been completed
		/// </summary>
		public event System.EventHandler<DragContentEndEventArgs> DragEnd
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.dragEndHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.dragEndHandler -= value;
			}
		}


		/// <summary>
		/// Occurs when cursor crosses border of a Grid-Control
		/// </summary>
		public event System.EventHandler<DragContentEventArgs> DragEnterContent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.dragEnterContentHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.dragEnterContentHandler -= value;
			}
		}


		/// <summary>
		/// Occurs when dragging cursor is over Grid-Control
		/// </summary>
		public event System.EventHandler<DragContentEventArgs> DragOverContent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.dragOverContentHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.dragOverContentHandler -= value;
			}
		}


		/// <summary>
		/// Occurs when drop operation happens
		/// </summary>
		public event System.EventHandler<DragDropContentEventArgs> DragDropContent
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.dragDropContentHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.dragDropContentHandler -= value;
			}
		}




		/// <summary>
		/// See base
		/// </summary>
		protected virtual void OnDragBegin(DragContentBeginEventArgs e)
		{
			// Subscribers run first and may set Cancel. In that case no drag starts and no shared
			// drag state is touched.
			if (dragBeginHandler != null)
				dragBeginHandler(this, e);
			if (!e.Cancel)
			{
				try
				{
					// These static fields are shared by every grid, which is how a target grid
					// learns the source, content and allowed effects of a drag started elsewhere.
					Grid.Impl.DragSource = this;
					Grid.Impl.DragContent = e.Content;
					Grid.Impl.DragAllowedEffects = e.AllowedEffects;

					// The expand-and-scroll timer is created and started before DoDragDrop, so it
					// is already running while the drag is in progress.
					impl.ExpandAndScrollTimer = new System.Windows.Forms.Timer(); ;
					impl.ExpandAndScrollTimer.Interval = Grid.Impl.ExpandAndScrollTimerInterval;
					impl.ExpandAndScrollTimer.Tick += impl.OnExpandAndScrollTimerTick;
					impl.ExpandAndScrollTimer.Start();


					// DoDragDrop returns only when the drop or cancel is finished, and its result
					// becomes the effect reported in DragEnd. A null payload is replaced by an
					// empty string.
					DragDropEffects res = DoDragDrop(e.Data != null ? e.Data : String.Empty, e.AllowedEffects);




					impl.ExpandAndScrollTimer.Stop();
					impl.ExpandAndScrollTimer.Dispose();
					impl.ExpandAndScrollTimer = null;

					// The last target is reset before DragEnd is raised, so handlers see no
					// leftover target from this drag.
					Grid.Impl.LastTargetGrid = null;
					OnDragEnd(new DragContentEndEventArgs(this, res));
					impl.DisposePositionIndicator();
				}
				finally
				{
					// The finally block clears the shared drag state even when DoDragDrop or a
					// DragEnd handler throws, so a later drag does not see stale content.
					Grid.Impl.DragSource = null;
					Grid.Impl.DragContent = null;
					Grid.Impl.DragAllowedEffects = DragDropEffects.None;
				}
			}
		}
		/// <summary>
		/// See base
		/// </summary>
		protected virtual void OnDragEnd(DragContentEndEventArgs e)
		{
			if (dragEndHandler != null)
				dragEndHandler(this, e);
		}
		/// <summary>
		/// See base
		/// </summary>
		protected virtual void OnDragEnterContent(DragContentEventArgs e)
		{
			if (dragEnterContentHandler != null)
				dragEnterContentHandler(this, e);
		}
		/// <summary>
		/// See base
		/// </summary>
		protected virtual void OnDragOverContent(DragContentEventArgs e)
		{
			if (dragOverContentHandler != null)
				dragOverContentHandler(this, e);
		}
		/// <summary>
		/// See base
		/// </summary>
		protected virtual void OnDragDropContent(DragDropContentEventArgs e)
		{
			if (dragDropContentHandler != null)
				dragDropContentHandler(this, e);
			// A subscriber that sets Handled suppresses the built-in action. Otherwise only an
			// effect equal to exactly Move, Copy or Link is acted on, and Link honours the
			// LinkWithHierarchy setting.
			if (!e.Handled)
			{
				if (e.Effect == DragDropEffects.Move)
				{
					e.DoMove();
					return;
				}
				if (e.Effect == DragDropEffects.Copy)
				{
					e.DoCopy();
					return;
				}
				if (e.Effect == DragDropEffects.Link)
				{
					e.DoLink(DragAndDrop.LinkWithHierarchy);
					return;
				}
			}
		}




		/// <summary>
		/// See base
		/// </summary>
		protected override void OnDragOver(DragEventArgs drgevent)
		{
			// Drag coordinates arrive in screen space and are converted to client space before hit
			// testing.
			Point client = PointToClient(new Point(drgevent.X, drgevent.Y));
			HitTestInfo info = HitTest(client);
			Row row = HitTests.RowTest(client);
			// The effect is derived from the effects the source allows and from the current key
			// and button state.
			DragDropEffects effect = impl.GetEffect(drgevent.AllowedEffect, drgevent.KeyState);


			DropRowPosition position = impl.GetDropPosition(info, drgevent.KeyState);

			// A DragOverContent handler may retarget the row and position and change the effect.
			// The retargeted values are copied back so that the position indicator below shows
			// where the drop would actually go.
			if (impl.CanPreDrop(info))
			{
				DragContentEventArgs e = new DragContentEventArgs(
					this, Grid.Impl.DragSource, Grid.Impl.DragContent, Grid.Impl.DragAllowedEffects,
					effect, drgevent.Data, row, position);
				OnDragOverContent(e);
				row = e.TargetRow;
				position = e.TargetPosition;
				drgevent.Effect = impl.PostDropEffect(row, position, e.Content, e.Effect);
			}
			else
				drgevent.Effect = DragDropEffects.None;
			// The indicator is updated even when the effect is None, using the final row and
			// position.
			impl.UpdateDropPositionIndicator(client, drgevent.Effect, info, row, position);

			// This grid is recorded as the last target of the shared drag.
			Grid.Impl.LastTargetGrid = this;
		}

		/// <summary>
		/// See base
		/// </summary>
		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			Point client = PointToClient(new Point(drgevent.X, drgevent.Y));
			HitTestInfo info = HitTest(client);
			Row row = HitTests.RowTest(client);
			DragDropEffects effect = impl.GetEffect(drgevent.AllowedEffect, drgevent.KeyState);


			DropRowPosition position = impl.GetDropPosition(info, drgevent.KeyState);

			// Enter follows the same steps as OnDragOver but raises DragEnterContent, and the
			// position indicator is not updated here.
			if (impl.CanPreDrop(info))
			{

				DragContentEventArgs e = new DragContentEventArgs(
							this, Grid.Impl.DragSource, Grid.Impl.DragContent, Grid.Impl.DragAllowedEffects, 
							effect, drgevent.Data, row, position);

				OnDragEnterContent(e);
				drgevent.Effect = impl.PostDropEffect(e.TargetRow, e.TargetPosition, e.Content, e.Effect);
			}
			else
				drgevent.Effect = DragDropEffects.None;
			Grid.Impl.LastTargetGrid = this;
		}


		/// <summary>
		/// See base
		/// </summary>
		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);
			// DragLeave carries no coordinates, so the current cursor position is hit-tested
			// instead. The indicator is removed only when the cursor is outside every grid region.
			Point client = PointToClient(Cursor.Position);
			HitTestInfo info = HitTest(client);
			if (HitTestInfo.Nowhere == info)
			{
				impl.DisposePositionIndicator();
				Grid.Impl.LastTargetGrid = this;
			}

		}

		/// <summary>
		/// See base
		/// </summary>
		protected override void OnDragDrop(DragEventArgs drgevent)
        {
            Point client = PointToClient(new Point(drgevent.X, drgevent.Y));
            HitTestInfo info = HitTest(client);
            Row row = HitTests.RowTest(client);
            DragDropEffects effect = impl.GetEffect(drgevent.AllowedEffect, drgevent.KeyState);

            DropRowPosition position = impl.GetDropPosition(info, drgevent.KeyState);
            // The arguments are built before the CanPreDrop check. Their values are replaced by
            // any retargeting that the handler does in OnDragOverContent.
            DragContentEventArgs de = new DragContentEventArgs(
                                        this, Grid.Impl.DragSource, Grid.Impl.DragContent, Grid.Impl.DragAllowedEffects,
                                        effect, drgevent.Data, row, position);
            if (impl.CanPreDrop(info))
            {
                // DragOverContent, not DragEnterContent, is raised once more at drop time, so the
                // final target and effect match what the user last saw while dragging.
                OnDragOverContent(de);
                drgevent.Effect = impl.PostDropEffect(de.TargetRow, de.TargetPosition, de.Content, de.Effect);
            }
            else
                drgevent.Effect = DragDropEffects.None;

            if (drgevent.Effect != DragDropEffects.None)
            {

                // The drop arguments take the retargeted row, position and effect from the
                // over-content step.
                DragDropContentEventArgs e = new DragDropContentEventArgs(
                    this, Grid.Impl.DragSource, de.Content, de.AllowedEffects, de.Effect, de.Data, de.TargetRow, de.TargetPosition);
                OnDragDropContent(e);
                // The effect left by the drop handlers is written back to drgevent, which the
                // source receives as the result of its DoDragDrop.
                drgevent.Effect = e.Effect;
                if (drgevent.Effect != DragDropEffects.None)
                    this.Select();

            }
            // The position indicator is disposed whether or not the drop happened.
            impl.DisposePositionIndicator();
        }

		private bool ShouldSerializeDragAndDrop()
		{
			// Drag-and-drop settings are serialized only when they differ, by Object.Equals, from
			// a default GridDragAndDrop.
			return !Object.Equals(new GridDragAndDrop(), DragAndDrop);
		}

		#endregion
		#region Highlighting
		/// <summary>
		/// Highlighting settings
		/// </summary>
		[EditorAttribute("Cysavan.Net.Design.HighlightingEditor,Cysavan.Net.Design,Culture=neutral,Version=2.5.1.40258,PublicKeyToken=4427dced42249680", typeof(System.Drawing.Design.UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Appearance")]
		[Description("Highlighting settings")]
		public GridHighlighting Highlighting
		{
			get
			{
				if (impl.gridHighlighting == null)
				{
					// On first creation, both invalidation timers are tied to the highlighting
					// interval. Example: an interval of 100 ms gives 100 ms for invalidateTimer
					// and 1000 ms for invalidateCleanTimer, and any fraction of a millisecond is
					// dropped by the Int32 cast.
					impl.gridHighlighting = new GridHighlighting(this);
					impl.invalidateTimer.Interval = (Int32)impl.gridHighlighting.Interval.TotalMilliseconds;
					impl.invalidateCleanTimer.Interval = (Int32)(10.0 * impl.gridHighlighting.Interval.TotalMilliseconds);
				}
				return impl.gridHighlighting;
			}
		}

		private bool ShouldSerializeHighlighting()
		{
			return !Object.Equals(new GridHighlighting(this), Highlighting);
		}
		#endregion	
		#region Location, Visibility, Parent and Handle events
		/// <summary>
		/// See base
		/// </summary>
		protected override void OnLocationChanged(EventArgs e)
		{
			// Any edit in progress is ended before the grid moves.
			impl.StopEdit();
			base.OnLocationChanged(e);
		}
		/// <summary>
		/// See base
		/// </summary>
		protected override void OnParentVisibleChanged(EventArgs e)
		{
			impl.StopEdit();
			base.OnParentVisibleChanged(e);
		}
		/// <summary>
		/// See base
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			// The parent chain is walked up to the first Form, which is passed to
			// impl.SetParentForm. If no ancestor is a Form, SetParentForm is not called.
			base.OnParentChanged(e);
			Control current = Parent;
			while (current != null)

			{
				Form form = current as Form;
				current = current.Parent;
				if (form != null)
				{
					impl.SetParentForm(form);
					break;
				}
			}


		}

		/// <summary>
		/// See base
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			// Editing is stopped and the parent form link is cleared before the handle goes away.
			impl.StopEdit();
			impl.SetParentForm(null);
			base.OnHandleDestroyed(e);
		}
		#endregion
		#region ScrollManager access
		/// <summary>
		/// Scroll manager to access scrolling options
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]

		public IScrollManager ScrollManager
		{
			get
			{
				return impl.ScrollManager;
			}
		}
		#endregion
		#region Filter Access
		/// <summary>
		/// Filter
		/// </summary>
		/// <seealso cref="FilterFunctorWithPriority"/>
		/// <seealso cref="IFilter"/>
		/// <seealso cref="Cysavan.Net.Ui.Filter"/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IFilter Filter
		{
			get
			{
				return impl.Filter;
			}
			set
			{
				impl.Filter = value;
			}
		}

		/// <summary>
		/// Allows manual filter refresh. The filter is refreshes automatically every time when perfomrances triggers.
		/// </summary>	
		public void FilterRefresh()
		{
			// When the dispatcher says synchronization is required, both refreshes are queued as
			// tasks. Otherwise they run at once on the calling thread, scrollable context first
			// and then fixed context.
			if (DispatcherProvider.Dispatcher.SynchronizationRequired)
			{
				DispatcherProvider.Dispatcher.Dispatch(new FilterUpdateTask(this.impl.ScrollableContext));
				DispatcherProvider.Dispatcher.Dispatch(new FilterUpdateTask(this.impl.FixedContext));
			}
			else
			{
				FilterUpdateTask.Execute(this.impl.ScrollableContext);
				FilterUpdateTask.Execute(this.impl.FixedContext);
			}
		}

		#endregion
		#region Access to rows
		/// <summary>
		/// Row collection for navigation
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public RowCollection Rows
		{
			get
			{
				// Rows, like Nodes below, come from the scrollable context only.
				return impl.ScrollableContext.RowCollection;
			}
		}

		/// <summary>
		/// Access to root nodes
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public NodeCollection Nodes
		{
			get
			{
				return impl.ScrollableContext.Nodes;
			}
		}
		#endregion
		#region Headers and Columns
		/// <summary>
		/// Headers and columns in the grid
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[RefreshPropertiesAttribute(RefreshProperties.All)]
		[EditorAttribute("Cysavan.Net.Design.HeaderCollectionEditor,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680", typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Behavior")]
		[Description("Headers and columns in the grid")]
		public HeaderCollection Headers
		{
			get
			{
				return impl.HeaderCollection;
			}
		}


		#endregion

		#region Changing render
		/// <summary>
		/// Refers to rendering settings, that allows to specify different internal rendering, if required
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IRender Render
		{
			get
			{
				return impl.Render;
			}
			set
			{
				// Assigning the current instance again does nothing. A different non-null value
				// replaces the render and raises the render-changed event, while null is rejected
				// with ArgumentNullException.
				if (!Object.ReferenceEquals(impl.Render, value))
				{
					if (value == null) 
						throw new ArgumentNullException(StringsRepository.ARGUMENT_RENDER);
					impl.Render = value;
					if (renderChangedHandler != null)
						renderChangedHandler(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#region DefaultSize
		/// <summary>
		/// See base
		/// </summary>
		[Browsable(false)]
		protected override Size DefaultSize
		{
			get
			{
				return new Size(200, 155);
			}
		}
		#endregion
		#region
		/// <summary>
		/// See base
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			// Clearing the last position means that the next mouse move, wherever it lands, is not
			// mistaken for a repeat.
			_lastMouseMove = Point.Empty;
			if (!IsDisposed)
			{
				// The mouse manager gets the current cursor position and a null button, so it can
				// drop any hover state for the grid.
				impl.MouseManager.DoMouseMove(PointToClient(Cursor.Position), null);
				base.OnMouseLeave(e);
			}
		}
		/// <summary>
		/// See base
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!IsDisposed)
			{
				// Moves to the same point as the previous move are not forwarded, which filters
				// out repeated move messages that carry no new position.
				if (!Object.Equals(_lastMouseMove, e.Location))
					impl.MouseManager.DoMouseMove(e.Location, e.Button);
				_lastMouseMove = e.Location;
				base.OnMouseMove(e);
			}
		}
		/// <summary>
		/// See base
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			_lastMouseMove = Point.Empty;
			if (!IsDisposed)
			{
				impl.MouseManager.DoMouseDoubleClick(e);
				base.OnMouseDoubleClick(e);
			}
		}
		/// <summary>
		/// See base
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			_lastMouseMove = Point.Empty;
			if (!IsDisposed)
			{
				// The hit test uses the current cursor position rather than e.Location. Cell
				// events fire only when the hit test reports a cell and a cell object is found
				// there.
				Point client = PointToClient(Cursor.Position);
				bool cellHit = HitTest(client) == HitTestInfo.Cell;
				Cell cell = HitTests.CellTest(client);
				if (cell != null)
				{
					// CellClicking fires before the mouse manager and base handler see the press,
					// and CellClicked fires after both.
					if (cellHit)
						impl.FireCellClicking(cell);
				}
				impl.MouseManager.DoMouseDown(e);
				base.OnMouseDown(e);
				if (cell != null)
				{
					if (cellHit)
						impl.FireCellClicked(cell);

				}
			}
		}

		/// <summary>
		/// See base
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			_lastMouseMove = Point.Empty;
			if (!IsDisposed)
			{
				impl.MouseManager.DoMouseUp(e);
				base.OnMouseUp(e);
			}
		}

		/// <summary>
		/// See base
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			#region Switch
			// VSCROLL, HSCROLL and the window position messages fall through to base.WndProc after
			// their handling, while ERASEBKGND and PAINT return early.
			switch (m.Msg)
			{
				case 0x0115: // WM_VSCROLL
					impl.StopEdit();
					impl.ScrollManager.OnVScrollMessage(ref m);
					break;
				case 0x0014: // WM_ERASEBKGND
					// Skipping the background erase leaves all drawing to the paint pass.
					return;
				case 0x000F: // WM_PAINT
					// The clip rectangles are set only for the duration of the base paint and then
					// cleared. The method returns so that base.WndProc is not called a second
					// time.
					impl.internalClipBounds = impl.GetClipRectangles();
					base.WndProc(ref m);
					impl.internalClipBounds = null;
					return;
				case 0x0114: // WM_HSCROLL
					impl.StopEdit();
					impl.ScrollManager.OnHScrollMessage(ref m);
					break;
				case 0x0046: // WM_WINDOWPOSCHANGING
				case 0x0047: // WM_WINDOWPOSCHANGED
					impl.StopEdit();
					break;

			}
			#endregion
			base.WndProc(ref m);
		}


		/// <summary>
		/// See base
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			impl.StopEdit();
			// The new width goes to the headers and the new bounds to the layout before
			// base.OnResize, so Resize subscribers see the updated layout.
			impl.HeaderCollection.impl.ScreenWidth = ClientRectangle.Width;
			impl.GridLayout.SetBounds(ClientRectangle);
			base.OnResize(e);
		}
		/// <summary>
		/// See base
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			// Editing stops only when the grid becomes hidden.
			if (!Visible)
				impl.StopEdit();
			base.OnVisibleChanged(e);
		}
		#endregion
		#region BackColor setup
		/// <summary>
		/// Back color setting for the grid
		/// </summary>
		public override Color BackColor
		{
			get
			{
				// An explicitly set color wins. Without one, the theme's grid appearance is used
				// when a theme is present, and otherwise the preference default.
				return impl.BackColor ?? ((impl.Theme == null) ? Preferences.Grid.BackColor : impl.Theme.Renderer.GridRenderer.Appearance.BackColor);
			}
			set
			{

				// The effective color is compared before it is stored, so the grid is repainted
				// only on a real change and only when it has a live handle.
				if (!Object.Equals(BackColor, value))
					if (IsHandleCreated && !IsDisposed)
						this.Invalidate(false);

				impl.BackColor = value;
			}
		}
		/// <summary>
		/// Prererence
		/// </summary>
		/// <returns>Prreference</returns>
		internal Boolean ShouldSerializeBackColor()
		{
			// Only an explicitly set color that differs from the preference default is serialized.
			// The theme color is not considered.
			return impl.BackColor != null ?
				!Object.Equals(impl.BackColor.Value, Preferences.Grid.BackColor)
				: false;
		}
		#endregion
		#region ShouldSerializeHeaders
		private bool ShouldSerializeHeaders()
		{
			// Headers are serialized only when at least one exists.
			return Headers.Count > 0;
		}
		#endregion
		#region Paint events	
		/// <summary>
		/// Occurs when background is repainted and additional background drawing is required
		/// </summary>
		public event System.EventHandler<PaintBackgroundEventArgs> PaintBackground
		{

			// These accessors are synchronized like the drag events, locking the grid instance
			// while a handler is added or removed.
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.paintBackgroundHandler += value;
			}

			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.paintBackgroundHandler -= value;
			}

		}

		/// <summary>
		/// Occurs when headers are repainted and additional header drawing is required
		/// </summary>
		public event System.EventHandler<PaintHeaderEventArgs> PaintHeader
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.paintHeaderHandler += value;
			}

			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.paintHeaderHandler -= value;
			}
		}
		#endregion

	}

}
