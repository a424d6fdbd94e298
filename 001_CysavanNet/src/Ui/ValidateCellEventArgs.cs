using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides data for the grid's ValidateCell event, raised when an edited value fails. A handler may
    /// change the error text kept on the cell, or set Action to RestartEdit to open the editor again.
    /// </summary>
    public sealed class ValidateCellEventArgs : EventArgs
    {
        private readonly Grid grid;
        private readonly Cell cell;
        private readonly object value;
        private readonly Exception exception;
        private string errorText;
        private ValidateCellAction action = ValidateCellAction.StopEdit;

        public ValidateCellEventArgs(Grid grid, Cell cell, string errorText, object value, Exception exception)
        {
            this.grid = grid;
            this.cell = cell;
            this.errorText = errorText;
            this.value = value;
            this.exception = exception;
        }

        public Grid Grid
        {
            get { return this.grid; }
        }

        public Cell Cell
        {
            get { return this.cell; }
        }

        /// <summary>
        /// Gets or sets the error text the cell keeps as its message.
        /// </summary>
        public string ErrorText
        {
            get { return this.errorText; }
            set { this.errorText = value; }
        }

        /// <summary>
        /// Gets the value that failed, if known.
        /// </summary>
        public object Value
        {
            get { return this.value; }
        }

        public Exception Exception
        {
            get { return this.exception; }
        }

        /// <summary>
        /// Gets or sets what the grid does next; StopEdit by default.
        /// </summary>
        public ValidateCellAction Action
        {
            get { return this.action; }
            set { this.action = value; }
        }
    }
}
