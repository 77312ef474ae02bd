/*
 * Forms panel with heading text 4004 and one group of three setting names. No help page is
 * assigned, so help stays null.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class FormsPanel : OptionPanel
	{
		public FormsPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4004);
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.formsenable", "emu.formsdir", "emu.formsdir2" }
			};
		}
	}
}
