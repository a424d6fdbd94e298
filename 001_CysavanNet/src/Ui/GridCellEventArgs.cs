using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to CellClick event handler.
    /// </summary>
    public sealed class GridCellEventArgs : EventArgs
    {
        #region Fields

        private readonly Cell _cell;
        private readonly Grid _grid;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridCellEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="cell">The cell.</param>
        public GridCellEventArgs( Grid grid, Cell cell )
        {
            _grid = grid;
            _cell = cell;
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
        /// Gets the <see cref="Cell">cell</see>.
        /// </summary>
        /// <value>The cell.</value>
        public Cell Cell
        {
            get
            {
                return _cell;
            }
        }

        #endregion Properties
    }
}
