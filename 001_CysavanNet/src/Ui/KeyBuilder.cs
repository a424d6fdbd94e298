namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Keys of the grid's per-row and per-cell property stores: the node's id in the high half and the
    /// column's key in the low half.
    /// </summary>
    internal static class KeyBuilder
    {
        public static long GetCellKey(Node node, object key)
        {
            return ((long)node.Id << 32) | (uint)(int)key;
        }

        public static long GetRowKey(Node node)
        {
            return (long)node.Id << 32;
        }
    }
}
