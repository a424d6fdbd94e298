using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's DragBegin event, raised before the selected rows are dragged. A handler
    /// may cancel the drag or change the allowed effects and the text given to drop targets.
    /// </summary>
    public sealed class DragContentBeginEventArgs : EventArgs
    {
        private readonly Grid grid;
        private IEnumerable<Row> content;
        private DragDropEffects allowedEffects;
        private string data;
        private bool cancel;

        public DragContentBeginEventArgs(Grid grid, List<Row> content)
        {
            this.grid = grid;
            this.content = content;
            this.allowedEffects = grid.DragAndDrop.AllowedDragEffects;
        }

        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets or sets the dragged rows.
        /// </summary>
        public IEnumerable<Row> Content
        {
            get { return this.content; }
            set { this.content = value; }
        }

        /// <summary>
        /// Gets or sets the effects the drag allows; Grid.DragAndDrop.AllowedDragEffects by default.
        /// </summary>
        public DragDropEffects AllowedEffects
        {
            get { return this.allowedEffects; }
            set { this.allowedEffects = value; }
        }

        /// <summary>
        /// Gets or sets the text dragged with the rows: by default one line per row, its cell texts
        /// separated by tabs.
        /// </summary>
        public string Data
        {
            get
            {
                if (this.data == null && this.content != null)
                {
                    StringBuilder text = new StringBuilder();
                    foreach (Row row in this.content)
                    {
                        if (text.Length > 0)
                            text.AppendLine();
                        Header header = row.Header;
                        if (header == null)
                            continue;
                        bool first = true;
                        foreach (Column column in header.VisibleColumns)
                        {
                            Cell cell = row[column];
                            if (!first)
                                text.Append('\t');
                            text.Append(cell != null ? cell.Text : null);
                            first = false;
                        }
                    }
                    this.data = text.ToString();
                }
                return this.data;
            }
            set { this.data = value; }
        }

        /// <summary>
        /// Gets or sets whether the drag is cancelled.
        /// </summary>
        public bool Cancel
        {
            get { return this.cancel; }
            set { this.cancel = value; }
        }
    }
}
