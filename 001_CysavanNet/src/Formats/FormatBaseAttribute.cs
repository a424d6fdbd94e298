namespace Cysavan.Net.Formats {
    using System;
    /// <summary>
    /// Base of the attributes that set the format of the field of a property.
    /// </summary>
    public abstract class FormatBaseAttribute : Attribute {
        /// <summary>
        /// Gets the format of the field.
        /// </summary>
        public abstract IFormat Format { get; }
    }
}
