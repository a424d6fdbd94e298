using System;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// Sets the identifier by which a property is exposed as a field. Without it the property name is the identifier.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property,AllowMultiple=false,Inherited=true)]
	public sealed class FieldAttribute : Attribute
	{
		private readonly string _id;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">The field identifier.</param>
		public FieldAttribute(string id)
		{
			_id = id;
		}

		/// <summary>
		/// Gets the field identifier.
		/// </summary>
		public string Id
		{
			get { return _id; }
		}
	}
}
