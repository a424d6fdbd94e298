using System.Collections.Generic;
using System.Drawing;

namespace Cysavan.Net.Filters
{
    /// <summary>
    /// Images of the column filters, embedded from Filters/Images as
    /// "Cysavan.Net.Filters.Images.&lt;name&gt;.png". Each image is loaded once and shared.
    /// </summary>
    internal static class Resources
    {
        private static readonly Dictionary<string, Bitmap> cache = new Dictionary<string, Bitmap>();

        internal static Bitmap document_ok { get { return Load("document_ok"); } }
        internal static Bitmap icon_delete { get { return Load("icon_delete"); } }

        private static Bitmap Load(string name)
        {
            lock (cache)
            {
                Bitmap bitmap;
                if (!cache.TryGetValue(name, out bitmap))
                {
                    bitmap = Cysavan.Net.Ui.Resources.LoadEmbedded(typeof(Resources), "Cysavan.Net.Filters.Images." + name + ".png");
                    cache.Add(name, bitmap);
                }
                return bitmap;
            }
        }
    }
}
