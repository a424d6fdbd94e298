namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Direction of the background gradient of an <see cref="Appearance"/>.
    /// </summary>
    public enum GradientDirection
    {
        /// <summary>From the left edge to the right edge.</summary>
        Horizontal,
        /// <summary>From the top edge to the bottom edge.</summary>
        Vertical
    }
}
