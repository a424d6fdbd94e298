/*
 * Drives the grid's in-place editing, formats, highlighting, appearance layering, themes, paint
 * events and cell tooltips, each test on the UI thread inside a GridFixture. Input is replayed by
 * reflecting into protected Control handlers. Click and Hover move the cursor and raise mouse
 * events, and Type posts text plus an ending key to the single TextBox editor so it runs once the
 * edit has started. Draw renders the grid to a bitmap, and At samples one pixel in it, so colour
 * rules are checked by what is actually painted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cysavan.Net.Editors;
using Cysavan.Net.Formats;
using Cysavan.Net.Ui;
using Xunit;
using Appearance = Cysavan.Net.Ui.Appearance;
using StringFormat = Cysavan.Net.Formats.StringFormat;

namespace Cysavan.Net.Tests
{
	/// <summary>
	/// Pairs a Rate with a Format attribute and a Hidden property without one. The format test
	/// shows 12.34 shown as "12.3 %" and "7.5 %" parsed back to 7.5.
	/// </summary>
	public class Rated
	{
		[Format("0.0", "", " %")]
		public double Rate { get; set; }

		public double Hidden { get; set; }
	}

	/// <summary>
	/// Editing, formats, highlighting, appearance, themes, custom painting and tooltips of the grid (issue 9).
	/// </summary>
	public class EditingTests
	{
		/// <summary>
		/// Sends only a left-button press, with no release.
		/// </summary>
		private static void Click(Grid grid, Point point)
		{
			Cursor.Position = grid.PointToScreen(point);
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
		}

		private static void Hover(Grid grid, Point point)
		{
			Cursor.Position = grid.PointToScreen(point);
			// Pumping first lets queued messages and timers run before the move is delivered.
			UiThread.Pump(50);
			typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0) });
		}

		/// <summary>
		/// Posts typing into the open text editor, ended by a key (null text leaves the text as it is).
		/// </summary>
		private static void Type(Grid grid, string text, Keys key)
		{
			grid.BeginInvoke(new MethodInvoker(delegate
			{
				// Single throws unless exactly one TextBox editor is open.
				TextBox box = grid.Controls.OfType<TextBox>().Single();
				if (text != null)
					box.Text = text;
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(box, new object[] { new KeyEventArgs(key) });
			}));
		}

		private static void MakeEditable(Header header)
		{
			foreach (Column column in header.Columns)
				column.Editable = true;
		}

		/// <summary>
		/// The caller owns the returned bitmap and disposes it.
		/// </summary>
		private static Bitmap Draw(Grid grid)
		{
			Bitmap bitmap = new Bitmap(grid.Width, grid.Height);
			grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
			return bitmap;
		}

		/// <summary>
		/// Samples the pixel dx pixels right of the cell's visible left edge, at its vertical
		/// middle. The cell must be on screen.
		/// </summary>
		private static Color At(Bitmap bitmap, Cell cell, int dx)
		{
			Rectangle b = cell.VisibleBounds;
			return bitmap.GetPixel(b.X + dx, b.Y + b.Height / 2);
		}

		[Fact]
		public void ClickOnAnEditableCellOpensTheTextEditorAndEnterParsesTheText()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					MakeEditable(f.Header);
					Cell cell = f.Grid.Rows[0]["Price"];
					List<string> events = new List<string>();
					f.Grid.CellBeginEdit += delegate(object s, GridCellBeginEditEventArgs e)
					{
						Assert.Equal(StartEditReason.LButtonClick, e.Reason);
						events.Add("begin " + e.Editor.GetType().Name);
						// The text is typed from inside the begin-edit handler, and Enter commits
						// it through the editor's parse.
						Type(f.Grid, "123456.754", Keys.Enter);
					};
					f.Grid.CellEndEdit += delegate(object s, GridCellEndEditEventArgs e) { events.Add("end " + e.Reason); };
					Click(f.Grid, f.Center(cell));
					Assert.Equal(new[] { "begin ConvertibleValueEditor", "end Enter" }, events);
					// The value keeps its full precision, while the Price text shows it rounded to
					// two places.
					Assert.Equal(123456.754, cell.Value);
					Assert.Equal("123456.75", cell.Text);
					// The longer text widens the Price column past 60.
					Assert.True(f.Header["Price"].Width > 60);
					Assert.Null(f.Grid.EditInPlace.EditingCell);
					Assert.Empty(f.Grid.Controls.OfType<TextBox>());
				}
			});
		}

		[Fact]
		public void TabAndShiftTabMoveTheEditorToTheNextAndPreviousEditableCell()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					MakeEditable(f.Header);
					List<string> edited = new List<string>();
					// Tab from Price on row 0 goes to the next editable cell, Name on row 1.
					// Shift+Tab returns to row 0's Price, and Escape ends the edit.
					Queue<Keys> keys = new Queue<Keys>(new[] { Keys.Tab, Keys.Shift | Keys.Tab, Keys.Escape });
					f.Grid.CellBeginEdit += delegate(object s, GridCellBeginEditEventArgs e)
					{
						edited.Add(e.Cell.Row.VisibleIndex + e.Cell.Column.Id);
						Type(f.Grid, null, keys.Dequeue());
					};
					f.Grid.Rows[0]["Price"].Edit(StartEditReason.LButtonClick, Point.Empty);
					Assert.Equal(new[] { "0Price", "1Name", "0Price" }, edited);
					Assert.Null(f.Grid.EditInPlace.EditingCell);
				}
			});
		}

		[Fact]
		public void AFailedValueRaisesValidateCellRestartsTheEditAndLeavesTheMessageOnTheCell()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					MakeEditable(f.Header);
					Cell cell = f.Grid.Rows[0]["Price"];
					int validations = 0;
					// The first validation asks for a restart and types "still bad" into the
					// restarted editor. The second keeps its error text but no restart, so editing
					// ends with the bad value refused.
					f.Grid.ValidateCell += delegate(object s, ValidateCellEventArgs e)
					{
						validations++;
						e.ErrorText = "not a price";
						if (validations == 1)
						{
							e.Action = ValidateCellAction.RestartEdit;
							Type(f.Grid, "still bad", Keys.Enter);
						}
					};
					f.Grid.CellBeginEdit += delegate { Type(f.Grid, "abc", Keys.Enter); };
					// The before and after images are compared over the rightmost 16 pixels of the
					// cell, where the message changes what is painted.
					Bitmap before = Draw(f.Grid);
					cell.Edit(StartEditReason.LButtonClick, Point.Empty);
					Assert.Equal(2, validations);
					// The refused text leaves the value at the 1.5 it held.
					Assert.Equal(1.5, cell.Value);
					Assert.Equal("not a price", cell.TooltipMessage);
					using (before)
					using (Bitmap after = Draw(f.Grid))
					{
						Rectangle b = cell.VisibleBounds;
						Assert.Contains(Enumerable.Range(b.Right - 16, 16), x => before.GetPixel(x, b.Y + b.Height / 2) != after.GetPixel(x, b.Y + b.Height / 2));
					}
				}
			});
		}

		[Fact]
		public void TheColumnFormatComesBeforeTheFieldFormatAndEmptyFormatShowsNothing()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Header header = new Header();
					header.Add(new Column("Rate", "Rate", 60, ContentAlignment.MiddleRight));
					header.Add(new Column("Hidden", "Hidden", 60, ContentAlignment.MiddleRight));
					f.Grid.Headers.Clear();
					f.Grid.Headers.Add(header);
					MakeEditable(header);
					f.Grid.Rows.Clear();
					Row row = f.Grid.Rows.Add(new Rated { Rate = 12.34, Hidden = 5 });
					Assert.Equal("12.3 %", row["Rate"].Text);
					header["Hidden"].Format = new EmptyFormat();
					Assert.Equal(string.Empty, row["Hidden"].Text);
					// A column format overrides the field's attribute format: 12.34 becomes
					// "12.340".
					header["Rate"].Format = new StringFormat("0.000");
					Assert.Equal("12.340", row["Rate"].Text);
					// With the column format removed, the attribute format is used again, and it
					// parses "7.5 %" to 7.5.
					header["Rate"].Format = null;
					f.Grid.CellBeginEdit += delegate { Type(f.Grid, "7.5 %", Keys.Enter); };
					row["Rate"].Edit(StartEditReason.LButtonClick, Point.Empty);
					Assert.Equal(7.5, row["Rate"].Value);
					Assert.Equal(string.Empty, new DoubleFormat(2).Format(row["Hidden"].DataField));
				}
			});
		}

		[Fact]
		public void HighlightTintsTheCellForItsSpanAndIsIgnoredWhileDisabled()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Cell cell = f.Grid.Rows[0]["Name"];
					Cell other = f.Grid.Rows[0]["Price"];
					// With fading off, the full red shows for the whole span.
					f.Grid.Highlighting.Fading = false;
					cell.Highlight(TimeSpan.FromMilliseconds(300), Color.Red);
					Assert.Equal(Color.Red, cell.HighlightColor);
					using (Bitmap bitmap = Draw(f.Grid))
						Assert.NotEqual(At(bitmap, other, 2), At(bitmap, cell, 2));
					// Pumping 500 ms outlasts the 300 ms span, so the highlight is gone and the
					// cell matches its neighbour again.
					UiThread.Pump(500);
					Assert.Equal(Color.Empty, cell.HighlightColor);
					using (Bitmap bitmap = Draw(f.Grid))
						Assert.Equal(At(bitmap, other, 2), At(bitmap, cell, 2));
					// While highlighting is disabled, a Highlight call leaves no colour.
					f.Grid.Highlighting.Enabled = false;
					cell.Highlight(TimeSpan.FromSeconds(1), Color.Red);
					Assert.Equal(Color.Empty, cell.HighlightColor);
				}
			});
		}

		[Fact]
		public void RowsTakeTheGridsEvenAndOddAppearanceUnlessTheHeaderOrTheCellSetTheirOwn()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					f.Grid.Appearance.EvenRows = new Appearance(Color.Black, Color.Yellow, false, Color.Yellow, GradientDirection.Vertical);
					f.Header.Appearance.OddRows = new Appearance(Color.Black, Color.Lime, false, Color.Lime, GradientDirection.Vertical);
					f.Grid.Rows[1]["Name"].Appearance = new Appearance(Color.Black, Color.Blue, false, Color.Blue, GradientDirection.Vertical);
					// Row 0 is even and takes the grid's yellow. Row 1 is odd, and the header's
					// lime overrides the grid there, while the cell's own blue overrides both.
					using (Bitmap bitmap = Draw(f.Grid))
					{
						Assert.Equal(Color.Yellow.ToArgb(), At(bitmap, f.Grid.Rows[0]["Name"], 2).ToArgb());
						Assert.Equal(Color.Lime.ToArgb(), At(bitmap, f.Grid.Rows[1]["Price"], 2).ToArgb());
						Assert.Equal(Color.Blue.ToArgb(), At(bitmap, f.Grid.Rows[1]["Name"], 2).ToArgb());
					}
				}
			});
		}

		[Fact]
		public void ThemeColoursApplyWhereTheGridsOwnAppearanceIsLeftAtItsDefault()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Appearance plain = new Appearance(Color.Black, Color.Gray, false, Color.Gray, GradientDirection.Vertical);
					Grid.ThemeAppearance colours = new Grid.ThemeAppearance(plain, plain, plain, plain, plain,
						new Appearance(Color.Black, Color.Pink, false, Color.Pink, GradientDirection.Vertical),
						new Appearance(Color.Black, Color.Orange, false, Color.Orange, GradientDirection.Vertical),
						Color.Empty, Color.Empty, Color.White);
					f.Grid.Theme = new Cysavan.Net.Theming.Theme(new Cysavan.Net.Theming.ThemeRenderer(new Cysavan.Net.Theming.ThemeRenderer.GridThemeRenderer(colours)));
					// The grid's even-row appearance is left at its default, so the theme's pink
					// shows on row 0. The odd rows set their own lime, which wins over the theme.
					f.Grid.Appearance.OddRows = new Appearance(Color.Black, Color.Lime, false, Color.Lime, GradientDirection.Vertical);
					using (Bitmap bitmap = Draw(f.Grid))
					{
						Assert.Equal(Color.Pink.ToArgb(), At(bitmap, f.Grid.Rows[0]["Name"], 2).ToArgb());
						Assert.Equal(Color.Lime.ToArgb(), At(bitmap, f.Grid.Rows[1]["Name"], 2).ToArgb());
					}
				}
			});
		}

		[Fact]
		public void PaintEventsLetAHandlerChangeTheLookOrPaintByItself()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					HashSet<string> raised = new HashSet<string>();
					f.Grid.PaintBackground += delegate { raised.Add("Background"); };
					f.Grid.PaintRectangle += delegate { raised.Add("Rectangle"); };
					f.Grid.PaintHeader += delegate { raised.Add("Header"); };
					f.Grid.PaintGroupPanel += delegate { raised.Add("GroupPanel"); };
					f.Grid.PaintColumnPanel += delegate { raised.Add("ColumnPanel"); };
					f.Grid.PaintColumnCaption += delegate { raised.Add("ColumnCaption"); };
					f.Grid.PaintRow += delegate { raised.Add("Row"); };
					f.Grid.PaintGroupRow += delegate { raised.Add("GroupRow"); };
					f.Grid.PaintHierarchy += delegate { raised.Add("Hierarchy"); };
					f.Grid.PaintCell += delegate(object s, PaintCellEventArgs e)
					{
						raised.Add("Cell");
						// For Price cells the handler paints the cell itself with a red back and
						// no text, then marks it handled. The middle pixel is therefore red.
						if (e.Cell.Column != null && e.Cell.Column.Id == "Price")
						{
							e.Appearance.BackColor = Color.Red;
							e.Parts &= ~PaintPart.Text;
							e.PaintAll();
							e.Handled = true;
						}
					};
					// Grouping by Name makes Rows[0] a group row. Expanding it puts a data row at
					// index 1, and the group panel and group row get painted too.
					f.Header.GroupingEnabled = true;
					f.Header["Name"].GroupIndex = 0;
					f.Grid.Rows[0].Expanded = true;
					Cell price = f.Grid.Rows[1]["Price"];
					using (Bitmap bitmap = Draw(f.Grid))
						Assert.Equal(Color.Red.ToArgb(), At(bitmap, price, price.VisibleBounds.Width / 2).ToArgb());
					// The set is sorted because the order of paint events is not checked.
					Assert.Equal(new[] { "Background", "Cell", "ColumnCaption", "ColumnPanel", "GroupPanel", "GroupRow", "Header", "Hierarchy", "Rectangle", "Row" },
						raised.OrderBy(n => n).ToArray());
				}
			});
		}

		[Fact]
		public void TheGroupPanelTextWrapsWhenItsTextSettingsSaySo()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					f.Header.GroupingEnabled = true;
					f.Header.GroupPanelHeight = 60;
					f.Grid.PaintGroupPanel += delegate(object s, PaintGroupPanelEventArgs e)
					{
						// Forty words cannot fit on one line, so wrapping carries dark text down
						// to the panel's middle at y = 30.
						e.Text = string.Join(" ", Enumerable.Repeat("Drop", 40));
						e.TextAlignment = ContentAlignment.TopLeft;
						e.TextSettings.Wrapping = true;
					};
					using (Bitmap bitmap = Draw(f.Grid))
						Assert.Contains(Enumerable.Range(0, 300), x => bitmap.GetPixel(x, 30).GetBrightness() < 0.3);
				}
			});
		}

		[Fact]
		public void ACellMessageShowsItsIconAndOnHoverTheBalloonWithTheCellFrame()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					MakeEditable(f.Header);
					Cell cell = f.Grid.Rows[0]["Name"];
					Cell plain = f.Grid.Rows[1]["Name"];
					cell.TooltipMessage = "check the name";
					Hover(f.Grid, f.Center(cell));
					Assert.Equal(cell, f.Grid.Tooltips.CurrentCell);
					// The balloon is the one visible open form besides the fixture's own.
					Form balloon = Application.OpenForms.Cast<Form>().Single(form => form != f.Form && form.Visible);
					// The balloon sits above the cell, allowing one pixel of overlap.
					Assert.True(balloon.Bounds.Bottom <= f.Grid.RectangleToScreen(cell.VisibleBounds).Top + 1);
					using (Bitmap bitmap = Draw(f.Grid))
						Assert.Equal(Color.Orange.ToArgb(), At(bitmap, cell, 0).ToArgb());
					Hover(f.Grid, f.Center(plain));
					Assert.Null(f.Grid.Tooltips.CurrentCell);
					Assert.False(balloon.Visible);
					// A tooltip shown in code lasts for its span: 400 ms of pumping outlasts 200
					// ms, so it clears.
					f.Grid.Tooltips.ShowTooltip(plain, "by code", TimeSpan.FromMilliseconds(200));
					Assert.Equal(plain, f.Grid.Tooltips.CurrentCell);
					UiThread.Pump(400);
					Assert.Null(f.Grid.Tooltips.CurrentCell);
					// Clearing messages also resets the message of the first cell to null.
					f.Grid.Tooltips.ClearCellMessages();
					Assert.Null(cell.TooltipMessage);
				}
			});
		}
	}
}
