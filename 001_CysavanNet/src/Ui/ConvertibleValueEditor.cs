using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;
using Cysavan.Net.Internal.EditInPlace;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The grid's default cell editor: a text box over the cell holding the cell's text. Enter, Tab,
    /// Shift+Tab or a click elsewhere commit the text, Esc cancels. The text is parsed with the cell's
    /// format (the column's, else the field's) when the format can parse it, else converted to the field's
    /// type; text that cannot be converted throws, so the grid raises ValidateCell and the cell keeps its value.
    /// </summary>
    public class ConvertibleValueEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.None;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider != null ? provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService : null;
            if (service == null)
                return value;
            if (context == null)
                context = provider.GetService(typeof(ITypeDescriptorContext)) as ITypeDescriptorContext;
            Cell cell = context != null ? context.Instance as Cell : null;
            string text = (cell != null ? cell.Text : Convert.ToString(value, CultureInfo.CurrentCulture)) ?? string.Empty;

            using (TextBox textBox = new TextBox())
            {
                textBox.AutoSize = false;
                textBox.Text = text;
                textBox.SelectAll();
                service.DropDownControl(textBox);
                if (!WindowsFormsEditorService.Commits(provider) || textBox.Text == text)
                    return value;
                return Parse(textBox.Text, cell, value);
            }
        }

        private static object Parse(string text, Cell cell, object value)
        {
            IDataField field = cell != null ? cell.DataField : null;
            IFormat format = cell != null && cell.Column != null ? cell.Column.Format : null;
            if (format == null && field != null)
                format = field.Format;
            if (format != null && field != null && format.CanParse(text, field))
            {
                format.Parse(text, field);
                return field.Value;
            }
            Type type = field != null && field.FieldType != null ? field.FieldType : value != null ? value.GetType() : typeof(string);
            return ConvertText(text, type);
        }

        /// <summary>
        /// Converts the text to the type with the type's converter, else Convert.ChangeType, in the current
        /// culture and then in the invariant culture; empty text gives null for reference and nullable types.
        /// </summary>
        private static object ConvertText(string text, Type type)
        {
            Type valueType = Nullable.GetUnderlyingType(type) ?? type;
            if (valueType == typeof(string) || valueType == typeof(object))
                return text;
            if (valueType == typeof(StringBuilder))
                return new StringBuilder(text);
            string trimmed = text.Trim();
            if (trimmed.Length == 0 && (!type.IsValueType || valueType != type))
                return null;

            TypeConverter converter = TypeDescriptor.GetConverter(valueType);
            Exception error = null;
            foreach (CultureInfo culture in new CultureInfo[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture })
            {
                try
                {
                    if (converter != null && converter.CanConvertFrom(typeof(string)))
                        return converter.ConvertFromString(null, culture, trimmed);
                    return Convert.ChangeType(trimmed, valueType, culture);
                }
                catch (Exception ex)
                {
                    error = error ?? ex;
                }
            }
            throw new FormatException(error.Message, error);
        }
    }
}
