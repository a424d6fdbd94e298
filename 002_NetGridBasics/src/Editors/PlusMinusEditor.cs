using System;
using System.Windows.Forms;
using System.Drawing;
using Cysavan.Net.Data;
using Cysavan.Net.Editors;
using Cysavan.Net.Ui;
using NetGridBasics.Editors;

namespace NetGridBasics.Editors {
    //
    // Summary:
    //     Editor class to paint and edit the mutli icons in the cells.     
    public class PlusMinusEditor : UITypeEditorEx {

        //
        // Summary:
        //     Check the cell if it supports custom image.
        // Returns:
        //     True if cells supports it
        public override bool GetPaintCellSupported() {
            return true;
        }

        //
        // Summary:
        //     Paints the cell image depending on the cell value..
        // Param:
        //     e:
        //         Parameter containing the graphics engine, rectangle region and other info about the cell
        public override void PaintCell(PaintCellEventArgs e) {
            // The text is kept before clearing it, so PaintAll draws only the background. The text
            // is then drawn again between the two buttons.
            string text = e.Text;
            e.Text = string.Empty;
            e.PaintAll();
            // Marks the cell as painted here so that default painting does not draw over the
            // buttons.
            e.Handled = true;

            Rectangle left = e.Cell.VirtualBounds;
            // Both button areas take the width of the error image. The minus and plus images are
            // scaled into them.
            left.Width = Resources.error.Width;
            Rectangle right = e.Cell.VirtualBounds;
            right.X = e.Cell.VirtualBounds.Right - Resources.error.Width;
            right.Width = Resources.error.Width;
            Rectangle center = e.Cell.VirtualBounds;
            center.X = left.Right;
            // Math.Max keeps the width from going negative when the cell is narrower than two
            // buttons. For example, an 80 px cell with 16 px buttons leaves a 48 px text area.
            center.Width = Math.Max(0, right.Left - left.Right);          

            e.PaintText(text, center);         
            e.Graphics.DrawImage(Resources.minus, left);
            e.Graphics.DrawImage(Resources.plus, right);          
        }

        //
        // Summary:
        //     Perform the cell value change when cell is clicked.
        // Param:
        //     service:
        //       Gives the grid cell, and service reference to it an is used to update it.
        //     cell:
        //       Cell where the Edit concept is asked for.
        //     reason:
        //       Reflects how the edit was started.
        public override StopEditReason EditCell(IGridEditorService service, Cell cell, StartEditReason reason) {
            // Only mouse clicks change the value. Keyboard or other edit starts do nothing.
            if (Equals(StartEditReason.Click, reason) && null != cell.Column && null != cell.Row) {
                int change = 0;
                // Converts the cursor to grid client coordinates, the same space as VirtualBounds.
                Point point = cell.Row.Grid.PointToClient(Cursor.Position);

                Rectangle buttonRect = cell.VirtualBounds;                
                buttonRect.X = cell.VirtualBounds.Right - Resources.error.Width;
                buttonRect.Width = Resources.plus.Width;
                // The plus area is tested first, so it wins where both areas overlap in a narrow
                // cell.
                if (buttonRect.Contains(point)) {
                    change = 1;
                } else {
                    buttonRect.X = cell.VirtualBounds.Left;
                    buttonRect.Width = Resources.error.Width;
                    if (buttonRect.Contains(point)) {
                        change = -1;
                    }
                }

                if (change != 0) {
                    // Each click adds or subtracts one. The cast needs an int value. Setting
                    // Quantity also updates Total through Product.
                    cell.Value = (int)cell.Value + change;
                }
            }

            return StopEditReason.Cancelled;
        }
    }
}
