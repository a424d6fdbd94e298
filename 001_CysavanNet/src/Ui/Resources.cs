/*
 * Supplies the grid's images. Each property asks Load for a name under the Ui folder. Load reads
 * the matching embedded PNG from this assembly once and keeps it in a dictionary, under a lock,
 * for all callers. Later requests for the same name return that same Bitmap instance, or null when
 * no such resource exists.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Images of the grid, embedded from Ui/Images; the loader of the library's images.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Keyed by full resource name; a null value records a resource that was not found.
        /// </summary>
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
            return Load("Ui", name);
        }

        /// <summary>
        /// The image embedded from &lt;folder&gt;/Images as "Cysavan.Net.&lt;folder&gt;.Images.&lt;name&gt;.png",
        /// loaded once and shared (null when it is missing). The bitmap is copied so that it does
        /// not depend on the resource stream.
        /// </summary>
        internal static Bitmap Load(string folder, string name)
        {
            // For example, folder "Ui" and name "arrow_down" give
            // "Cysavan.Net.Ui.Images.arrow_down.png".
            string resourceName = "Cysavan.Net." + folder + ".Images." + name + ".png";
            // The lock keeps the lookup and the Add together, so two threads cannot both miss and
            // then both Add the same key, which Dictionary.Add would reject.
            lock (cache)
            {
                Bitmap bitmap;
                if (!cache.TryGetValue(resourceName, out bitmap))
                {
                    using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(resourceName))
                    {
                        // A Bitmap built on a stream needs that stream open for its whole life, so
                        // it is copied into one that outlives the disposed stream.
                        if (stream != null)
                            using (Bitmap loaded = new Bitmap(stream))
                                bitmap = new Bitmap(loaded);
                    }
                    // Null is stored too, so a missing image is searched for only once.
                    cache.Add(resourceName, bitmap);
                }
                return bitmap;
            }
        }
    }
}
