using System;
using Cysavan.Net.Data;

namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// A message of the <see cref="Logger"/>. Its properties are the fields "date", "severity", "view" (the attached
	/// object) and "message" that the columns of a <see cref="LogViewer"/> show.
	/// </summary>
	public class LogMessage
	{
		private readonly DateTime _dateTime;
		private readonly Severity _severity;
		private readonly string _message;
		private readonly object _dataObject;

		public LogMessage(DateTime dateTime, Severity severity, string message, object dataObject)
		{
			_dateTime = dateTime;
			_severity = severity;
			_message = message;
			_dataObject = dataObject;
		}

		/// <summary>
		/// Gets the time the message was logged.
		/// </summary>
		[Field("date")]
		public DateTime DateTime
		{
			get { return _dateTime; }
		}

		[Field("severity")]
		public Severity Severity
		{
			get { return _severity; }
		}

		[Field("message")]
		public string Message
		{
			get { return _message; }
		}

		/// <summary>
		/// Gets the object attached to the message, or null.
		/// </summary>
		[Field("view")]
		public object DataObject
		{
			get { return _dataObject; }
		}
	}
}
