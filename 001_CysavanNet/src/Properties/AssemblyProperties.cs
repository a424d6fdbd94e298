using System.Xml;

namespace Cysavan.Net.Properties
{
    /// <summary>
    /// Names used when the grid appearance is serialized. Each returns the same expression that
    /// Grid.GridAppearanceSerializationState.WriteXml writes, so that writing and reading use the
    /// same names; both encode the hidden names with XmlConvert.EncodeLocalName, as they are not XML names.
    /// </summary>
    internal static class AssemblyProperties
    {
        /// <summary>
        /// This name is returned as it stands, without the XmlConvert encoding the names below get.
        /// </summary>
        internal static string GridAppearance
        {
            get { return "Grid appearance"; }
        }

        /// <summary>
        /// Each getter builds its name again on every read. EncodeLocalName escapes characters not
        /// allowed in XML names as _xHHHH_, so the result is a legal local name. Reading and
        /// writing must go through the same property.
        /// </summary>
        internal static string EvenRowAppearance
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("55C874FE697A4A48916695B037799F74", 58331)); }
        }

        internal static string OddRowAppearance
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("E3184E283F7640A7B2A7952E630AA655", 59170)); }
        }

        internal static string GroupRowAppearance
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("D6AFC123459848ADAD4B29D329C67C9E", 62186)); }
        }

        internal static string GroupPanelAppearance
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("94464EAA358E414A8E164E1AA75FBABA", 57673)); }
        }

        internal static string ColumnPanelAppearance
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("C1A30E14FDA943CA8C21528DF5E59D91", 58266)); }
        }

        internal static string VerticalLinesColor
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("AD4FFB02CE194D3DABDB3FED588377C5", 62125)); }
        }

        internal static string HorizontalLinesColor
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("4BF9CC76F08647A79CA6B185C29AC9F8", 57839)); }
        }

        internal static string VerticalLines
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("059C80571B3442008BBC77163D72BD7B", 57361)); }
        }

        internal static string HorizontalLines
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("382FDAA0FF9F40E7B55B11A347899D08", 63457)); }
        }

        internal static string VerticalFullSizeLines
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("C7DAB2EB54C8421194C14982936F0F26", 58480)); }
        }

        internal static string HorizontalFullSizeLines
        {
            get { return XmlConvert.EncodeLocalName(BabelEncrypt.DecryptString("E9C5AFA1A67940328E5E8C0E6263FC0E", 61040)); }
        }
    }
}
