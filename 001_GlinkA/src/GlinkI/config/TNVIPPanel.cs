/*
 * Panel with heading text 4012 and help page com/tnvip, with its settings in three groups.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class TNVIPPanel : OptionPanel
	{
		public TNVIPPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4012);
			help = "com/tnvip";
			// Text 4030 sits in the second slot of the first group. Only the third group, with
			// text 4002, has a first text slot.
			optionNames = new string[][]
			{
				new string[] { "", Texts.getText(4030), "com.servername" },
				new string[] { "", "", "com.servertarget", "com.telnettype", "com.initialturn" },
				new string[] { Texts.getText(4002), "", "com.usessl", "com.valservercert" }
			};
		}
	}
}
