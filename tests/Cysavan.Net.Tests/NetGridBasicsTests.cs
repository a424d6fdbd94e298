/*
 * Runs each job of the NetGridBasics sample on its GridForm, reaching the grid by the control name
 * "grid" and the side controls by their names. Clicks go through the grid's protected mouse
 * handlers after the real cursor is moved. Edits post a task before the click that fills the
 * in-place editor and presses Enter once it is open. Painting is checked by drawing the grid into
 * a bitmap and reading pixels. Points inside a cell are measured from VirtualBounds, so they
 * follow the sample's column widths.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Cysavan.Net.Ui;
using NetGridBasics;
using Xunit;

namespace Cysavan.Net.Tests
{
	/// <summary>
	/// The jobs of NetGridBasics (B1-B11), each through GridForm as its Program creates it, shown.
	/// Data.xml holds ten products; eight cost at most 500 and show at start.
	/// </summary>
	public class NetGridBasicsTests
	{
		/// <summary>
		/// The form is shown and messages are pumped before the test runs, so bounds are laid out.
		/// The using disposes the form even when an assertion throws.
		/// </summary>
		private static void WithForm(Action<GridForm, Grid> test)
		{
			UiThread.Run(delegate
			{
				using (GridForm form = new GridForm())
				{
					form.Show();
					UiThread.Pump(30);
					test(form, (Grid)form.Controls["grid"]);
				}
			});
		}

		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		// A left press and release at a point of the grid, with the cursor there, as the grid receives a click.
		private static void Click(Grid grid, Point point)
		{
			Cursor.Position = grid.PointToScreen(point);
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { e });
			typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { e });
		}

		// Clicks the cell; while its editor runs over the cell (the grid's front child), types the
		// text into the editor and presses Enter there.
		private static void Edit(Grid grid, Cell cell, string text)
		{
			// Posted before the click, this runs in the first message loop that turns afterwards,
			// at the latest in the DoEvents below. If no cell is being edited by then, it does
			// nothing.
			grid.BeginInvoke(new MethodInvoker(delegate
			{
				if (grid.EditInPlace.EditingCell == null)
					return;
				Control editor = grid.Controls[0];
				editor.Text = text;
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, new object[] { new KeyEventArgs(Keys.Enter) });
			}));
			// The click lands on the horizontal middle of the cell.
			Click(grid, At(cell, cell.VirtualBounds.Width / 2));
			Application.DoEvents();
		}

		/// <summary>
		/// The whole grid is rendered again on each call, so the pixel reflects the state at that
		/// moment.
		/// </summary>
		private static Color Pixel(Grid grid, Point point)
		{
			using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height))
			{
				grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
				return bitmap.GetPixel(point.X, point.Y);
			}
		}

		private static Point At(Cell cell, int x)
		{
			Rectangle bounds = cell.VirtualBounds;
			// x is an offset from the cell's left edge, and y is the cell's vertical middle.
			// Bounds at (200, 40) sized 100×20 with x = 8 give (208, 50).
			return new Point(bounds.X + x, bounds.Y + bounds.Height / 2);
		}

		[Fact]
		public void B1_WindowShowsTheProductsInNineColumns()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				Assert.Equal("Cysavan.Net Grid", form.Text);
				Assert.NotNull(form.Icon);
				Assert.Equal(9, grid.Headers[0].Columns.Count);
				Assert.Equal(8, grid.Rows.Count);
				Assert.Equal("Desk Lamp", grid.Rows[0]["Name"].Text);
				Assert.Equal(24.5, grid.Rows[0]["Price"].Value);
			});
		}

		[Fact]
		public void B2_FourCellsFlashAtStart()
		{
			// Checked as the form comes up: the flashes last 3 s, which a slow first paint may use up.
			UiThread.Run(delegate
			{
				using (GridForm form = new GridForm())
				{
					// The highlight colours are read before Show, while the flashes are still set.
					Grid grid = (Grid)form.Controls["grid"];
					Assert.Equal(Color.DodgerBlue, grid.Rows[3][1].HighlightColor);
					Assert.Equal(Color.Pink, grid.Rows[4][3].HighlightColor);
					Assert.Equal(Color.Green, grid.Rows[5][7].HighlightColor);
					Assert.Equal(Color.Black, grid.Rows[6][8].HighlightColor);
					// Cells are indexed by column position here. A cell that was not flashed
					// reports Color.Empty.
					Assert.Equal(Color.Empty, grid.Rows[0][1].HighlightColor);
					form.Show();
				}
			});
		}

		[Fact]
		public void B3_PriceBoxesShowTheRowsInTheInclusiveRange()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				// Raising the upper bound to 600 adds one product. A lower bound of 500 then
				// leaves two, and the first row priced exactly 500 shows that the bound itself
				// passes.
				Find<NumericUpDown>(form, "numHighPrice").Value = 600;
				Assert.Equal(9, grid.Rows.Count);
				Find<NumericUpDown>(form, "numLowPrice").Value = 500;
				Assert.Equal(2, grid.Rows.Count);
				Assert.Equal(500.0, grid.Rows[0]["Price"].Value);
			});
		}

		[Fact]
		public void B4_SearchHighlightsTheCellsWhoseTextEqualsIt()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				TextBox search = Find<TextBox>(form, "txt_Search");
				Rectangle name = grid.Rows[1]["Name"].VisibleBounds;
				// The probe sits 4 px in from the name cell's top-right corner.
				Point probe = new Point(name.Right - 4, name.Y + 4);
				Color plain = Pixel(grid, probe);
				search.Text = "Office Chair";
				// A match darkens the cell. The lowercase text brings back the plain colour, so
				// the search is case-sensitive, and an empty search highlights nothing.
				Assert.True(Pixel(grid, probe).GetBrightness() < plain.GetBrightness());
				search.Text = "office chair";
				Assert.Equal(plain, Pixel(grid, probe));
				search.Text = "";
				Assert.Equal(plain, Pixel(grid, probe));
			});
		}

		[Fact]
		public void B5_PlusAndMinusChangeQuantityAndTotalFollows()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				Row row = grid.Rows[2];
				// A click 8 px from the right edge hits plus, and 8 px from the left hits minus.
				// Two minus clicks take 11 to 9, and a click 40 px in changes nothing.
				Click(grid, At(row["Quantity"], row["Quantity"].VirtualBounds.Width - 8));
				Assert.Equal(11, row["Quantity"].Value);
				// Total is read right after the click, so it must already follow the new quantity.
				Assert.Equal("13.57 H", row["Total"].Text);
				Click(grid, At(row["Quantity"], 8));
				Click(grid, At(row["Quantity"], 8));
				Assert.Equal(9, row["Quantity"].Value);
				Click(grid, At(row["Quantity"], 40));
				Assert.Equal(9, row["Quantity"].Value);
			});
		}

		[Fact]
		public void B6_ClickingAvailabilityFlipsIt()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				Cell cell = grid.Rows[2]["IsAvailable"];
				// The cell starts with empty text. The first click makes it true and the second
				// false.
				Assert.Equal("", cell.Text);
				Click(grid, At(cell, 20));
				Assert.Equal(true, cell.Value);
				Click(grid, At(cell, 20));
				Assert.Equal(false, cell.Value);
			});
		}

		[Fact]
		public void B7_ClickingABulletSetsColor()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				Cell cell = grid.Rows[0]["Color"];
				// A 100 px cell centres its five 16 px bullets from x = 10: the fourth is yellow.
				Point yellow = At(cell, 10 + 3 * 16 + 8);
				Click(grid, yellow);
				Assert.Equal(4, cell.Value);
				Color painted = Pixel(grid, yellow);
				Assert.True(painted.R > 200 && painted.G > 200 && painted.B < 100, painted.ToString());
				// Right of the fifth bullet there is none to pick.
				Click(grid, At(cell, 10 + 5 * 16 + 5));
				Assert.Equal(4, cell.Value);
			});
		}

		[Fact]
		public void B8_PriceEditsWithTheUpDownEditorAndTotalFollows()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				Row row = grid.Rows[0];
				Edit(grid, row["Price"], "30.5");
				Assert.Equal(30.5, row["Price"].Value);
				// Total is recomputed from the edited price.
				Assert.Equal("3.66 H", row["Total"].Text);
			});
		}

		[Fact]
		public void B9_ClickingARatingMarkSetsRating()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				Cell cell = grid.Rows[3]["Rating"];
				// A 130 px cell centres its five 16 px marks from x = 25.
				Click(grid, At(cell, 25 + 16 + 8));
				Assert.Equal(2, cell.Value);
				Click(grid, At(cell, 25 + 4 * 16 + 8));
				Assert.Equal(5, cell.Value);
			});
		}

		[Fact]
		public void B10_TotalShowsInScaledNotation()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				Assert.Equal("12.34 H", grid.Rows[2]["Total"].Text);
				Assert.Equal("5.60 D", grid.Rows[4]["Total"].Text);
			});
		}

		[Fact]
		public void B11_NameAndDateEditInPlaceAndUnparsableTextKeepsTheValue()
		{
			WithForm(delegate(GridForm form, Grid grid)
			{
				Row row = grid.Rows[1];
				Edit(grid, row["Name"], "Swivel Chair");
				Assert.Equal("Swivel Chair", row["Name"].Value);
				// The text is parsed as year-month-day. The later unparsable text leaves that
				// value in place, and the last edit puts the name back to Office Chair.
				Edit(grid, row["AddedDate"], "2012-02-29");
				Assert.Equal(new DateTime(2012, 2, 29), row["AddedDate"].Value);
				Edit(grid, row["AddedDate"], "no date");
				Assert.Equal(new DateTime(2012, 2, 29), row["AddedDate"].Value);
				Edit(grid, row["Name"], "Office Chair");
				Assert.Equal("Office Chair", row["Name"].Value);
			});
		}
	}
}
