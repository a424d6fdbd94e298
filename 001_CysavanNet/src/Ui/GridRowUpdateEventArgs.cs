using System;
using Cysavan.Net.Data;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to RowUpdating event handlers.
    /// </summary>
    public sealed class GridRowUpdateEventArgs : EventArgs
    {
        #region Fields

        private readonly IDataField _dataField;
        private readonly Grid _grid;
        private readonly Row _row;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridRowUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="row">The row.</param>
        /// <param name="dataField">The data field.</param>
        public GridRowUpdateEventArgs( Grid grid, Row row, IDataField dataField )
        {
            _grid = grid;
            _row = row;
            _dataField = dataField;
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
        /// Gets the data field attached to the row.
        /// </summary>
        /// <value>The data field.</value>
        public IDataField DataField
        {
            get
            {
                return _dataField;
            }
        }

        #endregion Properties
    }
}
