using no.gallavo.glink;
using no.gallavo.glink.config;

namespace GlinkI.config
{
/**
 * This dialog panel contains option fields for remote access.
 */
class SSHPanel : OptionPanel
{
	/// <summary>
	/// Creates a new <code>SSHPanel</code> instance.
	/// </summary>
	public SSHPanel():base()
	{
		// Runs after the base constructor, so the header, help and option names set here override
		// anything it assigned.
		init();
	}

	private void init()
	{
		header = Texts.getText(4023);
		help = "com/ssh";
		optionNames = new string[][] {
			new string[] { Texts.getText(4035),
				string.Empty,
				"com.servername",
				"com.sshuser",
				"com.sshpassword",
				"com.sshkeyfile",
				"com.sshterminal",
				"com.sshcols",
				"com.sshrows" }};
	}
}
}
