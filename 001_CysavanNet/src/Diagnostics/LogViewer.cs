/*
 * Shows log messages from the static Logger events in a filterable grid, one top-level row per
 * message, and lets the user look into the extra object attached to a message. OnNewMessage and
 * OnClearMessages move to the dispatcher thread when needed, then add or clear rows. When
 * MaxRowCount is positive they also trim the oldest rows through the sortedRows list. OnFilterRow
 * hides rows by the severity toggles and a wildcard pattern that OnFilterChanged turns into a
 * regex. InspectingStyle chooses how the attached object is shown: as child rows filled lazily by
 * OnRowExpansionChanged, or in a tooltip whose Inspector is filled by OnTooltipPopup.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Cysavan.Net.Ui;
using Cysavan.Net.Data;
using Cysavan.Net.Threading;
using Cysavan.Net.Formats;
using System.Collections;
using System.Diagnostics;
using Cysavan.Net.Internal;
using System.Drawing.Design;
using System.ComponentModel;
using System.Drawing;
using Cysavan.Net.Internal.Licensing;

namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// A user control that combines a toolbar panel of severity toggles, a filter box and buttons
	/// with a grid. Its first header holds the message columns and an optional second header holds
	/// the name/value/type columns for inspected child rows.
	/// </summary>
	[ToolboxBitmap(typeof(LogViewer), "logger_component.ico")]
	[Description("A thread-safe control to display log messages. Besides text messages, programmer may associate any object that can carry extended information with data.")]
	public class LogViewer : UserControl
	{
		/// <summary>
		/// Matches the id of the severity column that the constructor adds to the first header.
		/// </summary>
		internal const string severity = "severity";
		private IContainer components;

		// Fields
		private readonly bool subscribed;
		/// <summary>
		/// Balloon tooltip attached to the grid; its custom control is an Inspector, and it is
		/// active only in the Tooltip inspecting style.
		/// </summary>
		private readonly Cysavan.Net.Ui.ToolTip tooltip;
		/// <summary>
		/// Set while OnNewMessage adds a row, so that OnRowExpansionChanged ignores expansion
		/// events raised during the add.
		/// </summary>
		private bool addingNewMessage;
		private Panel pnlToolbar;
		private Grid grid;
		private CheckBox cbInfo;
		private CheckBox cbWarning;
		private CheckBox cbError;
		private CheckBox cbFatal;
		private CheckBox cbDebug;
		private TextBox tbFilter;
		private Button btnInspector;
		private string dateFormat;
		/// <summary>
		/// Regex built from the filter text by OnFilterChanged; null until the text first changes
		/// after construction.
		/// </summary>
		private string filterPattern;
		private InspectingStyle inspectingStyle;
		/// <summary>
		/// Zero or negative means no limit; positive values make new messages push out the oldest
		/// rows.
		/// </summary>
		private long maxRowCount;
		/// <summary>
		/// Top-level rows ordered oldest first, built by BuildSortedRows when a positive limit is
		/// set. It is null when there is no limit, and trimming always removes from its front.
		/// </summary>
		private List<Row> sortedRows;
		private CheckBox cbToLast;
		private Button btnSave;
        private readonly System.Windows.Forms.ToolTip toolbarToolTip;

		// Methods
		public LogViewer()
		{
			InitializeComponent();
			// Created after InitializeComponent, which does not create it. Both tooltips are added
			// to it, so Dispose releases them.
			components = new System.ComponentModel.Container();
			this.tooltip = new Cysavan.Net.Ui.ToolTip(components);
			this.tooltip.IsBalloon = true;
			this.grid.Hierarchy.EnableHierarchicalLines = false;
			this.grid.Navigation.JumpToFirstChildOnKeyLeft = true;
			this.grid.Navigation.JumpToLastChildOnKeyRight = true;
			this.grid.Appearance.VerticalLines = true;
			this.grid.EditInPlace.Enabled = false;
			// The first header defines the message columns. The "view" column holds the message's
			// attached object and is drawn as an icon, never as text.
			Header header = new Header();
			header.Add(new Column("date", "date", 70, new ContentAlignment?(ContentAlignment.MiddleCenter)));
			header.Add(new Column("severity", "S", 35, new ContentAlignment?(ContentAlignment.MiddleCenter)));
			header.Add(new Column("view", string.Empty, 20, new ContentAlignment?(ContentAlignment.MiddleCenter)));
			header.Add(new Column("message", "message", 600, new ContentAlignment?(ContentAlignment.MiddleLeft)));
			this.grid.Headers.Add(header);
			header["view"].CaptionImage = Resources.view;
			header["view"].Appearance.CaptionImageSettings.Alignment = ContentAlignment.MiddleCenter;
			this.DateFormat = "HH:mm:ss.fff";
			// Starts hidden; the InspectingStyle assignment further down switches it to Choose for
			// the hierarchical style.
			this.grid.Hierarchy.ButtonBehaviour = ExpansionButtonBehaviour.HideAlways;
			this.grid.RowSelector.Visible = true;
			this.grid.RowExpansionChanged += new EventHandler<GridRowEventArgs>(this.OnRowExpansionChanged);
			// Decides per row whether to draw the expansion button. A level-0 message row gets one
			// only in the hierarchical style and only when it carries an attached object. A deeper
			// row gets one when its InspectedObject can navigate or when it is an
			// InspectedCollection item.
			grid.PaintHierarchy += new EventHandler<PaintHierarchyEventArgs>(		      
			        delegate(object sender, PaintHierarchyEventArgs e)
			        {
			          bool showButton = false;
			          if ((e.Row != null) && (e.Row.Level == 0))
			          {
			            if ((e.Row != null) && (this.inspectingStyle == Diagnostics.InspectingStyle.Hierarchical))
			            {
			              LogMessage message = e.Row.DataObject as LogMessage;
			              if ((message != null) && (message.DataObject != null))
			              {
			                showButton = true;
			              }
			            }
			          }
			          else if (e.Row != null)
			          {
			            InspectedObject inspected = (e.Row != null) ? (e.Row.DataAccessor as InspectedObject) : null;
			            if ((inspected != null) && inspected.CanNavigate)
			            {
			              showButton = true;
			            }
			            else
			            {
			              showButton = (e.Row != null) ? (e.Row.DataObject is InspectedCollection) : false;
			            }
			          }
			          if (showButton)
			          {
			            e.Parts |= PaintPart.ExpansionButton;
			          }
			          else
			          {
			            e.Parts &= ~PaintPart.ExpansionButton;
			          }
				});
			
		   // On entering a "view" cell that has a value and is at least partly visible (non-zero
		   // bounds), the tooltip is moved to the cell's top-right corner. Its region is limited
		   // to the cell, and it is disabled and enabled again.
		   grid.CellEnter += new EventHandler<GridCellEventArgs>(
		   				delegate(object sender, GridCellEventArgs e)
		   				{
					          if (((e.Cell != null) && (e.Cell.Row != null)) && ((e.Cell.Column != null) && (e.Cell.Column.Id == "view")))
					          {
					            if (e.Cell.Value != null)
					            {
					              Rectangle visibleBounds = e.Cell.VisibleBounds;
					              if ((visibleBounds.Height > 0) && (visibleBounds.Width > 0))
					              {
					                tooltip[grid].Location = new Point(visibleBounds.Right, visibleBounds.Top);
					                tooltip[grid].Region = visibleBounds;
					                tooltip[grid].Enabled = false;
					                tooltip[grid].Enabled = true;
					              }
					            }
					          }
							}
		   	);
		   
		   // Each click on a non-empty "view" cell opens a separate, non-modal InspectorForm
		   // showing that cell's object.
		   grid.CellClicked += new EventHandler<GridCellEventArgs>(				
					   delegate(object sender, GridCellEventArgs e)
					   {
					          if ((((e.Cell != null) && (e.Cell.Row != null)) && ((e.Cell.Column != null) && (e.Cell.Column.Id == "view"))) && (e.Cell.Value != null))
					          {
					            InspectorForm form = new InspectorForm();
					            form.Inspect(e.Cell.Value);
					            form.Visible = true;
					          }
						}
		   );
		   	// Shows a hand cursor only over "view" cells that hold a value, the same cells that
		   	// react to clicks.
		   	grid.MouseMove += new MouseEventHandler(
		   				delegate(object sender, MouseEventArgs e)
            			{
							if (grid.HitTest(e.Location) == HitTestInfo.Cell)
							{
							  Cell cell = grid.HitTests.CellTest(e.Location);
							  if ((((cell != null) && (cell.Row != null)) && ((cell.Column != null) && (cell.Column.Id == "view"))) && (cell.Value != null))
							  {
							     Cursor.Current = Cursors.Hand;
							  }
							}
						}
            );
			
			// On every background paint, the license checker is called with the Debugger level
			// when a debugger is attached, otherwise with the DesignTime level in design mode.
			grid.PaintBackground += new EventHandler<PaintBackgroundEventArgs>(
					      delegate(object e, PaintBackgroundEventArgs g)
					      {
					        if (Debugger.IsAttached)
					        {
					          LicenseChecker.Instance.Check(DebugLevel.Debugger);
					        }
					        else if (this.DesignMode)
					        {
					          LicenseChecker.Instance.Check(DebugLevel.DesignTime);
					        }
					      }
					   );

			
			// For message rows, the severity cell shows an icon instead of text. A severity
			// outside the five handled values leaves the image null. The view cell shows the view
			// icon only when the message has an attached object.
			grid.PaintCell += new EventHandler<PaintCellEventArgs>(
					   delegate(object sender, PaintCellEventArgs e)
					   {
					          if ((((e.Cell.Row != null) && (e.Cell.Column != null)) && (e.Cell.Row.Level == 0)) && (e.Cell.Column.Id == "severity"))
					          {
					            Image image = null;
					            switch (((Severity)e.Cell.Value))
					            {
					                case Diagnostics.Severity.Debug:
					                  image = Resources.icon_debug;
					                  break;					
					                case Diagnostics.Severity.Info:
					                  image = Resources.about;
					                  break;
					
					                case Diagnostics.Severity.Warning:
					                  image = Resources.icon_warning2;
					                  break;
					
					                case Diagnostics.Severity.Error:
					                  image = Resources.icon_error;
					                  break;
					
					                case Diagnostics.Severity.Fatal:
					                  image = Resources.icon_delete;
					                  break;
					            }
					            e.Image = image;
					            e.ImageSettings.Alignment = ContentAlignment.MiddleCenter;
					            e.Parts &= ~PaintPart.Text;
					          }
					          if (((e.Cell.Row != null) && (e.Cell.Column != null)) && (e.Cell.Row.Level == 0))
					          {
					            if (e.Cell.Column.Id == "view")
					            {
					              e.Image = (e.Cell.Value != null) ? Resources.view : null;
					              e.ImageSettings.Alignment = ContentAlignment.MiddleCenter;
					              e.Parts &= ~PaintPart.Text;
					            }
					          }
						}
			);
				           
			// The grid asks OnFilterRow for each row; returning true hides that row.
			this.grid.Filter = new Filter(new Filter.Callback(this.OnFilterRow));
			if (!base.DesignMode)
			{
				// Logger is static, so these handlers keep this control referenced until Dispose
				// removes them; subscribed records that they were added.
				Logger.ClearMessages += new EventHandler<EventArgs>(this.OnClearMessages);
				Logger.NewMessage += new EventHandler<LogMessageEventArgs>(this.OnNewMessage);
				this.subscribed = true;
			}
			// A single Inspector serves every tooltip popup; OnTooltipPopup fills it with the
			// object of the cell under the cursor.
			Inspector inspector = new Inspector();
			inspector.IsToolbarEnabled = false;
			this.tooltip[this.grid].CustomControl = inspector;
			this.tooltip[this.grid].Enabled = false;
			this.tooltip.Resizable = true;
			this.tooltip.KeepVisibleOverTooltip = true;
			this.tooltip.Orientation = ContentAlignment.TopRight;
			this.tooltip.TooltipSize = inspector.Size;
			this.tooltip.AutoSize = false;
			this.tooltip.CloseButton = true;
			this.tooltip.TitleIcon = Resources.icon_gears;
			this.tooltip.MoveVisibleTooltip = true;
			this.tooltip.Popup += new EventHandler<Cysavan.Net.Ui.ToolTip.TooltipPopupEventArgs>(this.OnTooltipPopup);
			// Runs the InspectingStyle setter: adds the second header, turns off the tooltip and
			// makes expansion buttons selectable. DisplayInspector = false then hides the
			// inspector button and the view column.
			this.InspectingStyle = InspectingStyle.Hierarchical;
			this.DisplayInspector = false;
			toolbarToolTip = new System.Windows.Forms.ToolTip(this.components);
			toolbarToolTip.IsBalloon = true;
            toolbarToolTip.AutoPopDelay = 10000;
			toolbarToolTip.SetToolTip(btnSave, "Сохранить все отфильтрованные данные в файл");
			
			toolbarToolTip.SetToolTip(cbToLast, "Период обновления списка сообщений = 5 секунд.");
			toolbarToolTip.SetToolTip(cbInfo, "Показать/скрыть события типа Информация");
			toolbarToolTip.SetToolTip(cbDebug, "Показать/скрыть отладочные события");
			toolbarToolTip.SetToolTip(cbWarning, "Показать/скрыть предупреждения");
			toolbarToolTip.SetToolTip(cbError, "Показать/скрыть сообщения об ошибках");
			toolbarToolTip.SetToolTip(cbFatal, "Показать/скрыть сообщения об обрывах работы");			
			toolbarToolTip.SetToolTip(btnInspector, "Запустить анализатор отладочной информации");			
		}

		protected override void Dispose(bool disposing)
		{
			// The handlers must be removed with the same target and method that were added;
			// otherwise the static events keep calling into a disposed control.
			if (disposing && this.subscribed)
			{
				Logger.NewMessage -= new EventHandler<LogMessageEventArgs>(this.OnNewMessage);
				Logger.ClearMessages -= new EventHandler<EventArgs>(this.OnClearMessages);
			}
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.pnlToolbar = new System.Windows.Forms.Panel();
			this.btnSave = new System.Windows.Forms.Button();
			this.cbToLast = new System.Windows.Forms.CheckBox();
			this.btnInspector = new System.Windows.Forms.Button();
			this.tbFilter = new System.Windows.Forms.TextBox();
			this.cbWarning = new System.Windows.Forms.CheckBox();
			this.cbError = new System.Windows.Forms.CheckBox();
			this.cbFatal = new System.Windows.Forms.CheckBox();
			this.cbDebug = new System.Windows.Forms.CheckBox();
			this.cbInfo = new System.Windows.Forms.CheckBox();
			this.grid = new Cysavan.Net.Ui.Grid();
			this.pnlToolbar.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlToolbar
			// 
			this.pnlToolbar.Controls.Add(this.btnSave);
			this.pnlToolbar.Controls.Add(this.cbToLast);
			this.pnlToolbar.Controls.Add(this.btnInspector);
			this.pnlToolbar.Controls.Add(this.tbFilter);
			this.pnlToolbar.Controls.Add(this.cbWarning);
			this.pnlToolbar.Controls.Add(this.cbError);
			this.pnlToolbar.Controls.Add(this.cbFatal);
			this.pnlToolbar.Controls.Add(this.cbDebug);
			this.pnlToolbar.Controls.Add(this.cbInfo);
			this.pnlToolbar.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlToolbar.Location = new System.Drawing.Point(0, 0);
			this.pnlToolbar.Name = "pnlToolbar";
			this.pnlToolbar.Size = new System.Drawing.Size(455, 27);
			this.pnlToolbar.TabIndex = 0;
			this.pnlToolbar.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlToolbar_Paint);
			// 
			// btnSave
			// 
			this.btnSave.BackgroundImage = global::Cysavan.Net.Diagnostics.Resources.save;
			this.btnSave.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.btnSave.Location = new System.Drawing.Point(399, 4);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(23, 23);
			this.btnSave.TabIndex = 9;
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Visible = false;
			// 
			// cbToLast
			// 
			this.cbToLast.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbToLast.Checked = true;
			this.cbToLast.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbToLast.Image = global::Cysavan.Net.Diagnostics.Resources.document_down;
			this.cbToLast.Location = new System.Drawing.Point(3, 2);
			this.cbToLast.Name = "cbToLast";
			this.cbToLast.Size = new System.Drawing.Size(23, 23);
			this.cbToLast.TabIndex = 8;
			this.cbToLast.UseVisualStyleBackColor = true;
			// 
			// btnInspector
			// 
			this.btnInspector.BackgroundImage = global::Cysavan.Net.Diagnostics.Resources.icon_inspector;
			this.btnInspector.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.btnInspector.Location = new System.Drawing.Point(316, 2);
			this.btnInspector.Name = "btnInspector";
			this.btnInspector.Size = new System.Drawing.Size(23, 23);
			this.btnInspector.TabIndex = 6;
			this.btnInspector.UseVisualStyleBackColor = true;
			this.btnInspector.Click += new System.EventHandler(this.btnInspector_Click);
			// 
			// tbFilter
			// 
			this.tbFilter.Location = new System.Drawing.Point(166, 4);
			this.tbFilter.Name = "tbFilter";
			this.tbFilter.Size = new System.Drawing.Size(144, 20);
			this.tbFilter.TabIndex = 5;
			this.tbFilter.Text = "*";
			this.tbFilter.TextChanged += new System.EventHandler(this.OnFilterChanged);
			// 
			// cbWarning
			// 
			this.cbWarning.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbWarning.Checked = true;
			this.cbWarning.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbWarning.Image = global::Cysavan.Net.Diagnostics.Resources.icon_warning2;
			this.cbWarning.Location = new System.Drawing.Point(87, 2);
			this.cbWarning.Name = "cbWarning";
			this.cbWarning.Size = new System.Drawing.Size(23, 23);
			this.cbWarning.TabIndex = 4;
			this.cbWarning.UseVisualStyleBackColor = true;
			this.cbWarning.CheckedChanged += new System.EventHandler(this.OnFilterChanged);
			// 
			// cbError
			// 
			this.cbError.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbError.Checked = true;
			this.cbError.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbError.Image = global::Cysavan.Net.Diagnostics.Resources.icon_error;
			this.cbError.Location = new System.Drawing.Point(112, 2);
			this.cbError.Name = "cbError";
			this.cbError.Size = new System.Drawing.Size(23, 23);
			this.cbError.TabIndex = 3;
			this.cbError.UseVisualStyleBackColor = true;
			this.cbError.CheckedChanged += new System.EventHandler(this.OnFilterChanged);
			// 
			// cbFatal
			// 
			this.cbFatal.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbFatal.Checked = true;
			this.cbFatal.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbFatal.Image = global::Cysavan.Net.Diagnostics.Resources.icon_delete;
			this.cbFatal.Location = new System.Drawing.Point(137, 2);
			this.cbFatal.Name = "cbFatal";
			this.cbFatal.Size = new System.Drawing.Size(23, 23);
			this.cbFatal.TabIndex = 2;
			this.cbFatal.UseVisualStyleBackColor = true;
			this.cbFatal.CheckedChanged += new System.EventHandler(this.OnFilterChanged);
			// 
			// cbDebug
			// 
			this.cbDebug.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbDebug.Checked = true;
			this.cbDebug.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbDebug.Image = global::Cysavan.Net.Diagnostics.Resources.icon_debug;
			this.cbDebug.Location = new System.Drawing.Point(62, 2);
			this.cbDebug.Name = "cbDebug";
			this.cbDebug.Size = new System.Drawing.Size(23, 23);
			this.cbDebug.TabIndex = 1;
			this.cbDebug.UseVisualStyleBackColor = true;
			this.cbDebug.CheckedChanged += new System.EventHandler(this.OnFilterChanged);
			// 
			// cbInfo
			// 
			this.cbInfo.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbInfo.Checked = true;
			this.cbInfo.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbInfo.Image = global::Cysavan.Net.Diagnostics.Resources.about;
			this.cbInfo.Location = new System.Drawing.Point(37, 2);
			this.cbInfo.Name = "cbInfo";
			this.cbInfo.Size = new System.Drawing.Size(23, 23);
			this.cbInfo.TabIndex = 0;
			this.cbInfo.UseVisualStyleBackColor = true;
			this.cbInfo.CheckedChanged += new System.EventHandler(this.OnFilterChanged);
			// 
			// grid
			// 
			this.grid.BackColor = System.Drawing.SystemColors.Window;
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.Location = new System.Drawing.Point(0, 27);
			this.grid.Name = "grid";
			this.grid.Size = new System.Drawing.Size(455, 323);
			this.grid.TabIndex = 0;
			// 
			// LogViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grid);
			this.Controls.Add(this.pnlToolbar);
			this.Name = "LogViewer";
			this.Size = new System.Drawing.Size(455, 350);
			this.pnlToolbar.ResumeLayout(false);
			this.pnlToolbar.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);
		}
		
		
		/// <summary>
		/// Fills child rows lazily, only the first time a row with no children expands, only in the
		/// hierarchical style, and never while a message is being added. A message row gets one
		/// InspectedObject per field of its attached object. An InspectedObject row whose value is
		/// enumerable gets one InspectedCollection per item; otherwise it gets the fields of its
		/// navigable object. An InspectedCollection row gets the fields of its own accessor.
		/// </summary>
		private void OnRowExpansionChanged(object sender, GridRowEventArgs e)
		{
			if (!this.addingNewMessage && (this.inspectingStyle == InspectingStyle.Hierarchical) && (e.Row != null) && (e.Row.node.ChildrenCount == 0))
			{
				LogMessage message = e.Row.DataObject as LogMessage;
				if ((message != null) && (message.DataObject != null))
				{
					IDataAccessor accessor = DataHelper.SelectAccessor(message.DataObject);
					if (accessor != null)
					{
						foreach (IDataField field in accessor)
						{
							e.Row.Add(new InspectedObject(field, null, null, null));
						}
					}
				}

				InspectedObject inspected = e.Row.DataAccessor as InspectedObject;
				// PopulatedWithChildren is set before adding children, so a second expansion does
				// not add them again.
				if ((inspected != null) && !inspected.PopulatedWithChildren)
				{
					inspected.PopulatedWithChildren = true;
					IEnumerable items = inspected.UnderlyingField.Value as IEnumerable;
					if (items != null)
					{
						// For a field named "Items" holding three elements, this adds three
						// InspectedCollection rows with name "Items" and indexes 0, 1 and 2.
						int index = 0;
						IDataField nameField = e.Row.DataAccessor["name"];
						string name = ((nameField != null) && (nameField.Value != null)) ? nameField.Value.ToString() : string.Empty;
						foreach (object item in items)
						{
							InspectedCollection collectionItem = new InspectedCollection(name, index++, item);
							e.Row.Add(collectionItem);
						}
						e.Grid.Invalidate(false);
						// Returns early so an enumerable value is shown only as its items and not
						// also as the fields of a navigable object.
						return;
					}

					object navigable = GetNavigableObject(e.Row);
					IDataAccessor navigableAccessor = (navigable != null) ? DataHelper.SelectAccessor(navigable) : null;
					if (navigableAccessor != null)
					{
						foreach (IDataField field in navigableAccessor)
						{
							e.Row.Add(new InspectedObject(field, null, null, null));
						}
					}
				}
				else
				{
					// Expanded plays the same role for collection items that PopulatedWithChildren
					// plays for inspected objects.
					InspectedCollection collection = e.Row.DataObject as InspectedCollection;
					if ((collection != null) && !collection.Expanded)
					{
						collection.Expanded = true;
						if (collection.Accessor != null)
						{
							foreach (IDataField field in collection.Accessor)
							{
								e.Row.Add(new InspectedObject(field, null, null, null));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the cell under the current mouse position rather than the one stored at CellEnter.
		/// The popup is cancelled when there is no Inspector or the cell has no row, column or
		/// value. Otherwise the Inspector shows the value and the title is its runtime type name.
		/// </summary>
		private void OnTooltipPopup(object sender, Cysavan.Net.Ui.ToolTip.TooltipPopupEventArgs e)
		{
			Inspector customControl = e.CustomControl as Inspector;
			Cell cell = this.grid.HitTests.CellTest(this.grid.PointToClient(Cursor.Position));
			if (((customControl != null) && (cell != null)) && ((cell.Row != null) && (cell.Column != null)) && (cell.Value != null))
			{
				object dataObject = cell.Value;
				customControl.Inspect(dataObject);
				e.TitleText = (dataObject != null) ? dataObject.GetType().ToString() : string.Empty;
			}
			else
			{
				e.Cancel = true;
			}
		}


		/// <summary>
		/// Logger may raise the event on any thread. When the dispatcher says synchronization is
		/// needed, the same call is queued to it and all grid work runs there.
		/// </summary>
		private void OnNewMessage(object sender, LogMessageEventArgs e)
		{
			if (DispatcherProvider.Dispatcher.SynchronizationRequired)
			{
				DispatcherProvider.Dispatcher.Dispatch(new DelegateTask(delegate()
				{
					this.OnNewMessage(sender, e);
				}));
			}
			else
			{
				this.addingNewMessage = true;
				Row item = this.grid.Rows.Add(e.Message);
				if (this.sortedRows != null)
				{
					this.sortedRows.Add(item);
					// With a limit of 100, the 101st row gives excess 1, so the oldest row is
					// removed from the grid and from the front of the list.
					if (this.sortedRows.Count > this.maxRowCount)
					{
						long excess = this.sortedRows.Count - this.maxRowCount;
						for (int i = 0; i < excess; i++)
						{
							this.sortedRows[i].Remove();
						}
						this.sortedRows.RemoveRange(0, (int)excess);
					}
				}
				// The checked "to last" toggle scrolls each new message into view.
				if (this.cbToLast.Checked)
				{
					item.EnsureVisible();
				}
				this.addingNewMessage = false;
			}
		}

		/// <summary>
		/// Uses the same dispatcher re-entry as OnNewMessage. Clearing sortedRows keeps it in line
		/// with the grid, so later trimming does not try to remove rows that are gone.
		/// </summary>
		private void OnClearMessages(object sender, EventArgs e)
		{
			if (DispatcherProvider.Dispatcher.SynchronizationRequired)
			{
				DispatcherProvider.Dispatcher.Dispatch(new DelegateTask(delegate()
				{
					this.OnClearMessages(sender, e);
				}));
			}
			else
			{
				this.grid.Rows.Clear();
				if (this.sortedRows != null)
				{
					this.sortedRows.Clear();
				}
			}
		}

		private void pnlToolbar_Paint(object sender, PaintEventArgs e)
		{
		}

		private void btnInspector_Click(object sender, EventArgs e)
		{
			Form form = new InspectorForm();
			form.Show(this);
		}

		/// <summary>
		/// Turns the filter text into a regex in which * matches any run of characters and ?
		/// matches one character; everything else is matched literally. For example "err?r*"
		/// escapes to err\?r\* and becomes err.r.*.
		/// </summary>
		private void OnFilterChanged(object sender, EventArgs e)
		{
			this.filterPattern = Regex.Escape(this.tbFilter.Text);
			this.filterPattern = this.filterPattern.Replace(@"\*", ".*");
			this.filterPattern = this.filterPattern.Replace(@"\?", ".");
			this.grid.FilterRefresh();
		}

		/// <summary>
		/// Message rows are hidden when their severity toggle is off. Otherwise, when the filter
		/// box is not empty, a row is hidden unless its message matches the pattern from its start,
		/// case-insensitively, with . also matching newlines. With pattern "err.*", "Error: disk"
		/// is shown and "Disk error" is hidden.
		/// </summary>
		private bool OnFilterRow(Row row)
		{
			bool hidden = false;
			if (row.Level == 0)
			{
				switch ((Severity)row["severity"].Value)
				{
					case Diagnostics.Severity.Debug:
						hidden = !this.cbDebug.Checked;
						break;
	
					case Diagnostics.Severity.Info:
						hidden = !this.cbInfo.Checked;
						break;
	
					case Diagnostics.Severity.Warning:
						hidden = !this.cbWarning.Checked;
						break;
	
					case Diagnostics.Severity.Error:
						hidden = !this.cbError.Checked;
						break;
	
					case Diagnostics.Severity.Fatal:
						hidden = !this.cbFatal.Checked;
						break;
				}
				if (!hidden && (string.IsNullOrEmpty(this.tbFilter.Text) == false))
				{
					try
					{
						string message = (string)row["message"].Value;
						// Until the first filter change filterPattern is null, and the
						// concatenation yields just "^", which matches every message.
						hidden = !Regex.IsMatch(message, @"^" + this.filterPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
					}
					catch
					{
						hidden = false;
					}
				}
			}
			else
			{
				// Inspection child rows are shown only in the hierarchical style; the
				// InspectingStyle setter refreshes the filter so this is re-evaluated.
				hidden = this.inspectingStyle != InspectingStyle.Hierarchical;
			}
			return hidden;
		}

		/// <summary>
		/// Builds the list only once, from the grid's top-level nodes, sorted by message time
		/// ascending. Rows without a LogMessage compare as equal. Later messages are appended by
		/// OnNewMessage in arrival order.
		/// </summary>
		private void BuildSortedRows()
		{
			if (this.sortedRows == null)
			{
				this.sortedRows = new List<Row>();
				foreach (Row row in this.grid.Nodes)
				{
					this.sortedRows.Add(row);
				}
				this.sortedRows.Sort(delegate(Row x, Row y)
				{
					int order;
					LogMessage xMessage = x.DataObject as LogMessage;
					LogMessage yMessage = y.DataObject as LogMessage;
					if ((xMessage != null) && (yMessage != null))
					{
						order = (xMessage.DateTime == yMessage.DateTime) ? 0 : ((xMessage.DateTime < yMessage.DateTime) ? -1 : 1);
					}
					else
					{
						order = 0;
					}
					return order;
				});
			}
		}

		/// <summary>
		/// Builds the second, hidden header with name, value and type columns for inspection child
		/// rows, sorted by name. The value column can be edited only when Readonly is false.
		/// </summary>
		private static Header BuildHeader()
		{
			Header header = new Header();
			header.Visible = false;
			header.Add(new Column("name", "name", 100, ContentAlignment.MiddleCenter));
			header.Add(new Column("value", "value", 150, ContentAlignment.MiddleCenter));
			header.Add(new Column("type", "type", 150, ContentAlignment.MiddleCenter));
			header["name"].SortDirection = SortDirection.Ascending;
			header["name"].Appearance.CellTextAlignment = ContentAlignment.MiddleLeft;
			header["value"].Appearance.CellTextAlignment = ContentAlignment.MiddleLeft;
			header["type"].Appearance.CellTextAlignment = ContentAlignment.MiddleLeft;
			header["value"].Sortable = false;
			header["value"].Editable = true;
			header.Appearance.EvenRows = new Cysavan.Net.Ui.Appearance(Color.Black, Color.AliceBlue, true, Color.FromArgb(0xd6, 0xea, 0xfe), GradientDirection.Horizontal);
			header.Appearance.OddRows = new Cysavan.Net.Ui.Appearance(Color.Black, Color.AliceBlue, true, Color.FromArgb(0xd6, 0xea, 0xfe), GradientDirection.Horizontal);
			return header;
		}

		/// <summary>
		/// The object whose fields a child row expands into. For an InspectedObject that can
		/// navigate but not expand, this is its non-null Value. Otherwise, for an
		/// InspectedCollection item, it is that item's DataObject; if neither applies it is null.
		/// </summary>
		private static object GetNavigableObject(Row row)
		{
			object navigable = null;
			InspectedObject inspected = (row != null) ? (row.DataAccessor as InspectedObject) : null;
			if ((inspected != null) && inspected.CanNavigate && !inspected.CanExpand)
			{
				if (inspected.Value != null)
				{
					navigable = inspected.Value;
				}
			}
			else
			{
				InspectedCollection collection = (row != null) ? (row.DataObject as InspectedCollection) : null;
				if (collection != null)
				{
					navigable = collection.DataObject;
				}
			}
			return navigable;
		}

		#region Properties
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Grid Grid
		{
			get
			{
				return this.grid;
			}
		}

		/// <summary>
		/// The inspector button and the view column are shown and hidden together.
		/// </summary>
		[Category("Logger behavior"), Description("Specifies whether the .Net Logger can invoke the .Net Inspector")]
		public bool DisplayInspector
		{
			get
			{
				return this.btnInspector.Visible;
			}
			set
			{
				this.btnInspector.Visible = value;
				this.grid.Headers[0]["view"].Visible = value;
			}
		}

		[Description("Specifies whether the toolbar should be displayed"), Category("Logger behavior")]
		public bool DisplayToolbar
		{
			get
			{
				return this.pnlToolbar.Visible;
			}
			set
			{
				this.pnlToolbar.Visible = value;
			}
		}

		[Description("Specifies how the Logger should display extended information"), Category("Logger behavior")]
		public InspectingStyle InspectingStyle
		{
			get
			{
				return this.inspectingStyle;
			}
			// Tooltip mode and hierarchical mode exclude each other. The second header is added
			// only if it is missing and removed only if it is present, so setting the same style
			// twice changes nothing.
			set
			{
				this.inspectingStyle = value;
				this.tooltip.Active = this.inspectingStyle == InspectingStyle.Tooltip;
				this.grid.Hierarchy.ButtonBehaviour = (this.inspectingStyle == InspectingStyle.Hierarchical) ? ExpansionButtonBehaviour.Choose : ExpansionButtonBehaviour.HideAlways;
				if (this.inspectingStyle == InspectingStyle.Hierarchical)
				{
					if (this.grid.Headers.Count == 1)
					{
						this.grid.Headers.Add(BuildHeader());
					}
				}
				else if (this.grid.Headers.Count > 1)
				{
					this.grid.Headers.RemoveAt(1);
				}
				this.grid.FilterRefresh();
			}
		}

		[Category("Logger behavior"), Description("Specifies how many rows can be displayed in the Logger")]
		public long MaxRowCount
		{
			get
			{
				return this.maxRowCount;
			}
			// Setting a positive limit builds the sorted list if needed and trims at once. For
			// example, 120 rows and a limit of 100 give excess 20, so the 20 oldest rows go. A
			// zero or negative limit drops the list and ends trimming, but keeps the rows already
			// shown.
			set
			{
				if (this.maxRowCount != value)
				{
					this.maxRowCount = value;
					if (this.maxRowCount > 0L)
					{
						this.BuildSortedRows();
						if ((this.maxRowCount > 0L) && (this.maxRowCount < this.sortedRows.Count))
						{
							long excess = this.sortedRows.Count - value;
							if (excess > 0L)
							{
								for (int i = 0; i < excess; i++)
								{
									this.sortedRows[i].Remove();
								}
								this.sortedRows.RemoveRange(0, (int)excess);
							}
						}
					}
					else
					{
						this.sortedRows = null;
					}
				}
			}
		}

		[DefaultValue("HH:mm:ss.fff"), Category("Logger behavior"), Description("Date format. Default value is \"HH:mm:ss.fff\"")]
		public string DateFormat
		{
			// A null or empty format removes the date column's format instead of setting one.
			set
			{
				this.dateFormat = value;
				this.grid.Headers[0]["date"].Format = !string.IsNullOrEmpty(value) ? new Cysavan.Net.Formats.StringFormat(value) : null;
			}
			get
			{
				return this.dateFormat;
			}
		}

		[DefaultValue("*"), Category("Logger behavior"), Description("The filter. Default value is \"*\"")]
		public string Filter
		{
			get
			{
				return this.tbFilter.Text;
			}
			// Setting a different text raises TextChanged, which rebuilds the pattern and
			// refilters through OnFilterChanged.
			set
			{
				this.tbFilter.Text = value;
			}
		}

		[Description("Specifies whether messages with 'Info' severity should be displayed."), Category("Logger behavior"), DefaultValue(true)]
		public bool ShowInfo
		{
			get
			{
				return this.cbInfo.Checked;
			}
			// Changing Checked raises CheckedChanged, wired to OnFilterChanged, so the grid
			// refilters at once; ShowDebug, ShowWarning, ShowError and ShowFatal work the same
			// way.
			set
			{
				this.cbInfo.Checked = value;
			}
		}

		[Description("Specifies whether messages with 'Debug' severity should be displayed."), Category("Logger behavior"), DefaultValue(true)]
		public bool ShowDebug
		{
			get
			{
				return this.cbDebug.Checked;
			}
			set
			{
				this.cbDebug.Checked = value;
			}
		}

		[Category("Logger behavior"), Description("Specifies whether messages with 'Warning' severity should be displayed."), DefaultValue(true)]
		public bool ShowWarning
		{
			get
			{
				return this.cbWarning.Checked;
			}
			set
			{
				this.cbWarning.Checked = value;
			}
		}

		[Category("Logger behavior"), Description("Specifies whether messages with 'Error' severity should be displayed."), DefaultValue(true)]
		public bool ShowError
		{
			get
			{
				return this.cbError.Checked;
			}
			set
			{
				this.cbError.Checked = value;
			}
		}

		[Description("Specifies whether messages with 'Fatal' severity should be displayed."), Category("Logger behavior"), DefaultValue(true)]
		public bool ShowFatal
		{
			get
			{
				return this.cbFatal.Checked;
			}
			set
			{
				this.cbFatal.Checked = value;
			}
		}

		[Category("Logger behavior"), Description("Specifies header appearance.")]
		public Cysavan.Net.Ui.Appearance HeaderAppearance
		{
			// Returns the first header's appearance object, so callers change it in place; the
			// even and odd row properties below work the same way.
			get
			{
				return this.grid.Headers[0].Appearance.ColumnPanel;
			}
		}

		[Description("Specifies appearance of even rows."), Category("Logger behavior")]
		public Cysavan.Net.Ui.Appearance EvenRowsAppearance
		{
			get
			{
				return this.grid.Headers[0].Appearance.EvenRows;
			}
		}

		[Category("Logger behavior"), Description("Specifies appearance of odd rows.")]
		public Cysavan.Net.Ui.Appearance OddRowsAppearance
		{
			get
			{
				return this.grid.Headers[0].Appearance.OddRows;
			}
		}

		
		/// <summary>
		/// The inverse of in-place editing; the constructor turns editing off, so the value starts
		/// as true, matching the default.
		/// </summary>
		[Category("Logger behavior"), DefaultValue(true), Description("Specifies whether the logger can modify extended data.")]
		public bool Readonly
		{
			get
			{
				return !this.grid.EditInPlace.Enabled;
			}
			set
			{
				this.grid.EditInPlace.Enabled = !value;
			}
		}
		#endregion
	}
}
