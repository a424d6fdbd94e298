namespace Cysavan.Net.Internal.Licensing
{
	/// <summary>
	/// The kind of a licence, named in the first part of the licence string.
	/// </summary>
	internal enum LicenseLevel
	{
		Evaluation,
		Developer
	}
}
