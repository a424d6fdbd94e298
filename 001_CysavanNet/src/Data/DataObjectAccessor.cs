/*
 * Adds change notification to DataObjectAccessorBase. While FieldChanged has a handler, it listens
 * to the object's INotifyPropertyChanged and re-raises each change as FieldChanged for the field
 * found by the property name.
 */
using System;
using System.ComponentModel;

namespace Cysavan.Net.Data
{
	public sealed class DataObjectAccessor : DataObjectAccessorBase
	{
		private EventHandler<FieldChangedEventArgs> _internalFieldChanged;

		public DataObjectAccessor(object dataObject)
			: base(dataObject)
		{
		}

		#region IDataAccessor Members

		public override bool SupportsNotifications
		{
			get { return DataObject is INotifyPropertyChanged; }
		}


		#region Notification Members

		public override event EventHandler<FieldChangedEventArgs> FieldChanged
		{
			add
			{
				INotifyPropertyChanged notify;
				lock (this)
				{
					// The check is made under the lock, so only the first handler hooks the object
					// and only the last removal unhooks it.
					notify = _internalFieldChanged == null ? DataObject as INotifyPropertyChanged : null;
					_internalFieldChanged += value;
				}
				if (notify != null)
					notify.PropertyChanged += OnPropertyChanged;
			}

			remove
			{
				INotifyPropertyChanged notify;
				lock (this)
				{
					_internalFieldChanged -= value;
					notify = _internalFieldChanged == null ? DataObject as INotifyPropertyChanged : null;
				}
				if (notify != null)
					notify.PropertyChanged -= OnPropertyChanged;
			}
		}

		internal override void FireFieldChanged(IDataField field)
		{
			EventHandler<FieldChangedEventArgs> handler = null;
			lock (this)
				handler = _internalFieldChanged == null ? null : (EventHandler<FieldChangedEventArgs>)_internalFieldChanged.Clone();
			if (handler != null)
				handler(this, new FieldChangedEventArgs(this, field));
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Null args become an empty id; when no property matches, the indexer returns null, so
			// the event can carry a null field.
			FireFieldChanged(this[e == null ? string.Empty : e.PropertyName]);
		}

		#endregion

		#endregion
	}
}
