/*
 * Carries the grid, cell, start reason, editor and click location of a begin-edit event, and
 * DoBeginEdit performs the edit itself. DoBeginEdit opens a WindowsFormsEditorService over the
 * cell, registers it and the cell on the grid's impl, then either lets a UITypeEditorEx edit the
 * cell or calls the editor's EditValue and writes back a changed value. The whole edit is repeated
 * while cell validation answers RestartEdit, and CellEndEdit fires at the end only when some stop
 * reason was obtained. Reason, Editor and Location are settable, and DoBeginEdit reads whatever
 * values they hold when it is called.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Cysavan.Net.Editors;
using Cysavan.Net.Internal.EditInPlace;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Represents arguments passed to CellBeginEdit event handler.
    /// </summary>
    public sealed class GridCellBeginEditEventArgs : EventArgs
    {
        #region Fields

        private readonly Cell _cell;
        private readonly Grid _grid;
        /// <summary>
        /// Not readonly because DoBeginEdit may replace it with a string editor, and the editor
        /// held at the end is the one passed to CellEndEdit.
        /// </summary>
        private System.Drawing.Design.UITypeEditor _editor;
        private bool _handled;
        /// <summary>
        /// Compared with the dropdown button strip at the cell's right edge to decide whether a
        /// DropDown or Modal editor opens or plain text editing is used instead.
        /// </summary>
        private System.Drawing.Point _location;
        /// <summary>
        /// Passed unchanged to UITypeEditorEx.EditCell as the start reason.
        /// </summary>
        private StartEditReason _reason;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridCellBeginEditEventArgs"/> class.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="cell">The cell.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="editor">The editor.</param>
        /// <param name="location">The location.</param>
        public GridCellBeginEditEventArgs( Grid grid, Cell cell, StartEditReason reason,
                                                           System.Drawing.Design.UITypeEditor editor, System.Drawing.Point location )
        {
            _cell = cell;
            _grid = grid;
            _reason = reason;
            _editor = editor;
            _location = location;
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
        /// Gets the <see cref="StartEditReason"/>.
        /// </summary>
        /// <value>The reason.</value>
        public StartEditReason Reason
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
            set
            {
                _editor = value;
            }
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>The location.</value>
        public System.Drawing.Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Grid.BeginEdit">start</see> edit event was handled
        /// by front application code.
        /// </summary>
        /// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
        /// <remarks>Leave this property set to <c>false</c> to let <see cref="Grid.BeginEdit">start</see> edit event
        /// fire once again after closing of dropdown window; when selecting value using list editor or calendar editor
        /// this property's value is not important - start edit event will be fired only once.</remarks>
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
        /// Runs one or more edit passes on the cell; each pass clears the cell's validation
        /// context, edits, then reads the new validation result, and only a RestartEdit action
        /// sends control round the loop again.
        /// </summary>
        public void DoBeginEdit()
        {
            // A null state means no validation result exists yet, which the loop condition treats
            // as a reason to run the first pass.
            ValidateCellEventArgs state = null;
            StopEditReason? reason = null;
            while ( state == null || state.Action == ValidateCellAction.RestartEdit )
            {
                // Reset on every pass so that a stop reason from a pass that ended in RestartEdit
                // is not carried into the final CellEndEdit.
                reason = null;
                _cell.ClearValidationContext();
                Form topLvlForm = null;
                // Activation of the enclosing form stops the edit through impl.StopEdit; the
                // disposal check keeps it from reaching a grid that is already gone.
                EventHandler editContainerOnActivated = (
                        ( s, e ) =>
                        {
                            if ( !_grid.IsDisposed )
                            {
                                _grid.impl.StopEdit();
                            }
                        } );

                try
                {
                    try
                    {
                        using ( var service = new WindowsFormsEditorService( _grid, _editor,
                                                                             _cell.VirtualBounds, false,
                                                                             _cell, _grid.EditInPlace.NavigationEnabled ) )
                        {
                            // Walks up the parent chain to the nearest ancestor Form; when none
                            // exists, no Activated handler is attached and the finally block has
                            // nothing to detach.
                            for ( var parent = _grid.Parent; parent != null; parent = parent.Parent )
                            {
                                topLvlForm = parent as Form;
                                if ( topLvlForm != null )
                                {
                                    break;
                                }
                            }

                            if ( topLvlForm != null )
                            {
                                topLvlForm.Activated += editContainerOnActivated;
                            }
                            // The service and the cell stay registered on impl only for the
                            // duration of the edit; both are cleared again in the finally block,
                            // even when an exception escapes.
                            _grid.impl.editorService = service;
                            _grid.impl.editingCell = _cell;

                            // With no editor, a bound field of type string or StringBuilder gets a
                            // ConvertibleValueEditor; for any other type the editor stays null and
                            // the EditValue step below is skipped.
                            if ( _editor == null )
                            {
                                var field = _cell.DataField;
                                if ( field != null )
                                {
                                    if ( field.FieldType == typeof ( string ) ||
                                         field.FieldType == typeof ( StringBuilder ) )
                                    {
                                        _editor = new ConvertibleValueEditor( );
                                    } //end if
                                } //end if
                            }
                            // An extended editor does the whole edit itself and returns the stop
                            // reason directly, bypassing the edit-style logic.
                            var exEditor = _editor as UITypeEditorEx;
                            if ( exEditor != null )
                            {
                                reason = exEditor.EditCell( service, _cell, _reason );
                            }
                            else
                            {
                                var editStyle = _editor != null
                                                        ? _editor.GetEditStyle( service )
                                                        : System.Drawing.Design.UITypeEditorEditStyle.None;
                                // In this mode only a click on the button strip opens the
                                // dropdown. Example: bounds X 100, width 80, scrollbar width 17
                                // give a strip from 163 to 180, so a click at x 120 falls back to
                                // the default string editor with style None, while x 170 keeps the
                                // dropdown; Math.Min keeps the strip no wider than a narrow cell.
                                if ( _grid.EditInPlace.DropDownTextEditor )
                                {
                                    if ( ( editStyle == System.Drawing.Design.UITypeEditorEditStyle.DropDown ) ||
                                         ( editStyle == System.Drawing.Design.UITypeEditorEditStyle.Modal ) )
                                    {
                                        var width = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                                        width = Math.Min( width, _cell.VirtualBounds.Width );
                                        var r = _cell.VirtualBounds;
                                        r.X = r.Right - width;
                                        r.Width = width;
                                        if ( !r.Contains( _location ) )
                                        {
                                            editStyle = System.Drawing.Design.UITypeEditorEditStyle.None;
                                            _editor = service.Editor = Grid.Impl.defaultStringEditor;
                                        }
                                    }
                                }

                                // Any other edit style leaves the cell unedited in this pass, but
                                // the validation and cleanup steps below still run.
                                var knownStyle = editStyle == System.Drawing.Design.UITypeEditorEditStyle.None ||
                                                 editStyle == System.Drawing.Design.UITypeEditorEditStyle.Modal ||
                                                 editStyle == System.Drawing.Design.UITypeEditorEditStyle.DropDown;

                                if ( knownStyle && _editor != null )
                                {
                                    object val = _cell.Value;
                                    _cell.Invalidate();
                                    // the service is the context too: system editors such as DateTimeEditor edit nothing without one
                                    object newval = _editor.EditValue( service, service, val );
                                    // The grid can be disposed while a modal or dropdown editor is
                                    // open, so the cell is touched again only if the grid
                                    // survived.
                                    if ( !_grid.IsDisposed )
                                    {
                                        _cell.Invalidate();
                                        // Both values are typed object, so this compares
                                        // references; a new boxed value counts as a change even
                                        // when it holds the same number.
                                        if ( newval != val )
                                        {
                                            _cell.Value = newval;
                                            // Widens the column to the cell's optimal width only
                                            // when it is narrower; the column is never shrunk
                                            // here.
                                            if ( _grid.EditInPlace.AdjustAfterEdit &&
                                                 _cell.Column != null &&
                                                 _cell.Column.Width < _cell.OptimalWidth )
                                            {
                                                _cell.Column.Width = _cell.OptimalWidth;
                                            }
                                        }
                                    }
                                }
                            }

                            // The hot cell is recomputed from the current cursor position because
                            // the pointer may have moved while the editor was open.
                            _grid.impl.editingCell = null;
                            _cell.Invalidate();
                            if ( !_grid.IsDisposed )
                            {
                                _grid.impl.MouseManager.SetHotCell( _grid.HitTests.CellTest(
                                                                            _grid.PointToClient( System.Windows.Forms.Cursor.Position ) ) );
                            }
                            if ( _cell != null )
                            {
                                // A validation context that carries an exception is turned into
                                // fresh arguments from that exception and fired as ValidateCell,
                                // and the grid's response is what decides whether the loop
                                // restarts.
                                state = _cell.ValidationContext;
                                if ( state != null &&
                                     state.Exception != null )
                                {
                                    state = new ValidateCellEventArgs( _grid, _cell,
                                                                       state.Exception.Message, null,
                                                                       state.Exception );
                                    _grid.impl.FireValidateCell( state );
                                }
                            }
                            // A stop reason recorded by the service takes precedence over one
                            // returned by an extended editor.
                            reason = service.StopEditReason ?? reason;
                        }
                    } //end try
                    catch ( Exception ex )
                    {
                        // Any failure during the edit is reported through ValidateCell; it is kept
                        // on the cell as a tooltip when cell message images are enabled and
                        // rethrown otherwise, with the finally block running in both cases.
                        state = new ValidateCellEventArgs( _grid, _cell, ex.Message, null, ex );
                        _grid.impl.FireValidateCell( state );
                        if ( _grid != null &&
                             _grid.Tooltips.CellMessageImageEnabled )
                        {
                            _cell.TooltipMessage = ex.ToString( );
                        }
                        else
                        {
                            throw;
                        } //end if
                    } //end catch
                }
                finally
                {
                    // Detaches the Activated handler added for this pass so that passes do not
                    // stack handlers on the form.
                    if ( topLvlForm != null )
                    {
                        topLvlForm.Activated -= editContainerOnActivated;
                    }
                    _grid.impl.editorService = null;
                    _grid.impl.editingCell = null;
                }

                _grid.Tooltips.HideTooltip( );
                // After a failure caught above, state is never null, so the ErrorText of the
                // arguments built there is the tooltip text the cell keeps.
                _cell.TooltipMessage = state != null
                                               ? state.ErrorText
                                               : string.Empty;
                if ( ( state == null ) ||
                     ! ( state.Action == ValidateCellAction.RestartEdit ) )
                {
                    break;
                }
            }

            // A StopEdit answer from validation overrides whatever reason the editor or service
            // gave with UserStop.
            if ( ( state != null ) &&
                 ( state.Action == ValidateCellAction.StopEdit ) )
            {
                reason = StopEditReason.UserStop;
            }

            // With no reason at all, for example when no editor ran and validation produced
            // nothing, no end-edit event fires.
            if ( ( reason.HasValue ) )
            {
                _grid.impl.FireCellEndEdit( _cell, reason.Value, _editor );
            }
        }

        #endregion Functions
    }
}
