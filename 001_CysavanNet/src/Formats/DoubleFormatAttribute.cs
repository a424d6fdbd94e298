/*
 * Property attribute that gives the property its own DoubleFormat. The parameterless constructor
 * copies the shared default, so setting Precision, ShortForm or ShowZero on the attribute never
 * changes DoubleFormat.DefaultFormat. Each setter forwards to the owned format, which rebuilds its
 * format string, and Format exposes that instance.
 */
namespace Cysavan.Net.Formats {
    using System;
    using Cysavan.Net.Data;
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class DoubleFormatAttribute : FormatBaseAttribute {
        private readonly DoubleFormat format;
        public DoubleFormatAttribute() {
            format = new DoubleFormat(DoubleFormat.DefaultFormat);
        }
        public DoubleFormatAttribute(int precision) {
            format = new DoubleFormat(precision);
        }
        public DoubleFormatAttribute(int precision, bool shortForm, bool showZero) {
            format = new DoubleFormat(precision, shortForm, showZero);
        }
        public int Precision {
            get { return format.Precision; }
            set {format.Precision = value;}
        }
        public bool ShortForm {
            get { return format.ShortForm; }
            set {format.ShortForm=value;}
        }
        public bool ShowZero {
            get { return format.ShowZero; }
            set {format.ShowZero=value;}
        }
        public override IFormat Format {
            get { return format; }
        }
    }
}
