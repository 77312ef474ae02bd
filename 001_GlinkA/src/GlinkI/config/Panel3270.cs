/*
 * Panel with heading text 4007 and help page emu/3270numcheck. It holds one setting,
 * emu.numcheck3270, in a group with empty text slots.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class Panel3270 : OptionPanel
	{
		public Panel3270()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4007);
			help = "emu/3270numcheck";
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.numcheck3270" }
			};
		}
	}
}
