using System;
using System.Drawing.Design;
using Cysavan.Net.Formats;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// One field of a data object, as an <see cref="IDataAccessor"/> exposes it.
	/// </summary>
	public interface IDataField
	{
		/// <summary>
		/// Gets a unique accessor id for the field.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets an index for the field used to retrieve the IDataField through the IDataAccessor interface.
		/// </summary>
		int Index { get; }

		/// <summary>
		/// Gets a specific name to display with a field.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets a specific description to display with a field.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Gets the formatter for the field, or null.
		/// </summary>
		IFormat Format { get; }

		/// <summary>
		/// Gets whether or not the field is visible within clients.
		/// </summary>
		bool Browsable { get; }

		/// <summary>
		/// Gets whether or not the value within this field can be modified by clients.
		/// </summary>
		bool Bindable { get; }

		/// <summary>
		/// Gets whether or not the value within this field may never be modified by clients directly.
		/// </summary>
		bool Readonly { get; }

		/// <summary>
		/// Gets an editor for the field, or null.
		/// </summary>
		UITypeEditor Editor { get; }

		/// <summary>
		/// Gets the type of the field.
		/// </summary>
		Type FieldType { get; }

		/// <summary>
		/// Gets the IDataAccessor this field belongs to.
		/// </summary>
		IDataAccessor DataAccessor { get; }

		/// <summary>
		/// Gets or sets the field's value.
		/// </summary>
		object Value { get; set; }

		/// <summary>
		/// Gets whether or not the field contains child fields.
		/// </summary>
		bool IsComposite { get; }

		/// <summary>
		/// Gets whether or not the field represents a child DataAccessor.
		/// </summary>
		bool IsHierarchical { get; }

		/// <summary>
		/// Raises the owner accessor's <see cref="IDataAccessor.FieldChanged"/> event for this field.
		/// </summary>
		void NotifyUpdate();
	}
}
