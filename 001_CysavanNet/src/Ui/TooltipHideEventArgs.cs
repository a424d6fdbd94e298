using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the <see cref="ToolTip.Hide"/> event, raised when a shown tooltip is hidden.
    /// </summary>
    public class TooltipHideEventArgs : EventArgs
    {
    }
}
