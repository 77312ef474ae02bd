/*
 * Panel with heading text 4119 and help page emu/7102. It lists five emu settings in a single
 * group that has empty text slots.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class Panel7102 : OptionPanel
	{
		public Panel7102()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4119);
			help = "emu/7102";
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.vipaddlfs", "emu.dkuinitecho", "emu.dkuinitroll", "emu.dkutabsendsht", "emu.vtno81" }
			};
		}
	}
}
