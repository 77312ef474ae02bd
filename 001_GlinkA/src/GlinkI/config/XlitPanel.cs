/*
 * Panel with heading text 4018 and help page emu/translit, with three groups.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class XlitPanel : OptionPanel
	{
		public XlitPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4018);
			help = "emu/translit";
			// The first group has only its two text slots and no setting names. The second pairs
			// texts 4041 and 4042 with emu.utf8encoding.
			optionNames = new string[][]
			{
				new string[] { Texts.getText(4040), "" },
				new string[] { Texts.getText(4041), Texts.getText(4042), "emu.utf8encoding" },
				new string[] { Texts.getText(4043), "", "emu.host8bit", "emu.allowlcase", "emu.charset", "emu.xlitfile8", "emu.usesiso" }
			};
		}
	}
}
