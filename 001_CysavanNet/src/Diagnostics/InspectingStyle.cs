namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// How a <see cref="LogViewer"/> shows the object attached to a message.
	/// </summary>
	public enum InspectingStyle
	{
		/// <summary>
		/// The message row expands to rows of the object's fields.
		/// </summary>
		Hierarchical,

		/// <summary>
		/// A balloon tooltip over the "view" cell hosts an <see cref="Inspector"/>.
		/// </summary>
		Tooltip
	}
}
