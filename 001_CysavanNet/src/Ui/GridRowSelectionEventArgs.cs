using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to RowSelectionChanging event handler.
    /// </summary>
    public sealed class GridRowSelectionEventArgs : EventArgs
    {
        #region Fields

        private readonly Grid _grid;
        private readonly Row _row;
        private bool _newSelectionState;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridRowSelectionEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="row">The row.</param>
        /// <param name="newSelectionState">if set to <c>true</c> [new selection state].</param>
        public GridRowSelectionEventArgs( Grid grid, Row row, bool newSelectionState )
        {
            _grid = grid;
            _row = row;
            _newSelectionState = newSelectionState;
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
        /// Gets the <see cref="Row">row</see>.
        /// </summary>
        /// <value>The row.</value>
        public Row Row
        {
            get
            {
                return _row;
            }
        }

        /// <summary>
        /// Gets or sets a new selection state.
        /// </summary>
        /// <value>
        /// <c>true</c> - to select the row; <c>false</c> - to unselect the row.
        /// </value>
        public bool NewSelectionState
        {
            get
            {
                return _newSelectionState;
            }
            set
            {
                _newSelectionState = value;
            }
        }

        #endregion Properties
    }
}
