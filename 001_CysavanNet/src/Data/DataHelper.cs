namespace Cysavan.Net.Data
{
	/// <summary>
	/// Picks the <see cref="IDataAccessor"/> through which the grid reads a data object.
	/// </summary>
	public static class DataHelper
	{
		/// <summary>
		/// An <see cref="IDataAccessor"/> is used as it is; an object with <see cref="CompositeFieldAttribute">composite
		/// fields</see> gets a <see cref="CompositeObjectAccessor"/>, any other object a <see cref="DataObjectAccessor"/>.
		/// </summary>
		/// <returns>The accessor, or null for a null object.</returns>
		public static IDataAccessor SelectAccessor(object dataObject)
		{
			return SelectAccessor(dataObject, null);
		}

		/// <summary>
		/// As <see cref="SelectAccessor(object)"/>; a composite accessor is made as a child of <paramref name="owner"/>.
		/// </summary>
		public static IDataAccessor SelectAccessor(object dataObject, CompositeObjectAccessor owner)
		{
			if (dataObject == null)
				return null;
			IDataAccessor accessor = dataObject as IDataAccessor;
			if (accessor != null)
				return accessor;
			if (DataObjectTypeDescriptor.GetDataTypeDescriptor(dataObject.GetType()).CompositeFields.Count > 0)
				return new CompositeObjectAccessor(dataObject, owner);
			return new DataObjectAccessor(dataObject);
		}
	}
}
