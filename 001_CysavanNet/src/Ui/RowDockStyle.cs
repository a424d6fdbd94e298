namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Where a row stays among its siblings: Bottom keeps it after the others whatever the sort.
    /// </summary>
    public enum RowDockStyle
    {
        None,
        Bottom
    }
}
