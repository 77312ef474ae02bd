/*
 * Same layout as the general emulation panel, but with help page emu/emu_ibm. Its second group
 * keeps only emu.sbackmaxpages.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class DefaultIbmPanel : OptionPanel
	{
		public DefaultIbmPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4001);
			help = "emu/emu_ibm";
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.autotabl", "emu.autotabh", "emu.destructbs", "emu.altinput" },
				new string[] { Texts.getText(4031), "", "emu.sbackmaxpages" }
			};
		}
	}
}
