using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to HeaderClick event handler.
    /// </summary>
    public sealed class GridHeaderEventArgs : EventArgs
    {
        #region Fields

        private readonly Grid _grid;
        private readonly Header _header;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridHeaderEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="header">The header.</param>
        public GridHeaderEventArgs( Grid grid, Header header )
        {
            _grid = grid;
            _header = header;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the grid.
        /// </summary>
        /// <value>The grid.</value>
        public Grid Grid
        {
            get
            {
                return _grid;
            }
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public Header Header
        {
            get
            {
                return _header;
            }
        }

        #endregion Properties
    }
}
