namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The grid's scroll positions: vertically the index of the top visible row, horizontally pixels.
    /// </summary>
    public interface IScrollManager
    {
        int VerticalPosition { get; set; }

        int HorizontalPosition { get; set; }

        int VerticalMaxRange { get; }
    }
}
