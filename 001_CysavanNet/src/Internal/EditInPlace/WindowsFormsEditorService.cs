using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Cysavan.Net.Editors;
using Cysavan.Net.Ui;

namespace Cysavan.Net.Internal.EditInPlace
{
    /// <summary>
    /// Hosts an editor of a grid cell, or a column filter, while the grid edits it. DropDownControl shows the
    /// editor's control: for an editor whose edit style is None as a child of the grid over the cell, else in
    /// a borderless popup under the given bounds. It then runs a modal loop (Application.DoEvents, so posted
    /// work still runs) until CloseDropDown, StopModal, a click outside or Enter, Tab, Shift+Tab or Esc in the
    /// control. StopEditReason tells why the loop ended.
    /// </summary>
    public sealed class WindowsFormsEditorService : IGridEditorService, ITypeDescriptorContext, IServiceProvider,
                                                    IWindowsFormsEditorService, IDisposable
    {
        private readonly Grid grid;
        private UITypeEditor editor;
        private readonly Rectangle bounds;
        private readonly bool alignRight;
        private readonly Cell cell;
        private readonly Column column;
        private readonly bool navigationEnabled;
        private Control control;
        private DropDownForm popup;
        private Form dialog;
        private bool closed;
        private bool closedByCall;
        private StopEditReason? stopEditReason;

        /// <summary>
        /// Initializes the service for a cell, or for a column filter when cell is null.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="editor">The editor or filter.</param>
        /// <param name="bounds">The cell, or the column caption, in the grid's client coordinates.</param>
        /// <param name="alignRight">Whether a popup aligns with the right edge of the bounds instead of the left.</param>
        /// <param name="cell">The edited cell, or null for a column filter.</param>
        /// <param name="navigationEnabled">Whether Tab and Shift+Tab end editing to move to another cell.</param>
        public WindowsFormsEditorService(Grid grid, UITypeEditor editor, Rectangle bounds, bool alignRight, Cell cell, bool navigationEnabled)
        {
            this.grid = grid;
            this.editor = editor;
            this.bounds = bounds;
            this.alignRight = alignRight;
            this.cell = cell;
            this.navigationEnabled = navigationEnabled;
            if (cell == null && grid != null && !bounds.IsEmpty)
            {
                this.column = grid.HitTests.ColumnTest(new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2));
            }
        }

        /// <summary>
        /// Gets why editing stopped, or null while the editor runs.
        /// </summary>
        public StopEditReason? StopEditReason
        {
            get { return this.stopEditReason; }
        }

        /// <summary>
        /// Gets or sets the editor whose edit style places the control: over the cell (None) or in a popup.
        /// </summary>
        internal UITypeEditor Editor
        {
            get { return this.editor; }
            set { this.editor = value; }
        }

        /// <summary>
        /// Whether an editor run through this provider should keep what the user entered: yes when the editor
        /// ended on Enter, Tab, Shift+Tab, a click outside or a chosen value (or for another provider), no
        /// when it was cancelled.
        /// </summary>
        internal static bool Commits(IServiceProvider provider)
        {
            IGridEditorService service = provider as IGridEditorService;
            if (service == null)
                return true;
            StopEditReason? reason = service.StopEditReason;
            return reason.HasValue && reason.Value != Editors.StopEditReason.Escape &&
                   reason.Value != Editors.StopEditReason.Cancelled && reason.Value != Editors.StopEditReason.Exception;
        }

        #region ITypeDescriptorContext

        public IContainer Container
        {
            get { return this.grid != null ? this.grid.Container : null; }
        }

        /// <summary>
        /// Gets the edited cell, or the column of a column filter.
        /// </summary>
        public object Instance
        {
            get { return this.cell != null ? (object)this.cell : this.column; }
        }

        /// <summary>
        /// Gets the property of the cell's data object that the cell's column shows, if there is one.
        /// </summary>
        public PropertyDescriptor PropertyDescriptor
        {
            get
            {
                object dataObject = this.cell != null && this.cell.Row != null ? this.cell.Row.DataObject : null;
                return dataObject != null && this.cell.Column != null ? TypeDescriptor.GetProperties(dataObject)[this.cell.Column.Id] : null;
            }
        }

        public bool OnComponentChanging()
        {
            return this.cell == null || this.cell.Editable;
        }

        public void OnComponentChanged()
        {
            if (this.cell != null)
                this.cell.Invalidate();
            else if (this.column != null)
                this.column.Invalidate();
        }

