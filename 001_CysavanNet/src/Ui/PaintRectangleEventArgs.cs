using System;
using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the <see cref="Cysavan.Net.Ui.Grid.PaintBounds"/> event.
    /// </summary>
    public sealed class PaintRectangleEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Rectangle clipRectangle;
        private readonly Graphics graphics;
        private bool handled;

        /// <summary>
        /// Initializes a new instance of the <see cref="PaintRectangleEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="clipRectangle">The clip rectangle.</param>
        /// <param name="graphics">The graphics.</param>
        public PaintRectangleEventArgs(Grid grid, Rectangle clipRectangle, Graphics graphics)
        {
            this.grid = grid;
            this.clipRectangle = clipRectangle;
            this.graphics = graphics;
        }

        /// <summary>
        /// Gets the grid.
        /// </summary>
        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets the clip rectangle.
        /// </summary>
        public Rectangle ClipRectangle
        {
            get { return this.clipRectangle; }
        }

        /// <summary>
        /// Gets the graphics.
        /// </summary>
        public Graphics Graphics
        {
            get { return this.graphics; }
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
        /// Paints all.
        /// </summary>
        public void PaintAll()
        {
            this.grid.impl.PaintBounds(this.clipRectangle, this.graphics);
        }
    }
}
