/*
 * Panel with heading text 4003 and help page emu/dku. It splits its settings into two groups, and
 * every text slot in both is empty.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class PanelDKU : OptionPanel
	{
		public PanelDKU()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4003);
			help = "emu/dku";
			// The first group has thirteen settings; the second holds only emu.dkutermid and
			// emu.dkurjfchar.
			optionNames = new string[][]
			{
				new string[] { "", "", "emu.dkublinkav", "emu.dkublinkshow", "emu.dkucud", "emu.dkucuf", "emu.dkunewline", "emu.dkusdpatt", "emu.dkuwrap", "emu.dkuwraptab", "emu.dkuinitroll", "emu.dkuextend", "emu.etxsend", "emu.dkuwincom", "emu.dkufixattr" },
				new string[] { "", "", "emu.dkutermid", "emu.dkurjfchar" }
			};
		}
	}
}
