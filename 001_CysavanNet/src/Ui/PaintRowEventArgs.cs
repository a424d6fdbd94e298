/*
 * Carries one row's paint context from the grid to PaintRow handlers and supplies the routines
 * that draw each part of that row. A handler may change Font, Render and Parts, or set Handled,
 * and can then call PaintAll or single Paint methods; PaintAll reads the Parts flags to choose
 * which steps run. Cell painting goes back to the grid's internal implementation, while the
 * selector, hierarchy, line, selection and focus drawing use Render, Graphics and rectangles taken
 * from the row. Selection, focus and back colors fall back to the grid theme while the grid keeps
 * the global defaults.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net;
using Cysavan.Net.Data;
using Cysavan.Net.Internal;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's <see cref="Cysavan.Net.Ui.Grid.PaintRow"/> event.
    /// </summary>
    public sealed class PaintRowEventArgs : EventArgs
    {
        private Font font;
        internal readonly ProxyAppearance appearance;
        private readonly ProxyAppearance rowSelectorAppearance;
        private readonly Rectangle bounds;
        private readonly Rectangle clipBounds;
        private readonly Graphics graphics;
        private readonly Grid grid;
        private readonly Row row;
        private readonly Rectangle spaceAfterLastColumn;
        private bool handled;
        private PaintPart parts;
        private IRender render;

        /// <summary>
        /// Internal, so instances come only from code in this assembly; every argument is stored as
        /// given, without validation.
        /// </summary>
        internal PaintRowEventArgs(
            Grid grid,
            Row row,
            Font font,
            ProxyAppearance appearance,
            ProxyAppearance rowSelectorAppearance,
            Rectangle bounds,
            Rectangle spaceAfterLastColumn,
            Rectangle clipBounds,
            Graphics graphics,
            IRender render,
            PaintPart parts)
        {
            this.grid = grid;
            this.row = row;
            this.font = font;
            this.appearance = appearance;
            this.rowSelectorAppearance = rowSelectorAppearance;
            this.bounds = bounds;
            this.spaceAfterLastColumn = spaceAfterLastColumn;
            this.clipBounds = clipBounds;
            this.graphics = graphics;
            this.render = render;
            this.parts = parts;
        }

        /// <summary>
        /// Gets the grid.
        /// </summary>
        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets the row.
        /// </summary>
        public Row Row
        {
            get { return this.row; }
        }

        /// <summary>
        /// Gets the <see cref="Cysavan.Net.Ui.Row.RowSelectorBounds"/>.
        /// </summary>
        public Rectangle RowSelectorBounds
        {
            // Reads through to the row on each call rather than a value captured at construction,
            // so the row must be non-null here and in HierarchyBounds.
            get { return this.row.RowSelectorBounds; }
        }

        /// <summary>
        /// Gets the <see cref="Cysavan.Net.Ui.Row.HierarchicalIndent"/>.
        /// </summary>
        public Rectangle HierarchyBounds
        {
            get { return this.row.HierarchicalIndent; }
        }

        /// <summary>
        /// Gets the row appearance.
        /// </summary>
        public Appearance Appearance
        {
            get { return appearance; }
        }

        /// <summary>
        /// Gets the row selector appearance.
        /// </summary>
        public Appearance RowSelectorAppearance
        {
            get { return this.rowSelectorAppearance; }
        }

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        public Rectangle Bounds
        {
            get { return this.bounds; }
        }

        /// <summary>
        /// The space after last Column.
        /// </summary>
        public Rectangle SpaceAfterLastColumn
        {
            get { return this.spaceAfterLastColumn; }
        }

        /// <summary>
        /// The clip bounds.
        /// </summary>
        public Rectangle ClipBounds
        {
            get { return this.clipBounds; }
        }

        /// <summary>
        /// The graphics.
        /// </summary>
        public Graphics Graphics
        {
            get { return this.graphics; }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        public Font Font
        {
            get { return this.font; }
            set { this.font = value; }
        }

        /// <summary>
        /// Gets or sets the render.
        /// </summary>
        public IRender Render
        {
            get { return this.render; }
            set { this.render = value; }
        }

        /// <summary>
        /// Gets or sets the parts which actually will be painted by the grid.
        /// </summary>
        [CLSCompliant(false)]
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
        /// Paints all of the parts of the row.
        /// </summary>
        public void PaintAll()
        {
            // Cells are painted first so that the selector, hierarchy background, line, selection
            // frame and focus border drawn afterwards land on top; focus comes last so its border
            // overlays the selection frame.
            PaintCells();

            if ((this.parts & PaintPart.RowSelector) != 0)
            {
                PaintRowSelectorBackground();
                // Images need both RowSelector and RowSelectorImages, and are drawn after the
                // selector background so they sit on it.
                if ((this.parts & PaintPart.RowSelectorImages) != 0)
                {
                    PaintRowSelectorImages();
                }
            }

            if ((this.parts & PaintPart.HierarchicalLinesBackground) != 0)
            {
                PaintHierarchyBackground();
            }

            if ((this.parts & PaintPart.HorizontalLines) != 0)
            {
                PaintHorizontalLine();
            }

            if ((this.parts & PaintPart.Selection) != 0)
            {
                this.PaintSelection();
            }

            if ((this.parts & PaintPart.Focus) != 0)
            {
                this.PaintFocus();
            }
        }

        private void PaintHorizontalLine()
        {
            // The line spans the gap between the row selector's right edge and the row bounds'
            // left edge, clipped to the clip bounds; for example selector right 20, bounds left 56
            // and clip 0 to 500 give a line from x 20 to 55 on the row's last pixel row.
            int left = RowSelectorBounds.Right;
            left = Math.Max(left, clipBounds.Left);

            int right = bounds.Left;
            right = Math.Min(right, clipBounds.Right);

            // When the gap is empty or lies wholly outside the clip, left is not below right and
            // nothing is drawn.
            if (left < right)
            {
                using (Pen pen = new Pen(this.grid.Appearance.HorizontalLinesColor))
                {
                    graphics.DrawLine(pen, new Point(left, this.bounds.Bottom - 1), new Point(right - 1, this.bounds.Bottom - 1));
                }
            }
        }

        /// <summary>
        /// Paints all cells.
        /// </summary>
        public void PaintCells()
        {
            this.grid.impl.PaintCells(this);
        }

        /// <summary>
        /// Paints the row selector background.
        /// </summary>
        public void PaintRowSelectorBackground()
        {
            Rectangle bounds = this.RowSelectorBounds;
            // A selector with no width or height draws nothing.
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                this.render.DrawCaption(this.rowSelectorAppearance, ElementState.Normal, bounds, BorderSide.All, this.graphics);
            }
        }

        /// <summary>
        /// Paints the row selector images.
        /// </summary>
        public void PaintRowSelectorImages()
        {
            Rectangle rowSelectorBounds = this.RowSelectorBounds;
            if (rowSelectorBounds.Width > 0 && rowSelectorBounds.Height > 0)
            {
                Image image = null;
                // The focused-row marker takes precedence over the add-row icon; any other row
                // gets no image and nothing is drawn.
                if (this.row.Focused)
                {
                    image = Resources.bullet_triangle_blue;
                }
                else if (this.row.node.IsAddDataRow)
                {
                    image = Resources.icon_add;
                }
                if (image != null)
                {
                    ImageSettings settings = new ImageSettings();
                    // The image keeps its own size and is centered in the selector rectangle.
                    settings.Stretch = ImageStretch.NotSet;
                    settings.Alignment = ContentAlignment.MiddleCenter;
                    render.DrawImage(image, settings, rowSelectorBounds, graphics);
                }
            }
        }

        /// <summary>
        /// Paints the hierarchy background.
        /// </summary>
        public void PaintHierarchyBackground()
        {
            Rectangle rectangle = this.HierarchyBounds;
            // Intersect yields an empty rectangle when the hierarchy indent lies outside the clip
            // area, which the size check then skips.
            rectangle.Intersect(this.clipBounds);
            if (rectangle.Height > 0 && rectangle.Width > 0)
            {
                this.render.Fill(this.FinalHierarchyBackgroundColor, rectangle, this.graphics);
            }
        }

        /// <summary>
        /// Paints the focus.
        /// </summary>
        public void PaintFocus()
        {
            // Focus is drawn only in row focus mode, only for the focused row, and only when the
            // row bounds are non-empty.
            if (this.row != null && FocusMode.Row.Equals(this.grid.FocusSettings.Mode) && this.row.Focused && this.bounds.Width > 0 && this.bounds.Height > 0)
            {
                int rowSelectorWidth = this.grid.RowSelector.Visible ? this.grid.RowSelector.Width : 0;
                // The border starts right of the row selector and runs to the client width, e.g.
                // selector width 20 and client width 400 give X 20 and width 380; its vertical
                // extent is the row's.
                Rectangle rect = new Rectangle(rowSelectorWidth, this.bounds.Top, (this.grid.ClientRectangle.Width - rowSelectorWidth), this.bounds.Height);
                // Alpha is forced to 255 so the border is opaque even when the focus color is
                // translucent; the style is dotted when selection is enabled and solid otherwise.
                ControlPaint.DrawBorder(this.graphics, rect, Color.FromArgb(255, this.FocusColor), this.grid.Selection.Enabled ? ButtonBorderStyle.Dotted : ButtonBorderStyle.Solid);
            }
        }

        /// <summary>
        /// Paints the selection.
        /// </summary>
        public void PaintSelection()
        {
            if (this.row != null && this.row.Selected)
            {
                if (this.row.Selected)
                {
                    int offset = this.grid.RowSelector.Visible ? this.grid.RowSelector.Width : 0;
                    Rectangle rect = this.bounds;
                    // The frame is widened leftwards from the row bounds to the selector edge;
                    // bounds X 56, width 300 and offset 20 give X 20 and width 336, and Max keeps
                    // the width from shrinking when bounds start left of the offset.
                    rect.Width += Math.Max(0, this.bounds.X - offset);
                    rect.X = offset;
                    // Only left and right sides are drawn here; top and bottom come from the
                    // second frame below, depending on the neighbouring rows.
                    render.DrawFrame(Color.FromArgb(255, this.SelectionColor), rect, ButtonBorderStyle.Solid, BorderSide.Left | BorderSide.Right, this.graphics);
                }

                Row prevRow = this.grid.Rows[this.row.VisibleIndex - 1];
                // A top edge is drawn only when the previous visible row is null or unselected,
                // and likewise for the bottom with the next row, so consecutive selected rows read
                // as one block.
                bool bordHighlightTop = prevRow != null ? !prevRow.Selected : true;
                Row nextRow = this.grid.Rows[this.row.VisibleIndex + 1];
                bool bordHighlightBottom = nextRow != null ? !nextRow.Selected : true;
                BorderSide sides = (bordHighlightTop ? BorderSide.Top : 0) | (bordHighlightBottom ? BorderSide.Bottom : 0);
                Rectangle selectorRect = this.bounds;
                selectorRect.X = this.grid.RowSelector.Visible ? this.grid.RowSelector.Width : 0;
                // This frame covers the strip between the selector edge and the row bounds' left
                // edge, e.g. 20 to 56 gives width 36.
                selectorRect.Width = this.bounds.X - selectorRect.X;
                render.DrawFrame(Color.FromArgb(255, this.SelectionColor), selectorRect, ButtonBorderStyle.Solid, sides, this.graphics);
            }
        }

        /// <summary>
        /// Gets the final hierarchy background color.
        /// </summary>
        public Color FinalHierarchyBackgroundColor
        {
            get
            {
                Color color = this.BackColor;
                // Blends are applied in order focus, selection, add-row, each on the previous
                // result, and the first two only when their Parts flag is set, so clearing those
                // flags in a handler also removes their tint.
                if (this.row != null && (this.parts & PaintPart.Focus) != 0 && this.row.Focused && this.grid.FocusSettings.Mode == FocusMode.Row)
                {
                    color = PaintHelper.AlphaBlend(color, this.FocusColor);
                }
                if (this.row != null && (this.parts & PaintPart.Selection) != 0 && this.row.Selected)
                {
                    color = PaintHelper.AlphaBlend(color, this.SelectionColor);
                }
                // The add-row tint needs both the indirect add-data-row state and a non-null data
                // object.
                if (this.row != null && this.row.node.IsAddDataRowIndirectly && this.row.DataObject != null)
                {
                    color = PaintHelper.AlphaBlend(color, Preferences.Grid.AddingDataRowColor);
                }
                return color;
            }
        }

        private Color SelectionColor
        {
            get
            {
                Color color = this.grid.Selection.Color;
                // The theme's selection color replaces the grid's only while the grid still holds
                // the global preference value, so an explicitly set color wins over the theme.
                if (this.grid.Theme != null && color.Equals(Preferences.Grid.SelectionColor))
                {
                    color = this.grid.Theme.Renderer.GridRenderer.Appearance.Selection;
                }
                return color;
            }
        }

        private Color FocusColor
        {
            get
            {
                // Same rule as SelectionColor: the theme's focus color is used only while the grid
                // keeps the global default.
                Color color = this.grid.FocusSettings.Color;
                if (this.grid.Theme != null && color.Equals(Preferences.Grid.FocusColor))
                {
                    color = this.grid.Theme.Renderer.GridRenderer.Appearance.Focus;
                }
                return color;
            }
        }

        private Color BackColor
        {
            get
            {
                Color color = this.grid.BackColor;
                // The theme's back color is used when ShouldSerializeBackColor reports false, the
                // WinForms convention for an unchanged property value.
                if (this.grid.Theme != null && !this.grid.ShouldSerializeBackColor())
                {
                    color = this.grid.Theme.Renderer.GridRenderer.Appearance.BackColor;
                }
                return color;
            }
        }
    }
}
