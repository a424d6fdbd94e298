using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Cysavan.Net.Data;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Helpers for painting the grid.
    /// </summary>
    public static class PaintHelper
    {
        /// <summary>
        /// Paints <paramref name="overlay"/> over <paramref name="color"/> with the overlay's alpha.
        /// </summary>
        public static Color AlphaBlend(Color color, Color overlay)
        {
            int alpha = overlay.A;
            return Color.FromArgb(
                color.A,
                (overlay.R * alpha + color.R * (255 - alpha)) / 255,
                (overlay.G * alpha + color.G * (255 - alpha)) / 255,
                (overlay.B * alpha + color.B * (255 - alpha)) / 255);
        }

        /// <summary>
        /// Returns <paramref name="alignment"/> when it is set, else the usual alignment for the
        /// field's type: numbers to the right, booleans centred, anything else to the left.
        /// </summary>
        public static ContentAlignment AutoAlignment(ContentAlignment? alignment, IDataField dataField)
        {
            if (alignment.HasValue)
                return alignment.Value;
            Type type = dataField != null ? dataField.FieldType : null;
            if (type != null)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                if (type == typeof(bool))
                    return ContentAlignment.MiddleCenter;
                if (!type.IsEnum)
                {
                    switch (Type.GetTypeCode(type))
                    {
                        case TypeCode.Byte:
                        case TypeCode.SByte:
                        case TypeCode.Int16:
                        case TypeCode.UInt16:
                        case TypeCode.Int32:
                        case TypeCode.UInt32:
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                            return ContentAlignment.MiddleRight;
                    }
                }
            }
            return ContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// The horizontal string alignment of a content alignment (null: near).
        /// </summary>
        public static StringAlignment ContentToStringAlignment(ContentAlignment? alignment)
        {
            switch (alignment.GetValueOrDefault(ContentAlignment.MiddleLeft))
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    return StringAlignment.Center;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    return StringAlignment.Far;
                default:
                    return StringAlignment.Near;
            }
        }

        /// <summary>
        /// The vertical string alignment of a content alignment (null: centre).
        /// </summary>
        public static StringAlignment ContentToStringLineAlignment(ContentAlignment? alignment)
        {
            switch (alignment.GetValueOrDefault(ContentAlignment.MiddleLeft))
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    return StringAlignment.Near;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    return StringAlignment.Far;
                default:
                    return StringAlignment.Center;
            }
        }

        /// <summary>
        /// Lays out <paramref name="image"/> in <paramref name="bounds"/> by the settings (padding,
        /// stretch, alignment): returns the image size and its location in <paramref name="location"/>.
        /// No image gives an empty size.
        /// </summary>
        public static Size ImageMetrics(ImageSettings settings, Image image, Rectangle bounds, out Point location)
        {
            location = bounds.Location;
            if (image == null)
                return Size.Empty;

            ContentAlignment alignment = settings != null ? settings.Alignment : ContentAlignment.MiddleCenter;
            ImageStretch stretch = settings != null ? settings.Stretch : ImageStretch.NotSet;
            if (settings != null)
            {
                bounds.X += settings.Padding.Left;
                bounds.Y += settings.Padding.Top;
                bounds.Width -= settings.Padding.Horizontal;
                bounds.Height -= settings.Padding.Vertical;
            }

            Size size = image.Size;
            if (stretch == ImageStretch.Fill)
            {
                size = new Size(Math.Max(0, bounds.Width), Math.Max(0, bounds.Height));
            }
            else if (stretch == ImageStretch.Proportional && size.Width > 0 && size.Height > 0)
            {
                double scale = Math.Max(0, Math.Min((double)bounds.Width / size.Width, (double)bounds.Height / size.Height));
                size = new Size((int)(size.Width * scale), (int)(size.Height * scale));
            }

            int x = bounds.X, y = bounds.Y;
            switch (ContentToStringAlignment(alignment))
            {
                case StringAlignment.Center: x += (bounds.Width - size.Width) / 2; break;
                case StringAlignment.Far: x = bounds.Right - size.Width; break;
            }
            switch (ContentToStringLineAlignment(alignment))
            {
                case StringAlignment.Center: y += (bounds.Height - size.Height) / 2; break;
                case StringAlignment.Far: y = bounds.Bottom - size.Height; break;
            }
            location = new Point(x, y);
            return size;
        }

        /// <summary>
        /// The x offset of the rows at <paramref name="level"/>: the row selector width plus one
        /// expansion button width per level (level -1 gives the row selector width alone).
        /// </summary>
        public static int HierarchicalIndent(Grid grid, int level)
        {
            return (grid.RowSelector.Visible ? grid.RowSelector.Width : 0) + (level + 1) * grid.Hierarchy.ButtonWidth;
        }

        /// <summary>
        /// Fills <paramref name="bounds"/> with a solid colour or a gradient.
        /// </summary>
        internal static void FillBackground(IRender render, Color backColor, bool gradientEnabled, Color gradientEndBackColor,
            GradientDirection direction, Rectangle bounds, Graphics graphics)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return;
            if (!gradientEnabled)
            {
                render.Fill(backColor, bounds, graphics);
                return;
            }
            // The brush rectangle is one pixel larger on each end of the gradient, so that GDI+
            // does not wrap the end colour into the first line.
            Rectangle brushBounds = direction == GradientDirection.Vertical
                ? new Rectangle(bounds.X, bounds.Y - 1, bounds.Width, bounds.Height + 2)
                : new Rectangle(bounds.X - 1, bounds.Y, bounds.Width + 2, bounds.Height);
            using (Brush brush = new LinearGradientBrush(brushBounds, backColor, gradientEndBackColor,
                direction == GradientDirection.Vertical ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal))
            {
                graphics.FillRectangle(brush, bounds);
            }
        }

        /// <summary>
        /// The selection colour of the grid, the theme's when the grid keeps the default one.
        /// </summary>
        internal static Color SelectionColor(Grid grid)
        {
            Color color = grid.Selection.Color;
            if (grid.Theme != null && color.Equals(Preferences.Grid.SelectionColor))
                color = grid.Theme.Renderer.GridRenderer.Appearance.Selection;
            return color;
        }

        /// <summary>
        /// The focus colour of the grid, the theme's when the grid keeps the default one.
        /// </summary>
        internal static Color FocusColor(Grid grid)
        {
            Color color = grid.FocusSettings.Color;
            if (grid.Theme != null && color.Equals(Preferences.Grid.FocusColor))
                color = grid.Theme.Renderer.GridRenderer.Appearance.Focus;
            return color;
        }
    }
}
