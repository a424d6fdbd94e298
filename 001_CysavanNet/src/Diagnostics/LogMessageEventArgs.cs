using System;

namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// Carries the message of <see cref="Logger.NewMessage"/>.
	/// </summary>
	public class LogMessageEventArgs : EventArgs
	{
		private readonly LogMessage _message;

		public LogMessageEventArgs(LogMessage message)
		{
			_message = message;
		}

		public LogMessage Message
		{
			get { return _message; }
		}
	}
}
