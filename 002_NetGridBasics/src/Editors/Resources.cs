/*
 * Loads the editors' PNG images from the assembly's manifest resources by short name and keeps
 * each decoded bitmap in one static dictionary, so every property after its first call returns the
 * same Bitmap instance. Each property passes its own name to Load, which looks up the cache under
 * a lock, and only on a miss builds the resource name, decodes the stream, copies the image and
 * stores the copy.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace NetGridBasics.Editors {
    /// <summary>
    ///     Images of the editors, embedded from Resources as "NetGridBasics.Resources.&lt;name&gt;.png".
    ///     Each image is loaded once and shared.
    /// </summary>
    internal static class Resources {
        private static readonly Dictionary<string, Bitmap> cache = new Dictionary<string, Bitmap>();

        internal static Bitmap accept { get { return Load("accept"); } }
        internal static Bitmap remove { get { return Load("remove"); } }
        internal static Bitmap error { get { return Load("error"); } }
        internal static Bitmap minus { get { return Load("minus"); } }
        internal static Bitmap plus { get { return Load("plus"); } }
        internal static Bitmap bullet_ball_glass_grey { get { return Load("bullet_ball_glass_grey"); } }
        internal static Bitmap bullet_ball_glass_green { get { return Load("bullet_ball_glass_green"); } }
        internal static Bitmap bullet_ball_glass_blue { get { return Load("bullet_ball_glass_blue"); } }
        internal static Bitmap bullet_ball_glass_yellow { get { return Load("bullet_ball_glass_yellow"); } }
        internal static Bitmap bullet_ball_glass_red { get { return Load("bullet_ball_glass_red"); } }

        private static Bitmap Load(string name) {
            // The lock makes the lookup and the Add one step across threads; without it two first
            // callers could both decode, and the second Add would throw on the duplicate key.
            lock (cache) {
                Bitmap bitmap;
                if (!cache.TryGetValue(name, out bitmap)) {
                    // For "plus" the name is "NetGridBasics.Resources.plus.png". If no such
                    // resource exists the stream is null, the Bitmap constructor throws, nothing
                    // is cached, and the next call tries again.
                    using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("NetGridBasics.Resources." + name + ".png")) {
                        // The copy keeps the bitmap independent of the resource stream.
                        using (Bitmap image = new Bitmap(stream)) {
                            bitmap = new Bitmap(image);
                        }
                    }
                    // Cached bitmaps are never disposed here and are handed to every caller, so a
                    // caller must not dispose the one it gets.
                    cache.Add(name, bitmap);
                }
                return bitmap;
            }
        }
    }
}
