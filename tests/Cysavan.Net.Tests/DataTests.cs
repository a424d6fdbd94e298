/*
 * Exercises the grid's data side through its public API, and through reflection into the protected
 * Control handlers (OnMouseDown, OnKeyDown, OnDragOver, OnDragDrop) where only input reaches the
 * code. Each test runs on the UI thread through UiThread.Run inside a disposable GridFixture,
 * whose assertions show rows named Tea then Milk and a header with Name and Price columns. Quote
 * raises PropertyChanged under the id "B" that its Field attribute gives Bid, and Position nests a
 * Quote under CompositeField so the quote's fields become columns of the position's row. The
 * Invoke and Drop helpers replay input in a fixed order, and each test then checks the events and
 * data that result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Cysavan.Net.Data;
using Cysavan.Net.Ui;
using Xunit;
using Appearance = Cysavan.Net.Ui.Appearance;

namespace Cysavan.Net.Tests
{
	/// <summary>
	/// Change-notifying quote: the Bid setter reports the change under "B", the same id its Field
	/// attribute gives the property, so the grid can match the notice to the column with id "B".
	/// </summary>
	public class Quote : INotifyPropertyChanged
	{
		private double bid;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name { get; set; }

		[Field("B")]
		public double Bid
		{
			get { return bid; }
			set
			{
				// The value is stored before the event is raised, so handlers read the new bid.
				// The event runs on whatever thread calls the setter, which is a worker thread in
				// the threading test. With no subscriber, the null check skips the call.
				bid = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("B"));
			}
		}
	}

	/// <summary>
	/// The CompositeField attribute on Quote makes the nested quote's fields show as columns of the
	/// position's own row. The composite test relies on this.
	/// </summary>
	public class Position
	{
		public string Account { get; set; }

		[CompositeField]
		public Quote Quote { get; set; }
	}

	/// <summary>
	/// The grid's data jobs (issue 10), each driven through the Grid as a program would.
	/// </summary>
	public class DataTests
	{
		/// <summary>
		/// RowAdding runs before the row exists, and its handler may replace e.DataObject. The row
		/// and RowAdded then both see the replacement, so the log starts with "added Swapped" and
		/// not "added Swap".
		/// </summary>
		[Fact]
		public void RowsAddedAndRemovedInCodeRaiseTheirEventsAndRowAddingCanSwapTheObject()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					List<string> events = new List<string>();
					f.Grid.RowAdding += (s, e) =>
					{
						// The cast assumes that every object added while this handler is attached
						// is a Stock.
						if (((Stock)e.DataObject).Name == "Swap")
							e.DataObject = new Stock { Name = "Swapped" };
					};
					f.Grid.RowAdded += (s, e) => events.Add("added " + e.Row["Name"].Text);
					f.Grid.RowRemoving += (s, e) => events.Add("removing " + e.Row["Name"].Text);
					f.Grid.RowRemoved += (s, e) => events.Add("removed");
					Row row = f.Grid.Rows.Add(new Stock { Name = "Swap", Price = 2 });
					Assert.Equal("Swapped", row["Name"].Value);
					row["Name"].Value = "Bread";
					// A child added in code also raises RowAdded ("added Green tea"). It only
					// enters Rows once its parent is expanded.
					Row child = f.Grid.Rows[0].Add(new Stock { Name = "Green tea" });
					f.Grid.Rows[0].Expanded = true;
					// Rows are in visible order, with a child right after its parent: Tea(0),
					// Green tea(1), Milk(2), Bread(3). That gives a count of 4 and puts the child
					// at index 1.
					Assert.Equal(4, f.Grid.Rows.Count);
					Assert.Equal(child, f.Grid.Rows[1]);
					Assert.Equal("Bread", f.Grid.Rows[3]["Name"].Text);
					// Rows[2] is Milk. RowRemoving fires while the row can still be read, which is
					// why the log holds "removing Milk", and RowRemoved follows.
					f.Grid.Rows[2].Remove();
					Assert.Equal(new[] { "Tea", "Green tea", "Bread" }, f.Grid.Rows.Select(r => r["Name"].Text));
					// The expected log shows Clear removing the top-level rows from last to first.
					// Green tea leaves with Tea and raises no event of its own.
					f.Grid.Rows.Clear();
					Assert.Equal(0, f.Grid.Rows.Count);
					Assert.Equal(new[] { "added Swapped", "added Green tea", "removing Milk", "removed",
						"removing Bread", "removed", "removing Tea", "removed" }, events);
				}
			});
		}

		[Fact]
		public void DataSourcesOfEachKindShowTheirItemsAndFollowTheirChanges()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Grid grid = f.Grid;
					grid.Rows.Clear();
					grid.Headers.Clear();
					// With AllowNew off, no add-new row follows the items. In the DataTable test
					// the same kind of source gets an extra row with a null data object.
					grid.DataConnection.AllowNew = false;
					// The headers were cleared, so columns are built from Stock's properties. The
					// check sorts the ids so it does not depend on column order.
					grid.DataSource = new List<Stock> { new Stock { Name = "Tea" } };
					Assert.Equal(new[] { "Name", "Price" }, grid.Headers[0].Select(c => c.Id).OrderBy(id => id));
					Assert.Equal("Tea", grid.Rows[0]["Name"].Text);

					// A BindingList raises ListChanged, so the add and the removal below reach the
					// grid. Milk goes and Rice is appended, which leaves Salt, Rice.
					BindingList<Stock> list = new BindingList<Stock> { new Stock { Name = "Milk" }, new Stock { Name = "Salt" } };
					grid.DataSource = list;
					list.Add(new Stock { Name = "Rice" });
					list.RemoveAt(0);
					Assert.Equal(new[] { "Salt", "Rice" }, grid.Rows.Select(r => r["Name"].Text));
					// DataSourceRows is indexed like the source: entry 1 holds the very object
					// list[1].
					Assert.Equal(list[1], grid.DataSourceRows[1].DataObject);

					DataSet set = new DataSet();
					DataTable table = set.Tables.Add("Goods");
					table.Columns.Add("Title");
					table.Rows.Add("Jam");
					grid.Headers.Clear();
					// The source is cleared before DataMember is set. The DataSet is then bound
					// with table Goods chosen, and its column Title becomes the header.
					grid.DataSource = null;
					grid.DataMember = "Goods";
					grid.DataSource = set;
					Assert.Equal("Title", grid.Headers[0].Columns[0].Id);
					// Rows added to the bound DataTable show up in the grid without rebinding.
					table.Rows.Add("Honey");
					Assert.Equal(new[] { "Jam", "Honey" }, grid.Rows.Select(r => r["Title"].Text));

					// A BindingSource over the same list (Salt, Rice) ties the grid to its
					// currency position.
					BindingSource source = new BindingSource(list, null);
					grid.Headers.Clear();
					grid.DataSource = null;
					grid.DataMember = null;
					grid.DataSource = source;
					// Position and focus follow each other both ways. Setting Position focuses and
					// selects the row, and focusing row 0 sets Position to 0.
					source.Position = 1;
					Assert.Equal("Rice", grid.FocusedRow["Name"].Text);
					Assert.True(grid.FocusedRow.Selected);
					grid.Rows[0].Focused = true;
					Assert.Equal(0, source.Position);
					source.Position = 1;
					// Removing Salt at index 0 makes Rice position 0, and focus stays on Rice.
					source.RemoveAt(0);
					Assert.Equal("Rice", grid.FocusedRow["Name"].Text);
				}
			});
		}

		/// <summary>
		/// Calls a non-public instance method declared on Control, by name, with one EventArgs, the
		/// way the framework does on real input. MethodInfo.Invoke dispatches virtually, so the
		/// grid's or the text box's override runs.
		/// </summary>
		private static void Invoke(Control control, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
		}

		[Fact]
		public void TheAddNewRowAddsARecordOnClickOrDownAndEscCancelsIt()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Grid grid = f.Grid;
					grid.Rows.Clear();
					grid.Headers.Clear();
					DataTable table = new DataTable();
					table.Columns.Add("Title");
					table.Columns.Add("Qty", typeof(int));
					table.Rows.Add("Jam", 1);
					// A DataTable source gets an add-new row after its records. Here the single
					// record Jam puts that row at index 1, with no data object.
					grid.DataSource = table;
					Row indicator = grid.Rows[1];
					Assert.Null(indicator.DataObject);
					// Each entry scripts one editor session: the text to type (null leaves the
					// text as it is) and the key that ends it. Trace: Salt+Enter on 1Title moves
					// to 1Qty; 3+Enter commits the record and opens 2Title on the new add-new row;
					// Escape cancels it. The last Escape is used by the Down-key edit.
					Queue<object[]> input = new Queue<object[]>(new[] { new object[] { "Salt", Keys.Enter }, new object[] { "3", Keys.Enter },
						new object[] { null, Keys.Escape }, new object[] { null, Keys.Escape } });
					List<string> edited = new List<string>();
					grid.CellBeginEdit += delegate(object s, GridCellBeginEditEventArgs e)
					{
						edited.Add(e.Cell.Row.VisibleIndex + e.Cell.Column.Id);
						object[] next = input.Dequeue();
						// The typing is posted, so it runs after CellBeginEdit returns and the
						// editor's TextBox is in grid.Controls. Single throws if there is none or
						// more than one.
						grid.BeginInvoke(new MethodInvoker(delegate
						{
							TextBox box = grid.Controls.OfType<TextBox>().Single();
							if (next[0] != null)
								box.Text = (string)next[0];
							Invoke(box, "OnKeyDown", new KeyEventArgs((Keys)next[1]));
						}));
					};
					Point point = f.Center(indicator["Title"]);
					// The cursor is moved to the same point as the synthetic event, so code that
					// reads Cursor.Position sees a matching location.
					Cursor.Position = grid.PointToScreen(point);
					// The click on the add-new row's Title starts the chain. The assertion right
					// after shows the whole chain of posted edits has finished when the call
					// returns.
					Invoke(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
					Assert.Equal(new[] { "1Title", "1Qty", "2Title" }, edited);
					Assert.Equal(new object[] { "Salt", 3 }, table.Rows[1].ItemArray);
					// The rows are Jam, the committed Salt record, and a fresh add-new row.
					Assert.Equal(3, grid.Rows.Count);
					grid.Rows[1].Focused = true;
					// Down from the Salt row lands on the add-new row and opens its Title again.
					// Escape cancels that edit, so the table keeps 2 records and the grid keeps 3
					// rows.
					Invoke(grid, "OnKeyDown", new KeyEventArgs(Keys.Down));
					Assert.Equal(new[] { "1Title", "1Qty", "2Title", "2Title" }, edited);
					Assert.Equal(2, table.Rows.Count);
					Assert.Equal(3, grid.Rows.Count);
					// Unbinding removes every row, including the add-new row.
					grid.DataSource = null;
					Assert.Equal(0, grid.Rows.Count);
				}
			});
		}

		[Fact]
		public void DataObjectsFindTheRowsOfAnObjectFromAnyThreadAndRefuseAValueType()
		{
			// The fixture is built on the UI thread, but Find is called from the test thread.
			// Disposal goes back to the UI thread in the finally block.
			GridFixture f = null;
			Stock tea = new Stock { Name = "Tea" };
			UiThread.Run(delegate
			{
				f = new GridFixture();
				// The fixture's Tea and Milk come first, so this row has index 2. The same object
				// is then added again as that row's child.
				f.Grid.Rows.Add(tea);
				f.Grid.Rows[2].Add(tea);
			});
			try
			{
				// Both rows holding tea are found: the top-level one at visible index 2 first,
				// then the child whose parent holds tea.
				IList<Row> rows = f.Grid.DataObjects.Find(tea);
				Assert.Equal(2, rows.Count);
				Assert.Equal(rows[0], f.Grid.DataObjects.FindFirstRow(tea));
				Assert.Equal(2, rows[0].VisibleIndex);
				Assert.Equal(tea, rows[1].Parent.DataObject);
				// A new Stock that was never added matches no row, so the result is null.
				Assert.Null(f.Grid.DataObjects.FindFirstRow(new Stock()));
				// Both lookups refuse a value type (a boxed double) with ArgumentException.
				Assert.Throws<ArgumentException>(() => f.Grid.DataObjects.Find(1.5));
				Assert.Throws<ArgumentException>(() => f.Grid.DataObjects.FindFirstRow(1.5));
			}
			finally
			{
				UiThread.Run(f.Dispose);
			}
		}

		[Fact]
		public void APropertyChangeRepaintsTheCellAndRaisesRowUpdatedOnTheUiThreadFromAnyThread()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					// Column id "B" matches the Field attribute on Quote.Bid, so this column shows
					// the bid.
					f.Header.Add(new Column("B", "Bid", 60, ContentAlignment.MiddleRight));
					Quote quote = new Quote { Name = "ACA" };
					Row row = f.Grid.Rows.Add(quote);
					int ui = Thread.CurrentThread.ManagedThreadId;
					List<string> updates = new List<string>();
					f.Grid.RowUpdated += (s, e) => updates.Add(e.Row["B"].Value + (Thread.CurrentThread.ManagedThreadId == ui ? " ui" : " worker"));
					Rectangle invalidated = Rectangle.Empty;
					f.Grid.Invalidated += (s, e) => invalidated = e.InvalidRect;
					// A change made on the UI thread invalidates an area that contains the cell's
					// centre.
					quote.Bid = 1;
					Assert.True(invalidated.Contains(f.Center(row["B"])));
					Thread worker = new Thread(() => quote.Bid = 2);
					worker.Start();
					// The UI thread keeps pumping messages while the worker runs, so an update
					// marshalled to the UI thread can be processed. The entry "2 ui" shows the
					// handler ran there.
					while (worker.IsAlive)
						UiThread.Pump(10);
					// With asynchronous updates the worker does not wait for the UI thread. After
					// Join only two updates are logged, and Pump(50) delivers the third, still on
					// the UI thread.
					f.Grid.Threadsafety.AsynchronousUpdates = true;
					worker = new Thread(() => quote.Bid = 3);
					worker.Start();
					worker.Join();
					Assert.Equal(2, updates.Count);
					UiThread.Pump(50);
					Assert.Equal(new[] { "1 ui", "2 ui", "3 ui" }, updates);
				}
			});
		}

		[Fact]
		public void TheFieldsOfACompositePropertyShowAsColumnsById()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					f.Header.Add(new Column("Account", "Account", 60, ContentAlignment.MiddleLeft));
					f.Header.Add(new Column("B", "Bid", 60, ContentAlignment.MiddleRight));
					Position position = new Position { Account = "A1", Quote = new Quote { Name = "ACA", Bid = 4 } };
					Row row = f.Grid.Rows.Add(position);
					// Visible columns are the fixture's Name and Price, then Account and B. Name
					// and B come from the nested quote ("ACA", 4.0), Price has no field here
					// (null), and Account is "A1".
					Assert.Equal(new object[] { "ACA", null, "A1", 4.0 }, f.Header.VisibleColumns.Select(c => row[c].Value));
					List<string> updated = new List<string>();
					f.Grid.RowUpdated += (s, e) => updated.Add(e.DataField.Id);
					// A change on the nested quote raises RowUpdated for field B only.
					position.Quote.Bid = 5;
					Assert.Equal(new[] { "B" }, updated);
					Assert.Equal(5.0, row["B"].Value);
				}
			});
		}

		/// <summary>
		/// Drops rows on a grid at a point as Mono's modal DoDragDrop would, with the drag state
		/// OnDragBegin sets; returns the effect.
		/// </summary>
		private static DragDropEffects Drop(Grid source, Grid target, Point point, int keyState, params Row[] rows)
		{
			// The drag state lives in static fields of the nested Impl type. They are filled here
			// as OnDragBegin would fill them, and the DataObject passed in stays empty.
			Type impl = typeof(Grid).GetNestedType("Impl", BindingFlags.NonPublic);
			impl.GetField("DragSource", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, source);
			impl.GetField("DragContent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, rows);
			impl.GetField("DragAllowedEffects", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, DragDropEffects.All);
			Point screen = target.PointToScreen(point);
			// keyState follows the standard drag key bits. The tests pass 0, 4 (Shift) or 8
			// (Ctrl).
			DragEventArgs e = new DragEventArgs(new DataObject(), keyState, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.None);
			// OnDragOver decides the effect, and OnDragDrop then acts on the same event args.
			// Their Effect is returned.
			Invoke(target, "OnDragOver", e);
			Invoke(target, "OnDragDrop", e);
			// DragContent is static, so it is cleared after the drop. Otherwise stale rows would
			// be left for a later drop.
			impl.GetField("DragContent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			return e.Effect;
		}

		[Fact]
		public void DraggedRowsMoveCopyOrBecomeChildrenButNeverDropOnTheirOwnDescendant()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				using (GridFixture g = new GridFixture())
				{
					Grid grid = f.Grid;
					grid.DragAndDrop.Enabled = true;
					List<string> dragged = new List<string>();
					// The handler records the rows a press and 10-pixel move on Milk would drag,
					// then cancels, so the drag goes no further.
					grid.DragBegin += (s, e) =>
					{
						dragged.AddRange(e.Content.Select(r => r["Name"].Text));
						e.Cancel = true;
					};
					Point milk = f.Center(grid.Rows[1]["Name"]);
					Cursor.Position = grid.PointToScreen(milk);
					Invoke(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, milk.X, milk.Y, 0));
					Invoke(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, milk.X + 10, milk.Y, 0));
					Invoke(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, milk.X + 10, milk.Y, 0));
					Assert.Equal(new[] { "Milk" }, dragged);

					List<string> drops = new List<string>();
					g.Grid.DragDropContent += (s, e) => drops.Add(e.Effect + " " + e.TargetPosition + " " + e.TargetRow["Name"].Text);
					// With no keys held, a drop within the same grid moves Milk before Tea.
					Assert.Equal(DragDropEffects.Move, Drop(grid, grid, f.Center(grid.Rows[0]["Name"]), 0, grid.Rows[1]));
					Assert.Equal(new[] { "Milk", "Tea" }, grid.Rows.Select(r => r["Name"].Text));
					// Ctrl (8) onto another grid copies. The copy goes before g's first row, Tea,
					// giving Milk, Tea, Milk, and the source keeps its two rows.
					Assert.Equal(DragDropEffects.Copy, Drop(grid, g.Grid, g.Center(g.Grid.Rows[0]["Name"]), 8, grid.Rows[0]));
					Assert.Equal(new[] { "Milk", "Tea", "Milk" }, g.Grid.Rows.Select(r => r["Name"].Text));
					Assert.Equal(new[] { "Copy BeforeTargetRow Tea" }, drops);
					Assert.Equal(2, grid.Rows.Count);
					// Shift (4) drops Tea onto Milk as a child. Tea still shows after Milk, but
					// its parent is now Milk.
					Assert.Equal(DragDropEffects.Move, Drop(grid, grid, f.Center(grid.Rows[0]["Name"]), 4, grid.Rows[1]));
					Assert.Equal(new[] { "Milk", "Tea" }, grid.Rows.Select(r => r["Name"].Text));
					Assert.Equal("Milk", grid.Rows[1].Parent["Name"].Text);
					// Dropping Milk onto its own child gives no effect and leaves the hierarchy
					// unchanged.
					Assert.Equal(DragDropEffects.None, Drop(grid, grid, f.Center(grid.Rows[1]["Name"]), 4, grid.Rows[0]));
					Assert.Equal("Milk", grid.Rows[1].Parent["Name"].Text);
				}
			});
		}

		[Fact]
		public void TheSerializationStateRestoresAppearanceRowSelectorAndHeadersThroughBinaryAndXml()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					f.Grid.Appearance.EvenRows = new Appearance(Color.Black, Color.Yellow, false, Color.Yellow, GradientDirection.Vertical);
					f.Grid.RowSelector.Visible = true;
					f.Grid.RowSelector.Width = 33;
					f.Grid.RowSelector.Resizable = true;
					f.Header.Appearance.OddRows = new Appearance(Color.Black, Color.Lime, false, Color.Lime, GradientDirection.Vertical);
					f.Header["Price"].Width = 90;
					Header child = new Header();
					child.Add(new Column("Title", "Title", 70, ContentAlignment.MiddleLeft));
					f.Grid.Headers.Add(child);
					// The same state object goes through both BinaryFormatter and XmlSerializer.
					// Each restored copy is then applied to a fresh fixture.
					Grid.GridSerializationState state = f.Grid.SerializationState;

					MemoryStream stream = new MemoryStream();
					new BinaryFormatter().Serialize(stream, state);
					// The stream is rewound so that Deserialize reads from the start.
					stream.Position = 0;
					StringWriter xml = new StringWriter();
					XmlSerializer serializer = new XmlSerializer(typeof(Grid.GridSerializationState));
					serializer.Serialize(xml, state);
					foreach (object saved in new[] { new BinaryFormatter().Deserialize(stream), serializer.Deserialize(new StringReader(xml.ToString())) })
					{
						using (GridFixture g = new GridFixture())
						{
							g.Grid.SerializationState = (Grid.GridSerializationState)saved;
							// Name keeps the fixture's 80, and Price keeps the 90 set above.
							Assert.Equal(new[] { "Name 80", "Price 90" }, g.Grid.Headers[0].Columns.Select(c => c.Id + " " + c.Width));
							Assert.Equal(ContentAlignment.MiddleRight, g.Grid.Headers[0]["Price"].Appearance.CellTextAlignment);
							Assert.Equal("Title", g.Grid.Headers[1].Columns[0].Id);
							Assert.Equal(new object[] { true, 33, true }, new object[] { g.Grid.RowSelector.Visible, g.Grid.RowSelector.Width, g.Grid.RowSelector.Resizable });
							// Colours are compared by ToArgb because Color equality also compares
							// how a colour was named, not just its value.
							Assert.Equal(Color.Yellow.ToArgb(), g.Grid.Appearance.EvenRows.BackColor.ToArgb());
							Assert.Equal(Color.Lime.ToArgb(), g.Grid.Headers[0].Appearance.OddRows.BackColor.ToArgb());
						}
					}
				}
			});
		}

		[Fact]
		public void ChangeEventsNameTheRowHeaderColumnOrCellThatChanged()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Grid grid = f.Grid;
					List<string> log = new List<string>();
					grid.RowAppearanceChanged += (s, e) => log.Add("RowAppearance " + e.Row["Name"].Text);
					grid.RowHeightChanged += (s, e) => log.Add("RowHeight " + e.Row["Name"].Text);
					grid.RowVisibilityChanged += (s, e) => log.Add("RowVisibility " + e.Row["Name"].Text + " " + e.Row.Visible + " " + grid.Rows.Count);
					grid.HeaderAdded += (s, e) => log.Add("HeaderAdded " + e.Header.Level);
					grid.HeaderVisibilityChanged += (s, e) => log.Add("HeaderVisibility " + e.Header.Level);
					grid.HeaderRemoving += (s, e) => log.Add("HeaderRemoving " + e.Header.Level);
					grid.HeaderRemoved += (s, e) => log.Add("HeaderRemoved " + e.Header.Columns[0].Id);
					grid.ColumnAdded += (s, e) => log.Add("ColumnAdded " + e.Column.Id);
					grid.ColumnAppearanceChanged += (s, e) => log.Add("ColumnAppearance " + e.Column.Id);
					grid.ColumnRemoving += (s, e) => log.Add("ColumnRemoving " + e.Column.Id);
					grid.ColumnRemoved += (s, e) => log.Add("ColumnRemoved " + e.Column.Id);
					// One handler serves three cell events, so each appearance, image or format
					// change of Tea's Price logs "TeaPrice".
					EventHandler<GridCellEventArgs> cellEvent = (s, e) => log.Add(e.Cell.Row["Name"].Text + e.Cell.Column.Id);
					grid.CellAppearanceChanged += cellEvent;
					grid.CellImageChanged += cellEvent;
					grid.CellFormatChanged += cellEvent;
					grid.CellEnter += (s, e) => log.Add("Enter " + e.Cell.Row["Name"].Text + e.Cell.Column.Id);
					grid.CellLeave += (s, e) => log.Add("Leave " + e.Cell.Row["Name"].Text + e.Cell.Column.Id);
					grid.CellClicking += (s, e) => log.Add("Clicking " + e.Cell.Row["Name"].Text + e.Cell.Column.Id);
					grid.CellClicked += (s, e) => log.Add("Clicked " + e.Cell.Row["Name"].Text + e.Cell.Column.Id);
					// Forcing 77 here is what makes OptimalWidth read 77.
					grid.MeasureCellWidth += (s, e) => e.Width = 77;
					grid.AppearanceChanged += (s, e) => log.Add("Appearance");

					Row tea = grid.Rows[0];
					tea.Appearance = new Appearance(Color.Black, Color.Pink, false, Color.Pink, GradientDirection.Vertical);
					tea.Height = 30;
					// The expected log shows rows matching the filter being hidden. Milk goes
					// invisible with one row left, and clearing the filter shows it again with
					// two.
					grid.Filter = new Filter(row => (string)row["Name"].Value == "Milk");
					grid.Filter = null;
					Header child = new Header();
					child.Add(new Column("Title", "Title", 70, ContentAlignment.MiddleLeft));
					grid.Headers.Add(child);
					child.Visible = false;
					// HeaderRemoved logs the removed header's first column, Title, instead of its
					// level.
					grid.Headers.RemoveAt(1);
					Column note = new Column("Note", "Note", 50, ContentAlignment.MiddleLeft);
					f.Header.Add(note);
					note.Appearance.CellTextAlignment = ContentAlignment.MiddleRight;
					f.Header.Columns.Remove(note);
					Cell price = tea["Price"];
					price.Appearance = tea.Appearance;
					price.Image = new Bitmap(4, 4);
					price.Format = null;
					Assert.Equal(77, price.OptimalWidth);
					grid.Appearance.EvenRows = tea.Appearance;
					// Each cell gets a move, a press and a release. Moving to Milk's Name logs
					// Leave for Tea's Price before Enter, Clicking and Clicked for the new cell.
					foreach (Cell cell in new[] { price, grid.Rows[1]["Name"] })
					{
						Point point = f.Center(cell);
						Cursor.Position = grid.PointToScreen(point);
						Invoke(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
						Invoke(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
						Invoke(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
					}
					Assert.Equal(new[] { "RowAppearance Tea", "RowHeight Tea", "RowVisibility Milk False 1", "RowVisibility Milk True 2",
						"HeaderAdded 1", "HeaderVisibility 1", "HeaderRemoving 1", "HeaderRemoved Title",
						"ColumnAdded Note", "ColumnAppearance Note", "ColumnRemoving Note", "ColumnRemoved Note",
						"TeaPrice", "TeaPrice", "TeaPrice", "Appearance", "Enter TeaPrice", "Clicking TeaPrice", "Clicked TeaPrice",
						"Leave TeaPrice", "Enter MilkName", "Clicking MilkName", "Clicked MilkName" }, log);
				}
			});
		}

		[Fact]
		public void HitTestNamesThePartUnderAPointAndHitTestsGiveItsObject()
		{
			UiThread.Run(delegate
			{
				using (GridFixture f = new GridFixture())
				{
					Grid grid = f.Grid;
					grid.RowSelector.Visible = true;
					Row tea = grid.Rows[0];
					tea.Add(new Stock { Name = "Green tea" });
					Rectangle row = tea.Bounds;
					// y is the vertical middle of Tea. indent is where the columns begin at level
					// 0, and the x offsets are taken from it: inside Name (+40), near Name's right
					// edge (+78), and past the last column (+200).
					int y = row.Y + row.Height / 2, indent = PaintHelper.HierarchicalIndent(grid, 0);
					Rectangle button = tea.ExpandButtonBounds;
					Func<int, int, HitTestInfo> hit = (x, top) => grid.HitTest(new Point(x, top));
					// x = 5 lands on the selectors because the row selector is visible. y = 250 is
					// below every row, and x = -5 is outside the control.
					Assert.Equal(new[] { HitTestInfo.HeaderSelector, HitTestInfo.Column, HitTestInfo.ColumnSeparator, HitTestInfo.HeaderEmptyRight,
							HitTestInfo.RowSelector, HitTestInfo.ExpansionButton, HitTestInfo.CellVerticalSeparator, HitTestInfo.RowEmptyRight,
							HitTestInfo.EmptyBottom, HitTestInfo.OutsideGrid },
						new[] { hit(5, 5), hit(indent + 40, 5), hit(indent + 78, 5), hit(indent + 200, 5), hit(5, y),
							hit(button.X + button.Width / 2, y), hit(indent + 78, y), hit(indent + 200, y), hit(50, 250), hit(-5, 5) });
					Assert.Equal(f.Header, grid.HitTests.HeaderTest(new Point(indent + 40, 5)));
					Assert.Equal(f.Header["Name"], grid.HitTests.ColumnTest(new Point(indent + 40, 5)));
					Assert.Equal(f.Header["Name"], grid.HitTests.ColumnSeparatorTest(new Point(indent + 78, 5)));
					Assert.Equal(tea, grid.HitTests.RowTest(new Point(5, y)));
					// Two pixels above the row's bottom counts as the row's separator.
					Assert.Equal(tea, grid.HitTests.RowSeparatorTest(new Point(5, row.Bottom - 2)));
					// A point right of the last column gives a cell with the row but no column.
					Cell empty = grid.HitTests.CellTest(new Point(indent + 200, y));
					Assert.Equal(tea, empty.Row);
					Assert.Null(empty.Column);
					Assert.Null(grid.HitTests.RowTest(new Point(50, 250)));
				}
			});
		}
	}
}
