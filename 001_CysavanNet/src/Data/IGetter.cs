namespace Cysavan.Net.Data
{
	/// <summary>
	/// Reads the value of one field of one data object.
	/// </summary>
	public interface IGetter
	{
		/// <summary>
		/// Gets the value of the field.
		/// </summary>
		object GetValue();
	}
}
