/*
 * Shows the fields of an object in a three-column grid and builds child rows only when a row is
 * first expanded. Inspect clears the grid and adds one InspectedObject row for each field of the
 * object's accessor. When a row is expanded, a field holding a collection gets one
 * InspectedCollection row per item, and a field holding an object with fields gets one row per
 * field. An item row gets one row per field of its item. OnPaintHierarchy draws the expansion
 * button only on rows that this expansion can fill.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Data;
using Cysavan.Net.Ui;

namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// Shows the fields of an object as name/value/type rows. A field holding a collection expands to its
	/// items, a field holding an object with fields expands to them. The toolbar shows the inspected type.
	/// </summary>
	public class Inspector : UserControl
	{
		private Panel pnlToolbar;
		private Label lblType;
		private Grid grid;

		public Inspector()
		{
			InitializeComponent();
			Header header = new Header();
			// These names match the field ids "name", "value" and "type" that InspectedObject and
			// InspectedCollection expose.
			header.Add(new Column("name", "name", 120, ContentAlignment.MiddleLeft));
			header.Add(new Column("value", "value", 150, ContentAlignment.MiddleLeft));
			header.Add(new Column("type", "type", 150, ContentAlignment.MiddleLeft));
			this.grid.Headers.Add(header);
			// Editing is turned off, even though the "value" field of an InspectedObject can be
			// written.
			this.grid.EditInPlace.Enabled = false;
			this.grid.Hierarchy.ButtonBehaviour = ExpansionButtonBehaviour.Choose;
			// Both handlers work on rows as the grid creates them. Expansion fills in the
			// children, and painting decides whether a row shows an expansion button at all.
			this.grid.PaintHierarchy += new System.EventHandler<PaintHierarchyEventArgs>(this.OnPaintHierarchy);
			this.grid.RowExpansionChanged += new System.EventHandler<GridRowEventArgs>(this.OnRowExpansionChanged);
		}

		/// <summary>
		/// Gets or sets whether the toolbar is shown.
		/// </summary>
		public bool IsToolbarEnabled
		{
			get { return this.pnlToolbar.Visible; }
			set { this.pnlToolbar.Visible = value; }
		}

		/// <summary>
		/// Shows the fields of an object; null shows nothing.
		/// </summary>
		public void Inspect(object dataObject)
		{
			this.grid.Rows.Clear();
			this.lblType.Text = (dataObject != null) ? dataObject.GetType().ToString() : string.Empty;
			// A null parent adds the rows at the top level of the grid.
			AddFields(dataObject, null);
		}

		private void AddFields(object dataObject, Row parent)
		{
			IDataAccessor accessor = DataHelper.SelectAccessor(dataObject);
			// A null object has no accessor, so no rows are added.
			if (accessor == null)
				return;
			foreach (IDataField field in accessor)
			{
				// With null arguments, the name, format and editor come from the field itself.
				InspectedObject inspected = new InspectedObject(field, null, null, null);
				if (parent == null)
					this.grid.Rows.Add(inspected);
				else
					parent.Add(inspected);
			}
		}

		private void OnRowExpansionChanged(object sender, GridRowEventArgs e)
		{
			// The handler only acts on an expand, and only while the row has no children.
			// Expanding the row again does not rebuild or duplicate its rows.
			if ((e.Row == null) || !e.Row.Expanded || (e.Row.node.ChildrenCount > 0))
				return;
			InspectedObject inspected = e.Row.DataAccessor as InspectedObject;
			InspectedCollection collection = e.Row.DataObject as InspectedCollection;
			// The collection case comes first because CanNavigate is also true for collections.
			// For example, a field "Items" holding two items gets the rows "Items[0]" and
			// "Items[1]".
			if ((inspected != null) && inspected.CanExpand)
			{
				int index = 0;
				string name = (string)inspected["name"].Value;
				foreach (object item in (IEnumerable)inspected.Value)
					e.Row.Add(new InspectedCollection(name, index++, item));
			}
			else if ((inspected != null) && inspected.CanNavigate)
				AddFields(inspected.Value, e.Row);
			else if (collection != null)
				AddFields(collection.DataObject, e.Row);
		}

		private void OnPaintHierarchy(object sender, PaintHierarchyEventArgs e)
		{
			InspectedObject inspected = (e.Row != null) ? (e.Row.DataAccessor as InspectedObject) : null;
			InspectedCollection collection = (e.Row != null) ? (e.Row.DataObject as InspectedCollection) : null;
			// An item row shows the button only when its item is non-null and its accessor has at
			// least one field.
			IDataAccessor itemAccessor = (collection != null) ? DataHelper.SelectAccessor(collection.DataObject) : null;
			if (((inspected != null) && inspected.CanNavigate) || ((itemAccessor != null) && (itemAccessor.Count > 0)))
				e.Parts |= PaintPart.ExpansionButton;
			else
				e.Parts &= ~PaintPart.ExpansionButton;
		}

		/// <summary>
		/// The toolbar docks to the top with the type label filling it, and the grid fills the rest
		/// of the control.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlToolbar = new System.Windows.Forms.Panel();
			this.lblType = new System.Windows.Forms.Label();
			this.grid = new Cysavan.Net.Ui.Grid();
			this.pnlToolbar.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlToolbar
			// 
			this.pnlToolbar.Controls.Add(this.lblType);
			this.pnlToolbar.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlToolbar.Name = "pnlToolbar";
			this.pnlToolbar.Size = new System.Drawing.Size(420, 24);
			this.pnlToolbar.TabIndex = 0;
			// 
			// lblType
			// 
			this.lblType.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblType.Name = "lblType";
			this.lblType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// grid
			// 
			this.grid.BackColor = System.Drawing.SystemColors.Window;
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.Name = "grid";
			this.grid.TabIndex = 1;
			// 
			// Inspector
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grid);
			this.Controls.Add(this.pnlToolbar);
			this.Name = "Inspector";
			this.Size = new System.Drawing.Size(420, 250);
			this.pnlToolbar.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
