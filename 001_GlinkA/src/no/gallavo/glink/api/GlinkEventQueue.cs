namespace no.gallavo.glink.api
{
	/// <summary>
	/// Keys of the events queued to the user interface (GlinkControl.internalCommand).
	/// </summary>
	public class GlinkEventQueue
	{
		/// <summary>The session name shown as the screen title.</summary>
		public const int KEY_TITLE_SCREEN = 103;
	}
}
