/*
 * Exercises the grid's header and row interactions by calling its protected mouse and key handlers
 * through reflection, after placing Cursor.Position on the same point. Each test runs inside
 * UiThread.Run on a fresh GridFixture whose rows, by the assertions, start as Tea then Milk with
 * Name before Price. The helpers turn header layout into screen points (Caption, edges, the group
 * panel) and compose press, move and release calls into clicks and drags, while the tests check
 * the resulting sort, visibility, order, sizes, grouping and expansion along with the events
 * raised.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Cysavan.Net.Ui;
using Xunit;

namespace Cysavan.Net.Tests
{
	public class ColumnsTests
	{
		/// <summary>
		/// Moves the cursor to the client point and calls the grid's own mouse handler, as Windows
		/// would (the grid reads Cursor.Position).
		/// </summary>
		private static void Mouse(Grid grid, string handler, MouseButtons button, Point point)
		{
			Cursor.Position = grid.PointToScreen(point);
			// The click count is 2 only for OnMouseDoubleClick and 1 for every other handler; the
			// wheel delta is always 0.
			typeof(Grid).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(grid, new object[] { new MouseEventArgs(button, handler == "OnMouseDoubleClick" ? 2 : 1, point.X, point.Y, 0) });
		}

		private static void KeyDown(Grid grid, Keys key)
		{
			// Only the key is passed, with no modifier flags, so the grid sees a bare key press.
			typeof(Grid).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new KeyEventArgs(key) });
		}

		private static void Click(Grid grid, Point point)
		{
			// Press and release at one point with no move between them, so the grid treats it as a
			// click and not a drag.
			Mouse(grid, "OnMouseDown", MouseButtons.Left, point);
			Mouse(grid, "OnMouseUp", MouseButtons.Left, point);
		}

		private static void Drag(Grid grid, Point from, Point to)
		{
			Mouse(grid, "OnMouseDown", MouseButtons.Left, from);
			// A first small move near the press point comes before the jump to the target, as a
			// real drag produces; only the last move and the release decide where the drop lands.
			Mouse(grid, "OnMouseMove", MouseButtons.Left, new Point(from.X + 6, from.Y + 1));
			Mouse(grid, "OnMouseMove", MouseButtons.Left, to);
			Mouse(grid, "OnMouseUp", MouseButtons.Left, to);
		}

		private static ToolStripItem MenuItem(Grid grid, string text)
		{
			// Only top-level items are searched, by exact text; a missing text returns null, and
			// the callers' PerformClick then throws.
			foreach (ToolStripItem item in grid.HeaderContextMenu.Items)
				if (item.Text == text)
					return item;
			return null;
		}

		/// <summary>
		/// Clicks a menu item with the mouse through the menu's own handlers.
		/// </summary>
		private static void MenuClick(ToolStrip menu, ToolStripItem item)
		{
			// The point sits 10 px inside the item's left edge at half its height; the menu gets a
			// buttonless move, then a press and a release, in the order a real click makes them.
			Point point = new Point(item.Bounds.X + 10, item.Bounds.Y + item.Bounds.Height / 2);
			foreach (string handler in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
				menu.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(menu, new object[] { new MouseEventArgs(handler == "OnMouseMove" ? MouseButtons.None : MouseButtons.Left, 1, point.X, point.Y, 0) });
		}

		private static Point Caption(Column column)
		{
			Header.Impl.XVector x = column.Header.impl.GetVisibleXVector(column);
			// X is the middle of the column's visible span shifted by the level-0 hierarchical
			// indent, e.g. indent 0, X 100, width 80 gives 140; Y is the middle of the column
			// panel at the bottom of the header.
			return new Point(PaintHelper.HierarchicalIndent(column.Header.Grid, 0) + x.X + x.Width / 2, column.Header.Height - column.Header.ColumnPanelHeight / 2);
		}

		private static string Names(Grid grid)
		{
			List<string> names = new List<string>();
			foreach (Row row in grid.Rows)
				names.Add(row["Name"].Text);
			// Row Name texts in display order, e.g. "Milk,Tea" after an ascending sort.
			return string.Join(",", names);
		}

		[Fact]
		public void ClickingACaptionCyclesItsSortAndSortableFalseIgnoresClicks()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					int changes = 0;
					f.Grid.SortChanged += delegate { changes++; };
					Column name = f.Header["Name"];
					Click(f.Grid, Caption(name));
					Assert.Equal(SortDirection.Ascending, name.SortDirection);
					Assert.Equal("Milk,Tea", Names(f.Grid));
					// Clicks cycle Ascending, Descending, Undefined, and each raises SortChanged
					// once, hence 3 after the third click.
					Click(f.Grid, Caption(name));
					Assert.Equal(SortDirection.Descending, name.SortDirection);
					Assert.Equal("Tea,Milk", Names(f.Grid));
					Click(f.Grid, Caption(name));
					Assert.Equal(SortDirection.Undefined, name.SortDirection);
					Assert.Equal(3, changes);
					Column price = f.Header["Price"];
					price.Sortable = false;
					// With Sortable false the click gives the column no sort level (-1) and raises
					// no SortChanged, so the count stays 3.
					Click(f.Grid, Caption(price));
					Assert.Equal(-1, price.SortLevel);
					Assert.Equal(3, changes);
				}
			});
		}

		[Fact]
		public void HeaderMenuSortsTogglesColumnsAndOpensTheConfigurator()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Column name = f.Header["Name"];
					Mouse(f.Grid, "OnMouseDown", MouseButtons.Right, Caption(name));
					Assert.True(f.Grid.HeaderContextMenu.Visible);
					// Menu items are found by their exact captions, which are in Russian.
					MenuItem(f.Grid, "Сортировать Name по возрастанию").PerformClick();
					Assert.Equal(SortDirection.Ascending, name.SortDirection);
					Assert.Equal("Milk,Tea", Names(f.Grid));

					Mouse(f.Grid, "OnMouseDown", MouseButtons.Right, Caption(name));
					// A mouse click through the menu's handlers, not PerformClick, is used here
					// because the test then checks that the menu stays open after a column is
					// toggled.
					MenuClick(f.Grid.HeaderContextMenu, MenuItem(f.Grid, "Price"));
					Assert.False(f.Header["Price"].Visible);
					Assert.True(f.Grid.HeaderContextMenu.Visible);
					MenuItem(f.Grid, "Убрать всю сортировку").PerformClick();
					Assert.Equal(SortDirection.Undefined, name.SortDirection);

					// The posted delegate runs once the configurator's message loop is pumping
					// inside the PerformClick below; it unchecks the first list entry and presses
					// the accept button, which the final assertion shows hides Name.
					f.Grid.BeginInvoke(new MethodInvoker(delegate
					{
						foreach (Form form in Application.OpenForms)
							if (form is ColumnConfiguratorForm)
							{
								((CheckedListBox)form.Controls[0]).SetItemChecked(0, false);
								form.AcceptButton.PerformClick();
							}
					}));
					Mouse(f.Grid, "OnMouseDown", MouseButtons.Right, Caption(name));
					MenuItem(f.Grid, "Настройки таблицы").PerformClick();
					Assert.False(name.Visible);
				}
			});
		}

		[Fact]
		public void DraggingACaptionOffTheHeaderHidesTheColumnAndTheMenuShowsItAgain()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Column price = f.Header["Price"];
					List<Column> changed = new List<Column>();
					f.Grid.ColumnVisibilityChanged += (sender, e) => changed.Add(e.Column);
					Point from = Caption(price);
					// Dropping 60 px below the header hides Price and raises
					// ColumnVisibilityChanged exactly once, for Price.
					Drag(f.Grid, from, new Point(from.X, f.Header.Height + 60));
					Assert.False(price.Visible);
					Assert.Equal(new[] { price }, changed);
					Mouse(f.Grid, "OnMouseDown", MouseButtons.Right, Caption(f.Header["Name"]));
					// The hidden column's menu item is unchecked, and clicking it shows the column
					// again.
					ToolStripMenuItem item = (ToolStripMenuItem)MenuItem(f.Grid, "Price");
					Assert.False(item.Checked);
					item.PerformClick();
					Assert.True(price.Visible);
				}
			});
		}

		[Fact]
		public void DroppingACaptionOnTheRightHalfOfAnotherPlacesItAfter()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Column name = f.Header["Name"];
					Column price = f.Header["Price"];
					List<string> events = new List<string>();
					f.Grid.ColumnMoving += (sender, e) => events.Add("moving " + e.Column.Id);
					f.Grid.ColumnMoved += (sender, e) => events.Add("moved " + e.Column.Id);
					Point target = Caption(price);
					// The drop lands 10 px right of Price's caption centre, on its right half, so
					// Name moves after Price; ColumnMoving and ColumnMoved each fire once, in that
					// order.
					Drag(f.Grid, Caption(name), new Point(target.X + 10, target.Y));
					Assert.Equal(0, price.VisibleIndex);
					Assert.Equal(1, name.VisibleIndex);
					Assert.Equal(new[] { "moving Name", "moved Name" }, events);
				}
			});
		}

		[Fact]
		public void DraggingACaptionEdgeResizesTheColumnAndDoubleClickFitsIt()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Column name = f.Header["Name"];
					List<int> widths = new List<int>();
					f.Grid.ColumnWidthChanged += (sender, e) => widths.Add(e.Column.Width);
					// Two pixels inside Name's right border, counted from the indent, the hit test
					// reports a column separator.
					Point edge = new Point(PaintHelper.HierarchicalIndent(f.Grid, 0) + name.Width - 2, Caption(name).Y);
					Assert.Equal(HitTestInfo.ColumnSeparator, f.Grid.HitTest(edge));
					Mouse(f.Grid, "OnMouseDown", MouseButtons.Left, edge);
					Mouse(f.Grid, "OnMouseMove", MouseButtons.Left, new Point(edge.X + 30, edge.Y));
					Mouse(f.Grid, "OnMouseUp", MouseButtons.Left, new Point(edge.X + 30, edge.Y));
					// The edge moved 30 px right, so the width 80 grows to 110, and the last
					// ColumnWidthChanged reports 110.
					Assert.Equal(110, name.Width);
					Assert.Equal(110, widths[widths.Count - 1]);
					edge.X += 30;
					// The double click is made on the edge's new position; it fits Name to its
					// content, somewhere between 20 and 60.
					Mouse(f.Grid, "OnMouseDoubleClick", MouseButtons.Left, edge);
					Assert.InRange(name.Width, 20, 60);
					int fitted = name.Width;
					name.Width = 200;
					// Fitting through AdjustColumns from a width of 200 yields the same width as
					// the double click did.
					f.Header.AdjustColumns(true, false);
					Assert.Equal(fitted, name.Width);
				}
			});
		}

		[Fact]
		public void DraggingARowSelectorEdgeResizesTheRowAndDoubleClickFitsIt()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					f.Grid.RowSelector.Visible = true;
					f.Grid.RowSelector.Resizable = true;
					// Pumping lets the grid lay out the newly shown row selector before any bounds
					// are read.
					UiThread.Pump(10);
					Row tea = f.Grid.Rows[0];
					int height = tea.Height;
					List<Row> changed = new List<Row>();
					f.Grid.RowHeightChanged += (sender, e) => changed.Add(e.Row);
					// At x 5 inside the selector, 2 px above Tea's bottom, the hit test reports a
					// row separator.
					Point edge = new Point(5, tea.Bounds.Bottom - 2);
					Assert.Equal(HitTestInfo.RowSeparator, f.Grid.HitTest(edge));
					// The drag ends 20 px lower, so Tea grows by exactly 20 and RowHeightChanged
					// last reports Tea.
					Drag(f.Grid, edge, new Point(edge.X, edge.Y + 20));
					Assert.Equal(height + 20, tea.Height);
					Assert.Equal(tea, changed[changed.Count - 1]);
					tea["Name"].Value = "A tea with a name far too long for its column";
					Mouse(f.Grid, "OnMouseDoubleClick", MouseButtons.Left, new Point(5, tea.Bounds.Bottom - 2));
					Row milk = f.Grid.Rows[1];
					milk.Adjust();
					// Both rows are fitted, Tea by the double click and Milk by Adjust, and the
					// test expects equal heights despite Tea's long name.
					Assert.Equal(milk.Height, tea.Height);
				}
			});
		}

		[Fact]
		public void ClickingTheRowSelectorFocusesAndSelectsTheRow()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					f.Grid.RowSelector.Visible = true;
					UiThread.Pump(10);
					Row milk = f.Grid.Rows[1];
					// The selector is 20 px wide from the left edge and spans the row's height.
					Assert.Equal(new Rectangle(0, milk.Bounds.Y, 20, milk.Height), milk.RowSelectorBounds);
					Point selector = new Point(10, milk.Bounds.Y + milk.Height / 2);
					Assert.Equal(HitTestInfo.RowSelector, f.Grid.HitTest(selector));
					// The click focuses Milk and selects it alone; Tea stays unselected.
					Click(f.Grid, selector);
					Assert.Equal(milk, f.Grid.FocusedRow);
					Assert.True(milk.Selected);
					Assert.False(f.Grid.Rows[0].Selected);
				}
			});
		}

		[Fact]
		public void DraggingACaptionIntoTheGroupPanelGroupsTheRowsAndBackUngroups()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					f.Header.GroupingEnabled = true;
					UiThread.Pump(10);
					Column name = f.Header["Name"];
					int groupings = 0;
					f.Grid.GroupingChanged += delegate { groupings++; };
					// A point 16 px into the group panel, offset by the indent for level -1, at
					// half the panel's height.
					Point panel = new Point(PaintHelper.HierarchicalIndent(f.Grid, -1) + 16, f.Header.GroupPanelHeight / 2);
					Drag(f.Grid, Caption(name), new Point(panel.X + 50, panel.Y));
					Assert.True(name.Grouped);
					Assert.False(name.Visible);
					Assert.Equal(1, groupings);
					// Grouping by Name gives one group per distinct name, each expanded over its
					// one row: group, Tea, group, Milk, so 4 rows.
					Assert.Equal(4, f.Grid.Rows.Count);
					Row group = f.Grid.Rows[0];
					Assert.True(group.IsGroup);
					Assert.True(group.Expanded);
					Assert.Equal(group, f.Grid.Rows[1].Parent);
					// After the drop the panel point now hits the grouped column, which is where
					// the drag back starts.
					Assert.Equal(HitTestInfo.GroupedColumn, f.Grid.HitTest(panel));

					// Dropping the grouped column back on Price's caption ungroups, shows Name
					// again and leaves the 2 plain rows.
					Drag(f.Grid, panel, Caption(f.Header["Price"]));
					Assert.False(name.Grouped);
					Assert.True(name.Visible);
					Assert.Equal(2, groupings);
					Assert.Equal(2, f.Grid.Rows.Count);
					Assert.False(f.Grid.Rows[0].IsGroup);
				}
			});
		}

		[Fact]
		public void ChildRowsExpandAndCollapseUnderTheirOwnHeader()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Header child = new Header();
					child.Add(new Column("Name", "Kind", 100, ContentAlignment.MiddleLeft));
					f.Grid.Headers.Add(child);
					Row tea = f.Grid.Rows[0];
					tea.Add(new Stock { Name = "Green" });
					// Pumping after adding a child header and a child row lets the grid lay them
					// out before bounds are read.
					UiThread.Pump(10);
					List<string> events = new List<string>();
					bool veto = false;
					f.Grid.RowExpansionChanging += (sender, e) => { events.Add("changing " + e.NewValue); e.Cancel = veto; };
					f.Grid.RowExpansionChanged += (sender, e) => events.Add("changed " + e.Row.Expanded);

					Rectangle button = tea.ExpandButtonBounds;
					Click(f.Grid, new Point(button.X + button.Width / 2, button.Y + button.Height / 2));
					Assert.True(tea.Expanded);
					// Expanding Tea inserts its one child, Green, under the child header, so 3
					// rows.
					Assert.Equal(3, f.Grid.Rows.Count);
					Row green = f.Grid.Rows[1];
					Assert.Equal("Green", green["Name"].Text);
					Assert.Equal(child, green.Header);
					// Half the child header's height above Green's top lands on the child header's
					// caption, which the hit tests report.
					Point caption = new Point(green["Name"].VisibleBounds.X + 10, green.Bounds.Top - child.Height / 2);
					Assert.Equal(HitTestInfo.Column, f.Grid.HitTest(caption));
					Assert.Equal(child, f.Grid.HitTests.HeaderTest(caption));

					veto = true;
					// With the veto set, RowExpansionChanging fires with False but is cancelled,
					// so no changed event follows and Tea stays expanded; the second double click
					// repeats the changing event and then collapses.
					Mouse(f.Grid, "OnMouseDoubleClick", MouseButtons.Left, f.Center(tea["Name"]));
					Assert.True(tea.Expanded);
					veto = false;
					Mouse(f.Grid, "OnMouseDoubleClick", MouseButtons.Left, f.Center(tea["Name"]));
					Assert.False(tea.Expanded);
					Assert.Equal(2, f.Grid.Rows.Count);
					Assert.Equal(new[] { "changing True", "changed True", "changing False", "changing False", "changed False" }, events);
					tea.Focused = true;
					// On the focused row, Right expands it and Left collapses it again.
					KeyDown(f.Grid, Keys.Right);
					Assert.True(tea.Expanded);
					KeyDown(f.Grid, Keys.Left);
					Assert.False(tea.Expanded);

					f.Grid.Hierarchy.ExpandAll();
					Assert.True(tea.Expanded);
					f.Grid.Hierarchy.CollapseAll();
					Assert.False(tea.Expanded);
				}
			});
		}
	}
}
