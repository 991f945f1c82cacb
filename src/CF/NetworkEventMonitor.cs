using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using EVNEBEX.Utility;
using EVNEBEX.Utility.CF.Win32;
using EVNEBEX.Utility.CF.IO;
using EVNEBEX.Utility.CF.Threading;

namespace EVNEBEX.Utility.CF
{
	/// <summary>
	/// Class represents the network event passed to registered handlers for the EventMonitor class.
	/// </summary>
	public class NetworkEventArgs : EventArgs
	{
		/// <summary>
		/// Immutable snapshot, so a handler sees the counts as they were when the event was raised.
		/// </summary>
		private readonly NetworkEventType _event;
		private readonly object _userData;
		/// <summary>
		/// The number of signals before this one that failed the connection check.
		/// </summary>
		private readonly int _missedEvents;
		public NetworkEventArgs( object aUserData, NetworkEventType aEvent, int aMissedEvents )
		{
			_userData = aUserData;
			_event = aEvent;
			_missedEvents = aMissedEvents;
		}

		/// <summary>
		/// Retrieves the receieved NetworkEventType
		/// </summary>
		public NetworkEventType NetworkEvent
		{
			get { return _event; }
		}

		/// <summary>
		/// Retrieves the number of missed NetworkEventTypes since the last delivered network event.
		/// </summary>
		public int MissedEvents
		{
			get { return _missedEvents; }
		}

		/// <summary>
		/// Retrieves the object that user passed to EventMonitor when starting the monitor.
		/// </summary>
		public object UserData
		{
			get { return _userData;}
		}
	}

	/// <summary>
	/// Monitors the provided event for notification of changes in the network state. This class uses the BackgroundWorker
	/// class to receieve notification of the event's occurance. This class allows multiple listeners to register with
	/// an instance.
	/// </summary>
	public class EventMonitor
	{
		/// <summary>
		/// The check runs at most three times, after a delay each time, so a signal can hold off
		/// notification for up to 3 × delay seconds.
		/// </summary>
		private const int C_RETRY_COUNT = 3;	// Number of times to try to verify connection in case event was declared 
												// too late since the corresponding event had already been set and reset.

		private NetworkEventHandler _networkEvent;
		/// <summary>
		/// Not the Framework class: the shown code relies on its WorkerInUse member, which tells
		/// whether the worker is running.
		/// </summary>
		private BackgroundWorker _backgroundWorker;
		private int _delay;
		private EventWaitHandle _event;
		private EventResetMode _eventMode;
		private string _eventName;
		private object _userData;
		private int _missedEvents;
		// The thread running __WaitForSignal, where handlers run.
		private System.Threading.Thread _workerThread;

		/// <summary>
		/// Event raised when the monitored event occurs
		/// </summary>
		public event NetworkEventHandler NetworkEvent
		{
			// Synchronized locks on this instance, the same lock the properties and GetEvent take,
			// so handler lists are not changed while those run.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_networkEvent += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_networkEvent -= value;
			}
		}

		/// <summary>
		/// Indicates whether the monitor is being used to monitor for an event.
		/// </summary>
		public bool InUse
		{
			get
			{
				// Taken under the instance lock, the same lock StartMonitor holds around its check
				// and start.
				lock(this) { return _backgroundWorker != null ? _backgroundWorker.WorkerInUse : false;}
			}
		}

		/// <summary>
		/// Retrieves the number of events occurances since the last successfull event occurance was processed.
		/// </summary>
		public int MissedEvents
		{

			get
			{
				lock(this) { return _missedEvents; }
			}
		}

		// Creates the named event. Returns null if the event already exists, since only one
		// instance of a specific event is allowed per running application.
		private EventWaitHandle GetEvent( string eventName, EventResetMode mode )
		{
			lock(this)
			{
				bool created = true;
				// created is false when a handle of this name already exists in the system. That
				// handle is closed and null is returned, so the constructor throws; a second
				// monitor on the same name cannot coexist with the first until the first is stopped.
				EventWaitHandle ev = new EventWaitHandle( false, mode, eventName, out created );
				if( !created )
				{
					ev.Close();
					return null;
				}

				return ev;
			}
		}

		// Opens the monitored event, as the constructor and a restart need it; throws if it cannot.
		private void OpenEvent()
		{
			_event = GetEvent( _eventName, _eventMode );
			
			if( _event == null )
				throw new Exception( String.Format( "Cannot create event {0}", _eventName));
		}

