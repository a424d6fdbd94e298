namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Where dropped rows go relative to the target row (Begin and End: the top level of the grid).
    /// </summary>
    public enum DropRowPosition
    {
        Begin,
        End,
        BeforeTargetRow,
        AfterTargetRow,
        AsChildToBegin,
        AsChildToEnd
    }
}
