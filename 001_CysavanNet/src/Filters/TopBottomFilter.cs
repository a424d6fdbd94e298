/*
 * Declares an internal class with only a parameterless constructor.
 */
using Cysavan.Net.Ui;

namespace Cysavan.Net.Filters
{
	class TopBottomFilter
	{
		public TopBottomFilter()
		{
		}
	}
}
