/*
 * Formats double-valued data fields as text and parses text back into them, with optional short
 * form and zero suppression. The constructors and the Precision, ShortForm and ShowZero setters
 * call BuildFormat to rebuild the composite format string that Format passes to String.Format.
 * Format writes the sign separately and formats the magnitude, which in short form is divided by a
 * million or a billion and given a suffix. TryParse removes the scale markers, applies the
 * matching multiplier and parses with the invariant culture. Formatting uses the instance provider
 * when set, otherwise the static DefaultCulture shared by all instances.
 */
namespace Cysavan.Net.Formats {
    using System;
    using System.Globalization;
    using System.Text;
    using System.ComponentModel;
    using Cysavan.Net.Data;
    using Cysavan.Net.TypeConverters;
    [TypeConverter(typeof(DoubleFormatConverter))]
    public sealed class DoubleFormat : IFormat {
        /// <summary>
        /// Thresholds and divisors for short form: magnitudes from one million up to one billion
        /// are shown in millions, and larger ones in billions.
        /// </summary>
        private const long billion = 1000000000;
        private const long million = 1000000;
        /// <summary>
        /// Shared instance; DoubleFormatAttribute copies it, so changing an attribute's settings
        /// leaves this one unchanged.
        /// </summary>
        private static readonly DoubleFormat defaultFormat = new DoubleFormat();
        /// <summary>
        /// Static and settable, so changing it affects every instance that has no provider of its
        /// own, from the next Format call onward.
        /// </summary>
        private static IFormatProvider defaultCulture = CultureInfo.CurrentCulture;
        private IFormatProvider formatProvider;
        private int precision;
        private bool shortForm;
        private bool showZero;
        private string strFormat;
        public DoubleFormat()
            : this(2, false, true, null) {
        }
        public DoubleFormat(IFormatProvider formatProvider)
            : this(2, false, true, formatProvider) {
        }
        public DoubleFormat(int precision)
            : this(precision, null) {
        }
        public DoubleFormat(int precision, IFormatProvider formatProvider)
            : this(precision, false, true, formatProvider) {
        }
        public DoubleFormat(int precision, bool shortForm, bool showZero)
            : this(precision, shortForm, showZero, null) {
        }
        public DoubleFormat(int precision, bool shortForm, bool showZero, IFormatProvider formatProvider) {
            this.precision = precision;
            this.shortForm = shortForm;
            this.showZero = showZero;
            this.formatProvider = formatProvider;
            BuildFormat();
        }
        /// <summary>
        /// Copies the built format string rather than rebuilding it, so the copy matches the source
        /// exactly.
        /// </summary>
        public DoubleFormat(DoubleFormat format) {
            if (format == null) {
                throw new ArgumentNullException(BabelEncrypt.DecryptString("", 59416));
            }
            this.formatProvider = format.formatProvider;
            this.precision = format.precision;
            this.shortForm = format.shortForm;
            this.showZero = format.showZero;
            this.strFormat = format.strFormat;
        }
        /// <summary>
        /// Does not rebuild the format string, because the provider is applied only when Format
        /// runs.
        /// </summary>
        public IFormatProvider FormatProvider {
            get { return this.formatProvider; }
            set { this.formatProvider = value; }
        }
        public int Precision {
            get { return precision; }
            set {
                precision = value;
                BuildFormat();
            }
        }
        public bool ShortForm {
            get { return shortForm; }
            set {
                shortForm = value;
                BuildFormat();
            }
        }
        public bool ShowZero {
            get { return showZero; }
            set {
                showZero = value;
                BuildFormat();
            }
        }
        /// <summary>
        /// Builds the format string from a fixed opening piece, then, when precision is above zero,
        /// a separator followed by one piece per digit, then a closing piece; a precision of 2 adds
        /// that piece twice, and zero or a negative value adds no fractional part.
        /// </summary>
        private void BuildFormat() {
            StringBuilder sb = new StringBuilder();
            sb.Append(BabelEncrypt.DecryptString("", 60839));
            if (precision > 0) {
                sb.Append(BabelEncrypt.DecryptString("", 62534));
                for (int i = 0; i < precision; i++) {
                    sb.Append(BabelEncrypt.DecryptString("", 58646));
                }
            }
            sb.Append(BabelEncrypt.DecryptString("", 62945));
            strFormat = sb.ToString();
        }
        /// <summary>
        /// Returns null for a missing or non-double field, and an empty string for a null or DBNull
        /// value or for zero when showZero is false.
        /// </summary>
        public string Format(IDataField dataField) {
            if (dataField != null && typeof(double).Equals(dataField.FieldType)) {
                StringBuilder sb = new StringBuilder();
                object v = dataField.Value;
                if (v != null && !(v is DBNull)) {
                    // The cast unboxes, so the field's value must be a boxed double.
                    double d = (double)dataField.Value;
                    // Formatting works on the magnitude so that short-form scaling and thresholds
                    // are the same for negative values; -0.0 is not below zero and gets no sign.
                    double x = d < 0 ? -d : d;
                    if (!x.Equals(0) || showZero) {
                        if (d < 0) {
                            sb.Append(BabelEncrypt.DecryptString("", 61232));
                        }
                        IFormatProvider culture = formatProvider ?? defaultCulture;
                        if (shortForm) {
                            // Example: 2,500,000 is shown as 2.5 formatted with the million
                            // suffix, 3,000,000,000 as 3 with the billion suffix, and 999,999
                            // unscaled.
                            if (x < million) {
                                sb.Append(String.Format(culture, strFormat, x).Trim());
                            }
                            else if (x >= billion) {
                                sb.Append(String.Format(culture, strFormat + BabelEncrypt.DecryptString("", 62175), x / billion).Trim());
                            }
                            else {
                                sb.Append(String.Format(culture, strFormat + BabelEncrypt.DecryptString("", 59011), x / million).Trim());
                            }
                        }
                        else {
                            sb.Append(String.Format(culture, strFormat, x).Trim());
                        }
                        // A zero shown because of showZero replaces everything built so far with a
                        // fixed text.
                        if (x.Equals(0) && showZero) {
                            sb = new StringBuilder();
                            sb.Append(BabelEncrypt.DecryptString("", 57366));
                        }
                    }
                }
                return sb.ToString();
            }
            return null;
        }
        /// <summary>
        /// Checks the text only; the field's type is not checked, so any non-null field passes.
        /// </summary>
        public bool CanParse(string text, IDataField dataField) {
            double v = 0;
            return dataField != null && TryParse(text, ref v);
        }
        public void Parse(string text, IDataField dataField) {
            double v = 0;
            // Text that does not parse leaves the field's value unchanged.
            if (dataField != null && TryParse(text, ref v)) {
                dataField.Value = v;
            }
        }
        public static IFormatProvider DefaultCulture {
            get { return defaultCulture; }
            set { defaultCulture = value; }
        }
        public static DoubleFormat DefaultFormat {
            get { return defaultFormat; }
        }
        /// <summary>
        /// Returns false for null text. Only the million marker is applied when both markers are
        /// present. Text that is empty after removing markers counts as zero only when showZero is
        /// false, matching the empty text Format writes for zero in that case.
        /// </summary>
        private bool TryParse(string text, ref double value) {
            bool res = false;
            if (text != null) {
                string v = text.Replace(BabelEncrypt.DecryptString("", 62324), BabelEncrypt.DecryptString("", 62534));
                long mult = 1;
                if (v.Contains(BabelEncrypt.DecryptString("", 62270))) {
                    mult = DoubleFormat.million;
                    v = v.Replace(BabelEncrypt.DecryptString("", 62270), "");
                }
                else if (v.Contains(BabelEncrypt.DecryptString("", 62945))) {
                    mult = DoubleFormat.billion;
                    v = v.Replace(BabelEncrypt.DecryptString("", 62945), "");
                }
                v = v.Replace(BabelEncrypt.DecryptString("", 62143), "");
                v = v.Trim();
                if (v.Length == 0) {
                    if (!showZero) {
                        value = 0;
                        res = true;
                    }
                }
                else {
                    double d;
                    // Parses with the invariant culture whatever the format provider is; example:
                    // a remaining "2.5" with the million marker yields 2,500,000.
                    if (Double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) {
                        d *= mult;
                        value = d;
                        res = true;
                    }
                }
            }
            return res;
        }
    }
}
