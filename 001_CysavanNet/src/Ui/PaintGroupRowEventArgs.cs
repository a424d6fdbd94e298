using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's <see cref="Cysavan.Net.Ui.Grid.PaintGroupRow"/> event: a group
    /// row shows its caption ("column: value") on the GroupRows appearance.
    /// </summary>
    public sealed class PaintGroupRowEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Row row;
        private readonly ProxyAppearance appearance;
        private readonly ProxyAppearance rowSelectorAppearance;
        private readonly Rectangle bounds;
        private readonly Rectangle clipBounds;
        private readonly Graphics graphics;
        private readonly ImageSettings imageSettings;
        private readonly TextSettings textSettings;
        private readonly Column column;
        private readonly object groupValue;
        private ContentAlignment textAlignment;
        private Image image;
        private string text;
        private Font font;
        private IRender render;
        private PaintPart parts;
        private bool handled;

        internal PaintGroupRowEventArgs(
            Grid grid,
            Row row,
            Font font,
            ProxyAppearance appearance,
            ProxyAppearance rowSelectorAppearance,
            Rectangle bounds,
            Rectangle clipBounds,
            Graphics graphics,
            IRender render,
            PaintPart parts,
            ImageSettings imageSettings,
            TextSettings textSettings,
            ContentAlignment textAlignment,
            Image image,
            string text,
            bool handled,
            Column column,
            object groupValue)
        {
            this.grid = grid;
            this.row = row;
            this.font = font;
            this.appearance = appearance;
            this.rowSelectorAppearance = rowSelectorAppearance;
            this.bounds = bounds;
            this.clipBounds = clipBounds;
            this.graphics = graphics;
            this.render = render;
            this.parts = parts;
            this.imageSettings = new ProxyImageSettings(imageSettings, null);
            this.textSettings = new ProxyTextSettings(textSettings, null);
            this.textAlignment = textAlignment;
            this.image = image;
            this.text = text;
            this.handled = handled;
            this.column = column;
            this.groupValue = groupValue;
        }

        /// <summary>
        /// Gets the grid.
        /// </summary>
        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets the group row.
        /// </summary>
        public Row Row
        {
            get { return this.row; }
        }

        /// <summary>
        /// Gets the column the rows are grouped by.
        /// </summary>
        public Column Column
        {
            get { return this.column; }
        }

        /// <summary>
        /// Gets the value shared by the rows of the group.
        /// </summary>
        public object GroupValue
        {
            get { return this.groupValue; }
        }

        /// <summary>
        /// Gets the appearance of the group row.
        /// </summary>
        public Appearance Appearance
        {
            get { return this.appearance; }
        }

        /// <summary>
        /// Gets the row selector appearance.
        /// </summary>
        public Appearance RowSelectorAppearance
        {
            get { return this.rowSelectorAppearance; }
        }

        /// <summary>
        /// Gets the bounds of the row.
        /// </summary>
        public Rectangle Bounds
        {
            get { return this.bounds; }
        }

        /// <summary>
        /// Gets the clip bounds.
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
        /// Gets the layout of the image.
        /// </summary>
        public ImageSettings ImageSettings
        {
            get { return this.imageSettings; }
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
        /// Gets or sets the caption of the group row.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        public Font Font
        {
            get { return this.font ?? this.render.DefaultFont; }
            set { this.font = value; }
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
        /// Gets or sets the parts to paint.
        /// </summary>
        public PaintPart Parts
        {
            get { return this.parts; }
            set { this.parts = value; }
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
        /// Paints all parts of the group row.
        /// </summary>
        public void PaintAll()
        {
            if ((this.parts & PaintPart.Background) != 0)
                PaintBackground();
            if ((this.parts & PaintPart.Image) != 0)
                PaintImage();
            if ((this.parts & PaintPart.Text) != 0)
                PaintText();
            if ((this.parts & PaintPart.RowSelector) != 0)
            {
                PaintRowSelectorBackground();
                if ((this.parts & PaintPart.RowSelectorImages) != 0)
                    PaintRowSelectorImages();
            }
            if ((this.parts & PaintPart.HierarchicalLinesBackground) != 0)
                PaintHierarchyBackground();
            if ((this.parts & PaintPart.HorizontalLines) != 0)
                PaintHorizontalLine();
            if ((this.parts & PaintPart.Selection) != 0)
                PaintSelection();
            if ((this.parts & PaintPart.Focus) != 0)
                PaintFocus();
        }

        /// <summary>
        /// Paints the background of the row with its appearance, tinted when focused or selected.
        /// </summary>
        public void PaintBackground()
        {
            Rectangle b = Rectangle.Intersect(this.bounds, this.clipBounds);
            if (b.Width > 0 && b.Height > 0)
            {
                System.Drawing.Drawing2D.GraphicsState state = this.graphics.Save();
                this.graphics.SetClip(b, System.Drawing.Drawing2D.CombineMode.Intersect);
                PaintHelper.FillBackground(this.render, Tint(this.appearance.BackColor), this.appearance.GradientEnabled,
                    Tint(this.appearance.GradientEndBackColor), this.appearance.GradientDirection, this.bounds, this.graphics);
                this.graphics.Restore(state);
            }
        }

        /// <summary>
        /// Paints the image.
        /// </summary>
        public void PaintImage()
        {
            this.render.DrawImage(this.image, this.imageSettings, ContentBounds, this.graphics);
        }

        /// <summary>
        /// Paints the caption beside the image.
        /// </summary>
        public void PaintText()
        {
            if (string.IsNullOrEmpty(this.text))
                return;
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
            b = new Rectangle(b.X + padding.Left, b.Y + padding.Top, b.Width - padding.Horizontal, b.Height - padding.Vertical);
            using (Brush brush = new SolidBrush(this.appearance.ForeColor))
            {
                using (StringFormat format = this.textSettings.CreateFormat(this.textAlignment))
                {
                    this.render.DrawText(this.text, Font, brush, b, format, this.graphics);
                }
            }
        }

        /// <summary>
        /// Paints the row selector background.
        /// </summary>
        public void PaintRowSelectorBackground()
        {
            Rectangle selector = this.row.RowSelectorBounds;
            if (selector.Width > 0 && selector.Height > 0)
                this.render.DrawCaption(this.rowSelectorAppearance, ElementState.Normal, selector, BorderSide.All, this.graphics);
        }

        /// <summary>
        /// Paints the focus mark in the row selector.
        /// </summary>
        public void PaintRowSelectorImages()
        {
            Rectangle selector = this.row.RowSelectorBounds;
            if (selector.Width > 0 && selector.Height > 0 && this.row.Focused)
            {
                ImageSettings settings = new ImageSettings();
                settings.Stretch = ImageStretch.NotSet;
                settings.Alignment = ContentAlignment.MiddleCenter;
                this.render.DrawImage(Resources.bullet_triangle_blue, settings, selector, this.graphics);
            }
        }

        /// <summary>
        /// Paints the background of the hierarchical indent.
        /// </summary>
        public void PaintHierarchyBackground()
        {
            Rectangle rectangle = Rectangle.Intersect(this.row.HierarchicalIndent, this.clipBounds);
            if (rectangle.Width > 0 && rectangle.Height > 0)
                this.render.Fill(Tint(this.grid.BackColor), rectangle, this.graphics);
        }

        /// <summary>
        /// Paints the horizontal line under the row.
        /// </summary>
        public void PaintHorizontalLine()
        {
            int left = Math.Max(this.row.RowSelectorBounds.Right, this.clipBounds.Left);
            int right = Math.Min(this.grid.ClientRectangle.Right, this.clipBounds.Right);
            if (left < right)
            {
                using (Pen pen = new Pen(this.grid.Appearance.HorizontalLinesColor))
                {
                    this.graphics.DrawLine(pen, left, this.bounds.Bottom - 1, right - 1, this.bounds.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// Paints the selection frame of a selected group row.
        /// </summary>
        public void PaintSelection()
        {
            if (this.row.Selected)
            {
                Row prevRow = this.grid.Rows[this.row.VisibleIndex - 1];
                Row nextRow = this.grid.Rows[this.row.VisibleIndex + 1];
                BorderSide sides = BorderSide.Left | BorderSide.Right
                    | (prevRow == null || !prevRow.Selected ? BorderSide.Top : 0)
                    | (nextRow == null || !nextRow.Selected ? BorderSide.Bottom : 0);
                this.render.DrawFrame(Color.FromArgb(255, PaintHelper.SelectionColor(this.grid)), FrameBounds, ButtonBorderStyle.Solid, sides, this.graphics);
            }
        }

        /// <summary>
        /// Paints the focus frame of the focused group row.
        /// </summary>
        public void PaintFocus()
        {
            if (this.row.Focused && this.bounds.Width > 0 && this.bounds.Height > 0)
            {
                this.render.DrawFrame(Color.FromArgb(255, PaintHelper.FocusColor(this.grid)), FrameBounds,
                    this.grid.Selection.Enabled ? ButtonBorderStyle.Dotted : ButtonBorderStyle.Solid, this.graphics);
            }
        }

        // The row from the right of the row selector to the right edge of the grid.
        private Rectangle FrameBounds
        {
            get
            {
                int left = this.grid.RowSelector.Visible ? this.grid.RowSelector.Width : 0;
                return new Rectangle(left, this.bounds.Top, this.grid.ClientRectangle.Width - left, this.bounds.Height);
            }
        }

        // The row bounds within the visible grid width.
        private Rectangle ContentBounds
        {
            get
            {
                Rectangle b = this.bounds;
                b.Width = Math.Min(b.Width, this.grid.ClientRectangle.Right - b.X);
                return b;
            }
        }

        private Color Tint(Color color)
        {
            if ((this.parts & PaintPart.Focus) != 0 && this.row.Focused)
                color = PaintHelper.AlphaBlend(color, PaintHelper.FocusColor(this.grid));
            if ((this.parts & PaintPart.Selection) != 0 && this.row.Selected)
                color = PaintHelper.AlphaBlend(color, PaintHelper.SelectionColor(this.grid));
            return color;
        }
    }
}
