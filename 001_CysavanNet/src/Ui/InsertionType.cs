namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Where a new row goes among its siblings: at the beginning, at the end, or before or after a
    /// given sibling. A RowAdding handler may replace it.
    /// </summary>
    public sealed class InsertionType
    {
        public static readonly InsertionType Begin = new InsertionType(null, false);
        public static readonly InsertionType End = new InsertionType(null, true);

        internal readonly Node Sibling;
        internal readonly bool AfterSibling;

        private InsertionType(Node sibling, bool after)
        {
            Sibling = sibling;
            AfterSibling = after;
        }

        public static InsertionType Before(Row row)
        {
            return row == null ? Begin : new InsertionType(row.node, false);
        }

        public static InsertionType After(Row row)
        {
            return row == null ? End : new InsertionType(row.node, true);
        }
    }
}
