using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's PaintBackground event.
    /// </summary>
    public sealed class PaintBackgroundEventArgs : EventArgs
    {
        private readonly Rectangle clipRectangle;
        private readonly Grid grid;
        private readonly Graphics graphics;
        private readonly PaintEventArgs paintEventArgs;
        private IRender render;
        private bool handled;

        internal PaintBackgroundEventArgs(Rectangle clipRectangle, Grid grid, Graphics graphics, IRender render, PaintEventArgs paintEventArgs)
        {
            this.clipRectangle = clipRectangle;
            this.grid = grid;
            this.graphics = graphics;
            this.render = render;
            this.paintEventArgs = paintEventArgs;
        }

        /// <summary>
        /// Gets the grid.
        /// </summary>
        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets the rectangle to paint.
        /// </summary>
        public Rectangle ClipRectangle
        {
            get { return this.clipRectangle; }
        }

        /// <summary>
        /// Gets the graphics to paint with.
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
        /// Gets or sets a value indicating whether the handler has painted the background.
        /// </summary>
        public bool Handled
        {
            get { return this.handled; }
            set { this.handled = value; }
        }

        /// <summary>
        /// Paints the control's default background.
        /// </summary>
        public void PaintAll()
        {
            this.grid.DoPaintBackground(this.paintEventArgs);
        }
    }
}
