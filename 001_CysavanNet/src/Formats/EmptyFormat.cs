/*
 * Provides a format that renders every value as an empty string and never parses, along with an
 * attribute that assigns its shared instance to a property.
 */
namespace Cysavan.Net.Formats {
    using System;
    using Cysavan.Net.Data;
    /// <summary>
    /// Represents an object which is able to convert a value as empty string.
    /// </summary>
    public class EmptyFormat : IFormat {
        private static readonly EmptyFormat instance = new EmptyFormat();
        public EmptyFormat() {
        }
        public static EmptyFormat Instance {
            get { return instance; }
        }
        public string Format(IDataField dataField) {
            return String.Empty;
        }
        /// <summary>
        /// Always false, so callers that check first never reach Parse, which leaves the field
        /// unchanged in any case.
        /// </summary>
        public bool CanParse(string text, IDataField dataField) {
            return false;
        }
        public void Parse(string text, IDataField dataField) {
        }
    }
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    internal class EmptyFormatAttribute : FormatBaseAttribute {
        public EmptyFormatAttribute() {
        }
        public override IFormat Format {
            get { return EmptyFormat.Instance; }
        }
    }
}
