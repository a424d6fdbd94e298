using System;

namespace Cysavan.Net.Data
{
	/// <summary>
	/// The <see cref="CompositeFieldAttribute"/> attribute is used to indicates if a specific field is a composite one.
	/// </summary>
	/// <remarks>
	/// <para>By adding this attribute the field will also exposes fields of its own type. For example :</para>
	/// <para><code>
	///		[CompositeField]
	///		public Person PersopnRelation{
	///			get{return _somePerson;}
	///		}
	/// </code></para>
	/// Will cause the instance to also support any of the valid fields of the type <see cref="Person"/>
	/// </remarks>
	[AttributeUsage(AttributeTargets.Property,AllowMultiple=false,Inherited=true)]
	public sealed class CompositeFieldAttribute : Attribute
	{
		/// <summary>
		/// Constrtuctor.
		/// </summary>
		public CompositeFieldAttribute()
		{}
	}
}
