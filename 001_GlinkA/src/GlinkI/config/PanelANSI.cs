/*
 * Panel with heading text 4017 and help page emu/ansi. It holds six emu.vt settings in one group
 * with empty text slots.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class PanelANSI : OptionPanel
	{
		public PanelANSI()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4017);
			help = "emu/ansi";
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.vtinitecho", "emu.vtinitroll", "emu.vtaddlfs", "emu.vtno81", "emu.vtdeltobs", "emu.vtanswerb" }
			};
		}
	}
}
