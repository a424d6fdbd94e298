using System;
using System.Windows.Forms;

namespace Cysavan.Net.Threading
{
	/// <summary>
	/// Runs tasks on the thread that made it, through the message queue of a hidden control made on that thread.
	/// </summary>
	internal sealed class ControlDispatcher : IDispatcher
	{
		private readonly Control _control = new Control();

		public ControlDispatcher()
		{
			// Reading the handle creates the window now, on this thread, so that Invoke marshals to it.
			IntPtr handle = _control.Handle;
		}

		public bool SynchronizationRequired
		{
			get { return _control.InvokeRequired; }
		}

		public void Dispatch(object task)
		{
			ITask work = task as ITask;
			if (work == null)
				throw new ArgumentException("The task must implement ITask.", "task");
			_control.BeginInvoke(new MethodInvoker(work.Execute));
		}

		public void SyncDispatch(DelegateTask task)
		{
			if (task == null)
				throw new ArgumentNullException("task");
			_control.Invoke(new MethodInvoker(task.Execute));
		}
	}
}
