using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to up/down RowAdding event handlers.
    /// </summary>
    public sealed class GridRowAddingEventArgs : EventArgs
    {
        #region Fields

        private object _dataObject;
        private InsertionType _insertionType;
        private readonly Row _parentRow;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridRowAddingEventArgs"/> class.
        /// </summary>
        /// <param name="parentRow">The parent row.</param>
        /// <param name="dataObject">The data object.</param>
        /// <param name="insertionType">Type  of the insertion.</param>
        public GridRowAddingEventArgs( Row parentRow, object dataObject, InsertionType insertionType )
        {
            _parentRow = parentRow;
            _dataObject = dataObject;
            _insertionType = insertionType;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the parent <see cref="Row">row</see> where new
        /// row will be inserted.
        /// </summary>
        /// <value>The parent row.</value>
        public Row ParentRow
        {
            get
            {
                return _parentRow;
            }
        }

        /// <summary>
        /// Gets the data object.
        /// </summary>
        /// <value>The data object.</value>
        public object DataObject
        {
            get
            {
                return _dataObject;
            }
            set
            {
                _dataObject = value;
            }
        }

        /// <summary>
        /// Gets or sets the type  of the insertion.
        /// </summary>
        /// <value>The type  of the insertion.</value>
        public InsertionType InsertionType
        {
            get
            {
                return _insertionType;
            }
            set
            {
                _insertionType = value;
            }
        }

        #endregion Properties
    }
}
