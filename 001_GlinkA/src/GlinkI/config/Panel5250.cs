/*
 * Panel with heading text 4006 and help page emu/ibm5250. It lists four emu settings in a single
 * group whose text slots are empty.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class Panel5250 : OptionPanel
	{
		public Panel5250()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4006);
			help = "emu/ibm5250";
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.anycmdresets", "emu.errtostatbar", "emu.ibmshowsosi", "emu.anywhereok" }
			};
		}
	}
}
