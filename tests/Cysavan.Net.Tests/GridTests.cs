/*
 * Checks the Grid control on a small form that GridFixture builds. Rows are added from plain
 * objects whose properties fill the columns of the same id, and the tests read back values,
 * formatted text, hit tests and filtering. Each test builds the fixture inside UiThread.Run, and
 * disposing the fixture disposes the form along with the grid docked on it.
 */
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Ui;
using Xunit;

namespace Cysavan.Net.Tests
{
	/// <summary>
	/// Row data object: its Name and Price values show up under the columns with those ids.
	/// </summary>
	public class Stock
	{
		public string Name { get; set; }

		public double Price { get; set; }
	}

	/// <summary>
	/// A grid on a shown form with a Name and a Price column ("0.00") and two rows, then extraRows
	/// rows "Item0", "Item1", ... priced 0, 1, ...
	/// </summary>
	internal sealed class GridFixture : System.IDisposable
	{
		public readonly Form Form = new Form();
		public readonly Grid Grid = new Grid();
		public readonly Header Header = new Header();

		public GridFixture(int extraRows = 0)
		{
			Form.ClientSize = new Size(400, 300);
			Grid.Dock = DockStyle.Fill;
			Form.Controls.Add(Grid);
			Header.Add(new Column("Name", "Name", 80, ContentAlignment.MiddleLeft));
			Column price = new Column("Price", "Price", 60, ContentAlignment.MiddleRight);
			price.Format = new Cysavan.Net.Formats.StringFormat("0.00");
			Header.Add(price);
			Grid.Headers.Add(Header);
			Grid.Rows.Add(new Stock { Name = "Tea", Price = 1.5 });
			Grid.Rows.Add(new Stock { Name = "Milk", Price = 0.25 });
			for (int i = 0; i < extraRows; i++)
				Grid.Rows.Add(new Stock { Name = "Item" + i, Price = i });
			Form.Show();
			// Runs pending messages so the shown grid has a size and cell bounds before the tests
			// measure or hit-test them.
			UiThread.Pump(30);
		}

		public Point Center(Cell cell)
		{
			Rectangle bounds = cell.VisibleBounds;
			// This is the midpoint of the visible rectangle, using integer division: bounds at
			// (80, 20) sized 60×17 give (110, 28).
			return new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
		}

		public void Dispose()
		{
			Form.Dispose();
		}
	}

	public class GridTests
	{
		[Fact]
		public void RowsFromObjectsShowTheirValuesAndHitTestsFindTheCell()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Assert.Equal(2, f.Grid.Rows.Count);
					Cell cell = f.Grid.Rows[1]["Price"];
					Assert.Equal(0.25, cell.Value);
					// Value keeps the double, while Text applies the column's "0.00" format, so
					// 0.25 reads "0.25" and Tea's 1.5 would read "1.50".
					Assert.Equal("0.25", cell.Text);
					Assert.Equal(cell, f.Grid.HitTests.CellTest(f.Center(cell)));
					Assert.Equal(HitTestInfo.Cell, f.Grid.HitTest(f.Center(cell)));
					// Painting to a bitmap only checks that drawing runs without throwing; no
					// pixel is compared.
					using (Bitmap bitmap = new Bitmap(f.Grid.Width, f.Grid.Height))
						f.Grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, f.Grid.Size));
				}
			});
		}

		[Fact]
		public void FilterCallbackHidesRowsAndNotifyUpdateRunsItAgain()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					bool hideTea = true;
					// The predicate reads the captured hideTea on every run, so the grid sees the
					// change only once NotifyUpdate asks it to filter again. A true result hides
					// the row.
					Filter filter = new Filter(row => hideTea && (string)row["Name"].Value == "Tea");
					f.Grid.Filter = filter;
					// Rows.Count counts only the rows the filter lets through.
					Assert.Equal(1, f.Grid.Rows.Count);
					Assert.Equal("Milk", f.Grid.Rows[0]["Name"].Text);
					hideTea = false;
					filter.NotifyUpdate();
					Assert.Equal(2, f.Grid.Rows.Count);
				}
			});
		}
	}
}
