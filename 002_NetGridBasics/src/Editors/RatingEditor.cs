using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Cysavan.Net.Editors;
using Cysavan.Net.Ui;

namespace NetGridBasics.Editors {
    /// <summary>
    ///     Editor class that paints the rating of a cell as five star marks and sets it from the clicked mark.
    /// </summary>
    public class RatingEditor : UITypeEditorEx {
        private const int MarkCount = 5;
        private const int MarkWidth = 16;

        public override bool GetPaintCellSupported() {
            return true;
        }

        /// <summary>
        ///     Paints one star for each mark: filled up to the rating, outlined after it.
        /// </summary>
        public override void PaintCell(PaintCellEventArgs e) {
            e.Text = string.Empty;
            e.PaintAll();
            e.Handled = true;

            Rectangle rect = MarksBounds(e.Cell.VirtualBounds);
            int rating = e.Cell.Value is int ? (int)e.Cell.Value : 0;
            SmoothingMode mode = e.Graphics.SmoothingMode;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            for (int i = 1; i <= MarkCount; i++) {
                PointF[] star = Star(new RectangleF(rect.X + (i - 1) * MarkWidth + 1, rect.Y + (rect.Height - MarkWidth) / 2 + 1, MarkWidth - 2, MarkWidth - 2));
                if (i <= rating) {
                    e.Graphics.FillPolygon(Brushes.Gold, star);
                }
                e.Graphics.DrawPolygon(Pens.DarkGoldenrod, star);
            }
            e.Graphics.SmoothingMode = mode;
        }

        /// <summary>
        ///     A click on a mark sets the rating to that mark's number, 1 to 5.
        /// </summary>
        public override StopEditReason EditCell(IGridEditorService service, Cell cell, StartEditReason reason) {
            if (null != cell.Row && Equals(StartEditReason.Click, reason)) {
                Point point = cell.Row.Grid.PointToClient(Cursor.Position);
                Rectangle rect = MarksBounds(cell.VirtualBounds);
                if (rect.Contains(point)) {
                    cell.Value = (point.X - rect.X) / MarkWidth + 1;
                    cell.Invalidate();
                }
            }

            return StopEditReason.Cancelled;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.None;
        }

        // The marks are centred in the cell, as BulletEditor centres its bullets.
        private static Rectangle MarksBounds(Rectangle cell) {
            int width = Math.Min(cell.Width, MarkCount * MarkWidth);
            return new Rectangle(cell.X + (cell.Width - width) / 2, cell.Y, width, cell.Height);
        }

        private static PointF[] Star(RectangleF bounds) {
            PointF[] points = new PointF[10];
            for (int i = 0; i < 10; i++) {
                double angle = Math.PI * i / 5 - Math.PI / 2;
                float radius = i % 2 == 0 ? 1f : 0.4f;
                points[i] = new PointF(bounds.X + bounds.Width / 2 * (1 + radius * (float)Math.Cos(angle)),
                                       bounds.Y + bounds.Height / 2 * (1 + radius * (float)Math.Sin(angle)));
            }
            return points;
        }
    }
}
