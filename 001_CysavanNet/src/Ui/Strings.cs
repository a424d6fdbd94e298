namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Texts used by the paint event arguments.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// The parameter name of a property setter, for ArgumentNullException.
        /// </summary>
        internal static string ArgumentIsNull_Name_Value
        {
            get { return "value"; }
        }
    }
}
