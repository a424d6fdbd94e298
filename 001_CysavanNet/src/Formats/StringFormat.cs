/*
 * Formats a field's value as text and parses such text back. Format applies the pattern when the
 * value is IFormattable and wraps the result in the prefix and suffix. CanParse and Parse share
 * TryParse, which strips those affixes and converts the rest to the field's type. Parse writes to
 * the field only when TryParse succeeds, and all conversions use the current culture.
 */
namespace Cysavan.Net.Formats {
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using Cysavan.Net.Data;
    /// <summary>
    /// Formats the value of a field with a .NET format pattern, such as "0.###" or "HH:mm:ss.fff", between an
    /// optional prefix and suffix, and parses such text back where the field's type allows it.
    /// </summary>
    public class StringFormat : IFormat {
        private readonly string pattern;
        private readonly string prefix;
        private readonly string suffix;
        public StringFormat(string pattern)
            : this(pattern, null, null) {
        }
        public StringFormat(string pattern, string prefix, string suffix) {
            this.pattern = pattern;
            // Null affixes become empty, so Format and TryParse can join and trim them without
            // null checks.
            this.prefix = prefix ?? String.Empty;
            this.suffix = suffix ?? String.Empty;
        }
        /// <summary>
        /// Gets the prefix, the value formatted with the pattern and the suffix; an empty value gives empty text.
        /// </summary>
        public string Format(IDataField dataField) {
            if (dataField == null) {
                return null;
            }
            object value = dataField.Value;
            // Null and DBNull both give empty text, not the prefix and suffix alone.
            if (value == null || value is DBNull) {
                return String.Empty;
            }
            IFormattable formattable = value as IFormattable;
            // Values that are not IFormattable, such as strings, ignore the pattern. For example,
            // 0.5 with pattern "0.##" and suffix " %" gives "0.5 %".
            string text = formattable != null ? formattable.ToString(pattern, CultureInfo.CurrentCulture) : value.ToString();
            return prefix + text + suffix;
        }
        public bool CanParse(string text, IDataField dataField) {
            object value;
            return TryParse(text, dataField, out value);
        }
        public void Parse(string text, IDataField dataField) {
            object value;
            if (TryParse(text, dataField, out value)) {
                dataField.Value = value;
            }
        }
        private bool TryParse(string text, IDataField dataField, out object value) {
            value = null;
            if (text == null || dataField == null || dataField.FieldType == null) {
                return false;
            }
            string v = text.Trim();
            // Affixes are trimmed before matching, and text without them is still accepted. With
            // suffix " %", the text "12.5 %" loses "%", then the space at the next Trim, which
            // leaves "12.5".
            string start = prefix.Trim();
            string end = suffix.Trim();
            if (start.Length > 0 && v.StartsWith(start, StringComparison.CurrentCulture)) {
                v = v.Substring(start.Length);
            }
            if (end.Length > 0 && v.EndsWith(end, StringComparison.CurrentCulture)) {
                v = v.Substring(0, v.Length - end.Length);
            }
            v = v.Trim();
            CultureInfo culture = CultureInfo.CurrentCulture;
            Type type = Nullable.GetUnderlyingType(dataField.FieldType) ?? dataField.FieldType;
            // DateTime fields try the exact pattern first, then a free parse; empty text skips
            // this step and goes to the type converter.
            if (typeof(DateTime).Equals(type) && v.Length > 0) {
                DateTime date;
                if (!DateTime.TryParseExact(v, pattern, culture, DateTimeStyles.None, out date) &&
                    !DateTime.TryParse(v, culture, DateTimeStyles.None, out date)) {
                    return false;
                }
                value = date;
                return true;
            }
            // The converter is taken for the declared type, not the unwrapped one, so a nullable
            // field's converter can turn empty text into null.
            TypeConverter converter = TypeDescriptor.GetConverter(dataField.FieldType);
            if (!converter.CanConvertFrom(typeof(string))) {
                return false;
            }
            // Any conversion exception becomes false, so CanParse reports false and Parse leaves
            // the field unchanged.
            try {
                value = converter.ConvertFromString(null, culture, v);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
