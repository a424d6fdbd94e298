using System;
using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Событие перерисовки панели [по колонкам].
    /// </summary>
    public sealed class PaintColumnPanelEventArgs : EventArgs
    {
        #region Поля
        private readonly Grid grid;
        private readonly Header header;
        private readonly Row parentRow;
        private readonly Appearance appearance;
        private readonly Rectangle bounds;
        private readonly Rectangle spaceBeforeFirstColumn;
        private readonly Rectangle spaceAfterLastColumn;
        private readonly Rectangle clipBounds;
        private readonly Graphics graphics;
        private IRender render;
        private PaintPart parts;
        private bool handled;
        #endregion

        #region Построение и удаление
        /// <summary>
        /// Создаёт объект <see cref="PaintColumnPanelEventArgs"/>
        /// </summary>
        /// <param name="grid">Таблица.</param>
        /// <param name="header">Заголовок.</param>
        /// <param name="parentRow">Строка.</param>
        /// <param name="appearance">Вид отображения.</param>
        /// <param name="spaceBeforeFirstColumn">Пространство перед первой колонкой.</param>
        /// <param name="bounds">Пространство колонок.</param>
        /// <param name="spaceAfterLastColumn">Пространство после последней колонки.</param>
        /// <param name="clipBounds">Прямоугольник области отсечения.</param>
        /// <param name="graphics">Объект отображения.</param>
        /// <param name="render">Средство отображения.</param>
        /// <param name="parts">Части строки требующие перерисовки.</param>
        internal PaintColumnPanelEventArgs(
            Grid grid,
            Header header,
            Row parentRow,
            Appearance appearance,
            Rectangle spaceBeforeFirstColumn,
            Rectangle bounds,
            Rectangle spaceAfterLastColumn,
            Rectangle clipBounds,
            Graphics graphics,
            IRender render,
            PaintPart parts)
        {
            this.grid = grid;
            this.header = header;
            this.parentRow = parentRow;
            this.appearance = appearance;
            this.spaceBeforeFirstColumn = spaceBeforeFirstColumn;
            this.bounds = bounds;
            this.spaceAfterLastColumn = spaceAfterLastColumn;
            this.clipBounds = clipBounds;
            this.graphics = graphics;
            this.render = render;
            this.parts = parts;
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
        /// Возвращает пространство колонок.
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
        /// Возвращает прямоугольную область, находящуюся после последней колонки.
        /// </summary>
        /// <value></value>
        public Rectangle SpaceAfterLastColumn
        {
            get
            {
                return spaceAfterLastColumn;
            }
        }
        /// <summary>
        /// Прямоугольник, представляющий область, в котором должны выполняться процессы рисования.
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
        /// Средство отображения.
        /// </summary>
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
        /// Части строки требующие перерисовки.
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
        /// Значение указывающее, что событие обработано.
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
        #endregion

        #region Методы
        /// <summary>
        /// Перерисовывает всю область колонок а занимаемую колонками в строке.
        /// </summary>
        public void PaintAll()
        {
            if ((parts & PaintPart.SpaceBeforeFirstColumn) != 0)
                PaintBeforeFirstColumn();
            if ((parts & PaintPart.ColumnCaptions) != 0)
                PaintColumnCaptions();
            if ((parts & PaintPart.SpaceAfterLastColumn) != 0)
                PaintSpaceAfterLastColumn();
        }
        /// <summary>
        /// Перерисовывает область состоящую перед первой колонкой.
        /// </summary>
        public void PaintBeforeFirstColumn()
        {
            render.DrawCaption(appearance, ElementState.Normal, spaceBeforeFirstColumn, BorderSide.All, graphics);
        }
        /// <summary>
        /// Перерисовывает область колонок заголовков.
        /// </summary>
        public void PaintColumnCaptions()
        {
            grid.impl.PaintColumnCaptions(this);
        }
        private void PaintSpaceAfterLastColumn()
        {
            render.DrawCaption(appearance, ElementState.Normal, spaceAfterLastColumn, BorderSide.Left | BorderSide.Top | BorderSide.Bottom, graphics);
        }
        #endregion
    }
}
