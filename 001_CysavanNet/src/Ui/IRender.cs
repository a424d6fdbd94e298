/*
 * Declares the drawing operations a renderer supplies: fills, frames, captions, text, images, sort
 * icons and expansion buttons, plus size queries for sort icons and text. Each drawing method, and
 * TextMetrics, takes the Graphics to use as its last argument. DrawFrame and DrawSortIcon each
 * have an overload with one extra parameter, the frame's sides or the sort level.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Draws the grid's elements. The grid paints through Grid.Render, GDIPlusRender by default.
    /// </summary>
    public interface IRender
    {
        Font DefaultFont { get; }

        void DrawCaption(Appearance appearance, ElementState state, Rectangle bounds, BorderSide sides, Graphics graphics);

        void DrawExpansionButton(bool collapsed, Rectangle bounds, Graphics graphics);

        void DrawFrame(Color color, Rectangle bounds, ButtonBorderStyle style, Graphics graphics);

        void DrawFrame(Color color, Rectangle bounds, ButtonBorderStyle style, BorderSide sides, Graphics graphics);

        void DrawImage(Image image, ImageSettings settings, Rectangle bounds, Graphics graphics);

        void DrawSortIcon(SortDirection direction, Rectangle bounds, Graphics graphics);

        void DrawSortIcon(SortDirection direction, int level, Rectangle bounds, Graphics graphics);

        void DrawText(string text, Font font, Brush brush, Rectangle bounds, System.Drawing.StringFormat format, Graphics graphics);

        void Fill(Color color, Rectangle bounds, Graphics graphics);

        Size SortIconMetrics();

        Size TextMetrics(string text, Font font, Graphics graphics);
    }
}
