using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// A filter over a callback: a row is hidden when the callback returns true. NotifyUpdate tells
    /// the grid to run the callback again over every row.
    /// </summary>
    public class Filter : IFilter
    {
        public delegate bool Callback(Row row);

        private readonly Callback _callback;

        public Filter(Callback filterMethod)
        {
            if (filterMethod == null)
                throw new ArgumentNullException("filterMethod");
            _callback = filterMethod;
        }

        public event EventHandler<EventArgs> FilterUpdated;

        public bool IsFiltered(Row row)
        {
            return _callback(row);
        }

        public void NotifyUpdate()
        {
            EventHandler<EventArgs> handler = FilterUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
