using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// A row filter: rows for which IsFiltered returns true are hidden. FilterUpdated tells the grid
    /// that the answers may have changed, so the rows are filtered again.
    /// </summary>
    public interface IFilter
    {
        bool IsFiltered(Row row);

        event EventHandler<EventArgs> FilterUpdated;
    }
}
