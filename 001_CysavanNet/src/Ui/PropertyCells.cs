using System.Drawing;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Images, formats and validation results of single cells, by cell key.
    /// </summary>
    public class PropertyCells
    {
        internal readonly PropertyContainer<Image> Images = new PropertyContainer<Image>();
        internal readonly PropertyContainer<IFormat> Formats = new PropertyContainer<IFormat>();
        internal readonly PropertyContainer<ValidateCellEventArgs> Validation = new PropertyContainer<ValidateCellEventArgs>();
    }
}
