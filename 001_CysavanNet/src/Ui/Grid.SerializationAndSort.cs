/*
 * Nested helper classes of the grid live here. GridSerializationState takes a snapshot of the
 * headers, appearance and row-selector settings, and writes it either through ISerializable
 * key/value pairs or as XML. GridSelection lists the selected rows and throws if the selection
 * changes during a listing. GridTooltips places a tooltip next to a cell and hides it on a timer.
 * GridSort holds the sort switches and the click rules for sort direction, which depend on Shift
 * and Control, and GridThreadsafety holds one update flag. Several properties keep no value of
 * their own and forward to the grid's impl object, and each CopySettingsFrom copies settings by
 * calling the public setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Cysavan.Net.Exceptions;
using Cysavan.Net.Internal;

namespace Cysavan.Net.Ui {
	/// <summary>
	/// High Performance Grid Control
	/// </summary>
	public partial class Grid : Control, ISupportInitialize {
		/// <summary>
		/// Holds the saved state of a grid: one state per header in header order, the appearance
		/// state and four row-selector values. It can be built from a live grid, from
		/// SerializationInfo, or empty and then filled by ReadXml.
		/// </summary>
		[Serializable]
		[XmlRoot("CysavanNetGrid")]
		public class GridSerializationState : ISerializable, IXmlSerializable {
			/// <summary>
			/// Written as "version" in both the binary and the XML form. Reading reads the binary
			/// entry but does not keep its value.
			/// </summary>
			const int version = 1;
			internal List<Header.HeaderSerializationState> HeaderStates { get { return _headerStates; } }
			internal Grid.GridAppearanceSerializationState GridAppearanceState { get { return _gridAppearance; } }
			internal bool RowSelectorVisible { get { return _rowSelectorVisible; } }
			internal int RowSelectorWidth { get { return _rowSelectorWidth; } }
			internal bool RowSelectorResizable { get { return _rowSelectorResizable; } }
			internal string RowSelectorAppearance { get { return _rowSelectorAppearance; } }
			/// <summary>
			/// XmlSerializer needs this parameterless constructor. It creates an empty appearance
			/// state so that ReadXml can fill it.
			/// </summary>
			public GridSerializationState() {
				_gridAppearance = new Grid.GridAppearanceSerializationState();
			}
			/// <summary>
			/// Header states are added in the grid's Headers order. The row-selector appearance is
			/// stored as an invariant string only when ShouldSerializeAppearance returns true;
			/// otherwise it stays null, and WriteXml then leaves that attribute out.
			/// </summary>
			internal GridSerializationState(Grid grid) {
				if (grid == null) throw new ArgumentNullException("grid"); //$NON-NLS-1$

				for (int i = 0; i < grid.Headers.Count; i++) {
					_headerStates.Add(grid.Headers[i].SerializationState);
				}
				_gridAppearance = new Grid.GridAppearanceSerializationState(grid.Appearance);

				_rowSelectorVisible = grid.RowSelector.Visible;
				_rowSelectorWidth = grid.RowSelector.Width;
				_rowSelectorResizable = grid.RowSelector.Resizable;
				_rowSelectorAppearance = grid.RowSelector.ShouldSerializeAppearance() ? _appearanceConverter.ConvertToInvariantString(grid.RowSelector.Appearance) : null;

			}
			/// <summary>
			/// Reads the same keys that GetObjectData writes. The appearance state reads its own
			/// entries from the same SerializationInfo, so its key names must not clash with the
			/// keys used here.
			/// </summary>
			protected GridSerializationState(SerializationInfo info, StreamingContext context) {
				info.GetInt32("version"); //$NON-NLS-1$
				_gridAppearance = new Grid.GridAppearanceSerializationState(info, context);

				_rowSelectorVisible = info.GetBoolean("RowSelectorVisible"); //$NON-NLS-1$
				_rowSelectorWidth = info.GetInt32("RowSelectorWidth"); //$NON-NLS-1$
				_rowSelectorResizable = info.GetBoolean("RowSelectorResizable"); //$NON-NLS-1$
				_rowSelectorAppearance = info.GetString("RowSelectorAppearance"); //$NON-NLS-1$

				// Headers are stored as a count followed by indexed keys. A count of 2, for
				// example, means "ColumnHeader_0" and "ColumnHeader_1" are read in that order.
				int headerCount = info.GetInt32("ColumnHeadersCount"); //$NON-NLS-1$
				_headerStates.Clear();
				for (int i = 0; i < headerCount; i++) {
					Header.HeaderSerializationState headerState = (Header.HeaderSerializationState)info.GetValue("ColumnHeader_" + i.ToString(), typeof(Header.HeaderSerializationState)); //$NON-NLS-1$
					_headerStates.Add(headerState);
				}

			}

			/// <summary>
			/// Turns the row-selector appearance into the invariant string kept in
			/// _rowSelectorAppearance.
			/// </summary>
			static readonly TypeConverter _appearanceConverter = new Cysavan.Net.TypeConverters.AppearanceConverter();
			static readonly TypeConverter _colorConverter = TypeDescriptor.GetConverter(typeof(Color));
			readonly List<Header.HeaderSerializationState> _headerStates = new List<Header.HeaderSerializationState>();
			Grid.GridAppearanceSerializationState _gridAppearance;
			bool _rowSelectorVisible;
			int _rowSelectorWidth;
			bool _rowSelectorResizable;
			string _rowSelectorAppearance;

			/// <summary>
			/// Writes the version, the appearance entries and the row-selector values, then the
			/// header count and one indexed entry per header. The deserialization constructor
			/// depends on these key names.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext context) {
				info.AddValue("version", version); //$NON-NLS-1$
				_gridAppearance.GetObjectData(info, context);
				info.AddValue("RowSelectorVisible", _rowSelectorVisible); //$NON-NLS-1$
				info.AddValue("RowSelectorWidth", _rowSelectorWidth); //$NON-NLS-1$
				info.AddValue("RowSelectorResizable", _rowSelectorResizable); //$NON-NLS-1$
				info.AddValue("RowSelectorAppearance", _rowSelectorAppearance); //$NON-NLS-1$

				info.AddValue("ColumnHeadersCount", this._headerStates.Count); //$NON-NLS-1$
				for (int i = 0; i < this._headerStates.Count; i++) {
					info.AddValue("ColumnHeader_" + i.ToString(), this._headerStates[i]); //$NON-NLS-1$
				}

			}

			public System.Xml.Schema.XmlSchema GetSchema() {
				return null;
			}

			/// <summary>
			/// The reader must sit on the root element, because all attributes are read through
			/// reader[...] before the reader moves. A missing attribute gives the defaults false,
			/// 20 and false, which are the values WriteXml leaves out.
			/// </summary>
			public void ReadXml(XmlReader reader) {
				_gridAppearance.ReadXml(reader);
				_rowSelectorVisible = Grid.ParseToBool(reader["RowSelectorVisible"], false); //$NON-NLS-1$
				_rowSelectorWidth = Grid.ParseToInt(reader["RowSelectorWidth"], 20); //$NON-NLS-1$
				_rowSelectorResizable = Grid.ParseToBool(reader["RowSelectorResizable"], false); //$NON-NLS-1$
				_rowSelectorAppearance = reader["RowSelectorAppearance"]; //$NON-NLS-1$
				// Moves past the root start tag. ReadStartElement then requires a HEADERS element
				// next and throws XmlException if some other node comes.
				reader.Read();
				reader.ReadStartElement("HEADERS"); //$NON-NLS-1$

				if (HeaderSerializer == null) HeaderSerializer = new XmlSerializer(typeof(Header.HeaderSerializationState));
				// Each Deserialize call reads one header element. The loop stops at the closing
				// tag of HEADERS, and a null result is skipped.
				while (reader.NodeType != XmlNodeType.EndElement) {
					Header.HeaderSerializationState headerState = (Header.HeaderSerializationState)HeaderSerializer.Deserialize(reader);
					if (headerState != null) _headerStates.Add(headerState);
				}
				// Orders the header states by ascending Level. List.Sort is not stable, so headers
				// with equal Level may not keep their file order.
				_headerStates.Sort(delegate(Header.HeaderSerializationState x, Header.HeaderSerializationState y) {
					return x.Level == y.Level ? 0 : x.Level < y.Level ? -1 : 1;
				});
				reader.ReadEndElement();
			}
			/// <summary>
			/// One serializer shared by all instances. ReadXml or WriteXml creates it on first use.
			/// </summary>
			static XmlSerializer HeaderSerializer;

			/// <summary>
			/// Attributes must be written before the HEADERS element is started, so the appearance
			/// attributes and the row-selector attributes come first. Default values are left out:
			/// for example, a width of 24 writes RowSelectorWidth="24", while a width of 20 writes
			/// nothing.
			/// </summary>
			public void WriteXml(XmlWriter writer) {
				writer.WriteAttributeString("version", version.ToString()); //$NON-NLS-1$
				_gridAppearance.WriteXml(writer);
				if (_rowSelectorVisible) writer.WriteAttributeString("RowSelectorVisible", _rowSelectorVisible.ToString(CultureInfo.InvariantCulture)); //$NON-NLS-1$
				if (_rowSelectorWidth != 20) writer.WriteAttributeString("RowSelectorWidth", _rowSelectorWidth.ToString(CultureInfo.InvariantCulture)); //$NON-NLS-1$
				if (_rowSelectorResizable) writer.WriteAttributeString("RowSelectorResizable", _rowSelectorResizable.ToString(CultureInfo.InvariantCulture)); //$NON-NLS-1$
				if (!string.IsNullOrEmpty(_rowSelectorAppearance)) writer.WriteAttributeString("RowSelectorAppearance", _rowSelectorAppearance); //$NON-NLS-1$
				writer.WriteStartElement("HEADERS"); //$NON-NLS-1$
				if (HeaderSerializer == null) HeaderSerializer = new XmlSerializer(typeof(Header.HeaderSerializationState));
				foreach (Header.HeaderSerializationState item in this._headerStates) {
					HeaderSerializer.Serialize(writer, item);
				}
				writer.WriteEndElement();


			}
		}



		public partial class GridSelection : IEnumerable<Row> {
			/// <summary>
			/// Gets or sets whether the selection is enabled.
			/// </summary>
			[DefaultValue(true), Description("Indicates whether the selection is enabled")]
			public Boolean Enabled {
				// Enabled, MultipleEnabled and Sorted store nothing here and read and write the
				// grid's impl fields. The lasso settings are kept in this object.
				get {
					return _grid.impl.selectionEnabled;
				}
				set {
					// Turning selection off also clears the current selection.
					_grid.impl.selectionEnabled = value;
					if (!value) this.Clear();
				}
			}
			/// <summary>
			/// Gets or sets whether the multiple selection is enabled
			/// </summary>
			[Description("Indicates whether the multiple selection is enabled")]
			[DefaultValue(true)]
			public Boolean MultipleEnabled {
				get {
					return _grid.impl.multiSelectionEnabled;
				}
				set {
					_grid.impl.multiSelectionEnabled = value;
					// Turning multiple selection off clears the whole selection only when more
					// than one row is selected. With three selected rows, for example, all three
					// are cleared rather than reduced to one.
					if (!value && this.Count > 1) this.Clear();
				}
			}
			/// <summary>
			/// Gets or sets whether to sort the selection in according with the sorting settings.
			/// </summary>
			[Description("Indicates whether the grid should sort selected rows")]
			[DefaultValue(true)]
			public Boolean Sorted {
				get { return _grid.impl.SortSelection; }
				set { _grid.impl.SortSelection = value; }
			}
			/// <summary>
			/// Gets or sets the lasso selection.
			/// </summary>
			[Description("Indicates whether the lasso selection is enabled")]
			[DefaultValue(true)]
			public Boolean LassoSelectionEnabled {
				get { return _lassoSelectionEnabled; }
				set { _lassoSelectionEnabled = value; }
			}
			/// <summary>
			/// Gets or sets the lasso selection color.
			/// </summary>
			[DefaultValue(typeof(Color), "60,255,0,0"), Description("Color of the lasso selection")]
			public Color LassoSelectionColor {
				get { return _lassoSelectionColor; }
				set { _lassoSelectionColor = value; }
			}

			/// <summary>
			/// Clears the selection.
			/// </summary>
			public void Clear() {
				_grid.impl.SelectionClear();
			}
			/// <summary>
			/// Returns an enumerator over the selected rows.
			/// </summary>
			IEnumerator IEnumerable.GetEnumerator() {
				return GetEnumerator();
			}
			public IEnumerator<Row> GetEnumerator() {
				// Each call returns a new enumerator that holds the selection version at the
				// moment it was created.
				return new Enumerator(_grid);
			}
			sealed class Enumerator : IEnumerator<Row> {
				public Enumerator(Grid grid) {
					this.grid = grid;
					// The version captured here is compared on every MoveNext and Reset. Any
					// change to SelectionVersion after this point makes them throw.
					this.version = grid.impl.SelectionVersion;
					IList<Node> seltable = grid.impl.Selection;
					// A null selection leaves the enumerator null, and the listing then yields no
					// rows.
					enumerator = seltable == null ? null : seltable.GetEnumerator();
				}

				readonly IEnumerator<Node> enumerator;
				readonly Grid grid;
				readonly int version;

				public void Dispose() {
					if (this.enumerator != null) this.enumerator.Dispose();
				}

				public bool MoveNext() {
					// ExceptionManager raises a collection-changed error when the selection has
					// changed since the enumerator was created.
					if (this.version != this.grid.impl.SelectionVersion) ExceptionManager.Throw(InvalidOperationType.CollectionChanged);
					return enumerator != null && enumerator.MoveNext();
				}

				public void Reset() {
					if (version != grid.impl.SelectionVersion) ExceptionManager.Throw(InvalidOperationType.CollectionChanged);
					if (enumerator != null) enumerator.Reset();
				}

				object IEnumerator.Current {
					get {
						return this.Current;
					}
				}

				/// <summary>
				/// Builds a new Row on each read, from the node and its PrivateContext layout. It
				/// returns null when there is no node or the node has no context.
				/// </summary>
				public Row Current {
					get {
						Node node = enumerator == null ? null : enumerator.Current;
						PrivateContext context = node == null ? null : node.PrivateContext;
						if (context == null) return null;
						else return new Row(node, context.Layout);
					}
				}
			}


			/// <summary>
			/// The settings go through the public setters, so a false Enabled or MultipleEnabled
			/// clears this grid's selection just as a direct assignment would.
			/// </summary>
			internal void CopySettingsFrom(GridSelection s) {
				if (s != null) {
					this.Color = s.Color;
					this.Enabled = s.Enabled;
					this.MultipleEnabled = s.MultipleEnabled;
					this.Sorted = s.Sorted;
					this.LassoSelectionEnabled = s.LassoSelectionEnabled;
					this.LassoSelectionColor = s.LassoSelectionColor;
				}
			}
		}
		[TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
		sealed public partial class GridTooltips : IDisposable {
			/// <summary>
			/// Holds the messages kept per cell. ClearCellMessages empties it and repaints the
			/// grid.
			/// </summary>
			internal readonly PropertyContainer<string> _cellMessages = new PropertyContainer<string>();
			readonly ToolTip _toolTip;
			readonly Grid _grid;
			Cell _cell;
			Timer _tooltipTimer;
			/// <summary>
			/// One default image is shared by every instance. ShouldSerializeCellMessageImage
			/// compares against it by reference.
			/// </summary>
			static readonly Image _defaultCellTooltipImage = Resources.icon_warning;

			/// <summary>
			/// Each popup and hide event repaints the current cell, so the frame drawn around it
			/// appears and disappears with the tooltip.
			/// </summary>
			internal GridTooltips(Grid grid) {
				_grid = grid;
				_toolTip = new ToolTip();
				_toolTip.AutoSize = true;
				_toolTip.IsBalloon = true;

				_toolTip.Popup += OnTooltipPopup;
				_toolTip.Hide += OnTooltipHide;
				_tooltipTimer = new Timer();
				// The timer's interval is set in ShowTooltip; each tick hides the tooltip and
				// stops the timer.
				_tooltipTimer.Tick += delegate {
					HideTooltip();
				};
			}

			private void OnTooltipHide(object sender, TooltipHideEventArgs e) {
				if (_cell != null) _cell.Invalidate();
			}

			private void OnTooltipPopup(object sender, ToolTip.TooltipPopupEventArgs e) {
				if (_cell != null) _cell.Invalidate();
			}
			/// <summary>
			/// Gets or sets whether tooltips are enabled.
			/// </summary>
			[DefaultValue(true), Description("Specifies whether tooltips are enabled")]
			public Boolean TooltipEnabled {
				get { return _tooltipEnabled; }
				set { _tooltipEnabled = value; }
			}
			/// <summary>
			/// Gets or sets whether the grid can paint a frame around the cell if its tooltip is shown.
			/// </summary>
			[Description("Specifies whether the grid can paint a frame around the cell if its tooltip is currently displayed"), DefaultValue(true)]
			public Boolean CellFrameEnabled {
				get { return _cellFrameEnabled; }
				set { _cellFrameEnabled = value; }
			}
			/// <summary>
			/// Gets or sets the cell frame color that is drawn when the cell tooltip is shown.
			/// </summary>
			[Description("Cell frame color with tooltip displayed"), DefaultValue(typeof(Color), "Orange")]
			public Color CellFrameColor {
				get {
					return _cellFrameColor;
				}
				set { _cellFrameColor = value; }
			}
			/// <summary>
			/// Gets or sets the tooltip background color.
			/// </summary>
			[Description("Background color of the tooltip")]
			public Color TooltipColor {
				get { return _toolTip.BackColor; }
				set { _toolTip.BackColor = value; }
			}
			/// <summary>
			/// Gets or sets the tooltip display time.
			/// </summary>
			[Description("Tooltip display time"), DefaultValue(typeof(TimeSpan), "00:00:10")]
			public TimeSpan TooltipDuration {
				get { return _tooltipDuration; }
				set { _tooltipDuration = value; }
			}
			/// <summary>
			/// Indicates whether the tooltip should be shown in a balloon window.
			/// </summary>
			[DefaultValue(true), Description("Specifies whether tooltips should be shown in a balloon window")]
			public Boolean IsBalloon {
				get { return _toolTip.IsBalloon; }
				set { _toolTip.IsBalloon = value; }
			}
			/// <summary>
			/// Gets or sets tooltip orientation relative to the cell.
			/// </summary>
			[DefaultValue(ContentAlignment.TopRight), Description("Specifies tooltip orientation relative to the cell")]
			public ContentAlignment Orientation {
				get { return _toolTip.Orientation; }
				set { _toolTip.Orientation = value; }
			}
			/// <summary>
			/// Gets the cell the tooltip is currently displayed for.
			/// </summary>
			[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
			public Cell CurrentCell {
				get { return _cell; }
			}


			private Boolean _tooltipEnabled = true;
			/// <summary>
			/// Initiates the drawing of a tooltip on a cell
			/// </summary>
			/// <param name="cell">Cell reference</param>
			/// <param name="message">Message</param>
			/// <param name="duration">Tooltip duration</param>
			public void ShowTooltip(Cell cell, String message, TimeSpan duration) {
				// Shows a tooltip only when tooltips are enabled, the cell has a visible area
				// greater than zero and the message is not empty. Otherwise, any tooltip already
				// shown is removed. Calling it again for the cell already shown does nothing, so
				// neither the text nor the timer changes.
				Rectangle bounds = cell != null ? cell.VisibleBounds : Rectangle.Empty;
				if (this._tooltipEnabled && cell != null && bounds.Width > 0 && bounds.Height > 0 && !string.IsNullOrEmpty(message)) {
					if (!Object.Equals(_cell, cell)) {
						if (_cell != null) _cell.Invalidate();
						// The grid's tooltip entry is turned off and on again before the new text
						// and location are set.
						_toolTip[_grid].Enabled = false;
						_toolTip[_grid].Enabled = true;
						_toolTip[_grid].Text = message;
						// This starting point only lasts for an Orientation value outside the nine
						// cases, because the two switches below set both Y and X for each of them.
						// With bounds X=100, Y=50, W=80, H=20, TopRight gives (180,50) and
						// MiddleCenter gives (140,60).
						Point pt = new Point(bounds.Right + bounds.Width / 2, bounds.Top + bounds.Height / 2);

						switch (Orientation) {
							case ContentAlignment.TopLeft:
							case ContentAlignment.TopCenter:
							case ContentAlignment.TopRight:
								pt.Y = bounds.Top;
								break;
							case ContentAlignment.MiddleLeft:
							case ContentAlignment.MiddleCenter:
							case ContentAlignment.MiddleRight:
								pt.Y = bounds.Top + bounds.Height / 2;
								break;
							case ContentAlignment.BottomLeft:
							case ContentAlignment.BottomCenter:
							case ContentAlignment.BottomRight:
								pt.Y = bounds.Bottom;
								break;
						}
						switch (Orientation) {
							case ContentAlignment.TopLeft:
							case ContentAlignment.MiddleLeft:
							case ContentAlignment.BottomLeft:
								pt.X = bounds.X;
								break;
							case ContentAlignment.TopCenter:
							case ContentAlignment.MiddleCenter:
							case ContentAlignment.BottomCenter:
								pt.X = bounds.X + bounds.Width / 2;
								break;
							case ContentAlignment.TopRight:
							case ContentAlignment.MiddleRight:
							case ContentAlignment.BottomRight:
								pt.X = bounds.Right;
								break;
						}
						_toolTip[_grid].Location = pt;

						// The new cell is recorded before it is repainted, so the repaint sees it
						// as the cell whose tooltip is shown.
						_cell = cell;
						_cell.Invalidate();
						// The timer restarts only for a positive duration. A zero or negative
						// duration starts no new timer and does not stop one already running.
						if (_tooltipTimer != null && duration > TimeSpan.Zero) {
							_tooltipTimer.Stop();
							// Clamps the duration to int.MaxValue milliseconds, about 24.8 days,
							// before the cast to the timer's int interval.
							_tooltipTimer.Interval = (int)Math.Min(duration.TotalMilliseconds, int.MaxValue);
							_tooltipTimer.Start();
						}
					}
				}
				else if (_cell != null) {
					// Reached when a tooltip is shown but the new request fails the checks, for
					// example an empty message or a hidden cell. The old cell is repainted and
					// forgotten.
					_cell.Invalidate();
					_cell = null;
					_toolTip[_grid].Enabled = false;
				}
			}
			/// <summary>
			/// Hides a tooltip that is currently displayed.
			/// </summary>
			public void HideTooltip() {
				// Does nothing when no cell is recorded, so repeated calls and timer ticks after
				// hiding have no effect.
				if (_cell != null) {
					_cell.Invalidate();
					_cell = null;
					_toolTip[_grid].Enabled = false;
					if (_tooltipTimer != null) _tooltipTimer.Stop();
				}
			}

			internal Boolean IsTooltipVisible() {
				// True only while a cell is recorded and the tooltip reports itself visible.
				return this._cell != null && _toolTip.IsVisible;
			}

			private Image _cellMessageImage = _defaultCellTooltipImage;
			/// <summary>
			/// Gets or sets the image displayed in cells that contain tooltips.
			/// </summary>
			[Description("Image that is displayed when a cell contains a tooltip message")]
			public Image CellMessageImage {
				get { return _cellMessageImage; }
				set {
					// The grid is repainted only when a different image is assigned. The check
					// compares references, not contents.
					if (!ReferenceEquals(this._cellMessageImage, value)) {
						this._cellMessageImage = value;
						_grid.Invalidate(false);
					}
				}
			}
			ContentAlignment _cellMessageImageAlignment = ContentAlignment.MiddleRight;
			/// <summary>
			/// Gets or sets the alignment of an image displayed in cells that contain tooltips.
			/// </summary>
			[DefaultValue(ContentAlignment.MiddleRight), Description("Cell image alignment")]
			public ContentAlignment CellMessageImageAlignment {
				get { return _cellMessageImageAlignment; }
				set {
					// As with the image, the grid is repainted only when the value actually
					// changes.
					if (!Object.Equals(_cellMessageImageAlignment, value)) {
						_cellMessageImageAlignment = value;
						_grid.Invalidate(false);
					}
				}
			}
			private Boolean _cellMessageImageEnabled = true;
			/// <summary>
			/// Gets or sets whether the grid can display cell messages with the message image.
			/// </summary>
			[Description("Specifies whether tooltip messages are enabled"), DefaultValue(true)]
			public Boolean CellMessageImageEnabled {
				get { return this._cellMessageImageEnabled; }
				set {
					// Turning this off or on repaints the grid so cell images appear or disappear
					// at once.
					if (_cellMessageImageEnabled != value) {
						_cellMessageImageEnabled = value;
						_grid.Invalidate(false);
					}
				}
			}
			/// <summary>
			/// Clears all tooltips.
			/// </summary>
			public void ClearCellMessages() {
				// The repaint is skipped when no messages are stored.
				if (!_cellMessages.IsEmpty) {
					_cellMessages.Clear();
					_grid.Invalidate(false);
				}
			}



			#region "Dispose"

			/// <summary>
			/// The steps run in this order: clear the messages, detach the popup and hide handlers,
			/// dispose and null the timer, then hide. With the timer null, HideTooltip skips
			/// stopping it.
			/// </summary>
			public void Dispose() {
				this.ClearCellMessages();
				_toolTip.Popup -= OnTooltipPopup;
				_toolTip.Hide -= OnTooltipHide;

				if (_tooltipTimer != null) {
					_tooltipTimer.Dispose();
					_tooltipTimer = null;
				}
				this.HideTooltip();
			}

			#endregion



			#region "Serialize"

			/// <summary>
			/// 10000 ms matches the "00:00:10" DefaultValue on TooltipDuration.
			/// </summary>
			private TimeSpan _tooltipDuration = TimeSpan.FromMilliseconds(10000.0);

			private Color _cellFrameColor = Color.Orange;

			private Boolean _cellFrameEnabled = true;

			internal Boolean ShouldSerializeTooltipColor() {
				// The color is saved only when it differs from SystemColors.Info.
				return !Object.Equals(this.TooltipColor, SystemColors.Info);
			}

			internal Boolean ShouldSerializeCellMessageImage() {
				return !ReferenceEquals(this._cellMessageImage, _defaultCellTooltipImage);
			}

			#endregion
		}
		/// <summary>
		/// Sort switches for the grid. UpdateSort holds the rules that turn a column click into a
		/// new set of sorted columns for that column's header.
		/// </summary>
		[TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
		public class GridSort {
			readonly Grid owner;
			bool sortEnabled = true;
			bool sortMultipleEnabled = true;

			internal GridSort(Grid owner) {
				this.owner = owner;
			}

			/// <summary>
			/// Specifies whether sorting is enabled
			/// </summary>
			[DefaultValue(true), Description("Specifies whether sorting is enabled")]
			public Boolean Enabled {
				get {
					return this.sortEnabled;
				}
				set {
					this.sortEnabled = value;

					// Turning sorting off clears the sorted columns of every header.
					if (!value) Clear();
				}
			}
			/// <summary>
			/// Specifies whether sorting by multiple columns is enabled
			/// </summary>
			[DefaultValue(true), Description("Specifies whether sorting by multiple columns is enabled")]
			public Boolean MultipleEnabled {
				get {
					return this.sortMultipleEnabled;
				}
				set {
					this.sortMultipleEnabled = value;
					// Turning multiple sorting off changes only headers with more than one sorted
					// column. Each keeps its first sorted column with the same direction, and
					// BeginSort/EndSort bracket the change.
					if (!value) {
						foreach (Header h in owner.Headers) {
							if (h.SortedColumns.Count > 1) {

								h.impl.BeginSort();
								Column c = h.SortedColumns[0];
								// The direction is read before Clear and set again afterwards, so
								// the first column becomes the only sorted column with its earlier
								// direction.
								SortDirection d = c.SortDirection;
								h.SortedColumns.Clear();
								c.SortDirection = d;
								h.impl.EndSort();
							}
						}
					}
				}
			}
			/// <summary>
			/// Gets the number of sorting levels allowed.
			/// </summary>
			[Browsable(false)]
			public Int32 AvailableLevels {
				get {
					// The value comes from Preferences.Grid.SortLevels, not from this object.
					return Preferences.Grid.SortLevels;
				}
			}

			/// <summary>
			/// Clears all grid sorting settings.
			/// </summary>
			public void Clear() {
				foreach (Header h in owner.Headers) {
					h.SortedColumns.Clear();
				}
			}

			/// <summary>
			/// Does nothing for a null column or a column without a header. The key checks use the
			/// Win32 GetKeyState high bit, which is set while the key is down, and Shift is checked
			/// before Control.
			/// </summary>
			internal static void UpdateSort(Column column) {
				Header header = column == null ? null : column.Header;
				if (header != null) {
					header.impl.BeginSort();
					SortDirection sortDirection = column.SortDirection;
					Boolean shiftpressed = (SafeNativeMethods.GetKeyState((int)Keys.ShiftKey) & 0x8000) != 0;
					// Shift removes the clicked column and every column after it in SortedColumns
					// order. For sorted columns [A,B,C], Shift-clicking B leaves only A sorted. If
					// the column is not in the list, nothing changes.
					if (shiftpressed) {
						List<Column> toclear = new List<Column>();
						foreach (Column uc in header.SortedColumns) {
							if (toclear.Count > 0) toclear.Add(uc);
							else if (Object.ReferenceEquals(uc, column)) toclear.Add(uc);
						}
						foreach (Column uc in toclear) {
							uc.SortDirection = SortDirection.Undefined;
						}
					}
					else {
						Boolean controlpressed = (SafeNativeMethods.GetKeyState((int)Keys.ControlKey) & 0x8000) != 0;
						if (!controlpressed) {
							// With no modifier key, an unsorted column becomes the only sorted
							// column. It takes the last sorted column's direction, or Ascending
							// when none is sorted.
							if (Object.Equals(SortDirection.Undefined, sortDirection)) {
								SortDirection newdir = header.SortedColumns.Count == 0 ? SortDirection.Ascending : header.SortedColumns[header.SortedColumns.Count - 1].SortDirection;
								header.SortedColumns.Clear();
								column.SortDirection = newdir;
							}
							else {
								SortDirection newdir = column.SortDirection;
								// When the clicked column is the only sorted one, it steps
								// Ascending to Descending, and any other direction becomes
								// Undefined. When several columns are sorted, it keeps its
								// direction and becomes the only sorted column.
								if (header.SortedColumns.Count <= 1)
									newdir = Object.Equals(SortDirection.Ascending, sortDirection) ? SortDirection.Descending : SortDirection.Undefined;
								header.SortedColumns.Clear();
								column.SortDirection = newdir;
							}
						}
						else {
							// With Control held, every sorted column is repainted first. An
							// unsorted column is then added with the last column's direction, or
							// Descending when none is sorted, and a column already sorted toggles
							// between Ascending and Descending.
							foreach (Column uc in header.SortedColumns) uc.Invalidate();
							if (Object.Equals(SortDirection.Undefined, sortDirection)) {
								column.SortDirection = header.SortedColumns.Count == 0 ? SortDirection.Descending : header.SortedColumns[header.SortedColumns.Count - 1].SortDirection;
							}
							else column.SortDirection = Object.Equals(SortDirection.Descending, sortDirection) ? SortDirection.Ascending : SortDirection.Descending;
						}
					}


					// The clicked column is repainted and EndSort runs on every path once the
					// header is known.
					column.Invalidate();
					header.impl.EndSort();
				}
			}

			internal void CopySettingsFrom(GridSort o) {
				if (o != null) {
					// Enabled is copied before MultipleEnabled. A false value clears or trims this
					// grid's sorting through the setters.
					this.Enabled = o.Enabled;
					this.MultipleEnabled = o.MultipleEnabled;
				}

			}
		}
		[TypeConverter("Cysavan.Net.Design.ExpandableConverter,Cysavan.Net.Design,Version=2.5.1.40258,Culture=neutral,PublicKeyToken=4427dced42249680")]
		sealed public class GridThreadsafety {
			readonly Grid _grid;
			internal GridThreadsafety(Grid grid) {
				_grid = grid;
			}
			/// <summary>
			/// Gets or sets whether to update the grid asynchronously if the external data source raises change event from a non-UI thread
			/// </summary>
			[DefaultValue(false), Description("Specifies whether notifications from INotifyPropertyChanged interface coming from a non-GUI thread are processed asynchronously")]
			public Boolean AsynchronousUpdates {
				// Only forwards to the grid's impl field; nothing is stored in this object.
				get { return _grid.impl.asynchronousUpdates; }
				set { _grid.impl.asynchronousUpdates = value; }
			}

			internal void CopySettingsFrom(GridThreadsafety o) {
				if (o != null) {
					// The value goes straight to the grid's impl through the property setter.
					this.AsynchronousUpdates = o.AsynchronousUpdates;
				}
			}
		}
	}
}
