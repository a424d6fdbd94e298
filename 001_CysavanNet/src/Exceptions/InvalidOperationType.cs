namespace Cysavan.Net.Exceptions
{
	/// <summary>
	/// The kinds of <see cref="System.InvalidOperationException"/> that <see cref="ExceptionManager"/> throws.
	/// </summary>
	internal enum InvalidOperationType
	{
		CollectionChanged
	}
}
