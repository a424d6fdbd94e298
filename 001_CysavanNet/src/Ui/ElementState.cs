namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Visual state of a grid element such as a column caption.
    /// </summary>
    public enum ElementState
    {
        /// <summary>The element is shown normally.</summary>
        Normal,
        /// <summary>The mouse is over the element.</summary>
        Hovered,
        /// <summary>The element is pressed.</summary>
        Pressed,
        /// <summary>The grid is disabled.</summary>
        Disabled
    }
}
