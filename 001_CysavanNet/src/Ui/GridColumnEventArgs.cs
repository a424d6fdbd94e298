using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to Click event handler of the <see cref="Column"/> object.
    /// </summary>
    public sealed class GridColumnEventArgs : EventArgs
    {
        #region Fields

        private readonly Column _column;
        private readonly Grid _grid;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridColumnEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="column">The column.</param>
        public GridColumnEventArgs( Grid grid, Column column )
        {
            _grid = grid;
            _column = column;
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
        /// Gets the <see cref="Column">column</see> clicked.
        /// </summary>
        /// <value>The column.</value>
        public Column Column
        {
            get
            {
                return _column;
            }
        }

        #endregion Properties
    }
}
