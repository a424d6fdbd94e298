using System;
using System.ComponentModel;
using System.Drawing.Design;
using Cysavan.Net.Ui;

namespace Cysavan.Net.Editors
{
    /// <summary>
    /// A cell editor that may edit a cell by itself (<see cref="EditCell"/>) and paint it
    /// (<see cref="PaintCell"/> when <see cref="GetPaintCellSupported"/> is true).
    /// </summary>
    public class UITypeEditorEx : UITypeEditor
    {
        /// <summary>
        /// Edits the cell. By default the value goes through <see cref="UITypeEditor.EditValue(ITypeDescriptorContext, IServiceProvider, object)"/>
        /// and is stored in the cell when it changed.
        /// </summary>
        public virtual StopEditReason EditCell(IGridEditorService service, Cell cell, StartEditReason reason)
        {
            object value = cell.Value;
            object newValue = EditValue(service as ITypeDescriptorContext, service as IServiceProvider, value);
            if (!Equals(newValue, value))
            {
                cell.Value = newValue;
            }
            StopEditReason? stop = service != null ? service.StopEditReason : null;
            return stop ?? (Equals(newValue, value) ? StopEditReason.Cancelled : StopEditReason.SelectValue);
        }

        /// <summary>
        /// Gets whether the grid lets this editor paint its cells.
        /// </summary>
        public virtual bool GetPaintCellSupported()
        {
            return false;
        }

        /// <summary>
        /// Paints a cell; by default the cell is painted as the grid paints it, unless an override
        /// painted it already.
        /// </summary>
        public virtual void PaintCell(PaintCellEventArgs e)
        {
            if (!e.Handled)
            {
                e.PaintAll();
                e.Handled = true;
            }
        }
    }
}
