namespace Cysavan.Net.Threading
{
	/// <summary>
	/// A piece of work that an <see cref="IDispatcher"/> runs on the UI thread.
	/// </summary>
	public interface ITask
	{
		/// <summary>
		/// Runs the work.
		/// </summary>
		void Execute();
	}
}
