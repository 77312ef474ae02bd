using GlinkI;
using no.gallavo.glinkui.ui;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Net;
using Java.Util.Regex;
using ScanAPI;

namespace no.gallavo.glinkui.ui
{
	public class DlgBase : no.gallavo.glink.ui.DlgBase
	{

		public DlgBase(no.gallavo.glink.GlinkMain glinkMain) : base(glinkMain)
		{
		}
	}

}
