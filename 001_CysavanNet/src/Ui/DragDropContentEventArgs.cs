using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's DragDropContent event, raised when rows are dropped on the grid. Unless a
    /// handler sets Handled, the grid moves, copies or links the rows with <see cref="DoMove"/>,
    /// <see cref="DoCopy"/> or <see cref="DoLink"/>.
    /// </summary>
    public sealed class DragDropContentEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Grid dragSource;
        private readonly IEnumerable<Row> content;
        private readonly DragDropEffects allowedEffects;
        private readonly IDataObject data;
        private readonly Row targetRow;
        private readonly DropRowPosition targetPosition;
        private DragDropEffects effect;
        private bool handled;

        public DragDropContentEventArgs(Grid grid, Grid dragSource, IEnumerable<Row> content, DragDropEffects allowedEffects,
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
        /// Gets the grid the rows are dropped on.
        /// </summary>
        public Grid Grid
        {
            get { return this.grid; }
        }

        /// <summary>
        /// Gets the grid the rows come from.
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

        public Row TargetRow
        {
            get { return this.targetRow; }
        }

        public DropRowPosition TargetPosition
        {
            get { return this.targetPosition; }
        }

        public DragDropEffects Effect
        {
            get { return this.effect; }
            set { this.effect = value; }
        }

        /// <summary>
        /// Gets or sets whether a handler did the drop itself, so that the grid does nothing.
        /// </summary>
        public bool Handled
        {
            get { return this.handled; }
            set { this.handled = value; }
        }

        /// <summary>
        /// Inserts the dropped rows' data objects, with their child rows, at the target and removes the
        /// dragged rows.
        /// </summary>
        public void DoMove()
        {
            List<Row> sources = TopRows();
            Insert(sources, true);
            foreach (Row row in sources)
            {
                row.Remove();
            }
        }

        /// <summary>
        /// Inserts the dropped rows' data objects, with their child rows, at the target; the dragged rows stay.
        /// </summary>
        public void DoCopy()
        {
            Insert(TopRows(), true);
        }

        /// <summary>
        /// Inserts the same data objects again at the target, with their child rows when linkWithHierarchy is set.
        /// </summary>
        public void DoLink(bool linkWithHierarchy)
        {
            Insert(linkWithHierarchy ? TopRows() : ContentRows(), linkWithHierarchy);
        }

        private List<Row> ContentRows()
        {
            List<Row> rows = new List<Row>();
            if (this.content != null)
            {
                foreach (Row row in this.content)
                {
                    if (row != null && !row.IsGroup)
                        rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// The dragged rows without those whose parent row is dragged too: these come with their parent.
        /// </summary>
        private List<Row> TopRows()
        {
            List<Row> rows = ContentRows();
            return rows.FindAll(row => !rows.Exists(other => !Equals(other, row) && row.node.HasIndirectParent(other.node)));
        }

        private void Insert(List<Row> rows, bool withHierarchy)
        {
            Row target = this.targetRow;
            DropRowPosition position = target == null ? (this.targetPosition == DropRowPosition.Begin ? DropRowPosition.Begin : DropRowPosition.End) : this.targetPosition;
            Node parent;
            InsertionType where;
            switch (position)
            {
                case DropRowPosition.Begin:
                case DropRowPosition.End:
                    parent = this.grid.Rows.PrivateContext.Root;
                    where = position == DropRowPosition.Begin ? InsertionType.Begin : InsertionType.End;
                    break;
                case DropRowPosition.BeforeTargetRow:
                case DropRowPosition.AfterTargetRow:
                    parent = target.Parent != null ? target.Parent.node : this.grid.Rows.PrivateContext.Root;
                    where = position == DropRowPosition.BeforeTargetRow ? InsertionType.Before(target) : InsertionType.After(target);
                    break;
                default:
                    // A group row passes the objects to the data row or top level it belongs to, where
                    // grouping puts them in place.
                    parent = target.node;
                    where = position == DropRowPosition.AsChildToBegin ? InsertionType.Begin : InsertionType.End;
                    break;
            }

            Row first = null;
            foreach (Row row in rows)
            {
                Row added = parent.Insert(row.DataObject, where);
                if (added == null)
                    continue;
                if (withHierarchy)
                    AddChildren(row, added);
                first = first ?? added;
                where = InsertionType.After(added);
            }

            if (target != null && !target.IsGroup && this.grid.DragAndDrop.ExpandTargetRowAfterDropping &&
                (position == DropRowPosition.AsChildToBegin || position == DropRowPosition.AsChildToEnd))
            {
                target.Expanded = true;
            }
            if (first != null && this.grid.DragAndDrop.EnsureVisibleDroppingRow)
            {
                first.EnsureVisible();
            }
        }

        /// <summary>
        /// Adds the child rows' data objects under the new row, but those its hierarchical fields already gave it.
        /// </summary>
        private static void AddChildren(Row from, Row to)
        {
            List<object> present = new List<object>();
            foreach (Row row in to.Children)
                present.Add(row.DataObject);
            foreach (Row child in from.Children)
            {
                if (child.IsGroup)
                {
                    AddChildren(child, to);
                    continue;
                }
                Row added = present.Contains(child.DataObject) ? null : to.Add(child.DataObject);
                if (added != null)
                    AddChildren(child, added);
            }
        }
    }
}
