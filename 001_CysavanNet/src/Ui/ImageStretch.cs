namespace Cysavan.Net.Ui
{
    /// <summary>
    /// How an image is sized within its bounds.
    /// </summary>
    public enum ImageStretch
    {
        /// <summary>The image keeps its natural size.</summary>
        NotSet,
        /// <summary>The image fills the bounds.</summary>
        Fill,
        /// <summary>The image is scaled to fit the bounds, keeping its proportions.</summary>
        Proportional
    }
}
