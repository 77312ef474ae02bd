namespace no.gallavo.glink.com
{
	/// <summary>
	/// Connection states reported to the Glink API (the GlinkEvent codes).
	/// </summary>
	public enum notify_state
	{
		COMMS_ON = no.gallavo.glink.api.GlinkEvent.CONNECTED,
		COMMS_OFF = no.gallavo.glink.api.GlinkEvent.DISCONNECTED
	}
}
