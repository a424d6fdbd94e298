using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's FocusedRowChanged event.
    /// </summary>
    public sealed class FocusedRowEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Row prevRow;
        private readonly Row row;

        public FocusedRowEventArgs(Grid grid, Row prevRow, Row newRow)
        {
            this.grid = grid;
            this.prevRow = prevRow;
            this.row = newRow;
        }

        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets the row that had the focus before, or null.
        /// </summary>
        public Row PrevRow
        {
            get { return this.prevRow; }
        }

        /// <summary>
        /// Gets the focused row, or null.
        /// </summary>
        public Row Row
        {
            get { return this.row; }
        }
    }
}