        #endregion

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWindowsFormsEditorService) || serviceType == typeof(IGridEditorService) ||
                serviceType == typeof(ITypeDescriptorContext) || serviceType == typeof(IServiceProvider))
            {
                return this;
            }
            ISite site = this.grid != null ? this.grid.Site : null;
            return site != null ? site.GetService(serviceType) : null;
        }

        #region IWindowsFormsEditorService

        /// <summary>
        /// Shows the control over the cell (edit style None) or in a popup under the bounds, and returns when
        /// editing stopped.
        /// </summary>
        public void DropDownControl(Control control)
        {
            if (control == null || this.grid == null || this.grid.IsDisposed)
                return;
            this.control = control;
            this.closed = false;
            this.closedByCall = false;
            this.stopEditReason = null;
            UITypeEditorEditStyle style = this.editor != null ? this.editor.GetEditStyle(this) : UITypeEditorEditStyle.None;
            DockStyle dock = control.Dock;
            Form owner = this.grid.FindForm();
            bool popupActive = false;
            HookKeys(control, true);
            try
            {
                if (style == UITypeEditorEditStyle.None)
                {
                    Rectangle visible = Rectangle.Intersect(this.bounds, this.grid.ClientRectangle);
                    control.Bounds = visible.IsEmpty ? this.bounds : visible;
                    this.grid.Controls.Add(control);
                    control.BringToFront();
                }
                else
                {
                    this.popup = new DropDownForm(this.editor.IsDropDownResizable);
                    Size size = control.Size + this.popup.Padding.Size;
                    control.Dock = DockStyle.Fill;
                    this.popup.Controls.Add(control);
                    this.popup.Bounds = PopupBounds(size);
                    this.popup.Deactivate += OnPopupDeactivate;
                    if (owner != null)
                        this.popup.Show(owner);
                    else
                        this.popup.Show();
                }
                if (!control.Focus())
                    control.SelectNextControl(null, true, true, true, false);
                RunLoop();
                popupActive = this.popup != null && Form.ActiveForm == this.popup;
            }
            finally
            {
                HookKeys(control, false);
                bool focused = !control.IsDisposed && control.ContainsFocus;
                if (this.popup != null)
                {
                    this.popup.Deactivate -= OnPopupDeactivate;
                    this.popup.Controls.Remove(control);
                    if (!control.IsDisposed)
                        control.Dock = dock;
                    this.popup.Dispose();
                    this.popup = null;
                    if (popupActive && owner != null && !owner.IsDisposed)
                    {
                        // The owner form is active again before the caller goes on, so its Activated event
                        // does not end the next editor.
                        owner.Activate();
                        for (int i = 0; i < 20 && Form.ActiveForm != owner; i++)
                        {
                            Application.DoEvents();
                            Thread.Sleep(10);
                        }
                    }
                }
                else if (!this.grid.IsDisposed)
                {
                    this.grid.Controls.Remove(control);
                }
                if (focused && !this.grid.IsDisposed)
                    this.grid.Focus();
                this.control = null;
            }
        }

        /// <summary>
        /// Ends the running DropDownControl: the value was chosen.
        /// </summary>
        public void CloseDropDown()
        {
            if (this.control != null && !this.closed)
            {
                Stop(Editors.StopEditReason.SelectValue);
                this.closedByCall = true;
            }
        }

        /// <summary>
        /// Shows a modal editor dialog owned by the grid's form.
        /// </summary>
        public DialogResult ShowDialog(Form dialog)
        {
            if (dialog == null)
                throw new ArgumentNullException("dialog");
            this.dialog = dialog;
            try
            {
                Form owner = this.grid != null ? this.grid.FindForm() : null;
                DialogResult result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
                if (this.stopEditReason == null)
                {
                    this.stopEditReason = result == DialogResult.OK || result == DialogResult.Yes
                                              ? Editors.StopEditReason.SelectValue
                                              : Editors.StopEditReason.Escape;
                }
                return result;
            }
            finally
            {
                this.dialog = null;
            }
        }

        #endregion

        /// <summary>
        /// Ends a running DropDownControl or dialog as cancelled; the grid calls it when it moves, scrolls or hides.
        /// </summary>
        public void StopModal()
        {
            if (this.dialog != null && this.stopEditReason == null)
            {
                this.stopEditReason = Editors.StopEditReason.Cancelled;
                this.dialog.DialogResult = DialogResult.Cancel;
            }
            if (this.control != null)
                Stop(Editors.StopEditReason.Cancelled);
        }

        /// <summary>
        /// Runs the editor's key handling: Esc ends editing; Enter ends a cell editor (a column filter applies
        /// Enter itself); Tab and Shift+Tab end it when navigation is enabled. Returns whether the key was taken.
        /// </summary>
        internal bool ProcessKey(Keys keyData)
        {
            StopEditReason? reason = KeyReason(keyData);
            if (reason == null || this.control == null)
                return false;
            if (this.closed)
            {
                // The control closed the drop-down on this key by itself: the key tells why.
                if (this.closedByCall)
                {
                    this.stopEditReason = reason;
                    this.closedByCall = false;
                }
                return true;
            }
            if (!Ends(reason.Value))
                return false;
            Stop(reason.Value);
            return true;
        }

        public void Dispose()
        {
            StopModal();
        }

        private void Stop(StopEditReason reason)
        {
            if (!this.closed)
            {
                this.closed = true;
                this.stopEditReason = reason;
            }
        }

        private void RunLoop()
        {
            bool hadFocus = false;
            MouseButtons buttons = Control.MouseButtons;
            while (!this.closed)
            {
                if (this.grid.IsDisposed || this.control.IsDisposed || !this.control.Visible)
                {
                    Stop(Editors.StopEditReason.Cancelled);
                    break;
                }
                // Focus that leaves the control, or a press outside it, is a click outside.
                if (this.control.ContainsFocus)
                {
                    hadFocus = true;
                }
                else if (hadFocus)
                {
                    Stop(Editors.StopEditReason.LButtonOutsideClick);
                    break;
                }
                MouseButtons pressed = Control.MouseButtons;
                if (pressed != MouseButtons.None && buttons == MouseButtons.None && !HostBounds().Contains(Control.MousePosition))
                {
                    Stop(Editors.StopEditReason.LButtonOutsideClick);
                    break;
                }
                buttons = pressed;
                Application.DoEvents();
                if (!this.closed)
                    Thread.Sleep(10);
            }
        }

        private Rectangle HostBounds()
        {
            if (this.popup != null)
                return this.popup.Bounds;
            return this.control.Parent != null ? this.control.Parent.RectangleToScreen(this.control.Bounds) : Rectangle.Empty;
        }

        private Rectangle PopupBounds(Size size)
        {
            Rectangle r = this.grid.RectangleToScreen(this.bounds);
            Rectangle area = Screen.FromControl(this.grid).WorkingArea;
            int x = this.alignRight ? r.Right - size.Width : r.Left;
            int y = r.Bottom;
            if (y + size.Height > area.Bottom && r.Top - size.Height >= area.Top)
                y = r.Top - size.Height;
            x = Math.Max(area.Left, Math.Min(x, area.Right - size.Width));
            return new Rectangle(new Point(x, y), size);
        }

        private void OnPopupDeactivate(object sender, EventArgs e)
        {
            Stop(Editors.StopEditReason.LButtonOutsideClick);
        }

        private static StopEditReason? KeyReason(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Enter:
                    return Editors.StopEditReason.Enter;
                case Keys.Escape:
                    return Editors.StopEditReason.Escape;
                case Keys.Tab:
                    return Editors.StopEditReason.Tab;
                case Keys.Tab | Keys.Shift:
                    return Editors.StopEditReason.ShiftTab;
            }
            return null;
        }

        private bool Ends(StopEditReason reason)
        {
            switch (reason)
            {
                case Editors.StopEditReason.Tab:
                case Editors.StopEditReason.ShiftTab:
                    return this.navigationEnabled;
                case Editors.StopEditReason.Enter:
                    return this.cell != null;
            }
            return true;
        }

        private void HookKeys(Control target, bool hook)
        {
            if (hook)
            {
                target.PreviewKeyDown += OnPreviewKeyDown;
                target.KeyDown += OnKeyDown;
            }
            else
            {
                target.PreviewKeyDown -= OnPreviewKeyDown;
                target.KeyDown -= OnKeyDown;
            }
            foreach (Control child in target.Controls)
            {
                HookKeys(child, hook);
            }
        }

        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            StopEditReason? reason = KeyReason(e.KeyData);
            if (reason != null && Ends(reason.Value))
                e.IsInputKey = true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (ProcessKey(e.KeyData))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// The borderless popup of a drop-down editor, with a size grip when the editor is resizable.
        /// </summary>
        private sealed class DropDownForm : Form
        {
            private const int GripSize = 10;
            private readonly bool resizable;
            private Point dragStart;
            private Size dragSize;

            public DropDownForm(bool resizable)
            {
                this.resizable = resizable;
                FormBorderStyle = FormBorderStyle.None;
                StartPosition = FormStartPosition.Manual;
                ShowInTaskbar = false;
                ControlBox = false;
                TopMost = true;
                MinimumSize = Size.Empty;
                Padding = resizable ? new Padding(1, 1, 1, GripSize) : new Padding(1);
                SetStyle(ControlStyles.ResizeRedraw, true);
            }

            private bool InGrip(Point point)
            {
                return this.resizable && point.X >= Width - GripSize && point.Y >= Height - GripSize;
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left && InGrip(e.Location))
                {
                    this.dragStart = MousePosition;
                    this.dragSize = Size;
                }
                base.OnMouseDown(e);
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                Cursor = InGrip(e.Location) || !this.dragSize.IsEmpty ? Cursors.SizeNWSE : Cursors.Default;
                if (!this.dragSize.IsEmpty && e.Button == MouseButtons.Left)
                {
                    Point mouse = MousePosition;
                    Size = new Size(Math.Max(3 * GripSize, this.dragSize.Width + mouse.X - this.dragStart.X),
                                    Math.Max(3 * GripSize, this.dragSize.Height + mouse.Y - this.dragStart.Y));
                }
                base.OnMouseMove(e);
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                this.dragSize = Size.Empty;
                base.OnMouseUp(e);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
                if (this.resizable)
                    ControlPaint.DrawSizeGrip(e.Graphics, BackColor, Width - GripSize - 1, Height - GripSize - 1, GripSize, GripSize);
            }
        }
    }
}
