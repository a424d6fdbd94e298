using System.Collections;
using System.Collections.Generic;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The rows shown by the grid, in display order: expanded children follow their parent and
    /// filtered rows are left out. An index out of range gives null.
    /// </summary>
    public sealed class RowCollection : IEnumerable<Row>
    {
        private readonly PrivateContext _context;

        internal RowCollection(PrivateContext context)
        {
            _context = context;
        }

        public PrivateContext PrivateContext
        {
            get { return _context; }
        }

        public int Count
        {
            get { return _context.Rows.Count; }
        }

        public Row this[int index]
        {
            get
            {
                Node node = _context.Rows[index];
                return node != null ? new Row(node, _context.Layout) : null;
            }
        }

        public Row TopVisibleRow
        {
            get { return _context.Layout != null ? this[_context.Layout.FirstVisibleIndex] : null; }
        }

        public Row BottomVisibleRow
        {
            get { return _context.Layout != null ? this[_context.Layout.BottomVisibleIndex] : null; }
        }

        public Row BottomFullyVisibleRow
        {
            get { return _context.Layout != null ? this[_context.Layout.BottomFullyVisibleIndex] : null; }
        }

        /// <summary>
        /// Adds a row for the data object at the top level.
        /// </summary>
        public Row Add(object dataObject)
        {
            return _context.Root.Insert(dataObject, InsertionType.End);
        }

        /// <summary>
        /// Removes every row.
        /// </summary>
        public void Clear()
        {
            _context.Root.Clear();
        }

        public IEnumerator<Row> GetEnumerator()
        {
            int count = Count;
            for (int i = 0; i < count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
