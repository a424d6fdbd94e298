using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's MeasureCellWidth event: a handler may change the width
    /// measured for a cell's content.
    /// </summary>
    public sealed class MeasureCellWidthEventArgs : EventArgs
    {
        private readonly Cell cell;
        private int width;

        public MeasureCellWidthEventArgs(Cell cell, int width)
        {
            this.cell = cell;
            this.width = width;
        }

        /// <summary>
        /// Gets the measured cell.
        /// </summary>
        public Cell Cell
        {
            get { return this.cell; }
        }

        /// <summary>
        /// Gets or sets the width the cell's content needs.
        /// </summary>
        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }
    }
}
