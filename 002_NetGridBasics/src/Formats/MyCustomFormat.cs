using System;
using Cysavan.Net.Data;
using Cysavan.Net.Formats;

namespace NetGridBasics.Formats {
    /// <summary>
    ///     Custom format class to perform custom formatting. Here it divides the total price with 100 and show 2 digits after decimal ponits.     
    /// </summary>
    public class MyCustomFormat : IFormat {
     
        /// <summary>
        ///     Format the text to be displayed to the user when displaying the editable element's value for a cell.
        /// </summary>
        /// <param name="dataField">The cell format to be used to format the text value.</param>
        /// <returns>Returns the formatted string</returns>
        public string Format(IDataField dataField) {
            // Total is a double. Converting it to decimal lets the scaling and "n2" rounding work
            // in base ten.
            decimal value = Convert.ToDecimal(dataField.Value);
            
            // Examples: 1234 shows "12.34 H", 56 shows "5.60 D", and 7.5 shows "7.50". Zero shows
            // as empty text. Negative values are never scaled.
            if (value >= 100) {
                value /= 100;
                return value != 0 ? string.Format("{0:n2} H", value) : string.Empty;
            }

            if (value >= 10) {
                value /= 10;
                return value != 0 ? string.Format("{0:n2} D", value) : string.Empty;
            }

            return value != 0 ? string.Format("{0:n2}", value) : string.Empty;
        }

        //
        // Summary:
        //     Checks if a text can be parsed to its value
        // Param:
        //     text:
        //         The visible text in the grid that should be parsed.
        //     dataField:
        //         The cell format to be used to parse the text value.
        // Returns:
        //     Returns True if a value is allowed for the cell
        public bool CanParse(string text, IDataField dataField) {
            // The unit markers are removed before parsing, so text in the displayed form, such as
            // "12.34 H", is accepted.
            text = text.Replace("H", "");
            text = text.Replace("D", "");
            text = text.Trim();  

             decimal newValue;
            
            // True only for non-empty text that parses as a decimal in the invariant culture.
            if (!(string.IsNullOrEmpty(text) ||
                !decimal.TryParse(text,
                                  System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite |
                                  System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowTrailingSign |
                                  System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands |
                                  System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture,
                                  out newValue))) {
                return true;
            }

            return false;
        }

        //
        // Summary:
        //     Parses a text that is to be converted to the value of a data field. The ChangeDataField already contains
        //     the logic for converting, so a format would typically use it to get the final result.
        // Param:
        //     text:
        //         The visible text in the grid that should be parsed.
        //     dataField:
        //         Data field information the format can use to parse the text.
        public void Parse(string text, IDataField dataField) {
            // Empty or unparseable text leaves the field value unchanged.
            if (!string.IsNullOrEmpty(text)) {
                decimal scale = 1;

                // H is checked first, so text carrying both markers is scaled by 100.
                if (text.Contains("H")) {
                    text = text.Replace("H", "");
                    scale = 100;
                }
                else if (text.Contains("D")) {
                    text = text.Replace("D", "");
                    scale = 10;
                }

                text = text.Trim();  

                decimal newValue;
                if (decimal.TryParse(text,
                                  System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite |
                                  System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowTrailingSign |
                                  System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands |
                                  System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture,
                                  out newValue)) {
                    // Scaling reverses Format: "12.34 H" gives 1234 and "5.6 D" gives 56. Scaled
                    // values drop their fraction, so "12.345 H" gives 1234.
                    newValue *= scale;
                    if (scale > 1) {
                        newValue = decimal.Truncate(newValue);
                    }

                    // The decimal is converted to the field's own type before it is stored.
                    dataField.Value = Convert.ChangeType(newValue, dataField.FieldType);
                }
            }
        }
    }
}
