using System;
using System.Collections.Generic;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// The data aware interface of a data object: its fields by index and by id, and their change notifications.
	/// </summary>
	public interface IDataAccessor : IEnumerable<IDataField>
	{
		/// <summary>
		/// Gets a data field given its index in the enumeration, or null.
		/// </summary>
		IDataField this[int index] { get; }

		/// <summary>
		/// Gets a data field given its identifier, or null.
		/// </summary>
		IDataField this[string id] { get; }

		/// <summary>
		/// Gets the number of fields.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// Defines the object on which the data aware interface is implemented.
		/// </summary>
		object DataObject { get; }

		/// <summary>
		/// Gets the list of the fields that have <see cref="IDataField.IsHierarchical"/> set to True, or null.
		/// </summary>
		IList<IDataField> HierarchicalFields { get; }

		/// <summary>
		/// Indicates if the data object supports identifiers.
		/// </summary>
		bool SupportsIdentifiers { get; }

		/// <summary>
		/// Indicates if the data object raises notifications when its fields change.
		/// </summary>
		bool SupportsNotifications { get; }

		/// <summary>
		/// Notification event raised when a field on the data object is modified.
		/// </summary>
		event EventHandler<FieldChangedEventArgs> FieldChanged;
	}
}
