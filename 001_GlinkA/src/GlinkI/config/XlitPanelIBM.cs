/*
 * Panel with heading text 4018 and help page emu/translitibm. Its one group has texts 4044 and
 * 4045 and the setting emu.ibmcodepage.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class XlitPanelIBM : OptionPanel
	{
		public XlitPanelIBM()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4018);
			help = "emu/translitibm";
			optionNames = new string[][]
			{
				new string[] { Texts.getText(4044), Texts.getText(4045), "emu.ibmcodepage" }
			};
		}
	}
}
