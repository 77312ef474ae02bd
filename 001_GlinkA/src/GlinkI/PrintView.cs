/*
 * Shows the emulator printer's collected output in a horizontally scrolling text view, using the
 * current control object held by the application-wide SharedObjects. Menu choices go through
 * OnOptionsItemSelected to helpers that clear the printer, share or copy the shown text, open help
 * or close the screen.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.OS;
using no.gallavo.glink;
using no.gallavo.glinkui;

namespace GlinkI
{
	[Activity (Label = "PrintView")]			
	public class PrintView : Activity
	{
		const int CMD_CLEAR = 1;
		const int CMD_EMAIL = 2;
		const int CMD_CLOUD = 3; // Not in use
		const int CMD_COPY = 4;
		const int CMD_PRNTR = 5; // Not in use
		const int CMD_HELP = 99;
		const string PRINT_FILE = "print_data.txt";

		TextView textView;
		SharedObjects Singleton;
		GlinkControl bc;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// This cast requires the app's application class to be SharedObjects.
			Singleton = (SharedObjects)ApplicationContext;
			bc = Singleton.currentControl;
			SetContentView (Resource.Layout.print_view);
			textView = FindViewById<TextView> (Resource.Id.textViewPrint);
			textView.SetHorizontallyScrolling (true);
			Title = Texts.getText(5163);
			// The text is read once, so later printer output appears only when the activity is
			// created again.
			textView.Text = bc.glmain.emu.printer.printData();
			string subTitle = Intent.GetStringExtra ("ServerName");

			if (subTitle != null && subTitle.Length > 0)
				ActionBar.Subtitle = subTitle;
			ActionBar.SetDisplayHomeAsUpEnabled(true);

		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// Only the clear command sits in the action bar; the others go to the overflow menu.
			setMenuStuff (menu, CMD_CLEAR, Texts.getText (5063), ShowAsAction.Always | ShowAsAction.WithText, 0, true);
			setMenuStuff (menu, CMD_EMAIL, Texts.getText (5086), ShowAsAction.Never, 0, true);
			setMenuStuff (menu, CMD_COPY, Texts.getText (5089), ShowAsAction.Never, 0, true);
			setMenuStuff (menu, CMD_HELP, Texts.getText (5014), ShowAsAction.Never, Resource.Drawable.help, true);
            return true;
        }


		public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
				case CMD_CLEAR:
					clearCommand ();
					break;
				case CMD_EMAIL:
					copyText (true);
					break;
				case CMD_COPY:
					copyText (false);
					break;
				// Opens the help page at a local path inside WebHelp.
				case CMD_HELP:
					Intent i = new Intent (this, typeof(WebHelp));
					i.PutExtra ("LocalURL", "help/help_print.htm");
					StartActivity (i);
					break;
				case Android.Resource.Id.Home:
					Finish ();
					break;
			}
			// Returns true for every item, including ids that no case matches.
			return true;
        }

		private void setMenuStuff (IMenu menu, int id, string text, ShowAsAction showAsAction, int icon, bool enabled)
		{
			IMenuItem menuItem = menu.Add (0, id, 0, text);
			menuItem.SetShowAsAction (showAsAction);
			// Passing 0 as the icon leaves the item without an icon.
			if (icon > 0)
				menuItem.SetIcon(icon);
			if (! enabled)
				menuItem.SetVisible(enabled);
		}

		private void clearCommand ()
		{
            if (bc.glmain.emu.printer != null)
                bc.glmain.emu.printer.printClear();
			// The flag reset and menu refresh run even when no printer exists.
			bc.controller.cpView = false;
			bc.controller.setOptionsMenu ();

			textView.Text = "";
		}

		private void copyText(bool sendTo)
		{
			// Shares whatever the view shows, so after a clear it passes an empty string; sendTo
			// is true for email and false for copy.
			Debugger.ShareFile (this, sendTo, null, textView.Text, PRINT_FILE, Texts.getText (5141), Texts.getText (5136) + Texts.getText (5141));
		}
	}
}
