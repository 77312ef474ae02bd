/*
 * Panel with heading text 4022 and no help page. The first group puts text 4030 in its second
 * slot.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class RawPanel : OptionPanel
	{
		public RawPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4022);
			// The second group, headed by text 4035, holds six SSH-related settings.
			optionNames = new string[][]
			{
				new string[] { "", Texts.getText(4030), "com.servername" },
				new string[] { Texts.getText(4035), "", "com.usessh", "com.sshuser", "com.sshpassword", "com.sshterminal", "com.sshcols", "com.sshrows" }
			};
		}
	}
}
