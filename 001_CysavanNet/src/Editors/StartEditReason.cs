namespace Cysavan.Net.Editors
{
    /// <summary>
    /// Why the grid starts editing a cell. A mouse click starts it with LButtonClick; Click names the
    /// same value, so editors that test for either see the click.
    /// </summary>
    public enum StartEditReason
    {
        LButtonClick,
        Click = LButtonClick,
        Navigation
    }
}
