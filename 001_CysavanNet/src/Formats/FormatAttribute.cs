namespace Cysavan.Net.Formats {
    using System;
    /// <summary>
    /// Sets a <see cref="StringFormat"/> as the format of the field of a property, for example
    /// [Format("0.##", "", " %")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class FormatAttribute : FormatBaseAttribute {
        private readonly StringFormat format;
        public FormatAttribute(string pattern, string prefix, string suffix) {
            format = new StringFormat(pattern, prefix, suffix);
        }
        public override IFormat Format {
            get { return format; }
        }
    }
}