		/// <summary>
		/// Creates a thread to monitor the event for the transition from not active to active or active to not active.
		/// Events are reported after a delay of aDelay seconds after the occurrence of the monitored event. There is one and 
		/// only one instance of a specific event allowed to be created per running application.
		/// </summary>
		/// <param name="aUserData">Object that will be passed in NetworkEventArgs to all registered handlers when the monitored
		/// event occurs.</param>
		/// <param name="aEventName">Event name to monitor.</param>
		/// <param name="aDelay">Delay in Seconds to wait after an event and before sending a notification.</param>
		/// <exception cref="System.Exception"/> is thrown if the event cannot be opened or created.
		public EventMonitor( object aUserData, string aEventName, int aDelay ) : 
			this( aUserData, aEventName, EventResetMode.AutoReset, aDelay ) {}

		/// <summary>
		/// Creates a thread to monitor the event for the transition from not active to active or active to not active.
		/// Events are reported after a delay of aDelay seconds after the occurrence of the monitored event. There is one and 
		/// only one instance of a specific event allowed to be created per running application.
		/// 
		/// Managed events are typically one shot events, that is, the event causes some action on the running system and
		/// then the event is reset.  The mode for managed events is usually AutoReset. 
		/// </summary>
		/// <param name="aUserData">Object that will be passed in NetworkEventArgs to all registered handlers when the monitored
		/// event occurs.</param>
		/// <param name="aEventName">Event name to monitor.</param>
		/// <param name="aMode">EventResetMode describing how the event operates.</param>
		/// <param name="aDelay">Delay in Seconds to wait after an event and before sending a notification.</param>
		/// <exception cref="System.Exception"/> is thrown if the event cannot be opened or created.
		public EventMonitor( object aUserData, string aEventName, EventResetMode aMode, int aDelay ) : base()
		{
			_userData = aUserData;
			_eventName = aEventName;
			_eventMode = aMode;
			// Delay is in seconds and is multiplied by 1000 for Sleep, so large values can
			// overflow int; 0 or less skips the wait.
			_delay = aDelay;
			_missedEvents = 0;

			// The worker is created before the event is opened, so a failed event open throws
			// after the worker already exists.
			_backgroundWorker = new BackgroundWorker();
			_backgroundWorker.WorkerReportsProgress = false;
			_backgroundWorker.WorkerSupportsCancellation = true;
			_backgroundWorker.DoWork += __WaitForSignal;
			_backgroundWorker.RunWorkerCompleted += __RunWorkerCompleted;

			// Open network event.
			OpenEvent();
		}

