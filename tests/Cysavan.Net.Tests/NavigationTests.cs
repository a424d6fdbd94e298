/*
 * Drives the grid from GridFixture through its protected key and mouse handlers, called by
 * reflection. It checks keyboard and wheel navigation, focus events, click and lasso selection,
 * and the column filters opened from a caption's filter icon. The mouse helpers move the real
 * cursor before each call. A filter's drop-down is handled inside the mouse-down call, which
 * returns only after the drop-down has closed, as the assertions right after it expect. So the
 * work for the drop-down is posted beforehand with InDropDown, and it runs once the drop-down form
 * appears in Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Cysavan.Net.Filters;
using Cysavan.Net.Ui;
using Xunit;

namespace Cysavan.Net.Tests
{
	/// <summary>
	/// Focus, keyboard and mouse navigation, selection and column filters, driven through the grid's
	/// own key and mouse handlers.
	/// </summary>
	public class NavigationTests
	{
		/// <summary>
		/// Calls a protected Control handler such as OnKeyDown by name. The lookup is on Control,
		/// but invoking a virtual method through reflection still runs the grid's override.
		/// </summary>
		private static void Send(Control control, string handler, EventArgs e)
		{
			typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		private static void Key(Grid grid, Keys keys)
		{
			Send(grid, "OnKeyDown", new KeyEventArgs(keys));
		}

		/// <summary>
		/// Puts the cursor on the grid's point (the grid reads Cursor.Position), then sends OnMouse + what.
		/// </summary>
		private static void Mouse(Grid grid, string what, Point point, MouseButtons button = MouseButtons.Left, int delta = 0)
		{
			Cursor.Position = grid.PointToScreen(point);
			Send(grid, "OnMouse" + what, new MouseEventArgs(button, 1, point.X, point.Y, delta));
		}

		private static void Click(Grid grid, Point point)
		{
			// Down then Up at the same point, so the grid sees a click with no movement in
			// between.
			Mouse(grid, "Down", point);
			Mouse(grid, "Up", point);
		}

		/// <summary>
		/// The visible indices of the selected rows, in the order the selection lists them.
		/// </summary>
		private static string Selected(Grid grid)
		{
			// An empty selection gives an empty string, as the vetoed click below expects.
			return string.Join(",", grid.Selection.Select(row => row.VisibleIndex));
		}

		/// <summary>
		/// The point of the column's filter icon: the right end of its caption, above the first row.
		/// </summary>
		private static Point FilterIcon(GridFixture f, string column)
		{
			Rectangle cell = f.Grid.Rows[0][column].VisibleBounds;
			return new Point(cell.Right - 5, cell.Top - 5);
		}

		/// <summary>
		/// Posts work that runs on the control of a column filter's drop-down once it is shown
		/// (it is looked for again on each turn of the message loop, a few hundred times at most).
		/// </summary>
		private static void InDropDown(Control grid, Action<Control> action, int tries = 500)
		{
			// BeginInvoke queues the search instead of running it now. It runs when a message loop
			// next turns, which happens while the mouse-down call waits on the drop-down.
			grid.BeginInvoke(new MethodInvoker(delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form.Visible && form.GetType().Name == "DropDownForm")
					{
						action(form.Controls[0]);
						return;
					}
				// Each miss posts the search again with one try fewer. With the default of 500 it
				// is posted at most 501 times, and after that the action never runs.
				if (tries > 0)
					InDropDown(grid, action, tries - 1);
			}));
		}

		/// <summary>
		/// Serves itself as the editor service of a drop-down that closes at once.
		/// </summary>
		private sealed class DropDownHost : IServiceProvider, IWindowsFormsEditorService
		{
			/// <summary>
			/// Every service request is answered with this same object, so the filter gets it as
			/// its editor service. DropDownControl and CloseDropDown return at once without showing
			/// anything.
			/// </summary>
			public object GetService(Type serviceType) { return this; }
			public void CloseDropDown() { }
			public void DropDownControl(Control control) { }
			public DialogResult ShowDialog(Form dialog) { return DialogResult.None; }
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			// Searches all descendants and takes the first control with that name. Indexing the
			// empty array throws IndexOutOfRangeException if none is found.
			return (T)parent.Controls.Find(name, true)[0];
		}

		[Fact]
		public void KeysMoveFocusAndSelection()
		{
			UiThread.Run(delegate
			{
				// 40 extra rows give 42 in all, more than the 300 px form shows at once, so paging
				// and scrolling have room.
				using (GridFixture f = new GridFixture(40))
				{
					Grid grid = f.Grid;
					Key(grid, Keys.Home);
					Key(grid, Keys.Down);
					Assert.Equal(1, grid.FocusedRow.VisibleIndex);
					Assert.Equal("1", Selected(grid));
					// Shift extends the selection from row 1 to the newly focused row 2.
					Key(grid, Keys.Down | Keys.Shift);
					Assert.Equal("1,2", Selected(grid));
					// Under Mono the form takes Ctrl+arrows for itself unless the grid asks for them.
					Assert.True((bool)typeof(Grid).GetMethod("IsInputKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { Keys.Down | Keys.Control }));
					// Ctrl moves the focus alone: row 3 takes the focus while the selection stays
					// 1,2.
					Key(grid, Keys.Down | Keys.Control);
					Assert.Equal(3, grid.FocusedRow.VisibleIndex);
					Assert.Equal("1,2", Selected(grid));

					int bottom = grid.Rows.BottomFullyVisibleRow.VisibleIndex;
					// The first PageDown stops at the last fully visible row without scrolling.
					// Space then moves the focus past that row and scrolls.
					Key(grid, Keys.PageDown);
					Assert.Equal(bottom, grid.FocusedRow.VisibleIndex);
					Assert.Equal(0, grid.ScrollManager.VerticalPosition);
					Key(grid, Keys.Space);
					Assert.True(grid.FocusedRow.VisibleIndex > bottom);
					Assert.True(grid.ScrollManager.VerticalPosition > 0);
					Key(grid, Keys.End);
					// 41 is the last of the 42 rows.
					Assert.Equal(41, grid.FocusedRow.VisibleIndex);
					// With the view back at the top and the focus already on the last row,
					// PageDown keeps the focus there and scrolls toward it instead.
					grid.ScrollManager.VerticalPosition = 0;
					Key(grid, Keys.PageDown);
					Assert.Equal(41, grid.FocusedRow.VisibleIndex);
					Assert.True(grid.ScrollManager.VerticalPosition > 0);
					Key(grid, Keys.Home);
					Assert.Equal(0, grid.ScrollManager.VerticalPosition);

					// Ctrl+A selects all 42 rows; Escape then clears both the selection and the
					// focus.
					Key(grid, Keys.A | Keys.Control);
					Assert.Equal(42, grid.Selection.Count);
					Key(grid, Keys.Escape);
					Assert.Equal(0, grid.Selection.Count);
					Assert.Null(grid.FocusedRow);

					// In cell mode, Right from the last column (Price) wraps to the first column
					// of the next row. Left from the first column wraps back to Price on the
					// previous row.
					grid.FocusSettings.Mode = FocusMode.Cell;
					grid.Rows[0].Focused = true;
					f.Header["Price"].Focused = true;
					Key(grid, Keys.Right);
					Assert.Equal(1, grid.FocusedRow.VisibleIndex);
					Assert.Equal("Name", f.Header.FocusedColumn.Id);
					Key(grid, Keys.Left);
					Assert.Equal(0, grid.FocusedRow.VisibleIndex);
					Assert.Equal("Price", f.Header.FocusedColumn.Id);

					grid.FocusSettings.Mode = FocusMode.Row;
					// The child of row 0 shows as row 1 only while row 0 is expanded. Return on
					// the focused row 0 toggles that, so the second Return folds it again and Milk
					// is back at index 1.
					grid.Rows[0].Add(new Stock { Name = "Green tea", Price = 2 });
					Key(grid, Keys.Return);
					Assert.Equal("Green tea", grid.Rows[1]["Name"].Text);
					Key(grid, Keys.Return);
					Assert.Equal("Milk", grid.Rows[1]["Name"].Text);
				}
			});
		}

		[Fact]
		public void WheelScrollsOrMovesTheFocus()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture(40))
				{
					Grid grid = f.Grid;
					List<ScrollEventArgs> scrolls = new List<ScrollEventArgs>();
					grid.Scroll += delegate(object sender, ScrollEventArgs e) { scrolls.Add(e); };
					// A notch of delta 120 scrolls by the system's wheel-lines setting: 3 rows
					// when that setting is 3. A negative delta scrolls down and a positive one
					// back up.
					int lines = SystemInformation.MouseWheelScrollLines;
					Point point = f.Center(grid.Rows[0]["Name"]);
					Mouse(grid, "Wheel", point, MouseButtons.None, -120);
					Assert.Equal(lines, grid.ScrollManager.VerticalPosition);
					// The Scroll event reports a vertical scroll with the new position as its
					// value.
					Assert.Equal(ScrollOrientation.VerticalScroll, scrolls[0].ScrollOrientation);
					Assert.Equal(lines, scrolls[0].NewValue);
					Mouse(grid, "Wheel", point, MouseButtons.None, 120);
					Assert.Equal(0, grid.ScrollManager.VerticalPosition);

					// In this mode a notch moves the focus by the same number of rows and selects
					// only the newly focused row, instead of scrolling.
					grid.Navigation.MouseWheelBehaviour = MouseWheelBehaviour.MoveFocusAndSelection;
					grid.Rows[0].Focused = true;
					Mouse(grid, "Wheel", point, MouseButtons.None, -120);
					Assert.Equal(lines, grid.FocusedRow.VisibleIndex);
					Assert.Equal(lines.ToString(), Selected(grid));
				}
			});
		}

		[Fact]
		public void FocusGoesToOneRowOrCell()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Grid grid = f.Grid;
					List<string> changes = new List<string>();
					grid.FocusedRowChanged += delegate(object sender, FocusedRowEventArgs e)
					{
						// Each change is recorded as previous>new, with - standing for no row.
						changes.Add((e.PrevRow == null ? "-" : e.PrevRow["Name"].Text) + ">" + (e.Row == null ? "-" : e.Row["Name"].Text));
					};
					grid.FocusedRow = grid.Rows[1];
					Assert.True(grid.Rows[1].Focused);
					grid.Rows[0].Focused = true;
					Assert.False(grid.Rows[1].Focused);
					Assert.Equal(grid.Rows[0], grid.FocusedRow);
					grid.FocusSettings.Clear();
					Assert.Null(grid.FocusedRow);
					grid.Rows[1].Focused = true;
					grid.Rows[1].Remove();
					// The five events come from setting the property, focusing row 0, Clear,
					// focusing Milk again, and removing the focused row, which leaves no focus.
					Assert.Equal(new[] { "->Milk", "Milk>Tea", "Tea>-", "->Milk", "Milk>-" }, changes);

					int modeChanges = 0;
					grid.FocusModeChanged += delegate { modeChanges++; };
					// Switching to cell mode raises FocusModeChanged once. Focusing Price makes it
					// the header's focused column, and Name is checked not to hold focus.
					grid.FocusSettings.Mode = FocusMode.Cell;
					f.Header["Price"].Focused = true;
					Assert.Equal(1, modeChanges);
					Assert.Equal(f.Header["Price"], f.Header.FocusedColumn);
					Assert.False(f.Header["Name"].Focused);
				}
			});
		}

		[Fact]
		public void ClicksSelectRowsUnlessVetoed()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture(2))
				{
					Grid grid = f.Grid;
					// In-place editing is off, so clicks only select and focus.
					grid.EditInPlace.Enabled = false;
					Click(grid, f.Center(grid.Rows[1]["Price"]));
					Assert.Equal("1", Selected(grid));
					Assert.Equal(1, grid.FocusedRow.VisibleIndex);
					// Setting Selected adds to the selection. Row 0 was added last, yet the list
					// reads 0,1,3.
					grid.Rows[3].Selected = true;
					grid.Rows[0].Selected = true;
					Assert.Equal("0,1,3", Selected(grid));

					// The handler vetoes selecting Item0 by forcing the new state to false. The
					// click on it still clears the old selection and moves the focus to that row.
					grid.SelectionChanging += delegate(object sender, GridRowSelectionEventArgs e)
					{
						if (e.Row["Name"].Text == "Item0")
							e.NewSelectionState = false;
					};
					Click(grid, f.Center(grid.Rows[2]["Name"]));
					Assert.Equal("", Selected(grid));
					Assert.Equal(2, grid.FocusedRow.VisibleIndex);
					// Item1 is not vetoed, so a plain click selects it alone.
					Click(grid, f.Center(grid.Rows[3]["Name"]));
					Assert.Equal("3", Selected(grid));

					// A click 20 px below the last row hits no row and clears both the selection
					// and the focus.
					Rectangle last = grid.Rows[3].Bounds;
					Click(grid, new Point(last.X + 20, last.Bottom + 20));
					Assert.Equal(0, grid.Selection.Count);
					Assert.Null(grid.FocusedRow);
				}
			});
		}

		[Fact]
		public void LassoSelectsTheRowsItTouches()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture(3))
				{
					Grid grid = f.Grid;
					grid.EditInPlace.Enabled = false;
					Point start = f.Center(grid.Rows[0]["Name"]);
					// The lasso selects every row between the press and the current point. Moving
					// back from row 3 to row 2 drops row 3, and the release keeps what the last
					// move chose.
					Mouse(grid, "Down", start);
					Mouse(grid, "Move", f.Center(grid.Rows[1]["Name"]));
					Mouse(grid, "Move", f.Center(grid.Rows[3]["Price"]));
					Assert.Equal("0,1,2,3", Selected(grid));
					Mouse(grid, "Move", f.Center(grid.Rows[2]["Price"]));
					Assert.Equal("0,1,2", Selected(grid));
					Mouse(grid, "Up", f.Center(grid.Rows[2]["Price"]));
					Assert.Equal("0,1,2", Selected(grid));
				}
			});
		}

		[Fact]
		public void StringFilterFromTheCaptionIconHidesRowsAndTheHeaderSelectorClearsIt()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture(2))
				{
					Grid grid = f.Grid;
					// The filter is set before the hit test, because only a column with a filter
					// is expected to show the icon.
					f.Header["Name"].Filter = new StringFilter();
					Point icon = FilterIcon(f, "Name");
					Assert.Equal(HitTestInfo.ColumnFilterIcon, grid.HitTest(icon));
					int whileTyping = 0;
					// Setting the text already filters: the count read before Return is 2, the
					// same as after it. The match ignores case, since ITEM finds Item0 and Item1.
					InDropDown(grid, delegate(Control box)
					{
						box.Text = "ITEM";
						whileTyping = grid.Rows.Count;
						Send(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
					});
					Mouse(grid, "Down", icon);
					Assert.Equal(2, whileTyping);
					Assert.Equal(2, grid.Rows.Count);
					Assert.Equal("Item0", grid.Rows[0]["Name"].Text);

					// A press at x = 2 at the caption's height clears the filter, bringing back
					// all four rows.
					Mouse(grid, "Down", new Point(2, icon.Y));
					Assert.Equal(4, grid.Rows.Count);

					// Opened a second time with no column, as a plain drop-down editor.
					StringFilter alone = new StringFilter();
					// DropDownHost returns from DropDownControl at once, so each EditValue call
					// comes back without user input. Nothing is asserted beyond neither call
					// throwing.
					alone.EditValue(null, new DropDownHost(), null);
					alone.EditValue(null, new DropDownHost(), null);
				}
			});
		}

		[Fact]
		public void NumericFilterReadsTheDecimalSeparator()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Grid grid = f.Grid;
					f.Header["Price"].Filter = new NumericComparingFilter();
					InDropDown(grid, delegate(Control editor)
					{
						// Equal to 1.5 keeps Tea (1.5) and hides Milk (0.25).
						Find<RadioButton>(editor, "rbEqual").Checked = true;
						Find<TextBox>(editor, "tbValue").Text = "1.5";
						Find<Button>(editor, "btnCheck").PerformClick();
					});
					Mouse(grid, "Down", FilterIcon(f, "Price"));
					Assert.Equal(1, grid.Rows.Count);
					Assert.Equal("Tea", grid.Rows[0]["Name"].Text);

					// In German "1.000" is a thousand: the group separator is dropped.
					InDropDown(grid, delegate(Control editor)
					{
						// The culture is switched only inside the drop-down action and reset after
						// the click. Less than 1000 then keeps both rows, whereas reading the text
						// as 1.0 would keep only Milk. The count of 2 also shows that the new
						// condition replaced the earlier one.
						Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
						Find<RadioButton>(editor, "rbLess").Checked = true;
						Find<TextBox>(editor, "tbValue").Text = "1.000";
						Find<Button>(editor, "btnCheck").PerformClick();
						Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
					});
					Mouse(grid, "Down", FilterIcon(f, "Price"));
					Assert.Equal(2, grid.Rows.Count);
				}
			});
		}

		[Fact]
		public void ValueEqualityFilterMatchesTheChosenTextOnANumericColumn()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Grid grid = f.Grid;
					f.Header["Price"].Filter = new ValueEqualityDropdownFilter();
					string offered = null;
					InDropDown(grid, delegate(Control list)
					{
						ListBox box = (ListBox)list;
						offered = string.Join("|", box.Items.Cast<object>());
						// The list offers an empty first entry followed by the column's formatted
						// texts. So the chosen item is the text "1.50", not the number 1.5, and
						// matching on it keeps Tea alone.
						box.SelectedItem = "1.50";
					});
					Mouse(grid, "Down", FilterIcon(f, "Price"));
					Assert.Equal("|0.25|1.50", offered);
					Assert.Equal(1, grid.Rows.Count);
					Assert.Equal("Tea", grid.Rows[0]["Name"].Text);
				}
			});
		}
	}
}
