using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to RowEntering/RowLeaving event handlers.
    /// </summary>
    public sealed class GridRowEventArgs : EventArgs
    {
        #region Fields

        private readonly Grid _grid;
        private readonly Row _row;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridRowEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="row">The row.</param>
        public GridRowEventArgs( Grid grid, Row row )
        {
            _grid = grid;
            _row = row;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the <see cref="Grid">grid</see>.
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
        /// Gets the row.
        /// </summary>
        /// <value>The row.</value>
        public Row Row
        {
            get
            {
                return _row;
            }
        }

        #endregion Properties
    }
}
