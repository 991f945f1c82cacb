using System;
using System.Threading;

namespace EVNEBEX.Utility.CF.Threading
{
	/// <summary>
	/// Arguments of the DoWork event.
	/// </summary>
	public class DoWorkEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Arguments of the RunWorkerCompleted event.
	/// </summary>
	public class RunWorkerCompletedEventArgs : EventArgs
	{
		private readonly Exception _error;

		public RunWorkerCompletedEventArgs( Exception aError )
		{
			_error = aError;
		}

		/// <summary>
		/// The exception thrown out of DoWork, or null when it returned.
		/// </summary>
		public Exception Error
		{
			get { return _error; }
		}
	}

	public delegate void DoWorkEventHandler( object sender, DoWorkEventArgs e );

	public delegate void RunWorkerCompletedEventHandler( object sender, RunWorkerCompletedEventArgs e );

	/// <summary>
	/// Runs DoWork on a background thread and tells whether it is still running.
	/// </summary>
	public class BackgroundWorker
	{
		private bool _workerReportsProgress;
		private bool _workerSupportsCancellation;
		private volatile bool _cancellationPending;
		private volatile bool _workerInUse;

		/// <summary>
		/// Raised on the background thread to do the work.
		/// </summary>
		public event DoWorkEventHandler DoWork;

		/// <summary>
		/// Raised on the background thread once DoWork has returned or thrown.
		/// </summary>
		public event RunWorkerCompletedEventHandler RunWorkerCompleted;

		public bool WorkerReportsProgress
		{
			get { return _workerReportsProgress; }
			set { _workerReportsProgress = value; }
		}

		public bool WorkerSupportsCancellation
		{
			get { return _workerSupportsCancellation; }
			set { _workerSupportsCancellation = value; }
		}

		/// <summary>
		/// True once CancelAsync is called, until the next RunWorkerAsync.
		/// </summary>
		public bool CancellationPending
		{
			get { return _cancellationPending; }
		}

		/// <summary>
		/// True from RunWorkerAsync until DoWork has returned.
		/// </summary>
		public bool WorkerInUse
		{
			get { return _workerInUse; }
		}

		/// <summary>
		/// Starts DoWork on a new background thread and returns at once.
		/// </summary>
		public void RunWorkerAsync()
		{
			_cancellationPending = false;
			_workerInUse = true;
			Thread thread = new Thread( new ThreadStart( __Work ));
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Asks the work to stop: DoWork sees CancellationPending.
		/// </summary>
		public void CancelAsync()
		{
			if( !_workerSupportsCancellation )
				throw new InvalidOperationException( "BackgroundWorker does not support cancellation" );

			_cancellationPending = true;
		}

		private void __Work()
		{
			Exception error = null;
			try
			{
				if( DoWork != null )
					DoWork( this, new DoWorkEventArgs());
			}
			catch( Exception ex )
			{
				// The work ends; the exception goes to RunWorkerCompleted rather than ending the process.
				error = ex;
			}
			_workerInUse = false;

			if( RunWorkerCompleted != null )
				RunWorkerCompleted( this, new RunWorkerCompletedEventArgs( error ));
		}
	}
}
