/*
 * Print panel with heading text 4021 and one group with two print settings. No help page is set.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class Print : OptionPanel
	{
		public Print()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4021);
			optionNames = new string[][]
			{
				new string[] { "", "", "print.fontsize", "print.orient" }
			};
		}
	}
}
