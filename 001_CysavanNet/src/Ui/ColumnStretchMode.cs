namespace Cysavan.Net.Ui
{
    /// <summary>
    /// None: columns keep their widths and the header scrolls. All: the visible columns share the
    /// header's width in proportion to their widths.
    /// </summary>
    public enum ColumnStretchMode
    {
        None,
        All
    }
}
