namespace Cysavan.Net.Formats {
    using Cysavan.Net.Data;
    /// <summary>
    /// Turns the value of a data field into the text a cell shows, and such text back into the value.
    /// </summary>
    public interface IFormat {
        /// <summary>
        /// Gets the text shown for the field's value.
        /// </summary>
        string Format(IDataField dataField);
        /// <summary>
        /// Checks if a text can be parsed to a value of the field.
        /// </summary>
        bool CanParse(string text, IDataField dataField);
        /// <summary>
        /// Parses a text and stores the value in the field; text that can not be parsed leaves the field unchanged.
        /// </summary>
        void Parse(string text, IDataField dataField);
    }
}
