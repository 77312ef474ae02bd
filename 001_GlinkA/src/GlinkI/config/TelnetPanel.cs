/*
 * Panel with heading text 4009 and help page com/telnet, with its settings in four groups.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class TelnetPanel : OptionPanel
	{
		public TelnetPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4009);
			help = "com/telnet";
			// Text 4030 sits in the second slot of the first group. Texts 4002 and 4036 fill the
			// first slots of the SSL and SSH groups.
			optionNames = new string[][]
			{
				new string[] { "", Texts.getText(4030), "com.servername" },
				new string[] { "", "", "com.telnettype", "com.telnetcrnul", "com.telnetuseip", "com.telnetbinary", "com.telnetsimulateparity" },
				new string[] { Texts.getText(4002), "", "com.usessl", "com.valservercert" },
				new string[] { Texts.getText(4036), "", "com.usessh", "com.sshhost", "com.sshuser", "com.sshpassword", "com.sshkeyfile" }
			};
		}
	}
}
