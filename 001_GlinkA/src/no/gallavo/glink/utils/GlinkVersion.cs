namespace no.gallavo.glink.utils
{
	/// <summary>
	/// Release information, set at start-up from the installed package.
	/// </summary>
	public class GlinkVersion
	{
		public static string releaseNumber = Glink.Internal.StringTable.GetString2(11189);
		public static string extraInfo = string.Empty;
		public static string copyright = "Glink";
	}
}
