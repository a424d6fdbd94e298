using System;

namespace Cysavan.Net.Threading
{
	/// <summary>
	/// A task that calls a delegate.
	/// </summary>
	public class DelegateTask : ITask
	{
		/// <summary>
		/// The work of a <see cref="DelegateTask"/>.
		/// </summary>
		public delegate void CallBack();

		private readonly CallBack _callBack;

		public DelegateTask(CallBack callBack)
		{
			if (callBack == null)
				throw new ArgumentNullException("callBack");
			_callBack = callBack;
		}

		/// <summary>
		/// Calls the delegate.
		/// </summary>
		public void Execute()
		{
			_callBack();
		}
	}
}
