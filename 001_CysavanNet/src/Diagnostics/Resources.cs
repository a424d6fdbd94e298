/*
 * Gives the log viewer's images as static properties, one for each image. Each getter passes its
 * own name, spelled as the property, to Load. Load adds the folder name "Diagnostics" and hands
 * both to the shared UI loader.
 */
using System.Drawing;

namespace Cysavan.Net.Diagnostics
{
    /// <summary>
    /// Images of the log viewer, embedded from Diagnostics/Images.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap about { get { return Load("about"); } }
        internal static Bitmap document_down { get { return Load("document_down"); } }
        internal static Bitmap icon_debug { get { return Load("icon_debug"); } }
        internal static Bitmap icon_delete { get { return Load("icon_delete"); } }
        internal static Bitmap icon_error { get { return Load("icon_error"); } }
        internal static Bitmap icon_gears { get { return Load("icon_gears"); } }
        internal static Bitmap icon_inspector { get { return Load("icon_inspector"); } }
        internal static Bitmap icon_warning2 { get { return Load("icon_warning2"); } }
        internal static Bitmap save { get { return Load("save"); } }
        internal static Bitmap view { get { return Load("view"); } }

        /// <summary>
        /// Nothing is kept in a field here, so every read of a property goes through the shared
        /// loader again.
        /// </summary>
        private static Bitmap Load(string name)
        {
            return Cysavan.Net.Ui.Resources.Load("Diagnostics", name);
        }
    }
}
