namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// The severity of a log message, from the least to the most severe.
	/// </summary>
	public enum Severity
	{
		Debug,
		Info,
		Warning,
		Error,
		Fatal
	}
}
