/*
 * Connection panel with heading text 4005 and help page com/ggate. Its setting names are split
 * into four groups.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class GgatePanel : OptionPanel
	{
		public GgatePanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4005);
			help = "com/ggate";
			// Only the second group, holding com.usessl and com.valservercert, has a first text
			// slot (text 4002). The third group lists the remaining com.ggate settings, with
			// com.servertarget and com.initialturn around them.
			optionNames = new string[][]
			{
				new string[] { "", "", "com.servername", "com.altservername", "com.tcpconnectrandom" },
				new string[] { Texts.getText(4002), "", "com.usessl", "com.valservercert" },
				new string[] { "", "", "com.servertarget", "com.ggatetype", "com.ggateda", "com.ggatedx", "com.ggatedn", "com.ggatemn", "com.ggatedu", "com.ggatepw", "com.ggatedp", "com.ggatedb", "com.ggatehm", "com.ggatetm", "com.ggateur", "com.ggatelm", "com.ggateextra", "com.ggatekeepaliveint", "com.initialturn" },
				new string[] { "", "", "com.ggatecommandsasdata" }
			};
		}
	}
}
