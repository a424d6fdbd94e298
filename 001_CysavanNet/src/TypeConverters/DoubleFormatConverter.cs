using System.ComponentModel;

namespace Cysavan.Net.TypeConverters
{
	/// <summary>
	/// Shows a <see cref="Cysavan.Net.Formats.DoubleFormat"/> in a property grid with its settings
	/// (Precision, ShortForm, ShowZero) expanded beneath it.
	/// </summary>
	public class DoubleFormatConverter : ExpandableObjectConverter
	{
	}
}
