namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Texts used by the grid.
    /// </summary>
    internal static class StringsRepository
    {
        /// <summary>
        /// The argument name reported when Grid.Render is set to null.
        /// </summary>
        internal static string ARGUMENT_RENDER
        {
            get { return "Render"; }
        }
    }
}
