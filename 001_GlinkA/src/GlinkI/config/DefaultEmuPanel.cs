/*
 * Fills the inherited OptionPanel fields for general emulation settings: heading text 4001, help
 * page emu/emu, and two groups of setting names.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class DefaultEmuPanel : OptionPanel
	{
		public DefaultEmuPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4001);
			help = "emu/emu";
			// Only the second group has text in its first slot, text 4031.
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.autotabl", "emu.autotabh", "emu.destructbs", "emu.altinput" },
				new string[] { Texts.getText(4031), "", "emu.captureoncr", "emu.sbackmaxpages", "emu.initcolumns", "emu.initrows" }
			};
		}
	}
}
