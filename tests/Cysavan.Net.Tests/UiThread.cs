using System;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Cysavan.Net.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cysavan.Net.Tests
{
	/// <summary>
	/// Runs test code on one UI thread with a message loop, the thread the grid's dispatcher belongs
	/// to, as in a WinForms program. The thread formats with the invariant culture.
	/// </summary>
	internal static class UiThread
	{
		private static readonly Control host;

		static UiThread()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			Control control = null;
			Thread thread = new Thread(delegate()
			{
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
				control = new Control();
				IntPtr handle = control.Handle;
				IDispatcher dispatcher = DispatcherProvider.Dispatcher;
				ready.Set();
				Application.Run();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			ready.WaitOne();
			host = control;
		}

		public static void Run(Action action)
		{
			Exception error = null;
			host.Invoke(new MethodInvoker(delegate
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					error = ex;
				}
			}));
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>
		/// Lets the message loop handle what is queued (paints, posted work) for a moment.
		/// </summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
			do
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			while (DateTime.UtcNow < end);
		}
	}
}
