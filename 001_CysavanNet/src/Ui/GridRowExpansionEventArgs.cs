using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to row expansion event handlers.
    /// </summary>
    public sealed class GridRowExpansionEventArgs : EventArgs
    {
        #region Fields

        private readonly bool _newValue;
        private readonly Grid _grid;
        private readonly Row _row;
        private bool _cancel;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridRowExpansionEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="row">The row.</param>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        public GridRowExpansionEventArgs( Grid grid, Row row, bool newValue )
        {
            _grid = grid;
            _row = row;
            _newValue = newValue;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the new value of <see cref="Row.Expanded">row's expanded</see> state.
        /// </summary>
        /// <value><c>true</c> if [new value]; otherwise, <c>false</c>.</value>
        public bool NewValue
        {
            get
            {
                return _newValue;
            }
        }

        /// <summary>
        /// Gets or sets the cancel.
        /// </summary>
        /// <value>The cancel.</value>
        public bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                _cancel = value;
            }
        }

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
