using System;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's DragEnd event, raised on the source grid when dragging rows ends.
    /// </summary>
    public sealed class DragContentEndEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly DragDropEffects effect;

        public DragContentEndEventArgs(Grid grid, DragDropEffects effect)
        {
            this.grid = grid;
            this.effect = effect;
        }

        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets what the drop did: None when the rows were not dropped.
        /// </summary>
        public DragDropEffects Effect
        {
            get { return this.effect; }
        }
    }
}
