namespace Cysavan.Net.Editors
{
    /// <summary>
    /// The service the grid hands to a cell editor while the cell is edited.
    /// </summary>
    public interface IGridEditorService
    {
        /// <summary>
        /// Gets why the editor stopped: a key, a click outside, a chosen value or a cancellation;
        /// null while the editor runs.
        /// </summary>
        StopEditReason? StopEditReason { get; }
    }
}
