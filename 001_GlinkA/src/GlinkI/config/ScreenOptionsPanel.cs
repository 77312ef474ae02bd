/*
 * Defines the screen options page by setting its header text and one group of option keys, all
 * with the screen prefix. The constructor calls init.
 */
using no.gallavo.glink;

namespace GlinkI.config
{
	internal class ScreenOptionsPanel : OptionPanel
	{
		public ScreenOptionsPanel()
		{
			init();
		}

		private void init()
		{
			header = Texts.getText(5037);
			// A single inner array holds every key, so this panel has one group.
			optionNames = new string[][]
			{
				new string[] { "", "", "screen.fontsize", "screen.fontname", "screen.fontstyle", "screen.extrapixelsx", "screen.extrapixelsy",
					"screen.variablefont", "screen.cursortype", "screen.cursorblink", "screen.limitxy", "screen.multilinetb", "screen.dbltapent",
					"screen.hotspotfn", "screen.hotspotnn", "screen.hotspotn2", "screen.hotspotaa", "screen.hotspoturl", "screen.markrectangles",
					"screen.sbacksaveonclear", "screen.statusnoerrmsg", "screen.inverse", "screen.bwonly", "screen.nohigh", "screen.variable3ds",
					"screen.whitebg3d" }
			};
		}
	}
}
