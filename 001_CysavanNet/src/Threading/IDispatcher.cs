namespace Cysavan.Net.Threading
{
	/// <summary>
	/// Runs work on the UI thread.
	/// </summary>
	public interface IDispatcher
	{
		/// <summary>
		/// Gets whether the caller is on another thread than the UI thread, so that UI work must be dispatched.
		/// </summary>
		bool SynchronizationRequired { get; }

		/// <summary>
		/// Queues a task, an <see cref="ITask"/>, to run on the UI thread, and returns at once.
		/// </summary>
		void Dispatch(object task);

		/// <summary>
		/// Runs a task on the UI thread and waits until it has run.
		/// </summary>
		void SyncDispatch(DelegateTask task);
	}
}
