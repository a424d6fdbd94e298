using System;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// The <see cref="HierarchicalFieldAttribute"/> attribute marks a property whose value is a collection of child objects.
	/// </summary>
	/// <remarks>
	/// A grid with hierarchical fields enabled shows the items of such a property as child rows of the row of its owner.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Property,AllowMultiple=false,Inherited=true)]
	public sealed class HierarchicalFieldAttribute : Attribute
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public HierarchicalFieldAttribute()
		{}
	}
}
