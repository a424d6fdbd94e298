/*
 * Names the grid areas a hit test can report, from header parts to row parts and the empty space
 * below. Nowhere is the zero value, so default(HitTestInfo) is Nowhere.
 */
namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The part of the grid under a point (Grid.HitTest).
    /// </summary>
    public enum HitTestInfo
    {
        Nowhere,
        OutsideGrid,
        HeaderSelector,
        Column,
        ColumnSeparator,
        ColumnFilterIcon,
        GroupedColumn,
        HeaderGroupPanel,
        HeaderEmptyRight,
        HeaderHierarchicalIndent,
        RowSelector,
        RowSeparator,
        ExpansionButton,
        RowHierarchicalIndent,
        GroupRow,
        Cell,
        CellVerticalSeparator,
        CellHorizontalSeparator,
        RowEmptyRight,
        EmptyBottom
    }
}
