namespace Cysavan.Net.Ui
{
    /// <summary>
    /// What the grid does after a ValidateCell handler: open the editor again or stop editing.
    /// </summary>
    public enum ValidateCellAction
    {
        RestartEdit,
        StopEdit
    }
}
