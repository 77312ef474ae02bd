/*
 * Builds and shows a one-button About dialog from the AboutGlink layout. It fills four text fields
 * from the release constants, the licence server, the Android secure settings and the stored local
 * configuration. The title gets the controller's licence string appended only when a controller is
 * passed; a null controller leaves just the title text.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using no.gallavo.glink;
using no.gallavo.glink.misc;
using no.gallavo.glink.utils;
using no.gallavo.glinkui;

namespace GlinkI
{
	// The About box of the session list: Glink release, licence state, this device's id and the key code
	// it was activated with.
	public class AboutGlink
	{
		public AboutGlink(GlinkIViewController controller, Activity activity)
		{
			GlinkMain glmain = ((SharedObjects)activity.ApplicationContext).currentControl.glmain;
			View view = activity.LayoutInflater.Inflate(Resource.Layout.AboutGlink, null);

			view.FindViewById<TextView>(Resource.Id.AboutGlinkVersion).Text = "Glink " + GlinkVersion.releaseNumber + (GlinkVersion.extraInfo == null ? string.Empty : "\n" + GlinkVersion.extraInfo);

			// The licence text falls back twice. An empty or null licence string becomes text 5232
			// when any emulation is allowed, otherwise the server's last message. If that is also
			// empty, text 5227 is used.
			string licensed = glmain.server.getLicenseInfoString();
			if (licensed == null || licensed.Length == 0)
			{
				licensed = glmain.getAllowedEmulations() != 0 ? Texts.getText(5232) : glmain.server.getLastMessage();
			}
			if (licensed == null || licensed.Length == 0)
			{
				licensed = Texts.getText(5227);
			}
			view.FindViewById<TextView>(Resource.Id.AboutGlinkLicensed).Text = licensed;

			string androidId = Android.Provider.Settings.Secure.GetString(activity.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
			// A missing Android id, or one shorter than five characters, leaves the field blank
			// instead of being passed to DeviceId.getDeviceIdSting.
			view.FindViewById<TextView>(Resource.Id.AboutGlinkId).Text = (androidId == null || androidId.Length < 5) ? string.Empty : DeviceId.getDeviceIdSting(androidId);
			string keycode = Sessions.LocalConfigContent;
			view.FindViewById<TextView>(Resource.Id.AboutGlinkKey).Text = keycode == null ? string.Empty : keycode;

			AlertDialog.Builder builder = new AlertDialog.Builder(activity);
			builder.SetTitle(Texts.getText(5200) + (controller == null ? string.Empty : controller.license));
			builder.SetView(view);
			// The OK handler is empty: pressing it only closes the dialog, and no state changes.
			builder.SetPositiveButton(Texts.getText(5030), (object sender, DialogClickEventArgs e) => {});
			builder.Show();
		}
	}
}
