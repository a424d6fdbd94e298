using System.Drawing;
using System.IO;

namespace Cysavan.Net.SolutionRepository.TradingApplication.Properties
{
    /// <summary>
    /// Images of the trading application, embedded from Properties as
    /// "Cysavan.Net.SolutionRepository.TradingApplication.Properties.&lt;name&gt;.png".
    /// </summary>
    internal static class Resources
    {
        private static Bitmap tableRefresh;

        /// <summary>
        /// The image of the highlighting button, loaded once.
        /// </summary>
        internal static Bitmap table_refresh
        {
            get
            {
                if (tableRefresh == null)
                {
                    using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(
                        "Cysavan.Net.SolutionRepository.TradingApplication.Properties.table_refresh.png"))
                    using (Bitmap bitmap = new Bitmap(stream))
                    {
                        tableRefresh = new Bitmap(bitmap);
                    }
                }
                return tableRefresh;
            }
        }
    }
}
