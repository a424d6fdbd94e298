namespace Cysavan.Net.Data
{
	/// <summary>
	/// Implemented by a data object that reads some of its fields faster than through reflection.
	/// </summary>
	public interface IGetAccelerator
	{
		/// <summary>
		/// Gets a getter of the field's value, or null to read it through its property.
		/// </summary>
		IGetter GetGetter(IDataField field);
	}
}
