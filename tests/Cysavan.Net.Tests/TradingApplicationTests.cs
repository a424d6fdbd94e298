/*
 * Checks the trading sample built from MainForm: the currency matrix, its rate ticks and flashing,
 * the hover tint, the highlighting switch, and Feeder rows whose fields update by id. Controls are
 * reached by type with a depth-first search rather than by name. Tick calls UpdateRate directly
 * and repeats it until some cell changes. It hands the values from before that tick back through
 * the dictionary passed in, so tests can tell the direction of each change.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Diagnostics;
using Cysavan.Net.SolutionRepository.TradingApplication;
using Cysavan.Net.SolutionRepository.TradingApplication.CAC40Viewer;
using Cysavan.Net.SolutionRepository.TradingApplication.Currencies;
using Cysavan.Net.Ui;
using Xunit;

namespace Cysavan.Net.Tests
{
	/// <summary>
	/// The trading application's screens as MainForm creates them.
	/// </summary>
	public class TradingApplicationTests
	{
		private static T Find<T>(Control parent) where T : Control
		{
			// The search is depth first in control order: each child is tested, then its own
			// children, before the next sibling. It returns null if no control of type T exists.
			foreach (Control control in parent.Controls)
			{
				T found = control as T ?? Find<T>(control);
				if (found != null)
					return found;
			}
			return null;
		}

		private static MainForm Open()
		{
			MainForm form = new MainForm();
			form.Show();
			UiThread.Pump(50);
			return form;
		}

		/// <summary>
		/// Runs CurrencyViewer.UpdateRate, the timer's tick, until a pair changes, and returns the
		/// changed cells (values read before and after the tick).
		/// </summary>
		private static List<Cell> Tick(CurrencyViewer viewer, Grid grid, Dictionary<Cell, double> before)
		{
			List<Cell> changed = new List<Cell>();
			// The loop has no cap and ends only once a tick changes some cell.
			while (changed.Count == 0)
			{
				before.Clear();
				foreach (Row row in grid.Rows)
					for (int i = 0; i < 16; i++)
						before.Add(row[i], (double) row[i].Value);
				// Calling UpdateRate directly, as the timer would, means the test does not wait on
				// messages.
				viewer.UpdateRate();
				foreach (KeyValuePair<Cell, double> pair in before)
					if ((double) pair.Key.Value != pair.Value)
						changed.Add(pair.Key);
			}
			return changed;
		}

		[Fact]
		public void A1_MainFormOpensAndItsLogViewerShowsStartApplication()
		{
			UiThread.Run(delegate
			{
				// Logged before MainForm exists. Its viewer still lists the message, since Logger
				// keeps past messages for viewers made later.
				Logger.Info("Start application");
				using (MainForm form = Open())
				{
					LogViewer log = Find<LogViewer>(form);
					Assert.True(log.Visible && Find<CurrencyViewer>(form).Visible);
					Assert.Contains(log.Grid.Rows, row => "Start application".Equals(row["message"].Value));
				}
			});
		}

		[Fact]
		public void A2_MatrixFillsAndATickChangesOnePairAndItsInverseFlashingByDirection()
		{
			UiThread.Run(delegate
			{
				using (MainForm form = new MainForm())
				{
					CurrencyViewer viewer = Find<CurrencyViewer>(form);
					Grid grid = Find<Grid>(viewer);
					// The rate timer ticks only while messages are pumped: the form is shown after the first fill is read.
					Assert.Equal(16, grid.Rows.Count);
					for (int i = 0; i < 16; i++)
						Assert.Equal(1.0, (double) grid.Rows[i][i].Value, 9);
					// Rows follow CurrencyType's values, so casting EUR gives its row. The rate is
					// checked to nine decimal places.
					Assert.Equal(1 / 0.7780890133831311, (double) grid.Rows[(int) CurrencyType.EUR]["USD"].Value, 9);
					form.Show();
					UiThread.Pump(50);

					Dictionary<Cell, double> before = new Dictionary<Cell, double>();
					List<Cell> changed = Tick(viewer, grid, before);
					// A tick changes exactly one pair and its inverse: b sits at a's transposed
					// position and holds 1 / a's value.
					Assert.Equal(2, changed.Count);
					Cell a = changed[0], b = changed[1];
					Assert.Equal(a.Row.VisibleIndex, b.Column.VisibleIndex);
					Assert.Equal(a.Column.VisibleIndex, b.Row.VisibleIndex);
					Assert.Equal(1 / (double) a.Value, (double) b.Value, 12);
					foreach (Cell cell in changed)
					{
						// A rise flashes green and a fall red, both at alpha 40. For positive
						// rates x and 1/x move opposite ways, so the two cells of a pair differ.
						Color expected = (double) cell.Value > before[cell] ? Color.FromArgb(40, Color.Green) : Color.FromArgb(40, Color.Red);
						Assert.Equal(expected, cell.HighlightColor);
					}
					Assert.NotEqual(a.HighlightColor, b.HighlightColor);
				}
			});
		}

		[Fact]
		public void A3_HoveringACellTintsItsRowColumnAndMirrorCell()
		{
			UiThread.Run(delegate
			{
				using (MainForm form = Open())
				{
					Grid grid = Find<Grid>(Find<CurrencyViewer>(form));
					// Flashing is off, so only the hover tint can change the background colours
					// recorded by PaintCell.
					grid.Highlighting.Enabled = false;
					Dictionary<Cell, Color> painted = new Dictionary<Cell, Color>();
					grid.PaintCell += (sender, e) => painted[e.Cell] = e.Appearance.BackColor;
					Cell hovered = grid.Rows[2]["GBP"], mirror = grid.Rows[3]["EUR"];
					// Hovering row 2 at GBP tints the cells on row 2, column GBP, row 3 and column
					// EUR. They are sampled here at the crossings with column ISK and row 10,
					// while row 10 at ILS lies on none of them.
					Cell[] tinted = { hovered, mirror, grid.Rows[2]["ISK"], grid.Rows[10]["GBP"], grid.Rows[3]["ISK"], grid.Rows[10]["EUR"] };
					Cell untouched = grid.Rows[10]["ILS"];

					// The cursor is moved off the form first, so the plain colours are recorded
					// with nothing hovered.
					Cursor.Position = form.PointToScreen(new Point(-20, -20));
					UiThread.Pump(50);
					using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height))
						grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
					// The dictionary is copied because the next paint overwrites the shared one.
					Dictionary<Cell, Color> plain = new Dictionary<Cell, Color>(painted);

					Rectangle bounds = hovered.VisibleBounds;
					Cursor.Position = grid.PointToScreen(new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2));
					UiThread.Pump(50);
					// Confirms the cursor really lies on the hovered cell before the colours are
					// compared.
					Assert.Equal(hovered, grid.HitTests.CellTest(grid.PointToClient(Cursor.Position)));
					using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height))
						grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));

					foreach (Cell cell in tinted)
						Assert.NotEqual(plain[cell], painted[cell]);
					Assert.Equal(plain[untouched], painted[untouched]);
					Assert.True(painted[hovered].R < plain[hovered].R, "the hovered cell is tinted blue");
					Assert.True(painted[mirror].B < plain[mirror].B, "the mirror cell is tinted orange");
				}
			});
		}

		[Fact]
		public void A4_TheHighlightingButtonSwitchesFlashingOffAndOn()
		{
			UiThread.Run(delegate
			{
				using (MainForm form = Open())
				{
					CurrencyViewer viewer = Find<CurrencyViewer>(form);
					Grid grid = Find<Grid>(viewer);
					CheckBox button = Find<CheckBox>(viewer);
					Dictionary<Cell, double> before = new Dictionary<Cell, double>();

					button.Checked = false;
					Assert.False(grid.Highlighting.Enabled);
					// With the button off, a changed cell keeps Color.Empty. Turning it back on
					// makes the next change flash.
					Assert.Equal(Color.Empty, Tick(viewer, grid, before)[0].HighlightColor);

					button.Checked = true;
					Assert.True(grid.Highlighting.Enabled);
					Assert.NotEqual(Color.Empty, Tick(viewer, grid, before)[0].HighlightColor);
				}
			});
		}

		[Fact]
		public void A5_FeederFieldsByTheirIdsFollowLast()
		{
			UiThread.Run(delegate
			{
				using (Grid grid = new Grid())
				{
					Header header = new Header();
					// The columns use Feeder's field ids, so each cell shows the field with that
					// id.
					foreach (string id in new[] { Feeder.fieldInstrument, Feeder.fieldMarket, Feeder.fieldChange, Feeder.fieldHi, Feeder.fieldLow, Feeder.fieldHistory })
						header.Add(new Column(id, id, 60, ContentAlignment.MiddleLeft));
					grid.Headers.Add(header);
					Feeder feeder = new Feeder(new Instrument("AXA"), new Market("Euronext"), 20, 100, 1000, 19.5, 20, 21, 19);
					Row row = grid.Rows.Add(feeder);
					// Volume's [DoubleFormat(ShortForm = true, ...)] keeps to its own format.
					Assert.False(Cysavan.Net.Formats.DoubleFormat.DefaultFormat.ShortForm);
					List<string> updated = new List<string>();
					grid.RowUpdated += (sender, e) => updated.Add(e.DataField.Id);

					Assert.Equal("AXA", row[Feeder.fieldInstrument].Value);
					Assert.Equal("Euronext", row[Feeder.fieldMarket].Value);
					// Each set of Last raises RowUpdated for the fields it changes, in the order
					// asserted at the end: History, Last, Change, then Hi on the rise to 22 or Low
					// on the fall to 18.
					feeder.Last = 22;
					Assert.Equal("10 %", row[Feeder.fieldChange].Text);
					Assert.Equal(22.0, row[Feeder.fieldHi].Value);
					feeder.Last = 18;
					Assert.Equal(18.0, row[Feeder.fieldLow].Value);
					// History holds both values that were set, listed as 18 then 22.
					Assert.Equal(new[] { 18.0, 22.0 }, (IList<double>) row[Feeder.fieldHistory].Value);
					Assert.Equal(new[] { "History", "Last", "Change", "Hi", "History", "Last", "Change", "Low" }, updated);
				}
			});
		}
	}
}
