/*
 * Carries the grid, cell, editor and stop reason of an end-edit event, and DoEndEdit decides what
 * happens after an edit stops. When in-place navigation is enabled, it chooses a next cell from
 * the reason (the next or previous editable cell, or the editable cell clicked) and starts editing
 * it. When no next cell is found and the grid has a current add handler, it either cancels the
 * pending new row or ends it, beginning another after Enter or Tab.
 */
using System;
using Cysavan.Net.Editors;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to CellEndEdit event handler.
    /// </summary>
    public sealed class GridCellEndEditEventArgs : EventArgs
    {
        #region Fields

        private readonly Cell _cell;
        private readonly System.Drawing.Design.UITypeEditor _editor;
        private readonly Grid _grid;
        private bool _handled;
        /// <summary>
        /// Settable so it can be changed before DoEndEdit runs, which switches on its value.
        /// </summary>
        private StopEditReason _reason;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridCellEndEditEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="cell">The cell.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="editor">The editor.</param>
        public GridCellEndEditEventArgs( Grid grid, Cell cell, StopEditReason reason,
                                                       System.Drawing.Design.UITypeEditor editor )
        {
            _grid = grid;
            _cell = cell;
            _reason = reason;
            _editor = editor;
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
        /// Gets the <see cref="System.Drawing.Design.UITypeEditor">editor</see>.
        /// </summary>
        /// <value>The editor.</value>
        public System.Drawing.Design.UITypeEditor Editor
        {
            get
            {
                return _editor;
            }
        }

        ///<summary>
        /// Gets the <see cref="StopEditReason">end edit reason</see>.
        ///</summary>
        ///<value>The reason.</value>
        public StopEditReason Reason
        {
            get
            {
                return _reason;
            }
            set
            {
                _reason = value;
            }
        }

        ///<summary>
        /// Gets or sets a value indicating whether this <see cref="Grid.EndEdit">end</see> edit event handled
        /// by front application code.
        ///</summary>
        ///<value><c>true</c> if handled; otherwise, <c>false</c>.</value>
        public bool Handled
        {
            get
            {
                return _handled;
            }
            set
            {
                _handled = value;
            }
        }

        #endregion Properties

        #region Functions

        /// <summary>
        /// Does nothing unless the cell, its row and the row's grid all exist and navigation is
        /// enabled on that grid.
        /// </summary>
        public void DoEndEdit()
        {
            Cell nextCell = null;
            // A non-null add handler is what makes Enter and SelectValue move to the next cell and
            // what enables the end, cancel and restart logic further down.
            Grid.Impl.BindingListAddHandler additionHandler = _grid.impl.CurrentAddHandler;
            if ( _cell != null &&
                 _cell.Row != null &&
                 _cell.Row.Grid != null &&
                 _cell.Row.Grid.EditInPlace.NavigationEnabled )
            {
                switch ( _reason )
                {
                    // Outside row addition, Enter and SelectValue leave nextCell null, so the edit
                    // simply ends.
                    case StopEditReason.Enter:
                    case StopEditReason.SelectValue:
                        if ( additionHandler != null )
                        {
                            nextCell = _cell.NextEditableCell;
                        }
                        break;
                    case StopEditReason.Tab:
                        nextCell = _cell.NextEditableCell;
                        break;
                    case StopEditReason.ShiftTab:
                        nextCell = _cell.PrevEditableCell;
                        break;
                    // Moves to the clicked cell only if it is editable and its row has the same
                    // IsAddDataRowIndirectly flag as the edited row, so a click never carries
                    // editing between the two kinds of row.
                    case StopEditReason.LButtonOutsideClick:
                        Cell hitCell = _cell.Row.Grid.HitTests.CellTest(
                            _cell.Row.Grid.PointToClient( System.Windows.Forms.Cursor.Position ) );
                        if ( hitCell != null &&
                             hitCell.Editable &&
                             _cell.Row.node.IsAddDataRowIndirectly ==
                             hitCell.Row.node.IsAddDataRowIndirectly )
                        {
                            nextCell = hitCell;
                        }
                        break;
                } //end switch

                if ( nextCell != null )
                {
                    if ( additionHandler != null )
                    {
                        // Counts the fields visited during row addition; the outside-click cancel
                        // rule below depends on this count.
                        additionHandler.EditedFields++;
                    }
                    nextCell.EnsureVisible( );
                    var pos = _grid.PointToClient( System.Windows.Forms.Cursor.Position );
                    nextCell.Edit( StartEditReason.Navigation, pos );
                    // Returning here leaves a pending new row neither ended nor cancelled, because
                    // editing continues in the next cell.
                    return;
                } //end if

                if ( additionHandler != null )
                {
                    var shouldCancel = false;
                    switch ( _reason )
                    {
                        case StopEditReason.Escape:
                        case StopEditReason.Exception:
                            shouldCancel = true;
                            break;
                        // Example: adding a row, the user clicks away before any navigation has
                        // counted a field (EditedFields 0) and the click hits no cell, so the row
                        // is cancelled; a click on a cell that was rejected above ends the row
                        // instead.
                        case StopEditReason.LButtonOutsideClick:
                            var pos = _grid.PointToClient( System.Windows.Forms.Cursor.Position );
                            shouldCancel = additionHandler.EditedFields == 0 &&
                                           _grid.HitTests.CellTest( pos ) == null;
                            break;
                    }
                    if ( shouldCancel )
                    {
                        additionHandler.CancelAddRow( );
                    }
                    else
                    {
                        // Any reason not chosen for cancelling commits the row, and Enter or Tab
                        // then start a new one straight away.
                        additionHandler.EndAddRow( );
                        switch ( _reason )
                        {
                            case StopEditReason.Enter:
                            case StopEditReason.Tab:
                                additionHandler.BeginAddRow( );
                                break;
                        }
                    }
                }
            }
        }

        #endregion Functions
    }
}
