/*
 * Panel with heading text 4008 and no help page. Its only group puts text 4030 in the first slot
 * and holds two settings.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class TCPPanel : OptionPanel
	{
		public TCPPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(4008);
			optionNames = new string[][]
			{
				new string[] { Texts.getText(4030), "", "com.tcpfirewall", "com.tcpconnectimeout" }
			};
		}
	}
}
