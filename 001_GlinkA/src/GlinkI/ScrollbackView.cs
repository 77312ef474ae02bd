/*
 * Shows either the scrollback buffer or a text snapshot of the current terminal screen, chosen by
 * a boolean intent extra read in OnCreate. The control object comes from the application-wide
 * SharedObjects and supplies both text sources. The options menu can clear the buffer (scrollback
 * mode only), pass the displayed text to Debugger.ShareFile with a true or false flag, or open
 * WebHelp on a page that depends on the mode.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Glink.Internal;
using no.gallavo.glink;
using no.gallavo.glink.ext;
using no.gallavo.glink.utils;
using no.gallavo.glinkui;

namespace GlinkI
{
	[Activity (Label = "ScrollbackView")]			
	public class ScrollbackView : Activity
    {
		#region constants
		private const int CLEAR_ITEM = 1;
		private const int SHARE_ITEM = 99;
		private const int DISPLAY_SCROLL_ITEM = 2;
		private const int DISPLAY_FAT_SCROLL_ITEM = 4;
		#endregion
		#region attributes
        private TextView scrollbackText;
		private SharedObjects so;
		private GlinkControl gc;
		/// <summary>
		/// Set once in OnCreate; it picks the text source, title, menu, share arguments and help
		/// page.
		/// </summary>
		private bool isScrollbackView;
		#endregion

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// The application object must be a SharedObjects, or this cast throws.
			so = (SharedObjects)ApplicationContext;
			gc = so.currentControl;

			SetContentView (Resource.Layout.Main);

            scrollbackText = FindViewById<TextView>(Resource.Id.ScreenText);

            // Turns off line wrapping, so each screen row stays on one line.
            scrollbackText.SetHorizontallyScrolling (true);

			// If the extra is absent, the default of true opens scrollback mode.
			isScrollbackView = Intent.GetBooleanExtra (StringTable.GetString2 (1407), true);
			Title = isScrollbackView ? no.gallavo.glink.Texts.getText (5005) : no.gallavo.glink.Texts.getText (5137);
			scrollbackText.Text = isScrollbackView ? ((Scrollback)gc.glmain.scrollback).getScrollbackBuffer () : getScreenBuffer ();

			string attachSubTitle = Intent.GetStringExtra (StringTable.GetString2 (1211));
            // A null or empty subtitle leaves the action bar subtitle unchanged.
            if (attachSubTitle != null && attachSubTitle.Length > 0)
                ActionBar.Subtitle = attachSubTitle;
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
		{
			if (isScrollbackView)
				CreateMenuItem (menu, CLEAR_ITEM, Texts.getText (5063), ShowAsAction.WithText | ShowAsAction.Always, 0, true); // Clear Buffer

			CreateMenuItem (menu, DISPLAY_SCROLL_ITEM, Texts.getText (5086), ShowAsAction.Never, 0, true); // DisplayScrollback
			CreateMenuItem (menu, DISPLAY_FAT_SCROLL_ITEM, Texts.getText (5089), ShowAsAction.Never, 0, true); // DisplayScroll Fat
			CreateMenuItem (menu, SHARE_ITEM, Texts.getText (5014), ShowAsAction.Never, Resource.Drawable.ic_menu_help, true);

			return true;
		}

        public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Unmatched ids also return true, so every selection is reported as handled.
			switch (item.ItemId) {
			case CLEAR_ITEM:
				clearBuffer ();
				return true;
			case DISPLAY_SCROLL_ITEM:
				share (true);
				return true;
			case DISPLAY_FAT_SCROLL_ITEM:
				share (false);
				return true;
			case Android.Resource.Id.Home:
				Finish ();
				return true;
			case SHARE_ITEM:
				if (isScrollbackView) {
					StartActivity (new Intent (this, typeof(WebHelp))
						.PutExtra (StringTable.GetString2 (312), StringTable.GetString2 (10000)));
				} else {
					StartActivity (new Intent (this, typeof(WebHelp))
						.PutExtra (StringTable.GetString2 (312), StringTable.GetString2 (10047)));
				}
				return true;
			}
			return true;
		}

		void CreateMenuItem (IMenu menu, int id, string menuText, Android.Views.ShowAsAction showAsAction, int icon, bool visible)
		{
			// Group and order are both 0, so items appear in the order they are added.
			var menuItem = menu.Add (0, id, 0, menuText);
			menuItem.SetShowAsAction (showAsAction);
			if (icon > 0)
            	menuItem.SetIcon (icon);
            if (!visible)
            	menuItem.SetVisible (visible);
        }

		/// <summary>
		/// Reads rows 1 to logicalYSize, each logicalXSize characters wide from column 1, and adds
		/// the separator string after every row, so 24 rows of 80 give 24 segments of 80 characters
		/// each.
		/// </summary>
		string getScreenBuffer()  {
			string screen = string.Empty;
			for (int lineNo = 1; lineNo <= gc.glmain.screen.logicalYSize; lineNo++)
				screen += new string(gc.glmain.screen.getShadowChars(new Point(1,lineNo),gc.glmain.screen.logicalXSize))
					+ StringTable.GetString2 (10096);
			return screen;
		}

		void clearBuffer() {
			gc.glmain.scrollback.clearScrollback ();
			// Reloads the text so the view matches the cleared buffer.
			scrollbackText.Text = ((Scrollback)gc.glmain.scrollback).getScrollbackBuffer ();
        }

		/// <summary>
		/// The flag is passed straight through: true from DISPLAY_SCROLL_ITEM, false from
		/// DISPLAY_FAT_SCROLL_ITEM.
		/// </summary>
		void share(bool aShare) {
			if (isScrollbackView)
			{
				Debugger.ShareFile (this, aShare, null, scrollbackText.Text, StringTable.GetString2 (10101), Texts.getText(5158), Texts.getText(5159));
			}
			else
			{
				Debugger.ShareFile (this, aShare, null, scrollbackText.Text, StringTable.GetString2 (10130), Texts.getText(5137), Texts.getText(5136)+StringTable.GetString2 (7339)+Texts.getText(5137));
			}
		}
	}
}
