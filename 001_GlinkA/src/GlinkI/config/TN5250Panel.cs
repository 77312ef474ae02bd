/*
 * Panel with heading text 4011 and help page com/tn5250, with its settings in five groups.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class TN5250Panel : OptionPanel
	{
		public TN5250Panel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4011);
			help = "com/tn5250";
			// Groups three to five have a first text slot: texts 4039, 4002 and 4025. The first
			// group carries text 4030 in its second slot alongside com.servername.
			optionNames = new string[][]
			{
				new string[] { "", Texts.getText(4030), "com.servername" },
				new string[] { "", "", "com.ibm5250model", "com.tn5250maindevice" },
				new string[] { Texts.getText(4039), "", "com.ibm5250user", "com.ibm5250subspw" },
				new string[] { Texts.getText(4002), "", "com.usessl", "com.valservercert" },
				new string[] { Texts.getText(4025), "", "com.ibm5250ibmmsgqname", "com.ibm5250ibmmsgqlib", "com.ibm5250ibmfont", "com.ibm5250ibmformfeed" }
			};
		}
	}
}
