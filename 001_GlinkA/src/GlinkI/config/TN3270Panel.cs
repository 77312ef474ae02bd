/*
 * Panel with heading text 4010 and help page com/tn3270, with its settings in three groups.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class TN3270Panel : OptionPanel
	{
		public TN3270Panel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4010);
			help = "com/tn3270";
			// Text 4030 sits in the second slot of the first group. The third group, headed by
			// text 4002, holds com.usessl and com.valservercert.
			optionNames = new string[][]
			{
				new string[] { "", Texts.getText(4030), "com.servername" },
				new string[] { "", "", "com.ibm3270model", "com.tn3270luname", "com.tn3270extended", "com.tn3270associatelu" },
				new string[] { Texts.getText(4002), "", "com.usessl", "com.valservercert" }
			};
		}
	}
}
