using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Draws the grid's elements with GDI+. This is the grid's default <see cref="IRender"/>.
    /// </summary>
    public sealed class GDIPlusRender : IRender
    {
        private const int ExpansionButtonSize = 9;
        private static readonly Size sortIconSize = new Size(16, 9);
        private static readonly IRender instance = new GDIPlusRender();
        private static readonly Font defaultFont = SystemFonts.DefaultFont;
        private static readonly Font sortLevelFont = new Font(FontFamily.GenericSansSerif, 6.5f);
        private static readonly object measureLock = new object();
        private static Graphics measureGraphics;

        private GDIPlusRender()
        {
        }

        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        public static IRender Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the font of cells and captions that set none.
        /// </summary>
        public Font DefaultFont
        {
            get { return defaultFont; }
        }

        /// <summary>
        /// Fills the bounds with the appearance (solid or gradient) and draws the given sides in a
        /// darker shade of the back colour. Hovered is drawn lighter, pressed darker.
        /// </summary>
        public void DrawCaption(Appearance appearance, ElementState state, Rectangle bounds, BorderSide sides, Graphics graphics)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return;
            Color back = ApplyState(appearance.BackColor, state);
            Color end = ApplyState(appearance.GradientEndBackColor, state);
            PaintHelper.FillBackground(this, back, appearance.GradientEnabled, end, appearance.GradientDirection, bounds, graphics);
            Color border = Darker(appearance.GradientEnabled ? end : back);
            DrawLines(border, bounds, ButtonBorderStyle.Solid, sides, graphics);
        }

        /// <summary>
        /// Draws a 9x9 box with a minus, or a plus when <paramref name="collapsed"/>, centred in the bounds.
        /// </summary>
        public void DrawExpansionButton(bool collapsed, Rectangle bounds, Graphics graphics)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return;
            Rectangle box = new Rectangle(
                bounds.X + (bounds.Width - ExpansionButtonSize) / 2,
                bounds.Y + (bounds.Height - ExpansionButtonSize) / 2,
                ExpansionButtonSize - 1, ExpansionButtonSize - 1);
            graphics.FillRectangle(SystemBrushes.Window, box);
            graphics.DrawRectangle(SystemPens.ControlDark, box);
            int middleX = box.X + box.Width / 2;
            int middleY = box.Y + box.Height / 2;
            graphics.DrawLine(SystemPens.WindowText, box.X + 2, middleY, box.Right - 2, middleY);
            if (collapsed)
                graphics.DrawLine(SystemPens.WindowText, middleX, box.Y + 2, middleX, box.Bottom - 2);
        }

        /// <summary>
        /// Draws a frame around the bounds.
        /// </summary>
        public void DrawFrame(Color color, Rectangle bounds, ButtonBorderStyle style, Graphics graphics)
        {
            DrawLines(color, bounds, style, BorderSide.All, graphics);
        }

        /// <summary>
        /// Draws the given sides of a frame around the bounds.
        /// </summary>
        public void DrawFrame(Color color, Rectangle bounds, ButtonBorderStyle style, BorderSide sides, Graphics graphics)
        {
            DrawLines(color, bounds, style, sides, graphics);
        }

        /// <summary>
        /// Draws the image in the bounds as the settings lay it out (see <see cref="PaintHelper.ImageMetrics"/>).
        /// </summary>
        public void DrawImage(Image image, ImageSettings settings, Rectangle bounds, Graphics graphics)
        {
            if (image == null)
                return;
            Point location;
            Size size = PaintHelper.ImageMetrics(settings, image, bounds, out location);
            if (size.Width > 0 && size.Height > 0)
                graphics.DrawImage(image, new Rectangle(location, size));
        }

        /// <summary>
        /// Draws a small triangle centred in the bounds: pointing up for ascending, down for descending.
        /// </summary>
        public void DrawSortIcon(SortDirection direction, Rectangle bounds, Graphics graphics)
        {
            DrawSortTriangle(direction, bounds, graphics);
        }

        /// <summary>
        /// Draws the sort triangle and, left of it, the sort level counted from 1.
        /// </summary>
        public void DrawSortIcon(SortDirection direction, int level, Rectangle bounds, Graphics graphics)
        {
            if (direction != SortDirection.Ascending && direction != SortDirection.Descending)
                return;
            Rectangle triangle = bounds;
            triangle.Width = Math.Min(bounds.Width, 9);
            triangle.X = bounds.Right - triangle.Width;
            DrawSortTriangle(direction, triangle, graphics);
            Rectangle number = bounds;
            number.Width = triangle.X - bounds.X;
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip))
            {
                format.Alignment = StringAlignment.Far;
                format.LineAlignment = StringAlignment.Center;
                graphics.DrawString((level + 1).ToString(), sortLevelFont, SystemBrushes.ControlDarkDark, number, format);
            }
        }

        /// <summary>
        /// Draws the text in the bounds.
        /// </summary>
        public void DrawText(string text, Font font, Brush brush, Rectangle bounds, StringFormat format, Graphics graphics)
        {
            if (!string.IsNullOrEmpty(text) && bounds.Width > 0 && bounds.Height > 0)
                graphics.DrawString(text, font ?? defaultFont, brush, bounds, format);
        }

        /// <summary>
        /// Fills the bounds with the colour.
        /// </summary>
        public void Fill(Color color, Rectangle bounds, Graphics graphics)
        {
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                using (Brush brush = new SolidBrush(color))
                {
                    graphics.FillRectangle(brush, bounds);
                }
            }
        }

        /// <summary>
        /// Gets the size of the sort icon.
        /// </summary>
        public Size SortIconMetrics()
        {
            return sortIconSize;
        }

        /// <summary>
        /// Measures the text as <see cref="DrawText"/> draws it with a default string format.
        /// A null graphics measures on a screen-compatible one.
        /// </summary>
        public Size TextMetrics(string text, Font font, Graphics graphics)
        {
            font = font ?? defaultFont;
            if (string.IsNullOrEmpty(text))
                return new Size(0, font.Height);
            if (graphics != null)
                return Size.Ceiling(graphics.MeasureString(text, font));
            lock (measureLock)
            {
                if (measureGraphics == null)
                    measureGraphics = Graphics.FromImage(new Bitmap(1, 1));
                return Size.Ceiling(measureGraphics.MeasureString(text, font));
            }
        }

        private static void DrawSortTriangle(SortDirection direction, Rectangle bounds, Graphics graphics)
        {
            if (direction != SortDirection.Ascending && direction != SortDirection.Descending)
                return;
            int width = Math.Min(7, bounds.Width);
            int height = (width + 1) / 2;
            int x = bounds.X + (bounds.Width - width) / 2;
            int y = bounds.Y + (bounds.Height - height) / 2;
            Point[] points = direction == SortDirection.Ascending
                ? new Point[] { new Point(x, y + height), new Point(x + width, y + height), new Point(x + width / 2, y) }
                : new Point[] { new Point(x, y), new Point(x + width, y), new Point(x + width / 2, y + height) };
            graphics.FillPolygon(SystemBrushes.ControlDarkDark, points);
        }

        private static void DrawLines(Color color, Rectangle bounds, ButtonBorderStyle style, BorderSide sides, Graphics graphics)
        {
            if (style == ButtonBorderStyle.None || bounds.Width <= 0 || bounds.Height <= 0)
                return;
            using (Pen pen = new Pen(color))
            {
                pen.DashStyle = style == ButtonBorderStyle.Dotted ? DashStyle.Dot
                    : style == ButtonBorderStyle.Dashed ? DashStyle.Dash : DashStyle.Solid;
                int right = bounds.Right - 1, bottom = bounds.Bottom - 1;
                if ((sides & BorderSide.Left) != 0)
                    graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Left, bottom);
                if ((sides & BorderSide.Top) != 0)
                    graphics.DrawLine(pen, bounds.Left, bounds.Top, right, bounds.Top);
                if ((sides & BorderSide.Right) != 0)
                    graphics.DrawLine(pen, right, bounds.Top, right, bottom);
                if ((sides & BorderSide.Bottom) != 0)
                    graphics.DrawLine(pen, bounds.Left, bottom, right, bottom);
            }
        }

        private static Color ApplyState(Color color, ElementState state)
        {
            switch (state)
            {
                case ElementState.Hovered: return PaintHelper.AlphaBlend(color, Color.FromArgb(90, Color.White));
                case ElementState.Pressed: return PaintHelper.AlphaBlend(color, Color.FromArgb(50, Color.Black));
                case ElementState.Disabled: return PaintHelper.AlphaBlend(color, Color.FromArgb(128, SystemColors.Control));
                default: return color;
            }
        }

        private static Color Darker(Color color)
        {
            return Color.FromArgb(color.A, color.R * 7 / 10, color.G * 7 / 10, color.B * 7 / 10);
        }
    }
}