		// Worker has stopped monitoring.
		private void __RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}

		// Loop and receieve notification of the monitored event and then notify any registered handlers of the event.
		// Streams out a connected event when connected.
		private void __WaitForSignal(object sender, DoWorkEventArgs e)
		{
			// Named resources describe system events on the device used to communicate network state changes.
			BackgroundWorker worker = sender as BackgroundWorker;
			_workerThread = System.Threading.Thread.CurrentThread;
			if( worker != null )
			{
				while( !worker.CancellationPending )
				{
					// Blocks with no timeout. StopMonitor sets the event to wake it, and the
					// cancellation check just below then keeps that wake-up from being treated as
					// a network signal.
					_event.WaitOne();
					try
					{
						// Stop communications request...
						if( !worker.CancellationPending )
						{
							bool connected = false;
							// The condition is tested before each pass, and IsConnected runs only
							// after the delay. With delay 2 the device waits 2 s, checks, and
							// tries again at most twice more, for a total of 6 s.
							for( int i = 0; i < C_RETRY_COUNT && connected == false; connected = IsConnected(), i++ )
							{
								// Wait our delay...
								if( _delay > 0)
									System.Threading.Thread.Sleep( _delay * 1000 );
							}

							if( connected )
							{
								// Notify listeners of a connected event.  Do not report disconnected events since connected events
								// are only used to start searches for updates.
								OnNetworkEvent( NetworkEventType.Connected );
								// The reset comes after the handlers run, so handlers see the
								// count of failures that came before this success.
								_missedEvents = 0;
							}
							else
							{
								// Changed outside the lock that MissedEvents reads under, so a
								// reader on another thread may see an older value.
								_missedEvents++;
							}
						}
					}
					finally
					{
						// Auto-reset events clear themselves when WaitOne returns. A manual-reset
						// event must be cleared here, or WaitOne would return at once and the loop
						// would spin.
						if( _event != null && _eventMode == EventResetMode.ManualReset )
							_event.Reset();
					}
				}
			}
		}

		// Shouldn't raise exceptions to this method.
		private void OnNetworkEvent(NetworkEventType ev)
		{
			// Handlers run on the worker thread, not the UI thread, so Forms controls must be
			// marshalled. An exception thrown from a handler leaves the loop and ends monitoring.
			// Copied first, so a handler removed on another thread cannot leave it null between the
			// check and the call.
			NetworkEventHandler handler = _networkEvent;
			if( handler != null )
				handler( this, new NetworkEventArgs( _userData, ev, _missedEvents ));
		}

		// Determine whether event indicates a connected state or a disconnected state.
		// If descendent implements then must return true on connection or false on disconnect.
		// If default method is used then all events will be reported as a connected state since the most of the events
		// are hard connect/disconnect events.
		//
		// Must be overriden to return true if event represents a conection to the corporate connection.
		protected virtual bool IsConnected()
		{
			// The default treats every signal as connected, so the first check always succeeds and
			// the retry loop ends after one delay.
			return true;
		}

		/// <summary>
		/// Start the background thread and being monitoring the specified event.
		/// </summary>
		public virtual void StartMonitor()
		{
			// Start monitoring the event in worker thread.
			lock(this)
			{
				// Checked under the lock so two concurrent StartMonitor calls cannot both start
				// the worker.
				if( _backgroundWorker.WorkerInUse )
					throw new Exception(String.Format("EventMonitor: Already in use: {0}",_eventName));

				// StopMonitor closes the event, so a restart opens it again.
				if( _event == null )
					OpenEvent();

				// Returns at once; the waiting happens on the worker thread.
				_backgroundWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Terminate the background thread and end processing of the event.
		/// </summary>
		public virtual void StopMonitor()
		{
			// Kill worker thread.
			_backgroundWorker.CancelAsync();
			// Already stopped: the event was closed then.
			if( _event == null )
				return;
			// Cancellation is requested first so the woken loop sees it. Setting the event then
			// releases the WaitOne, which would otherwise block the thread forever.
			_event.Set();

			// Wait for the thread to go away, unless a handler called this on that thread: its
			// loop ends once the handler returns.
			while( _backgroundWorker.WorkerInUse && System.Threading.Thread.CurrentThread != _workerThread )
				System.Threading.Thread.Sleep(1000);

			// Closed so that no signal is left set for a restart and the name is free for a new
			// monitor; StartMonitor opens it again.
			_event.Close();
			_event = null;
		}
	}

	//------------------------------------------------------------------------------------
	// RUNAT network event monitoring class.  Examines RUNAT mechanism for conditions that indicate
	// a request for communications.  This replaces default mechanism for writing an application to the
	// device's registry and verifying connective state. RUNAT does it automatically.

	/// <summary>
	/// Class allows the EventMonitor to monitor for events registered for the RUNAT late binding mechanism provided on mobile devices.
	/// Only one EventMonitor should be active for each running app.
	/// </summary>
	public class RunAtEventMonitor : EventMonitor
	{
		/// <summary>
		/// Program the device relaunches when the notification event fires.
		/// </summary>
		private string _runatExeName;
		private NotificationEvent _runatNotifyType;

		/// <summary>
		/// Constructor for creating a RUNAT event monitor that will provide event notifications under the RUNAT infrastructure provided
		/// on certain mobile devices.
		/// </summary>
		/// <param name="aUserData">Data provided to notification handlers in the data portion of the NetworkEventArgs structure.</param>
		/// <param name="aEventName">Event for monitoring.</param>
		/// <param name="aDelay">Delay to wait after receiving an event until we verify the network connective state.</param>
		/// <param name="aExeName">Application to run when the RUNAT event occurs.</param>
		/// <param name="aNotifyType">RUNAT notification type.</param>
		public RunAtEventMonitor( object aUserData, string aEventName, int aDelay, string aExeName, NotificationEvent aNotifyType ):
		base( aUserData, aEventName, aDelay )
		{
			_runatExeName = aExeName;
			_runatNotifyType = aNotifyType;	
		}

		/// <summary>
		/// Start the background thread and monitor the user provided event.  Starts the RUNAT service for the named event.
		/// </summary>
		public override void StartMonitor()
		{
			// The worker is started before RUNAT is registered. If the base call throws because
			// the monitor is already running, no registration is made.
			base.StartMonitor ();

			// Register RUNAT event.
			Notify.RunAppAtEvent( _runatExeName, _runatNotifyType );
		}

		/// <summary>
		/// Stop the background thread and stop monitoring the event.  RUNAT is stopped.
		/// </summary>
		public override void StopMonitor()
		{
			// Unreg RUNAT event.
			Notify.RunAppAtEvent( _runatExeName, NotificationEvent.None );

			base.StopMonitor ();
		}
	}
}
