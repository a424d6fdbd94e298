using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Cysavan.Net.Data;
using Cysavan.Net.Internal;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's <see cref="Cysavan.Net.Ui.Grid.PaintHierarchy"/> event.
    /// </summary>
    public sealed class PaintHierarchyEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Row row;
        private readonly Rectangle expandIconBounds;
        private readonly Rectangle visibleHierarchicalBounds;
        private readonly Rectangle clipBounds;
        private readonly Graphics graphics;
        private PaintPart parts;
        private IRender render;
        private bool handled;

        internal PaintHierarchyEventArgs(
            Grid grid,
            Row row,
            Rectangle expandIconBounds,
            Rectangle visibleHierarchicalBounds,
            Rectangle clipBounds,
            PaintPart parts,
            Graphics graphics,
            IRender render)
        {
            this.grid = grid;
            this.row = row;
            this.expandIconBounds = expandIconBounds;
            this.visibleHierarchicalBounds = visibleHierarchicalBounds;
            this.clipBounds = clipBounds;
            this.parts = parts;
            this.graphics = graphics;
            this.render = render;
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
        /// Gets the expand icon rectangle.
        /// </summary>
        public Rectangle ExpandIconBounds
        {
            get { return this.expandIconBounds; }
        }

        /// <summary>
        /// Gets the <see cref="Row.HierarchicalBounds"/> intersected with the
        /// <see cref="Grid.HierarchicalAreaBounds"/>.
        /// </summary>
        public Rectangle VisibleHierarchicalBounds
        {
            get { return this.visibleHierarchicalBounds; }
        }

        /// <summary>
        /// Gets the rectangle in which the row can draw itself.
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
        /// Gets or sets the parts which actually will be painted by the grid.
        /// </summary>
        [CLSCompliant(false)]
        public PaintPart Parts
        {
            get { return this.parts; }
            set { this.parts = value; }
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
        /// Gets or sets the value indicating whether an event was handled.
        /// </summary>
        public bool Handled
        {
            get { return this.handled; }
            set { this.handled = value; }
        }

        /// <summary>
        /// Paints all of the parts of the hierarchy rectangle.
        /// </summary>
        public void PaintAll()
        {
            if ((this.parts & PaintPart.HierarchicalLines) != 0)
            {
                PaintHierarchicalLines();
            }

            if ((this.parts & PaintPart.ExpansionButton) != 0)
            {
                PaintExpansionButton();
            }
        }

        /// <summary>
        /// Paints the hierarchical lines.
        /// </summary>
        public void PaintHierarchicalLines()
        {
            if (this.row == null)
            {
                return;
            }
            
            Row nextVisible = this.row.NextVisible;
            Row prevVisible = this.row.PrevVisible;
            using (Pen pen = new Pen(this.grid.Hierarchy.HierarchicalLinesColor))
            {
                pen.DashStyle = DashStyle.Dot;
                int topY = prevVisible == null ? this.visibleHierarchicalBounds.Top + (this.row.VisibleIndex == 0 ? this.row.Bounds.Height / 2 : 0) : prevVisible.Bounds.Bottom;
                topY = Math.Max(topY, this.visibleHierarchicalBounds.Top);
                topY += topY % 2;
                int bottomY = nextVisible == null ? this.expandIconBounds.Top + this.expandIconBounds.Height / 2 : (nextVisible.Bounds.IsEmpty ? this.visibleHierarchicalBounds.Bottom : nextVisible.Bounds.Top);
                int x = this.expandIconBounds.X + this.expandIconBounds.Width / 2;
                this.graphics.DrawLine(pen, new Point(x, topY), new Point(x, bottomY));
                if (this.expandIconBounds.Width > 0 && this.expandIconBounds.Height > 0)
                {
                    int y = this.expandIconBounds.Y + this.expandIconBounds.Height / 2;
                    y += y % 2;
                    int branchX = this.expandIconBounds.X + this.expandIconBounds.Width / 2;
                    this.graphics.DrawLine(pen, new Point(branchX, y), new Point(this.expandIconBounds.Right, y));
                }
            }
        }

        /// <summary>
        /// Paints the expansion button.
        /// </summary>
        public void PaintExpansionButton()
        {
            if (this.row != null)
            {
                this.render.DrawExpansionButton(!this.row.Expanded, this.expandIconBounds, this.graphics);
            }
        }
    }
}
