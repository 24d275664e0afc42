/*
 * Runs a caller-supplied delegate on a background thread while a modal message dialog is shown,
 * then returns the delegate's result or rethrows its failure on the calling thread. The static Run
 * and RunWithReturnValue methods build a dialog holding one of the two delegate kinds plus the
 * argument array, and Execute shows it modally. OnLoad starts the worker thread. The worker keeps
 * any exception and the return value in fields and then closes the form on the UI thread, after
 * which Execute either throws or returns the stored value.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace BRIRITOR.Common.OnlineProductStore.Common
{
	public partial class BusyProcessingDialog : Form
	{
		public delegate void ThreadFunction(object[] args);
		/// <summary>
		/// Set by the worker thread when the delegate throws and read by Execute once the dialog
		/// has closed.
		/// </summary>
		private Exception _threadException = null;
		private ThreadFunction _threadFunction;

		public delegate object ThreadFunctionWithReturnValue(object[] args);
		private ThreadFunctionWithReturnValue _threadFunctionWithReturnValue;

		/// <summary>
		/// Created unstarted in the constructor and started only in OnLoad.
		/// </summary>
		private Thread _thread;
		private object[] _args;
		/// <summary>
		/// Stays null on the Run path, so Execute returns null there.
		/// </summary>
		private object _returnValue;

		public static void Run(string message, string caption, ThreadFunction threadFunction, params object[] args)
		{
			BusyProcessingDialog.Run(null, message, caption, threadFunction, args);
		}

		public static void Run(IWin32Window owner, string message, string caption, ThreadFunction threadFunction, params object[] args)
		{
			// Passing null for the returning delegate makes WorkerThread take its first branch.
			BusyProcessingDialog dialog = new BusyProcessingDialog(message, caption, threadFunction, null, args);
			dialog.Execute(owner);
		}

		public static object RunWithReturnValue(string message, string caption, ThreadFunctionWithReturnValue threadFunction, params object[] args)
		{
			return RunWithReturnValue(null, message, caption, threadFunction, args);
		}

		public static object RunWithReturnValue(IWin32Window owner, string message, string caption, BusyProcessingDialog.ThreadFunctionWithReturnValue threadFunctionWithReturnValue, params object[] args)
		{
			BusyProcessingDialog dialog = new BusyProcessingDialog(message, caption, null, threadFunctionWithReturnValue, args);
			return dialog.Execute(owner);
		}

		private BusyProcessingDialog(string message, string caption, ThreadFunction threadFunction, ThreadFunctionWithReturnValue threadFunctionWithReturnValue, object[] args)
		{
			InitializeComponent();

			this.uxMessage.Text = message;
			this.Text = caption;

			_thread = new Thread(new ThreadStart(WorkerThread));

			_threadFunction = threadFunction;
			_threadFunctionWithReturnValue = threadFunctionWithReturnValue;

			_args = args;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Starting after base.OnLoad means the window handle already exists when WorkerThread
			// calls Invoke to close the form.
			_thread.Start();
		}

		private void WorkerThread()
		{
			try
			{
				// If both delegates are null, nothing runs and the dialog closes at once with a
				// null result.
				if (_threadFunction != null)
					_threadFunction(_args);
				else if (_threadFunctionWithReturnValue != null)
					_returnValue = _threadFunctionWithReturnValue(_args);
			}
			catch (Exception ex)
			{
				// Caught here because an unhandled exception on a worker thread would end the
				// process instead of reaching the caller.
				_threadException = ex;
			}

			// The worker runs off the UI thread, so Close is marshalled through Invoke, which
			// waits until Close has run.
			if (this.InvokeRequired)
			{
				this.Invoke(new CloseDelegate(this.Close));
			}
			else
			{
				this.Close();
			}
		}

		private object Execute(IWin32Window owner)
		{
			// ShowDialog blocks until WorkerThread closes the form after the delegate returns or
			// throws.
			if (owner != null)
				ShowDialog(owner);
			else
				ShowDialog();

			if (_threadException != null)
			{
				// The stored exception is handed to ExecutionThreadException and thrown on the
				// caller's thread.
				throw new ExecutionThreadException(_threadException);
			}

			return _returnValue;
		}

		/// <summary>
		/// Lets the worker thread pass Close to Invoke.
		/// </summary>
		private delegate void CloseDelegate();
	}
}
