using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's <see cref="Cysavan.Net.Ui.Grid.PaintCell"/> event. A handler may
    /// change the appearance, text, image and parts, paint by itself and set Handled, or call
    /// PaintAll or the single Paint* methods.
    /// </summary>
    /// <remarks>
    /// Cell.OptimalWidth raises the event in measure mode: the Paint* methods then draw nothing and
    /// add the width their content needs to <see cref="RequiredWidth"/>.
    /// </remarks>
    public sealed class PaintCellEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Cell cell;
        private readonly Rectangle bounds;
        private readonly Rectangle clipBounds;
        private readonly Graphics graphics;
        private readonly ProxyAppearance appearance;
        private readonly TextSettings textSettings;
        private readonly ImageSettings imageSettings;
        private readonly bool measureOnly;
        private readonly Color highlightColor;
        private string text;
        private Font font;
        private ContentAlignment textAlignment;
        private Image image;
        private PaintPart parts;
        private IRender render;
        private bool handled;
        private UITypeEditorEditStyle? editStyle;

        internal PaintCellEventArgs(
            Grid grid,
            Cell cell,
            string text,
            Font font,
            ProxyTextSettings textSettings,
            ContentAlignment textAlignment,
            Image image,
            ProxyImageSettings imageSettings,
            ProxyAppearance appearance,
            PaintPart parts,
            Rectangle clipBounds,
            IRender render,
            Graphics graphics,
            bool measureOnly,
            object highlightColor)
        {
            this.grid = grid;
            this.cell = cell;
            this.text = text;
            this.font = font;
            this.textSettings = textSettings ?? new TextSettings();
            this.textAlignment = textAlignment;
            this.image = image;
            this.imageSettings = imageSettings ?? new ImageSettings();
            this.appearance = appearance;
            this.parts = parts;
            this.clipBounds = clipBounds;
            this.render = render;
            this.graphics = graphics;
            this.measureOnly = measureOnly;
            this.highlightColor = highlightColor is Color ? (Color)highlightColor : Color.Empty;
            this.bounds = cell.VirtualBounds;
            // A row indented deeper than its header (under group rows) narrows its first cells
            // rather than hiding their start, unless the grid is scrolled horizontally.
            Rectangle rowBounds = cell.Row.Bounds;
            if (this.bounds.X < rowBounds.X && grid.ScrollManager.HorizontalPosition == 0)
            {
                this.bounds.Width = Math.Max(0, this.bounds.Right - rowBounds.X);
                this.bounds.X = rowBounds.X;
            }
        }

        /// <summary>
        /// Gets the grid.
        /// </summary>
        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets the cell.
        /// </summary>
        public Cell Cell
        {
            get { return this.cell; }
        }

        /// <summary>
        /// Gets the appearance the cell is painted with; changing it changes only this painting.
        /// </summary>
        public Appearance Appearance
        {
            get { return this.appearance; }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>
        /// Gets or sets the font of the text (the render's default font when none is set).
        /// </summary>
        public Font Font
        {
            get { return this.font ?? this.render.DefaultFont; }
            set { this.font = value; }
        }

        /// <summary>
        /// Gets the layout of the text.
        /// </summary>
        public TextSettings TextSettings
        {
            get { return this.textSettings; }
        }

        /// <summary>
        /// Gets or sets the alignment of the text.
        /// </summary>
        public ContentAlignment TextAlignment
        {
            get { return this.textAlignment; }
            set { this.textAlignment = value; }
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public Image Image
        {
            get { return this.image; }
            set { this.image = value; }
        }

        /// <summary>
        /// Gets the layout of the image.
        /// </summary>
        public ImageSettings ImageSettings
        {
            get { return this.imageSettings; }
        }

        /// <summary>
        /// Gets or sets the parts to paint.
        /// </summary>
        public PaintPart Parts
        {
            get { return this.parts; }
            set { this.parts = value; }
        }

        /// <summary>
        /// Gets the area that needs painting.
        /// </summary>
        public Rectangle ClipBounds
        {
            get { return this.clipBounds; }
        }

        /// <summary>
        /// Gets the graphics.
        /// </summary>
        public Graphics Graphics
        {
            get { return this.graphics; }
        }

        /// <summary>
        /// Gets or sets the render.
        /// </summary>
        public IRender Render
        {
            get { return this.render; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(Strings.ArgumentIsNull_Name_Value);
                }
                this.render = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an event was handled.
        /// </summary>
        public bool Handled
        {
            get { return this.handled; }
            set { this.handled = value; }
        }

        /// <summary>
        /// Gets the width the painted content needs (measure mode only).
        /// </summary>
        internal int RequiredWidth { get; private set; }

        /// <summary>
        /// Paints all parts of the cell.
        /// </summary>
        public void PaintAll()
        {
            GraphicsState state = null;
            if (!this.measureOnly)
            {
                state = this.graphics.Save();
                this.graphics.SetClip(this.clipBounds, CombineMode.Intersect);
            }
            try
            {
                if ((this.parts & PaintPart.Background) != 0)
                    PaintBackground();
                if ((this.parts & PaintPart.Image) != 0)
                    PaintImage();
                if ((this.parts & PaintPart.Text) != 0)
                    PaintText();
                PaintLines();
                if ((this.parts & PaintPart.Editor) != 0)
                    PaintEditor();
                PaintCellMessage();
                if ((this.parts & PaintPart.Focus) != 0)
                    PaintFocus();
            }
            finally
            {
                if (state != null)
                    this.graphics.Restore(state);
            }
        }

        /// <summary>
        /// Paints the background: the appearance tinted by focus, selection and highlight.
        /// </summary>
        public void PaintBackground()
        {
            if (this.measureOnly)
                return;
            Color highlight = CurrentHighlight();
            PaintHelper.FillBackground(this.render, Tint(this.appearance.BackColor, highlight), this.appearance.GradientEnabled,
                Tint(this.appearance.GradientEndBackColor, highlight), this.appearance.GradientDirection, this.bounds, this.graphics);
        }

        /// <summary>
        /// Paints the image.
        /// </summary>
        public void PaintImage()
        {
            if (this.image == null)
                return;
            if (this.measureOnly)
                RequiredWidth += this.image.Width + this.imageSettings.Padding.Horizontal;
            else
                this.render.DrawImage(this.image, this.imageSettings, ContentBounds, this.graphics);
        }

        /// <summary>
        /// Paints the text beside the image.
        /// </summary>
        public void PaintText()
        {
            PaintText(this.text, TextBounds);
        }

        /// <summary>
        /// Paints <paramref name="text"/> in <paramref name="bounds"/> with the cell's font, colour,
        /// alignment and text settings.
        /// </summary>
        public void PaintText(string text, Rectangle bounds)
        {
            if (this.measureOnly)
            {
                RequiredWidth += this.render.TextMetrics(text, Font, this.graphics).Width + this.textSettings.Padding.Horizontal;
                return;
            }
            if (string.IsNullOrEmpty(text))
                return;
            using (Brush brush = new SolidBrush(this.appearance.ForeColor))
            {
                using (StringFormat format = this.textSettings.CreateFormat(this.textAlignment))
                {
                    this.render.DrawText(text, Font, brush, bounds, format, this.graphics);
                }
            }
        }

        /// <summary>
        /// Paints the message icon of a cell with a tooltip message, and the tooltip frame while
        /// the cell's tooltip is shown.
        /// </summary>
        public void PaintCellMessage()
        {
            Image icon = MessageIcon;
            if (this.measureOnly)
            {
                if (icon != null)
                    RequiredWidth += icon.Width;
                return;
            }
            Grid.GridTooltips tooltips = this.grid.Tooltips;
            if (icon != null)
            {
                Rectangle area = this.bounds;
                if (HasDropButton)
                    area.Width -= DropButtonWidth;
                ImageSettings settings = new ImageSettings();
                settings.Alignment = tooltips.CellMessageImageAlignment;
                this.render.DrawImage(icon, settings, area, this.graphics);
            }
            if (tooltips.CellFrameEnabled && tooltips.IsTooltipVisible() && Equals(tooltips.CurrentCell, this.cell))
                this.render.DrawFrame(tooltips.CellFrameColor, this.bounds, ButtonBorderStyle.Solid, this.graphics);
        }

        /// <summary>
        /// Paints the grid lines of the cell that are in <see cref="Parts"/>.
        /// </summary>
        public void PaintLines()
        {
            if (this.measureOnly)
                return;
            if ((this.parts & PaintPart.VerticalLines) != 0)
            {
                using (Pen pen = new Pen(this.grid.Appearance.VerticalLinesColor))
                {
                    this.graphics.DrawLine(pen, this.bounds.Right - 1, this.bounds.Top, this.bounds.Right - 1, this.bounds.Bottom - 1);
                }
            }
            if ((this.parts & PaintPart.HorizontalLines) != 0)
            {
                using (Pen pen = new Pen(this.grid.Appearance.HorizontalLinesColor))
                {
                    this.graphics.DrawLine(pen, this.bounds.Left, this.bounds.Bottom - 1, this.bounds.Right - 1, this.bounds.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// Paints the drop button of a drop-down or modal editor and, while the mouse is over an
        /// editable cell, the hot frame of Grid.EditInPlace.
        /// </summary>
        public void PaintEditor()
        {
            if (HasDropButton)
            {
                int width = DropButtonWidth;
                if (this.measureOnly)
                {
                    RequiredWidth += width;
                }
                else
                {
                    Rectangle button = new Rectangle(this.bounds.Right - width, this.bounds.Y, width, this.bounds.Height);
                    if (EditStyle == UITypeEditorEditStyle.DropDown)
                    {
                        ControlPaint.DrawComboButton(this.graphics, button, ButtonState.Normal);
                    }
                    else
                    {
                        ControlPaint.DrawButton(this.graphics, button, ButtonState.Normal);
                        using (StringFormat format = new StringFormat())
                        {
                            format.Alignment = StringAlignment.Center;
                            format.LineAlignment = StringAlignment.Center;
                            this.render.DrawText("...", Font, SystemBrushes.ControlText, button, format, this.graphics);
                        }
                    }
                }
            }
            Grid.GridEditInPlace editInPlace = this.grid.EditInPlace;
            if (!this.measureOnly && editInPlace.Enabled && editInPlace.HotFrameEnabled && this.grid.impl.editingCell == null &&
                this.cell.Column != null && this.cell.Editable && this.bounds.Contains(this.grid.PointToClient(Cursor.Position)))
            {
                this.render.DrawFrame(editInPlace.HotFrameColor, this.bounds, ButtonBorderStyle.Solid, this.graphics);
            }
        }

        /// <summary>
        /// Paints the focus frame of the focused cell when the grid focuses cells.
        /// </summary>
        public void PaintFocus()
        {
            if (!this.measureOnly && FocusMode.Cell.Equals(this.grid.FocusSettings.Mode) && IsFocusedCell)
            {
                this.render.DrawFrame(Color.FromArgb(255, PaintHelper.FocusColor(this.grid)), this.bounds,
                    this.grid.Selection.Enabled ? ButtonBorderStyle.Dotted : ButtonBorderStyle.Solid, this.graphics);
            }
        }

        private bool IsFocusedCell
        {
            get
            {
                Row row = this.cell.Row;
                Header header = row != null ? row.Header : null;
                return row != null && row.Focused && this.cell.Column != null && header != null && this.cell.Column == header.FocusedColumn;
            }
        }

        private Image MessageIcon
        {
            get
            {
                Grid.GridTooltips tooltips = this.grid.Tooltips;
                return this.cell.Column != null && !string.IsNullOrEmpty(this.cell.TooltipMessage) && tooltips.CellMessageImageEnabled
                    ? tooltips.CellMessageImage
                    : null;
            }
        }

        private UITypeEditorEditStyle EditStyle
        {
            get
            {
                if (!this.editStyle.HasValue)
                {
                    UITypeEditor editor = this.cell.Column != null && this.cell.Editable ? this.cell.Editor as UITypeEditor : null;
                    this.editStyle = editor != null ? editor.GetEditStyle() : UITypeEditorEditStyle.None;
                }
                return this.editStyle.Value;
            }
        }

        private bool HasDropButton
        {
            get { return (this.parts & PaintPart.Editor) != 0 && EditStyle != UITypeEditorEditStyle.None; }
        }

        private static int DropButtonWidth
        {
            get { return SystemInformation.VerticalScrollBarWidth; }
        }

        // The cell bounds less the drop button and the message icon.
        private Rectangle ContentBounds
        {
            get
            {
                Rectangle b = this.bounds;
                if (HasDropButton)
                    b.Width -= DropButtonWidth;
                Image icon = MessageIcon;
                if (icon != null)
                {
                    switch (PaintHelper.ContentToStringAlignment(this.grid.Tooltips.CellMessageImageAlignment))
                    {
                        case StringAlignment.Near:
                            b.X += icon.Width;
                            b.Width -= icon.Width;
                            break;
                        case StringAlignment.Far:
                            b.Width -= icon.Width;
                            break;
                    }
                }
                return b;
            }
        }

        // The content bounds less the image beside the text and the text padding.
        private Rectangle TextBounds
        {
            get
            {
                Rectangle b = ContentBounds;
                if (this.image != null && (this.parts & PaintPart.Image) != 0)
                {
                    Point location;
                    int width = PaintHelper.ImageMetrics(this.imageSettings, this.image, b, out location).Width + this.imageSettings.Padding.Horizontal;
                    switch (PaintHelper.ContentToStringAlignment(this.imageSettings.Alignment))
                    {
                        case StringAlignment.Near:
                            b.X += width;
                            b.Width -= width;
                            break;
                        case StringAlignment.Far:
                            b.Width -= width;
                            break;
                    }
                }
                Padding padding = this.textSettings.Padding;
                return new Rectangle(b.X + padding.Left, b.Y + padding.Top, b.Width - padding.Horizontal, b.Height - padding.Vertical);
            }
        }

        // The highlight colour with its alpha faded by the remaining part of the highlight span.
        private Color CurrentHighlight()
        {
            if (this.highlightColor.IsEmpty)
                return Color.Empty;
            TimeSpan remaining = this.grid.impl.RemainingHighlight(this.cell);
            if (remaining <= TimeSpan.Zero)
                return Color.Empty;
            int alpha = this.highlightColor.A;
            if (this.grid.Highlighting.Fading)
            {
                TimeSpan total = this.grid.impl.TotalHighlightInterval(this.cell);
                if (total > TimeSpan.Zero)
                    alpha = (int)(alpha * Math.Min(1.0, remaining.TotalMilliseconds / total.TotalMilliseconds));
            }
            return Color.FromArgb(alpha, this.highlightColor);
        }

        private Color Tint(Color color, Color highlight)
        {
            Row row = this.cell.Row;
            if (row != null)
            {
                bool focused = FocusMode.Cell.Equals(this.grid.FocusSettings.Mode) ? IsFocusedCell : row.Focused;
                if ((this.parts & PaintPart.Focus) != 0 && focused)
                    color = PaintHelper.AlphaBlend(color, PaintHelper.FocusColor(this.grid));
                if ((this.parts & PaintPart.Selection) != 0 && row.Selected)
                    color = PaintHelper.AlphaBlend(color, PaintHelper.SelectionColor(this.grid));
                if (row.node.IsAddDataRowIndirectly && row.DataObject != null)
                    color = PaintHelper.AlphaBlend(color, Preferences.Grid.AddingDataRowColor);
                if (row.node == this.grid.impl.HotInspectedNode)
                    color = PaintHelper.AlphaBlend(color, Preferences.Grid.HotInspectedObjectColor);
            }
            if (!highlight.IsEmpty)
                color = PaintHelper.AlphaBlend(color, highlight);
            return color;
        }
    }
}
