/*
 * Names three sort states: undefined, ascending and descending.
 */
namespace Cysavan.Net.Ui
{
    public enum SortDirection
    {
        /// <summary>
        /// Being the first member, this is the zero default value.
        /// </summary>
        Undefined,
        Ascending,
        Descending
    }
}
