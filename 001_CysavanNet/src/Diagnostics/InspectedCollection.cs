using System.Collections.Generic;
using System.ComponentModel;
using Cysavan.Net.Data;

namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// A row of the hierarchical inspection of an object: one item of an inspected collection, shown through
	/// the fields "name" (the collection's name and the item's index), "value" (the item) and "type".
	/// </summary>
	public class InspectedCollection
	{
		private readonly string _name;
		private readonly object _item;
		private bool _expanded;

		/// <param name="name">The name of the collection.</param>
		/// <param name="index">The index of the item in the collection.</param>
		/// <param name="item">The item.</param>
		public InspectedCollection(string name, int index, object item)
		{
			_name = name + "[" + index + "]";
			_item = item;
		}

		[Field("name")]
		public string Name
		{
			get { return _name; }
		}

		[Field("value")]
		public object Value
		{
			get { return _item; }
		}

		[Field("type")]
		public string Type
		{
			get { return _item != null ? _item.GetType().ToString() : string.Empty; }
		}

		/// <summary>
		/// Gets the item.
		/// </summary>
		[Browsable(false)]
		public object DataObject
		{
			get { return _item; }
		}

		/// <summary>
		/// Gets the fields of the item, or null for a null item.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<IDataField> Accessor
		{
			get { return DataHelper.SelectAccessor(_item); }
		}

		/// <summary>
		/// Gets or sets whether the rows of the item's fields were made.
		/// </summary>
		[Browsable(false)]
		public bool Expanded
		{
			get { return _expanded; }
			set { _expanded = value; }
		}
	}
}
