/*
 * Converts an appearance to one line of text and back, so its five values can be typed or shown as
 * a single string. ConvertFrom splits the text on the separator and parses the parts by position.
 * The colours go through the shared Color converter with the caller's context and culture, the
 * flag through bool.Parse and the direction through Enum.Parse. ConvertTo writes the parts in the
 * same order, so its output parses back to an equal appearance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using Cysavan.Net.Ui;

namespace Cysavan.Net.TypeConverters
{
    /// <summary>
    /// Converts an <see cref="Appearance"/> to a string and back. The string holds the fore colour,
    /// back colour, gradient flag, gradient end colour and gradient direction separated by '|',
    /// for example "Black|AliceBlue|True|214, 234, 254|Vertical".
    /// </summary>
    public class AppearanceConverter : TypeConverter
    {
        private const char Separator = '|';
        /// <summary>
        /// Fetched once and shared by all instances. A colour it writes as "214, 234, 254" holds
        /// commas but no '|', so splitting on the separator keeps it in one part.
        /// </summary>
        private static readonly TypeConverter colorConverter = TypeDescriptor.GetConverter(typeof(Color));

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);
            text = text.Trim();
            // Blank or whitespace-only text yields null, not a default appearance.
            if (text.Length == 0)
                return null;

            string[] parts = text.Split(Separator);
            // The count must be exactly five. "Black|White" fails, and so does a trailing '|',
            // because it adds an empty sixth part.
            if (parts.Length != 5)
                throw new FormatException(string.Format("\"{0}\" is not an appearance: five values separated by '{1}' are expected.", text, Separator));
            return new Appearance(
                (Color)colorConverter.ConvertFromString(context, culture, parts[0].Trim()),
                (Color)colorConverter.ConvertFromString(context, culture, parts[1].Trim()),
                bool.Parse(parts[2].Trim()),
                (Color)colorConverter.ConvertFromString(context, culture, parts[3].Trim()),
                (GradientDirection)Enum.Parse(typeof(GradientDirection), parts[4].Trim()));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            Appearance appearance = value as Appearance;
            if (destinationType == typeof(string) && appearance != null)
            {
                // The order must match the part indexes read in ConvertFrom. The flag is written
                // with the invariant culture, which bool.Parse reads back.
                return string.Join(Separator.ToString(), new string[]
                {
                    colorConverter.ConvertToString(context, culture, appearance.ForeColor),
                    colorConverter.ConvertToString(context, culture, appearance.BackColor),
                    appearance.GradientEnabled.ToString(CultureInfo.InvariantCulture),
                    colorConverter.ConvertToString(context, culture, appearance.GradientEndBackColor),
                    appearance.GradientDirection.ToString()
                });
            }
            // Other target types, and values that are not appearances, go to the base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
