using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Measures shared by painting and hit testing.
    /// </summary>
    internal static class Helper
    {
        private const int groupedColumnMargin = 4;
        private const int groupedColumnSpacing = 9;

        /// <summary>
        /// Whether the column's caption shows the filter icon: it has a filter editor.
        /// </summary>
        public static bool CanShowColumnFilter(Column column)
        {
            return column != null && column.Filter != null && column.Header != null;
        }

        /// <summary>
        /// The height of the header with its spacing, 0 when it is hidden.
        /// </summary>
        public static int GetHeaderHeight(Header header)
        {
            return header.Visible ? header.Height + header.Spacing.Top + header.Spacing.Bottom : 0;
        }

        /// <summary>
        /// The caption of a grouped column in its header's group panel: the captions follow each
        /// other from the left, each as wide as its text. group is the row above the header's rows
        /// (null for the top header).
        /// </summary>
        public static Rectangle GetGroupedColumnBounds(Grid grid, Column column, Row group)
        {
            Header header = column != null ? column.Header : null;
            if (header == null || !header.GroupingEnabled || header.GroupPanelHeight <= 0 || !column.Grouped || !header.Visible)
                return Rectangle.Empty;
            int top;
            int left;
            if (header.Level == 0 || group == null)
            {
                if (header.Level > 0)
                    return Rectangle.Empty;
                top = header.Spacing.Top;
                left = PaintHelper.HierarchicalIndent(grid, -1);
            }
            else
            {
                Row first = group.FirstVisibleChild;
                Rectangle bounds = first != null ? first.Bounds : Rectangle.Empty;
                if (bounds.IsEmpty)
                    return Rectangle.Empty;
                top = bounds.Top - Helper.GetHeaderHeight(header) + header.Spacing.Top;
                left = PaintHelper.HierarchicalIndent(grid, first.node.RealLevel - 1);
            }
            int height = Math.Min(Preferences.Grid.ColumnOnGroupPanelDefaultHeight, header.GroupPanelHeight - 2 * groupedColumnMargin);
            int y = top + (header.GroupPanelHeight - height) / 2;
            int x = left + groupedColumnMargin;
            foreach (Column grouped in header.GroupedColumns)
            {
                int width = TextRenderer.MeasureText(grouped.Name ?? string.Empty, grouped.Appearance.CaptionFont ?? SystemFonts.DefaultFont).Width + 2 * groupedColumnMargin
                    + (CanShowColumnFilter(grouped) ? Grid.Impl.columnFilterIconWidth : 0);
                if (grouped == column)
                    return new Rectangle(x, y, width, height);
                x += width + groupedColumnSpacing;
            }
            return Rectangle.Empty;
        }
    }
}
