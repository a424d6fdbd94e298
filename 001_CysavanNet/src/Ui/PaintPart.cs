using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Parts of a grid element that a Paint* event paints.
    /// </summary>
    /// <remarks>
    /// The grid adds the grid lines and the editor part only when they are switched on
    /// (Grid.Appearance.VerticalLines and HorizontalLines, a hovered or edited cell), so
    /// <see cref="All"/> leaves those three out.
    /// </remarks>
    [Flags]
    public enum PaintPart : uint
    {
        /// <summary>The background.</summary>
        Background = 0x1,
        /// <summary>The text.</summary>
        Text = 0x2,
        /// <summary>The image.</summary>
        Image = 0x4,
        /// <summary>The borders.</summary>
        Borders = 0x8,
        /// <summary>The focus mark.</summary>
        Focus = 0x10,
        /// <summary>The selection mark.</summary>
        Selection = 0x20,
        /// <summary>The editor parts of a cell: drop button and hot frame.</summary>
        Editor = 0x40,
        /// <summary>The vertical grid lines.</summary>
        VerticalLines = 0x80,
        /// <summary>The horizontal grid lines.</summary>
        HorizontalLines = 0x100,
        /// <summary>The expansion button of a hierarchical row.</summary>
        ExpansionButton = 0x200,
        /// <summary>The dotted hierarchical lines.</summary>
        HierarchicalLines = 0x400,
        /// <summary>The background of the hierarchical indent.</summary>
        HierarchicalLinesBackground = 0x800,
        /// <summary>The column captions.</summary>
        ColumnCaptions = 0x1000,
        /// <summary>The filter button of a column caption.</summary>
        Filter = 0x2000,
        /// <summary>The sort icon of a column caption.</summary>
        SortIcon = 0x4000,
        /// <summary>The space before the first column.</summary>
        SpaceBeforeFirstColumn = 0x8000,
        /// <summary>The space after the last column.</summary>
        SpaceAfterLastColumn = 0x10000,
        /// <summary>The row selector.</summary>
        RowSelector = 0x20000,
        /// <summary>The images of the row selector.</summary>
        RowSelectorImages = 0x40000,
        /// <summary>The parts painted by default.</summary>
        All = Background | Text | Image | Borders | Focus | Selection | ExpansionButton | HierarchicalLines
            | HierarchicalLinesBackground | ColumnCaptions | Filter | SortIcon | SpaceBeforeFirstColumn
            | SpaceAfterLastColumn | RowSelector | RowSelectorImages
    }
}
