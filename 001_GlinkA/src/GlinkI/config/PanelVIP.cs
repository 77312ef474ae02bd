/*
 * Panel with heading text 4015 and help page emu/vip, with its settings in two groups.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class PanelVIP : OptionPanel
	{
		public PanelVIP()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4015);
			help = "emu/vip";
			// The second group's first slot is the literal "Available" rather than a looked-up
			// text. It holds emu.vipenqstring and emu.vipv7200a.
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.vipinittext", "emu.vipextstatus", "emu.vipscrewyforms", "emu.vipstickyroll", "emu.vipnostatusline", "emu.viptxretmode", "emu.vipinitecho", "emu.vipinitroll", "emu.vipinitblock", "emu.vipsuppresslock", "emu.vipspacesuppress", "emu.vipaddcrlfs", "emu.vipaddlfs", "emu.vipnlafterxmit", "emu.etxsend" },
				new string[] { "Available", "", "emu.vipenqstring", "emu.vipv7200a" }
			};
		}
	}
}
