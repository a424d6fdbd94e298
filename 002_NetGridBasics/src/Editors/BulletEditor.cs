using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using Cysavan.Net.Ui;
using Cysavan.Net.Editors;
using NetGridBasics.Editors;
using System;
using System.ComponentModel;

namespace NetGridBasics.Editors {
    /// <summary>
    ///     Editor class to paint and edit the mutli icons in the cells.     
    /// </summary>
    public class BulletEditor : UITypeEditorEx {
        /// <summary>
        ///     Check the cell if it supports custom image.
        /// </summary>
        /// <returns>True if cells supports it</returns>
        public override bool GetPaintCellSupported() {
            return true;
        }

        /// <summary>
        ///     Paints the cell image depending on the cell value..
        /// </summary>
        /// <param name="e">Parameter containing the graphics engine, rectangle region and other info about the cell</param>
        public override void PaintCell(PaintCellEventArgs e) {
            // Text is cleared so only the background is painted under the bullets.
            e.Text = string.Empty;
            e.PaintAll();
            e.Handled = true;

            Rectangle rect = e.Cell.VirtualBounds;
            // Centres five bullets. For example, a 100 px cell with 16 px bullets gives an offset
            // of (100 - 80) / 2 = 10. A negative offset is clamped so the bullets start at the
            // left edge.
            int offset = (rect.Width - 5 * Resources.bullet_ball_glass_grey.Width) / 2;
            rect.X += Math.Max(0, offset);
            rect.Width = Resources.bullet_ball_glass_grey.Width;

            for (int i = 1; i <= 5; i++) {
                Image image = null;
                switch (i) {
                    case 1:
                        image = Resources.bullet_ball_glass_grey;
                        break;

                    case 2:
                        image =  Resources.bullet_ball_glass_green;
                        break;

                    case 3:
                        image =  Resources.bullet_ball_glass_blue;
                        break;

                    case 4:
                        image =  Resources.bullet_ball_glass_yellow;
                        break;

                    case 5:
                        image = Resources.bullet_ball_glass_red;
                        break;
                }

                if (image != null) {                  
                    Rectangle dest = rect;
                    // Equals needs the value to be a boxed int. The bullet matching the value is
                    // drawn full size; the others shrink by 4 px on every side.
                    if (!Equals(i, e.Cell.Value)) {
                        dest.Inflate(-4, -4);
                    }
                    // Draws the whole source image scaled into the destination rectangle.
                    e.Graphics.DrawImage(image, dest, new Rectangle(new Point(0,0), image.Size), GraphicsUnit.Pixel);
                    rect.X += rect.Width;
                }
            }

            base.PaintCell(e);
        }

        /// <summary>
        ///     Perform the cell value change when cell is clicked.
        /// </summary>
        /// <param name="service">Gives the grid cell, and service reference to it an is used to update it.</param>
        /// <param name="cell">Cell where the Edit concept is asked for.</param>
        /// <param name="reason">Reflects how the edit was started.</param>
        /// <returns></returns>
        public override StopEditReason EditCell(IGridEditorService service, Cell cell, StartEditReason reason) {
            if (null != cell.Row && Equals(StartEditReason.Click, reason)) {
                Point point = cell.Row.Grid.PointToClient(Cursor.Position);
                Rectangle rect = cell.VirtualBounds;
                // This repeats the layout in PaintCell. Both must stay in step, or clicks will
                // select a different bullet than the one drawn.
                int offset = (rect.Width - 5 * Resources.bullet_ball_glass_grey.Width) / 2;
                rect.X += Math.Max(0, offset);

                int width = Resources.bullet_ball_glass_grey.Width;
                // Only the five bullets take a click, not the cell to their right.
                rect.Width = 5 * width;
                if (rect.Contains(point) && width > 0) {                   
                    // Maps the click to a 1-based bullet. For example, with an offset of 10 and 16
                    // px bullets, a click 30 px into the cell gives (30 - 10) / 16 + 1 = 2.
                    cell.Value = (point.X - rect.X) / width + 1;
                    // Repaints the cell so the enlarged bullet moves to the new choice.
                    cell.Invalidate();
                }             
            }

            // The value is set directly, so Cancelled closes the edit with nothing left open.
            return StopEditReason.Cancelled;
        }

        /// <summary>
        ///     The editor shows no drop-down or modal window.
        /// </summary>
        /// <param name="context">Type descriptor context.</param>
        /// <returns>Always None</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            // None means no drop-down or dialog; a click edits the value in place.
            return UITypeEditorEditStyle.None;
        }
    }
}
