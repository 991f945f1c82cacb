namespace EVNEBEX.Utility.CF
{
	/// <summary>
	/// The network state an EventMonitor reports.
	/// </summary>
	public enum NetworkEventType
	{
		Connected,
		Disconnected
	}

	/// <summary>
	/// Handler of EventMonitor.NetworkEvent.
	/// </summary>
	public delegate void NetworkEventHandler( object sender, NetworkEventArgs e );
}
