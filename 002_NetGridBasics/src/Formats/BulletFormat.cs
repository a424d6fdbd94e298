using Cysavan.Net.Data;
using Cysavan.Net.Formats;

namespace NetGridBasics.Formats {
    /// <summary>
    ///     Format class that shows the colour name for the bullet index of a cell.
    /// </summary>
    internal class BulletFormat : IFormat {

        /// <summary>
        ///     Returns the colour name matching the cell value.
        /// </summary>
        /// <param name="dataField">Data field holding the bullet index.</param>
        /// <returns>Returns the colour name or an empty string</returns>
        public string Format(IDataField dataField) {
            // Indexes 1 to 5 match the colour indexes set by Product and drawn by BulletEditor.
            // Any other number gives empty text. The cast needs the value to be a boxed int.
            switch ((int)dataField.Value) {
                case 1:
                    return "Grey";

                case 2:
                    return "Green";

                case 3:
                    return "Blue";

                case 4:
                    return "Yellow";

                case 5:
                    return "Red";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        ///     The text of this format can not be parsed.
        /// </summary>
        public bool CanParse(string text, IDataField dataField) {
            // Always false, so this format never accepts typed text for the cell.
            return false;
        }

        /// <summary>
        ///     Parsing is not supported by this format.
        /// </summary>
        public void Parse(string text, IDataField dataField) {
        }
    }
}
