/*
 * Panel with heading text 4014 and help page emu/vip7700. It lists eight emu settings in one
 * group.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class Panel7700 : OptionPanel
	{
		public Panel7700()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4014);
			help = "emu/vip7700";
			// Both text slots are empty, so only the setting names fill the group.
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.vipinittext", "emu.dkuwraptab", "emu.vipaddlfs", "emu.vipspacesuppress", "emu.nostatusline", "emu.vipinitroll", "emu.vip77spacereplace", "emu.vipcompat" }
			};
		}
	}
}
