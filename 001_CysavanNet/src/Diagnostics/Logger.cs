using System;
using System.Collections.Generic;

namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// The application log. Messages may be logged from any thread; they reach the <see cref="NewMessage"/>
	/// handlers on the logging thread. The last messages are kept until <see cref="Clear"/>, and a handler
	/// added to <see cref="NewMessage"/> first receives the kept ones, so that a viewer made after the start
	/// shows what was logged before.
	/// </summary>
	public static class Logger
	{
		private const int KeptMessages = 1000;

		private static readonly object syncRoot = new object();
		private static readonly Queue<LogMessage> messages = new Queue<LogMessage>();
		private static EventHandler<LogMessageEventArgs> newMessage;

		/// <summary>
		/// Raised for each logged message; a new handler first receives the kept messages.
		/// </summary>
		public static event EventHandler<LogMessageEventArgs> NewMessage
		{
			add
			{
				LogMessage[] kept;
				lock (syncRoot)
				{
					newMessage += value;
					kept = messages.ToArray();
				}
				if (value != null)
					foreach (LogMessage message in kept)
						value(null, new LogMessageEventArgs(message));
			}
			remove
			{
				lock (syncRoot)
					newMessage -= value;
			}
		}

		/// <summary>
		/// Raised by <see cref="Clear"/>.
		/// </summary>
		public static event EventHandler<EventArgs> ClearMessages;

		public static void Info(string message)
		{
			Log(Severity.Info, message, null);
		}

		/// <summary>
		/// Logs a message of the given severity, with an optional object to inspect.
		/// </summary>
		public static void Log(Severity severity, string message, object dataObject)
		{
			LogMessage logMessage = new LogMessage(DateTime.Now, severity, message, dataObject);
			EventHandler<LogMessageEventArgs> handler;
			lock (syncRoot)
			{
				messages.Enqueue(logMessage);
				if (messages.Count > KeptMessages)
					messages.Dequeue();
				handler = newMessage;
			}
			if (handler != null)
				handler(null, new LogMessageEventArgs(logMessage));
		}

		/// <summary>
		/// Forgets the kept messages and tells the viewers to clear.
		/// </summary>
		public static void Clear()
		{
			lock (syncRoot)
				messages.Clear();
			EventHandler<EventArgs> handler = ClearMessages;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}
	}
}
