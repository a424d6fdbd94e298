using System.Drawing;

namespace Cysavan.Net.Filters
{
    /// <summary>
    /// Images of the column filters, embedded from Filters/Images (icon_delete is the grid's).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap document_ok { get { return Cysavan.Net.Ui.Resources.Load("Filters", "document_ok"); } }
        internal static Bitmap icon_delete { get { return Cysavan.Net.Ui.Resources.icon_delete; } }
    }
}
