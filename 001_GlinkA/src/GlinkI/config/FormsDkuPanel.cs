/*
 * Forms panel whose heading is text 4004 with "TCS " in front. It assigns no help page, so help
 * stays null.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class FormsDkuPanel : OptionPanel
	{
		public FormsDkuPanel()
		{
			init();
		}

		private void init()
		{
			header = "TCS " + Texts.getText(4004);
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.tcsenable", "emu.formsdir" }
			};
		}
	}
}
