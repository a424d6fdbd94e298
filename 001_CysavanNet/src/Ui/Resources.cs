using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Images of the grid, embedded from Ui/Images as "Cysavan.Net.Ui.Images.&lt;name&gt;.png".
    /// Each image is loaded once and shared.
    /// </summary>
    internal static class Resources
    {
        private static readonly Dictionary<string, Bitmap> cache = new Dictionary<string, Bitmap>();

        internal static Bitmap arrow_down { get { return Load("arrow_down"); } }
        internal static Bitmap arrow_left { get { return Load("arrow_left"); } }
        internal static Bitmap arrow_right { get { return Load("arrow_right"); } }
        internal static Bitmap arrow_up { get { return Load("arrow_up"); } }
        internal static Bitmap bullet_triangle_blue { get { return Load("bullet_triangle_blue"); } }
        internal static Bitmap icon_add { get { return Load("icon_add"); } }
        internal static Bitmap icon_delete { get { return Load("icon_delete"); } }
        internal static Bitmap icon_filter { get { return Load("icon_filter"); } }
        internal static Bitmap icon_filter2 { get { return Load("icon_filter2"); } }
        internal static Bitmap icon_gears { get { return Load("icon_gears"); } }
        internal static Bitmap icon_warning { get { return Load("icon_warning"); } }
        internal static Bitmap sort_ascending { get { return Load("sort_ascending"); } }
        internal static Bitmap sort_descending { get { return Load("sort_descending"); } }

        private static Bitmap Load(string name)
        {
            lock (cache)
            {
                Bitmap bitmap;
                if (!cache.TryGetValue(name, out bitmap))
                {
                    bitmap = LoadEmbedded(typeof(Resources), "Cysavan.Net.Ui.Images." + name + ".png");
                    cache.Add(name, bitmap);
                }
                return bitmap;
            }
        }

        /// <summary>
        /// Reads an embedded image of the assembly of <paramref name="type"/> (null when it is
        /// missing). The bitmap is copied so that it does not depend on the resource stream.
        /// </summary>
        internal static Bitmap LoadEmbedded(System.Type type, string resourceName)
        {
            using (Stream stream = type.Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;
                using (Bitmap bitmap = new Bitmap(stream))
                {
                    return new Bitmap(bitmap);
                }
            }
        }
    }
}
