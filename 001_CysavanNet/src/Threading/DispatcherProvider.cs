namespace Cysavan.Net.Threading
{
	/// <summary>
	/// Holds the process-wide dispatcher of the UI thread.
	/// </summary>
	public static class DispatcherProvider
	{
		private static readonly object syncRoot = new object();
		private static IDispatcher dispatcher;

		/// <summary>
		/// Gets the dispatcher. It is made on first use and runs its tasks on the thread that first asked for it,
		/// which is the UI thread: every grid asks for it when it is made.
		/// </summary>
		public static IDispatcher Dispatcher
		{
			get
			{
				lock (syncRoot)
				{
					if (dispatcher == null)
						dispatcher = new ControlDispatcher();
					return dispatcher;
				}
			}
		}
	}
}
