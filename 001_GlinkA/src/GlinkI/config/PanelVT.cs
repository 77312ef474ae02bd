/*
 * Panel with heading text 4016 and help page emu/vt. It lists the same settings as the ANSI panel,
 * plus emu.vtaliasda.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class PanelVT : OptionPanel
	{
		public PanelVT()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4016);
			help = "emu/vt";
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.vtinitecho", "emu.vtinitroll", "emu.vtaddlfs", "emu.vtno81", "emu.vtdeltobs", "emu.vtanswerb", "emu.vtaliasda" }
			};
		}
	}
}
