using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to CellEditable event handler.
    /// </summary>
    public sealed class GridCellEditableEventArgs : EventArgs
    {
        #region Fields

        private readonly Cell _cell;
        private readonly Grid _grid;
        private bool _editable;
        private System.Drawing.Design.UITypeEditor _editor;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridCellEditableEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="cell">The cell.</param>
        /// <param name="editor">The editor.</param>
        /// <param name="editable">if set to <c>true</c> [editable].</param>
        internal GridCellEditableEventArgs( Grid grid, Cell cell,
            System.Drawing.Design.UITypeEditor editor, bool editable )
        {
            _grid = grid;
            _cell = cell;
            _editor = editor;
            _editable = editable;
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

        /// <summary>
        /// Gets the <see cref="System.Drawing.Design.UITypeEditor">editor instance</see>.
        /// </summary>
        /// <value>The editor.</value>
        public System.Drawing.Design.UITypeEditor Editor
        {
            get
            {
                return _editor;
            }
            set
            {
                _editor = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether cell is editable.
        /// </summary>
        /// <value><c>true</c> if editable; otherwise, <c>false</c>.</value>
        public bool Editable
        {
            get
            {
                return _editable;
            }
            set
            {
                _editable = value;
            }
        }

        #endregion Properties
    }
}
