/*
 * Holds everything needed to paint one column caption and offers the routines that paint it. The
 * constructor takes bounds, the Graphics, the render and the layout settings; Text, Image, Font,
 * TextAlignment, Parts, Render and Handled have public setters, so code that receives these
 * arguments can change what gets drawn. PaintAll draws the parts selected in the Parts mask in a
 * fixed order: background, filter button, sort icon, image, then text, so each later part is drawn
 * over the earlier ones. The filter button and sort icon sit at the right edge of VirtualBounds,
 * and PaintImage and PaintText narrow their area by the filter icon width to leave room for it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Internal;
using Cysavan.Net.Theming;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Событие перерисовки заголовка колонки.
    /// </summary>
    public sealed class PaintColumnCaptionEventArgs : EventArgs
    {
        #region Поля
        /// <summary>
        /// Layout rectangle for the filter button, sort icon, image and text; the unthemed
        /// background is also drawn into it.
        /// </summary>
        private readonly Rectangle virtualBounds;
        /// <summary>
        /// Used by the themed background and by GetState's hover test, so hover is judged against
        /// the part of the caption visible in the control.
        /// </summary>
        private readonly Rectangle visibleBounds;
        private readonly Rectangle clipBounds;
        private readonly Graphics graphics;
        private readonly Grid grid;
        private readonly Header header;
        private readonly Column column;
        private Image image;
        private readonly ImageSettings imageSettings;
        private readonly TextSettings textSettings;
        private ContentAlignment textAlignment;
        private readonly Appearance appearance;
        private Font font;
        private bool handled;
        private PaintPart parts;
        /// <summary>
        /// Replaceable through Render, whose setter rejects null; the constructor stores whatever
        /// it is given.
        /// </summary>
        private IRender render;
        private string text;
        #endregion

        #region Построение и удаление
        /// <summary>
        /// Создаёт объект <see cref="PaintColumnCaptionEventArgs"/>.
        /// </summary>
        /// <param name="grid">Таблица.</param>
        /// <param name="header">Заголовок.</param>
        /// <param name="column">Колонка.</param>
        /// <param name="appearance">Вид отображения.</param>
        /// <param name="textSettings">Разметка текста.</param>
        /// <param name="textAlignment">Выравнивание текста.</param>
        /// <param name="imageSettings">Разметка изображения.</param>
        /// <param name="text">Текст.</param>
        /// <param name="image">Изображение.</param>
        /// <param name="font">Шрифт.</param>
        /// <param name="virtualBounds">Прямоугольник с учётом размера текста.</param>
        /// <param name="visibleBounds">Прямоугольник с учётом размера клиенсткой области.</param>
        /// <param name="clipBounds">Отсекающий прямоугольник.</param>
        /// <param name="graphics">Объект отображения.</param>
        /// <param name="parts">Части колонки которые нужно перерисовать.</param>
        /// <param name="render">Средство отображения.</param>
        internal PaintColumnCaptionEventArgs(
            Grid grid,
            Header header,
            Column column,
            Appearance appearance,
            TextSettings textSettings,
            ContentAlignment textAlignment,
            ImageSettings imageSettings,
            string text,
            Image image,
            Font font,
            Rectangle virtualBounds,
            Rectangle visibleBounds,
            Rectangle clipBounds,
            Graphics graphics,
            PaintPart parts,
            IRender render)
        {
            // Arguments are stored as given with no null checks, so a null font or render can only
            // enter through here.
            this.grid = grid;
            this.header = header;
            this.column = column;
            this.appearance = appearance;
            this.textSettings = textSettings;
            this.textAlignment = textAlignment;
            this.imageSettings = imageSettings;
            this.text = text;
            this.image = image;
            this.font = font;
            this.virtualBounds = virtualBounds;
            this.visibleBounds = visibleBounds;
            this.clipBounds = clipBounds;
            this.graphics = graphics;
            this.parts = parts;
            this.render = render;
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Возвращает объект таблицы, в котором произошло событие.
        /// </summary>
        /// <value></value>
        public Grid Grid
        {
            get
            {
                return grid;
            }
        }
        /// <summary>
        /// Возвращает объект заголовка.
        /// </summary>
        public Header Header
        {
            get
            {
                return header;
            }
        }
        /// <summary>
        /// Объект колонки, для которой вычисляется вид отображения.
        /// </summary>
        /// <value></value>
        public Column Column
        {
            get
            {
                return column;
            }
        }
        /// <summary>
        /// Возвращает разметку текста.
        /// </summary>
        public TextSettings TextSettings
        {
            get
            {
                return textSettings;
            }
        }
        /// <summary>
        /// Выравнивание текста.
        /// </summary>
        /// <value></value>
        public ContentAlignment TextAlignment
        {
            get
            {
                return textAlignment;
            }
            set
            {
                textAlignment = value;
            }
        }
        /// <summary>
        /// Возвращает вид отображения.
        /// </summary>
        public Appearance Appearance
        {
            get
            {
                return appearance;
            }
        }
        /// <summary>
        /// Возвращает разметку изображения.
        /// </summary>
        public ImageSettings ImageSettings
        {
            get
            {
                return imageSettings;
            }
        }
        /// <summary>
        /// Прямоугольная область с учётом размера текста.
        /// </summary>
        /// <remarks>
        /// Содержит позицию и размер, необходимые для отображения текста и картинки.
        /// </remarks>
        public Rectangle VirtualBounds
        {
            get
            {
                return virtualBounds;
            }
        }
        /// <summary>
        /// Прямоугольная область только колонки в видимой области управляющего элемента.
        /// </summary>
        public Rectangle VisibleBounds
        {
            get
            {
                return visibleBounds;
            }
        }
        /// <summary>
        /// Прямоугольная область в которой допускается отрисовка элементов.
        /// </summary>
        public Rectangle ClipBounds
        {
            get
            {
                return clipBounds;
            }
        }
        /// <summary>
        /// Текст для отображения.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }
        /// <summary>
        /// Изображение для отображения.
        /// </summary>
        public Image Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }
        /// <summary>
        /// Шрифт для отображения.
        /// </summary>
        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                // The setter rejects null, yet PaintText still falls back to render.DefaultFont
                // when the font passed to the constructor was null.
                if (value == null)
                {
                    throw new ArgumentNullException(Strings.ArgumentIsNull_Name_Value);
                }
                font = value;
            }
        }
        /// <summary>
        /// Части колонки которые нужно перерисовать.
        /// </summary>
        /// <value></value>
        public PaintPart Parts
        {
            get
            {
                return parts;
            }
            set
            {
                parts = value;
            }
        }
        /// <summary>
        /// Возвращает объект отображения.
        /// </summary>
        /// <value></value>
        public Graphics Graphics
        {
            get
            {
                return graphics;
            }
        }
        /// <summary>
        /// Средство отображения.
        /// </summary>
        /// <value></value>
        public IRender Render
        {
            get
            {
                return render;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(Strings.ArgumentIsNull_Name_Value);
                }
                render = value;
            }
        }
        /// <summary>
        /// Значение указывающее, что событие обработано.
        /// </summary>
        public bool Handled
        {
            get
            {
                return handled;
            }
            set
            {
                handled = value;
            }
        }
        #endregion

        #region Методы
        /// <summary>
        /// Перерисовывает всю колонку.
        /// </summary>
        public void PaintAll()
        {
            // The order of these checks is the drawing order, so the background must come first or
            // it would cover the other parts.
            if ((this.parts & PaintPart.Background) != 0)
            {
                PaintBackground();
            }
            if ((this.parts & PaintPart.Filter) != 0)
            {
                PaintFilter();
            }
            if ((this.parts & PaintPart.SortIcon) != 0)
            {
                PaintSortIcon();
            }
            if ((this.parts & PaintPart.Image) != 0)
            {
                PaintImage();
            }
            if ((this.parts & PaintPart.Text) != 0)
            {
                PaintText();
            }
        }
        /// <summary>
        /// Перерисовывает кнопку фильтра.
        /// </summary>
        public void PaintFilter()
        {
            // Draws nothing when Helper.CanShowColumnFilter says the column shows no filter;
            // PaintSortIcon, PaintImage and PaintText use the same test to reserve room for this
            // button.
            if (Helper.CanShowColumnFilter(column))
            {
                ImageSettings settings = new ImageSettings();
                settings.Stretch = ImageStretch.NotSet;
                settings.Alignment = ContentAlignment.MiddleCenter;
                // A column with a filter set gets the alternate icon.
                Image icon = column.impl.Filter != null ? Resources.icon_filter2 : Resources.icon_filter;

                // Right-aligned with a 1-pixel gap and centred vertically, e.g. VirtualBounds X=0,
                // Width=100, Y=0, Height=20 with a 16x16 icon gives r = (83, 2, 16, 16).
                Rectangle r = virtualBounds;
                r.X = virtualBounds.Right - (icon.Width + 1);
                r.Width = icon.Width;
                r.Y = virtualBounds.Y + (virtualBounds.Height - icon.Height) / 2;
                r.Height = icon.Height;

                render.DrawImage(
                    icon,
                    settings,
                    r,
                    Graphics);
            }
        }
        /// <summary>
        /// Перерисовывает задний план.
        /// </summary>
        public void PaintBackground()
        {
            // A theme whose renderer has a GridRenderer takes over the background and receives a
            // hover, pressed or disabled state from GetState. Otherwise the render draws a plain
            // caption, always in the Normal state and with every border.
            ThemeRenderer themeRenderer = Grid.Theme != null ? Grid.Theme.Renderer : null;

            if (themeRenderer != null && themeRenderer.GridRenderer != null)
            {
                themeRenderer.GridRenderer.DrawBackground(
                    Grid,
                    Appearance,
                    GetState(Grid, VisibleBounds),
                    VisibleBounds,
                    VirtualBounds,
                    Graphics);
            }
            else Render.DrawCaption(Appearance, ElementState.Normal, VirtualBounds, BorderSide.All, Graphics);
        }
        /// <summary>
        /// Перерисовывает иконку сортировки.
        /// </summary>
        public void PaintSortIcon()
        {
            // Only sorted columns have a SortLevel of 0 or more; others get no icon.
            if (column.SortLevel >= 0)
            {
                int sortIconWidth = (column.SortLevel >= 0) ? render.SortIconMetrics().Width : 0;
                Rectangle bounds = virtualBounds;
                // The icon goes 2 pixels in from the right edge, clamped to the left edge for
                // narrow columns, e.g. Left=0, Right=100, width 8 gives X=90, Width=8, while
                // Right=5 gives X=0, Width=5.
                int sortIconX = Math.Max(bounds.Left, bounds.Right - (sortIconWidth + 2));
                bounds.Width = Math.Min(bounds.Right - sortIconX, sortIconWidth);
                bounds.X = sortIconX;

                // Shifting left by the filter icon width puts the sort icon just left of the
                // filter button; the width is not recomputed, so the icon may extend past the left
                // edge of a narrow column.
                if (Helper.CanShowColumnFilter(column))
                {
                    // Смещение на ширину иконки фильтра
                    bounds.X -= Resources.icon_filter.Width;
                }

                // With a single sorted column only the direction is drawn; with several, the
                // column's sort level is passed too so the order can be shown.
                if (header.SortedColumns.Count == 1)
                    render.DrawSortIcon(column.SortDirection, bounds, graphics);
                else
                    render.DrawSortIcon(column.SortDirection, column.SortLevel, bounds, graphics);
            }
        }
        /// <summary>
        /// Перерисовывает картинку выбранной колонки.
        /// </summary>
        public void PaintImage()
        {
            // The filter button's width is taken off the right side before
            // PaintHelper.ImageMetrics places the image according to imageSettings, so a
            // right-aligned image does not overlap the button.
            Rectangle rectangle = this.VirtualBounds;
            rectangle.Width -= Helper.CanShowColumnFilter(column) ? Resources.icon_filter.Width : 0;
            Point point;
            Size size = PaintHelper.ImageMetrics(imageSettings, image, rectangle, out point);
            this.Render.DrawImage(image, imageSettings, new Rectangle(point, size), this.Graphics);
        }
        /// <summary>
        /// Перерисовывает текст выбранной колонки.
        /// </summary>
        public void PaintText()
        {
            // Brush and StringFormat are disposed at the end of each call.
            using (Brush brush = new SolidBrush(this.appearance.ForeColor))
            {
                using (StringFormat format = new StringFormat())
                {
                    // Only the vertical alignment comes from textAlignment; the horizontal one is
                    // forced to Near below and applied by moving drawBounds by hand, so the sort
                    // icon's space can be reserved.
                    format.LineAlignment = PaintHelper.ContentToStringLineAlignment(textAlignment);
                    format.FormatFlags =
                          (textSettings.RightToLeft ? StringFormatFlags.DirectionRightToLeft : 0)
                        | (textSettings.VerticalOrientation ? StringFormatFlags.DirectionVertical : 0)
                        | (textSettings.Wrapping ? 0 : StringFormatFlags.NoWrap)
                        ;
                    format.Trimming = textSettings.Trimming;

                    // The image is measured exactly as in PaintImage, and the text area starts
                    // after it; the image's horizontal padding is added only when the image has
                    // width, so a missing image leaves no gap.
                    Rectangle bounds = this.VirtualBounds;
                    bounds.Width -= Helper.CanShowColumnFilter(column) ? Resources.icon_filter.Width : 0;
                    
                    Point point;
                    Size size = PaintHelper.ImageMetrics(imageSettings, image, bounds, out point);
                    int szImgWidth = size.Width + (size.Width > 0 ? imageSettings.Padding.Horizontal : 0);
                    bounds.Width -= szImgWidth;
                    bounds.X += szImgWidth;

                    // If this.Font is null, the render's DefaultFont is used for both measuring
                    // and drawing.
                    Font font = (this.Font ?? render.DefaultFont);
                    Size szTextSize = render.TextMetrics(this.Text, font, graphics);
                    int cxText = szTextSize.Width;

                    // The sort icon's width is reserved at the right of the text area only for
                    // sorted columns; the filter width has already been subtracted above.
                    int sortIconWidth = (column.SortLevel >= 0) ? render.SortIconMetrics().Width : 0;
                    int cxAvail = bounds.Width - sortIconWidth;

                    // Выравнивание по левому краю

                    format.Alignment = StringAlignment.Near;

                    Rectangle drawBounds = bounds;
                    // Example with bounds.Width=100, text 40 wide and sort icon 10 (cxAvail=90):
                    // Center gives an offset of min(30, 50)=30, Far gives X=Right-50. Text 120
                    // wide under Center gives an offset of min(-10, -30)=-30, clamped to bounds.X.
                    // Near leaves X unchanged.
                    switch (PaintHelper.ContentToStringAlignment(textAlignment))
                    {
                        case StringAlignment.Center:
                            int centerOffset = (bounds.Width - cxText) / 2;
                            centerOffset = Math.Min(centerOffset, cxAvail - cxText);
                            drawBounds.X += centerOffset;
                            drawBounds.X = Math.Max(drawBounds.X, bounds.X);
                            break;
                        case StringAlignment.Far:
                            drawBounds.X = bounds.Right - (cxText + sortIconWidth);
                            drawBounds.X = Math.Max(drawBounds.X, bounds.X);
                            break;
                    }
                    // Whatever the text was shifted by is taken from the space left, and the
                    // result never goes below zero; continuing the example, Center leaves 60 and
                    // Far leaves 40.
                    cxAvail -= Math.Max(0, drawBounds.X - bounds.X);
                    cxAvail = Math.Max(0, cxAvail);
                    // The width is the smaller of the text width and the space left, so 40 in both
                    // examples and 90 for the 120-wide text, which the format's trimming then
                    // shortens.
                    drawBounds.Width = Math.Min(cxText, cxAvail);
                    // Text is drawn straight through Graphics, not through the render as the other
                    // parts are.
                    Graphics.DrawString(Text, font, brush, drawBounds, format);
                }
            }
        }
        #endregion

        #region Вспомогательные методы
        /// <summary>
        /// Returns Disabled for a disabled grid. Otherwise it returns Hovered or Pressed only while
        /// the mouse manager is in the None, ColumnResize or ColumnButtonDown state and the cursor,
        /// converted from screen to client coordinates, is inside visibleBounds. Any other case
        /// stays Normal.
        /// </summary>
        internal static ElementState GetState(Grid grid, Rectangle visibleBounds)
        {
            ElementState state = ElementState.Normal;

            if (!grid.Enabled)
            {
                state = ElementState.Disabled;
            }
            else
            {
                switch (grid.impl.MouseManager.ManagerState)
                {
                    case Grid.GridMouseManager.State.None:
                    case Grid.GridMouseManager.State.ColumnResize:
                    case Grid.GridMouseManager.State.ColumnButtonDown:
                        if (visibleBounds.Contains(grid.PointToClient(Cursor.Position)))
                        {
                            // Pressed means the left button is down at this moment; other buttons
                            // give Hovered.
                            state = (Control.MouseButtons & MouseButtons.Left) != 0 ? ElementState.Pressed : ElementState.Hovered;
                        }
                        break;
                }
            }

            return state;
        }
        #endregion
    }
}
