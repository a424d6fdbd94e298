/*
 * Edits a cell's number with a NumericUpDown shown through the grid's editor service. EditValue
 * finds the service and the cell, picks the target type and sets up the control from the current
 * value. It then runs the control through DropDownControl and converts the entered number back
 * only when the edit committed and the text changed. With edit style None, the service places the
 * control over the cell instead of in a popup.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Cysavan.Net.Internal.EditInPlace;
using Cysavan.Net.Ui;

namespace Cysavan.Net.Editors
{
    /// <summary>
    /// Edits a number in place with an up/down box over the cell. The committed number is returned as the
    /// field's type (a double field gets a double).
    /// </summary>
    public class UpDownNumericEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.None;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider != null ? provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService : null;
            // Without an editor service there is nowhere to show the control, so the value comes
            // back unchanged.
            if (service == null)
                return value;
            if (context == null)
                context = provider.GetService(typeof(ITypeDescriptorContext)) as ITypeDescriptorContext;
            Cell cell = context != null ? context.Instance as Cell : null;
            // The type comes from the cell's data field, else from the value, else it is decimal;
            // a Nullable<int> field becomes int on the next line.
            Type type = cell != null && cell.DataField != null ? cell.DataField.FieldType : value != null ? value.GetType() : typeof(decimal);
            type = Nullable.GetUnderlyingType(type) ?? type;
            bool integral = type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort) ||
                            type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong);

            using (NumericUpDown control = new NumericUpDown())
            {
                control.Minimum = decimal.MinValue;
                control.Maximum = decimal.MaxValue;
                // The decimal's scale sets the places below. For example, 1.5m has scale 1 and
                // gets 2 places, and 1.2345678m has scale 7 and gets 6; integral types get 0.
                decimal initial = value != null ? Convert.ToDecimal(value, CultureInfo.CurrentCulture) : 0m;
                // Two decimals at least, and as many as the value has, up to six.
                control.DecimalPlaces = integral ? 0 : Math.Max(2, Math.Min(6, (decimal.GetBits(initial)[3] >> 16) & 0xFF));
                control.Value = initial;
                // The text before editing is kept, so an untouched box returns the original object
                // and not a converted one.
                string shown = control.Text;
                service.DropDownControl(control);

                decimal result;
                // The typed text is parsed in the current culture; when it does not parse, the
                // control's Value stands.
                if (!decimal.TryParse(control.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out result))
                    result = control.Value;
                // A cancelled or escaped edit, or unchanged text, returns the original value.
                if (!WindowsFormsEditorService.Commits(provider) || control.Text == shown)
                    return value;
                // A double field gets a double here; a result outside the target type's range
                // makes ChangeType throw OverflowException.
                return Convert.ChangeType(result, type, CultureInfo.CurrentCulture);
            }
        }
    }
}
