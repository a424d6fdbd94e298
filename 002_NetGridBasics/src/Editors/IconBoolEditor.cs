using System.Windows.Forms;
using System.Drawing;
using Cysavan.Net.Ui;
using Cysavan.Net.Editors;
using NetGridBasics.Editors;

namespace NetGridBasics.Editors {
    /// <summary>
    ///     Editor class to paint and edit the mutli icons in the cells.     
    /// </summary>
    public class IconBoolEditor : UITypeEditorEx {
        /// <summary>
        ///     Check the cell if it supports custom image.
        /// </summary>
        /// <returns>True if cells supports it</returns>
        public override bool GetPaintCellSupported() {
            // True makes the grid call PaintCell below for each cell.
            return true;
        }

        /// <summary>
        ///     Paints the cell image depending on the cell value..
        /// </summary>
        /// <param name="e">Parameter containing the graphics engine, rectangle region and other info about the cell</param>
        public override void PaintCell(PaintCellEventArgs e) {
            // Only bool values get an icon. Any other value is painted without an image.
            if (Equals(true, e.Cell.Value)) e.Image = Resources.accept; else
                if (Equals(false, e.Cell.Value)) e.Image = Resources.remove; 
        }

        /// <summary>
        ///     Perform the cell value change when cell is clicked.
        /// </summary>
        /// <param name="service">Gives the grid cell, and service reference to it an is used to update it.</param>
        /// <param name="cell">Cell where the Edit concept is asked for.</param>
        /// <param name="reason">Reflects how the edit was started.</param>
        /// <returns></returns>
        public override StopEditReason EditCell(IGridEditorService service, Cell cell, StartEditReason reason) {
            // Any edit start toggles the value at once. Values that are not bool are left
            // untouched.
            if (Equals(false, cell.Value)) {
                cell.Value = true;
            } else if (Equals(true, cell.Value))  {                
                    cell.Value = false;
            }

            // The value is already written, so Cancelled ends the edit without opening an editor
            // control.
            return StopEditReason.Cancelled;
        }
    }
}
