/*
 * Tests the LogViewer control against the static Logger. Messages logged on any thread appear as
 * rows with their severity and time, MaxRowCount trims the oldest rows, and severity switches and
 * a wildcard text filter hide rows. A logged object expands into child rows of its fields. Logger
 * is shared state, so WithViewer clears it first and each test sees only its own messages. A
 * viewer made later still lists the messages already logged, and Logger.Clear empties every
 * viewer's grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cysavan.Net.Diagnostics;
using Cysavan.Net.Ui;
using Xunit;

namespace Cysavan.Net.Tests
{
	/// <summary>
	/// Object attached to a log message. Its two properties become the child rows Client and Lines,
	/// and the array expands again into one row per element.
	/// </summary>
	public class Order
	{
		public string Client { get; set; }

		public int[] Lines { get; set; }
	}

	public class LogViewerTests
	{
		/// <summary>
		/// Runs a test on a LogViewer docked on a shown form, as a program hosts it, over an emptied log.
		/// </summary>
		private static void WithViewer(Action<LogViewer> test)
		{
			UiThread.Run(delegate
			{
				Logger.Clear();
				using (Form form = new Form())
				{
					LogViewer viewer = new LogViewer();
					viewer.Dock = DockStyle.Fill;
					form.ClientSize = new Size(700, 400);
					form.Controls.Add(viewer);
					form.Show();
					UiThread.Pump(30);
					test(viewer);
				}
			});
		}

		/// <summary>
		/// The texts of a column over the visible rows (null for a row whose header lacks the column).
		/// </summary>
		private static string[] Texts(Grid grid, string column)
		{
			// The message row above expanded field rows has no name cell, so row[column] is null
			// there; the helper yields null for it instead of reading Text.
			return grid.Rows.Select(row => row[column] != null ? row[column].Text : null).ToArray();
		}

		[Fact]
		public void MessagesFromAnyThreadShowWithTheirTimeAndMaxRowCountDropsTheOldest()
		{
			WithViewer(delegate(LogViewer viewer)
			{
				Logger.Info("first");
				// The worker is joined and messages are pumped before the grid is read, so the row
				// logged on the other thread has had its turn to be added.
				Thread worker = new Thread(delegate() { Logger.Log(Severity.Warning, "second", null); });
				worker.Start();
				worker.Join();
				UiThread.Pump(50);
				Grid grid = viewer.Grid;
				Assert.Equal(new[] { "first", "second" }, Texts(grid, "message"));
				Row row = grid.Rows[1];
				Assert.Equal(Severity.Warning, row["severity"].Value);
				// The date column shows the message's own time in the HH:mm:ss.fff pattern.
				Assert.Equal(((LogMessage)row.DataObject).DateTime.ToString("HH:mm:ss.fff"), row["date"].Text);

				// Lowering the cap drops existing rows at once and keeps only the newest. The next
				// message then pushes out "second".
				viewer.MaxRowCount = 1;
				Assert.Equal(new[] { "second" }, Texts(grid, "message"));
				Logger.Info("third");
				Assert.Equal(new[] { "third" }, Texts(grid, "message"));
				// A viewer made after the messages still lists all three, so the cap applies per
				// viewer while the log keeps everything.
				using (LogViewer later = new LogViewer())
				{
					Assert.Equal(new[] { "first", "second", "third" }, Texts(later.Grid, "message"));
					Logger.Clear();
					// Clear reaches both the shown viewer and the later one.
					Assert.Equal(0, grid.Rows.Count + later.Grid.Rows.Count);
				}
			});
		}

		[Fact]
		public void SeverityButtonsAndWildcardFilterHideMessages()
		{
			WithViewer(delegate(LogViewer viewer)
			{
				Logger.Info("Connected");
				Logger.Log(Severity.Warning, "connection slow", null);
				Logger.Log(Severity.Error, "disconnected", null);
				// This hides warnings only; the info and error rows stay.
				viewer.ShowWarning = false;
				Assert.Equal(new[] { "Connected", "disconnected" }, Texts(viewer.Grid, "message"));
				// ? stands for one character and * for any tail. The match starts at the first
				// character and ignores case, so "Connected" and "connection slow" fit but
				// "disconnected" does not.
				viewer.Filter = "C?NN*";
				Assert.Equal(new[] { "Connected" }, Texts(viewer.Grid, "message"));
				// The text filter stays on while the warning row comes back, and that row passes
				// it too.
				viewer.ShowWarning = true;
				Assert.Equal(new[] { "Connected", "connection slow" }, Texts(viewer.Grid, "message"));
			});
		}

		[Fact]
		public void AMessageObjectExpandsToItsFieldsAndItsViewCellOpensAnInspector()
		{
			WithViewer(delegate(LogViewer viewer)
			{
				Order order = new Order { Client = "ACME", Lines = new[] { 7, 9 } };
				Logger.Log(Severity.Debug, "order", order);
				viewer.DisplayInspector = true;
				Grid grid = viewer.Grid;
				Row row = grid.Rows[0];
				row.Expanded = true;
				// Expanding the message row adds one child row per field. The parent has no name
				// cell, hence the leading null.
				Assert.Equal(new[] { null, "Client", "Lines" }, Texts(grid, "name"));
				Assert.Equal("ACME", grid.Rows[1]["value"].Text);
				// Expanding the array row puts its element rows right after it, so index 4 is
				// Lines[1] with the value 9.
				grid.Rows[2].Expanded = true;
				Assert.Equal(new[] { null, "Client", "Lines", "Lines[0]", "Lines[1]" }, Texts(grid, "name"));
				Assert.Equal("9", grid.Rows[4]["value"].Text);

				Rectangle bounds = row["view"].VisibleBounds;
				Point center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
				Cursor.Position = grid.PointToScreen(center);
				// The view cell is pressed through the grid's protected OnMouseDown with the
				// cursor placed on it first. The test then expects exactly one InspectorForm to be
				// open.
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, center.X, center.Y, 0) });
				using (InspectorForm form = Application.OpenForms.OfType<InspectorForm>().Single())
				{
					Grid fields = form.Controls.OfType<Inspector>().Single().Controls.OfType<Grid>().Single();
					// Only the set of field names is checked, not the order the inspector lists
					// them in.
					Assert.Equal(new[] { "Client", "Lines" }, Texts(fields, "name").OrderBy(name => name));
				}
			});
		}
	}
}
