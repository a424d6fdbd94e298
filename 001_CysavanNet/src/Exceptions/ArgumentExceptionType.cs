namespace Cysavan.Net.Exceptions
{
	/// <summary>
	/// The kinds of <see cref="System.ArgumentException"/> that <see cref="ExceptionManager"/> throws.
	/// </summary>
	internal enum ArgumentExceptionType
	{
		CanNotBeOfValueType
	}
}
