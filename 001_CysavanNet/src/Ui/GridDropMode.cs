namespace Cysavan.Net.Ui
{
    /// <summary>
    /// How dropped rows are placed: beside the target row, as its children, or beside it unless
    /// Shift is held (then as children).
    /// </summary>
    public enum GridDropMode
    {
        Flat,
        AsChild,
        FlatAndAsChild
    }
}
