using System;
using System.Drawing;
using Cysavan.Net.Internal;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Событие перерисовки панели [по группам]. 
    /// </summary>
    public sealed class PaintGroupPanelEventArgs : EventArgs
    {
        #region Поля
        private readonly Grid grid;
        private readonly Header header;
        private readonly Row parentRow;
        private readonly Appearance appearance;
        private readonly TextSettings textSettings;
        private ContentAlignment textAlignment;
        private int defaultColumnCaptionHeight;
        private string text;
        private Font font;
        private readonly Rectangle bounds;
        private readonly Rectangle clipBounds;
        private readonly Graphics graphics;
        private PaintPart parts;
        private IRender render;
        private bool handled;
        #endregion

        #region Построение и удаление
        /// <summary>
        /// Создаёт объект <see cref="PaintGroupPanelEventArgs"/>.
        /// </summary>
        /// <param name="grid">Таблица.</param>
        /// <param name="header">Заголовок.</param>
        /// <param name="parentRow">Строка.</param>
        /// <param name="appearance">Вид отображения.</param>
        /// <param name="textSettings">Разметка текста.</param>
        /// <param name="textAlignment">Выравнивание текста.</param>
        /// <param name="defaultColumnCaptionHeight">Высота колонки заголовка по умолчанию.</param>
        /// <param name="text">Текст.</param>
        /// <param name="font">Шрифт.</param>
        /// <param name="bounds">Пространство группы.</param>
        /// <param name="clipBounds">Прямоугольник области отсечения.</param>
        /// <param name="graphics">Объект отображения.</param>
        /// <param name="render">Средство отображения.</param>
        /// <param name="parts">Части строки требующие перерисовки.</param>
        internal PaintGroupPanelEventArgs(
            Grid grid,
            Header header,
            Row parentRow,
            Appearance appearance,
            TextSettings textSettings,
            ContentAlignment textAlignment,
            string text,
            Font font,
            int defaultColumnCaptionHeight,
            Rectangle bounds,
            Rectangle clipBounds,
            Graphics graphics,
            PaintPart parts,
            IRender render)
        {
            this.grid = grid;
            this.header = header;
            this.parentRow = parentRow;
            this.appearance = appearance;
            this.textSettings = textSettings;
            this.textAlignment = textAlignment;
            this.text = text;
            this.font = font;
            this.bounds = bounds;
            this.clipBounds = clipBounds;
            this.graphics = graphics;
            this.parts = parts;
            this.render = render;
            this.defaultColumnCaptionHeight = defaultColumnCaptionHeight;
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
        /// <value></value>
        public Header Header
        {
            get
            {
                return header;
            }
        }
        /// <summary>
        /// Возвращает объект строки.
        /// </summary>
        /// <value></value>
        public Row ParentRow
        {
            get
            {
                return parentRow;
            }
        }
        /// <summary>
        /// Возвращает вид отображения.
        /// </summary>
        /// <value></value>
        public Appearance Appearance
        {
            get
            {
                return appearance;
            }
        }
        /// <summary>
        /// Возвращает разметку текста.
        /// </summary>
        /// <value></value>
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
        /// Текст для отображения.
        /// </summary>
        /// <value></value>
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
        /// Шрифт.
        /// </summary>
        /// <value></value>
        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
            }
        }
        /// <summary>
        /// Высота колонки заголовка по умолчанию.
        /// </summary>
        /// <value></value>
        public int DefaultColumnCaptionHeight
        {
            get
            {
                return defaultColumnCaptionHeight;
            }
            set
            {
                defaultColumnCaptionHeight = value;
            }
        }
        /// <summary>
        /// Возвращает пространство группы.
        /// </summary>
        /// <value></value>
        public Rectangle Bounds
        {
            get
            {
                return bounds;
            }
        }
        /// <summary>
        /// Возвращает прямоугольник, представляющий область, в котором должны выполняться процессы рисования.
        /// </summary>
        /// <value></value>
        public Rectangle ClipBounds
        {
            get
            {
                return clipBounds;
            }
        }
        /// <summary>
        /// Возвращает объект Графика, используемый для выполнения операций рисования.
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
        /// Получает или задает значение, указывающие, что обработчик полностью обработал данное событие.
        /// </summary>
        /// <value></value>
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
        /// <summary>
        /// Возвращает или задаёт средство отображения.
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
        /// Возвращает или задаёт части строки требующие перерисовки.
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
        #endregion

        #region Методы
        /// <summary>
        /// Перерисовывает всю группу.
        /// </summary>
        public void PaintAll()
        {
            if ((parts & PaintPart.Background) != 0)
            {
                PaintBackground();
            }
            if ((parts & PaintPart.Text) != 0)
            {
                PaintText();
            }
            PaintLinesBetweenCaptions();
            if ((parts & PaintPart.ColumnCaptions) != 0)
            {
                PaintColumnCaptions();
            }
        }
        /// <summary>
        /// Перерисовывает линии между заголовками.
        /// </summary>
        public void PaintLinesBetweenCaptions()
        {
            if (this.header.GroupedColumns.Count > 1)
            {
                Rectangle rectangle;
                using (Pen pen = new Pen(Color.Black, 2f))
                {
                    for (int i = 0; i < (this.header.GroupedColumns.Count - 1); i++)
                    {
                        rectangle = Helper.GetGroupedColumnBounds(grid, header.GroupedColumns[i], parentRow);
                        if ((rectangle.Width > 0) && (rectangle.Height > 0))
                        {
                            Point start = new Point(rectangle.Right, (rectangle.Top + (rectangle.Height / 2)) - 3);
                            Point end = new Point((rectangle.Right + 9) - 1, ((rectangle.Top + (rectangle.Height / 2)) + 4));
                            this.graphics.DrawLines(pen, new Point[] { start, new Point(start.X + 4, start.Y), new Point(start.X + 4, end.Y), end });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Перерисовывает задний план.
        /// </summary>
        public void PaintBackground()
        {
            Render.DrawCaption(Appearance, ElementState.Normal, Bounds, BorderSide.Left | BorderSide.Top, Graphics);
        }
        /// <summary>
        /// Перерисовывает текст для группы.
        /// </summary>
        public void PaintText()
        {
            using (Brush brush = new SolidBrush(this.appearance.ForeColor))
            {
                using (StringFormat format = new StringFormat())
                {
                    format.Alignment = PaintHelper.ContentToStringAlignment(textAlignment);
                    format.LineAlignment = PaintHelper.ContentToStringLineAlignment(textAlignment);
                    format.FormatFlags =
                          (textSettings.RightToLeft ? StringFormatFlags.DirectionRightToLeft : 0)
                        | (textSettings.VerticalOrientation ? StringFormatFlags.DirectionVertical : 0)
                        | (textSettings.Wrapping ? 0 : StringFormatFlags.NoWrap)
                        ;
                    format.Trimming = textSettings.Trimming;

                    Rectangle bounds = this.Bounds;

                    bounds.X += textSettings.Padding.Left;
                    bounds.Y += textSettings.Padding.Top;
                    bounds.Width -= textSettings.Padding.Horizontal;
                    bounds.Height -= textSettings.Padding.Vertical;

                    format.FormatFlags |= StringFormatFlags.NoClip;
                    render.DrawText(this.text, font ?? SystemFonts.MenuFont, brush, bounds, format, graphics);
                }
            }
        }
        /// <summary>
        /// Перерисовывает заголовки колонок группы.
        /// </summary>
        public void PaintColumnCaptions()
        {
            grid.impl.PaintCaptionsOnGroupPanel(this);
        }
        #endregion
    }
}
