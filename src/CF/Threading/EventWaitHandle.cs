namespace EVNEBEX.Utility.CF.Threading
{
	/// <summary>
	/// Whether a signalled event resets itself when a wait ends, or stays set until Reset.
	/// </summary>
	public enum EventResetMode
	{
		AutoReset = System.Threading.EventResetMode.AutoReset,
		ManualReset = System.Threading.EventResetMode.ManualReset
	}

	/// <summary>
	/// A named event: a second handle of the same name shares it, and is told it is not new.
	/// </summary>
	public class EventWaitHandle : System.Threading.EventWaitHandle
	{
		public EventWaitHandle( bool initialState, EventResetMode mode, string name, out bool createdNew ) :
			base( initialState, (System.Threading.EventResetMode)mode, name, out createdNew ) {}
	}
}
