using System;
using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's PaintHeader event.
    /// </summary>
    public sealed class PaintHeaderEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Header header;
        private readonly Row parentRow;
        private readonly Rectangle bounds;
        private readonly Rectangle clipBounds;
        private readonly Graphics graphics;
        private IRender render;
        private PaintPart parts;
        private bool handled;

        internal PaintHeaderEventArgs(
            Grid grid,
            Header header,
            Row parentRow,
            Rectangle bounds,
            Rectangle clipBounds,
            Graphics graphics,
            IRender render,
            PaintPart parts)
        {
            this.grid = grid;
            this.header = header;
            this.parentRow = parentRow;
            this.bounds = bounds;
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
        /// Gets the header.
        /// </summary>
        public Header Header
        {
            get { return this.header; }
        }

        /// <summary>
        /// Gets the row the header is shown under, or null for the top header.
        /// </summary>
        public Row ParentRow
        {
            get { return this.parentRow; }
        }

        /// <summary>
        /// Gets the bounds of the header: group panel and column panel.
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
        /// Paints the group panel and the column panel.
        /// </summary>
        public void PaintAll()
        {
            PaintGroupPanel();
            PaintColumnPanel();
        }

        /// <summary>
        /// Paints the group panel (raises PaintGroupPanel).
        /// </summary>
        public void PaintGroupPanel()
        {
            this.grid.impl.PaintGroupPanel(this);
        }

        /// <summary>
        /// Paints the column panel (raises PaintColumnPanel).
        /// </summary>
        public void PaintColumnPanel()
        {
            this.grid.impl.PaintColumnPanel(this);
        }
    }
}
