using System.Collections.Generic;
using System.Text;
using Android.App;
using no.gallavo.glink;
using no.gallavo.glink.config;
using Glink.Internal;

namespace GlinkI
{
	// Exports the function-key bars being edited in FnKeyBarSetup (SharedObjects.keyBarCells over the ToolBar
	// profile in SharedObjects.firstObject) as a ToolBar profile text, shared as a file.
	public class KeyExportAction
	{
		public KeyExportAction(GlinkIViewController controller, Activity activity)
		{
			SharedObjects shared = (SharedObjects)activity.ApplicationContext;
			ToolBar toolBar = (ToolBar)shared.firstObject;
			List<List<FnKey>> pages = FnKey.LoadKeyPages(toolBar);
			StringBuilder o = new StringBuilder("[" + toolBar.getName() + "]\n");

			// The keys in list order, one numbered entry per key and bar, as FnKeyBarSetup saves them
			int j = 0;
			int idx = -1;
			int last = -1;
			foreach (FnKeyBarCell c in shared.keyBarCells)
			{
				if (c.kind != FnKeyBarCell.KEY)
				{
					continue;
				}
				FnKey k = c.fnKey != null ? c.fnKey : pages[c.section][c.row];
				if (last != c.section)
				{
					last = c.section;
					idx++;
					j = 0;
				}
				o.Append(FnKey.GetConfigKey(idx) + j + "=" + k.ToConfigString() + "\n");
				j++;
			}
			o.Append(StringTable.GetString2(8995) + "=" + toolBar.buttonScaleX + "\n");
			o.Append(StringTable.GetString2(9036) + "=" + toolBar.buttonScaleY + "\n");

			Debugger.ShareFile(activity, true, null, o.ToString(), toolBar.getName() + ".txt", Texts.getText(Texts.KEYBAR_EXPORT), toolBar.getName());
		}
	}
}
