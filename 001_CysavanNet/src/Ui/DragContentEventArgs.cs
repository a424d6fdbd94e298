using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's DragEnterContent and DragOverContent events. A handler may change the
    /// target row, the drop position and the effect.
    /// </summary>
    public sealed class DragContentEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Grid dragSource;
        private readonly IEnumerable<Row> content;
        private readonly DragDropEffects allowedEffects;
        private readonly IDataObject data;
        private DragDropEffects effect;
        private Row targetRow;
        private DropRowPosition targetPosition;

        public DragContentEventArgs(Grid grid, Grid dragSource, IEnumerable<Row> content, DragDropEffects allowedEffects,
                                    DragDropEffects effect, IDataObject data, Row targetRow, DropRowPosition targetPosition)
        {
            this.grid = grid;
            this.dragSource = dragSource;
            this.content = content;
            this.allowedEffects = allowedEffects;
            this.effect = effect;
            this.data = data;
            this.targetRow = targetRow;
            this.targetPosition = targetPosition;
        }

        /// <summary>
        /// Gets the grid the rows are dragged over.
        /// </summary>
        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets the grid the rows are dragged from, or null when they come from elsewhere.
        /// </summary>
        public Grid DragSource
        {
            get { return this.dragSource; }
        }

        public IEnumerable<Row> Content
        {
            get { return this.content; }
        }

        public DragDropEffects AllowedEffects
        {
            get { return this.allowedEffects; }
        }

        public IDataObject Data
        {
            get { return this.data; }
        }

        public DragDropEffects Effect
        {
            get { return this.effect; }
            set { this.effect = value; }
        }

        public Row TargetRow
        {
            get { return this.targetRow; }
            set { this.targetRow = value; }
        }

        public DropRowPosition TargetPosition
        {
            get { return this.targetPosition; }
            set { this.targetPosition = value; }
        }
    }
}
