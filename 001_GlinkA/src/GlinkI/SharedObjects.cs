/*
 * Holds application-wide state shared between activities: string key constants, the view
 * controller, configuration, colors, key bar cells and a list of GlinkControl instances with one
 * marked current. AddControl creates a control, appends it and makes it current. SelectControl
 * switches the current control by index, or cycles to the next one when given a negative index.
 * The server property reads its address from the current control's parameters.
 */
using System;
using Android.Runtime;
using Android.App;
using Android.OS;
using System.Collections.Generic;
using Android.Content;

namespace GlinkI
{
	[Application]
	public class SharedObjects : Application
	{
		internal const string HeaderKey = "hdr";
		internal const string SubHeaderKey = "subhdr";
		internal const string SessionKey = "session";
		internal const string HelpKey = "help";
		internal const string NewKey = "new";
		internal const string ContentKey = "content";
		internal const string VersionKey = "version";
		internal const string Param1Key = "param1";
		internal const string Param2Key = "param2";
		internal const string SelectKey = "select";

		internal const string ModeKey = "mode";
		internal const string ClassNameKey = "classname";

		internal const string SgridxKey = "sgridx";
		internal const string SgrColorKey = "sgrcolor";

		internal const string ColorIdxKey = "coloridx";
		internal const string ColorTypeKey = "colortype";


		internal GlinkIViewController ViewController;
		internal int currentIndex;
		internal no.gallavo.glinkui.GlinkControl currentControl;
		internal object firstObject;
		internal object secondObject;
		internal no.gallavo.glink.config.Configuration configuration;
		internal no.gallavo.glink.ext.Color[] colors;
		internal List<FnKeyBarCell> keyBarCells;

		internal bool hasChanges;

		// Address of the activation server (Bomvei): "activationserver=" in glink.ini, else this machine.
		internal string server
		{
			get
			{
				// Both currentControl and its glmain are checked for null, so the fallback address
				// is also used before any control exists.
				string s = currentControl == null || currentControl.glmain == null ? null : currentControl.glmain.getParameter("activationserver");
				return string.IsNullOrEmpty(s) ? "http://127.0.0.1" : s.TrimEnd('/');
			}
		}

		internal List<no.gallavo.glinkui.GlinkControl> controls = new List<no.gallavo.glinkui.GlinkControl>();

		public SharedObjects(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public override void OnCreate()
		{
			base.OnCreate();

		}
		internal no.gallavo.glinkui.GlinkControl AddControl(GlinkIViewController vc)
		{
			currentControl = new no.gallavo.glinkui.GlinkControl(vc);
			controls.Add(currentControl);
			// After this, currentIndex points at the control that was just appended.
			currentIndex = controls.Count - 1;
			return currentControl;
		}
		internal no.gallavo.glinkui.GlinkControl SelectControl(int idx)
		{
			// An index equal to the current one, or one past the end of the list, leaves the
			// selection unchanged and returns the current control.
			if (idx == currentIndex || idx >= controls.Count)
			{
				return currentControl;
			}
			// A negative index moves to the next control and wraps to 0; with 3 controls and
			// currentIndex 2, the new index is 0.
			if (idx< 0)
            { 
				currentIndex++;
				if (currentIndex >= controls.Count)
				{
					currentIndex = 0;
				}
				idx = currentIndex;
            }
			currentIndex = idx;
			currentControl = controls[currentIndex];
			return currentControl;
		}
	}
}
