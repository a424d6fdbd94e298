using System;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// Event data of <see cref="IDataAccessor.FieldChanged"/>.
	/// </summary>
	public class FieldChangedEventArgs : EventArgs
	{
		private readonly IDataAccessor _dataAccessor;
		private readonly IDataField _field;

		/// <summary>
		/// Initializes a new instance of <see cref="FieldChangedEventArgs"/>.
		/// </summary>
		/// <param name="dataAccessor">The accessor that raises the event.</param>
		/// <param name="field">The changed field, or null when the whole object changed.</param>
		public FieldChangedEventArgs(IDataAccessor dataAccessor, IDataField field)
		{
			_dataAccessor = dataAccessor;
			_field = field;
		}

		/// <summary>
		/// Gets the accessor that raised the event.
		/// </summary>
		public IDataAccessor DataAccessor
		{
			get { return _dataAccessor; }
		}

		/// <summary>
		/// Gets the changed field, or null when the whole object changed.
		/// </summary>
		public IDataField Field
		{
			get { return _field; }
		}
	}
}
