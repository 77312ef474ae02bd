/*
 * Shows the contents of the program's debug file in a scrollable text view and offers menu actions
 * to work with it. The file's text is read at creation and read again after each clear. Its path
 * is reached through the shared application object's current control. The menu can clear the log,
 * send it on by two routes, export configuration files, or toggle a debug flag. Exporting and
 * sending both go through the static ShareFile, which copies a file or writes text to a fixed
 * folder on external storage and then launches an intent that points at it.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Java.IO;
using System.IO;
using Android.Net;

using Glink.Internal;
using no.gallavo.glink;
using no.gallavo.glink.utils;
using no.gallavo.glinkui;

namespace GlinkI
{
	[Activity (Label = "Debugger")]			
	public class Debugger : Activity
    {
        #region constants
		private const int CLEAR_ITEM = 1;
		private const int DISPLAY_SCROLL_ITEM = 2;
		private const int DISPLAY_FAT_SCROLL_ITEM = 4;
		private const int IMPORT_CONFIGS_ITEM = 6;
		private const int DEBUG_LEVEL_ITEM = 7;
		private const int SHARE_ITEM = 99;
        #endregion
        #region attributes
        private TextView debugText;
        /// <summary>
        /// The Application object cast to SharedObjects, which holds the current control and the
        /// view controller read and written by the debug-level dialog.
        /// </summary>
        private SharedObjects so;
        private GlinkControl gc;
        #endregion

        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// The application context must be a SharedObjects, or this cast throws; gc must be set
			// before the debug file path is read below.
			so = (SharedObjects)ApplicationContext;
			gc = so.currentControl;

            SetContentView (Resource.Layout.Main);

            debugText = FindViewById<TextView>(Resource.Id.ScreenText);

            debugText.SetHorizontallyScrolling (true);
			// Horizontal scrolling keeps long log lines unwrapped, and the view shows whatever the
			// file held at creation.
			debugText.Text = GlinkPrivileges.readFileString(gc.glmain.server.fileDebugPath());

			// The subtitle is set only when the launching intent carries a non-empty extra;
			// otherwise the action bar keeps its default.
			string attachSubTitle = base.Intent.GetStringExtra(StringTable.GetString2 (1211));
            if (attachSubTitle != null && attachSubTitle.Length > 0)
                ActionBar.Subtitle = attachSubTitle;
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
		{
			// Only the clear item is always shown in the action bar; all others stay in the
			// overflow menu.
			CreateMenuItem (menu, CLEAR_ITEM, Texts.getText (5063), ShowAsAction.WithText | ShowAsAction.Always, 0, true); // Clear Buffer    

			CreateMenuItem (menu, DISPLAY_SCROLL_ITEM, Texts.getText (5086), ShowAsAction.Never, 0, true); // DisplayScrollback
			CreateMenuItem (menu, DISPLAY_FAT_SCROLL_ITEM, Texts.getText (5089), ShowAsAction.Never, 0, true); // DisplayScroll Fat
			CreateMenuItem (menu, IMPORT_CONFIGS_ITEM, Texts.getText (5087), ShowAsAction.Never, 0, true); // Import Configs
			CreateMenuItem (menu, SHARE_ITEM, Texts.getText (5014), ShowAsAction.Never, Resource.Drawable.ic_menu_help, true);
			CreateMenuItem (menu, DEBUG_LEVEL_ITEM, Texts.getText (5214), ShowAsAction.Never, 0, true); // Select Debuglevel

			return true;
		}

        public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// The same handler serves the Up button, and every id, even an unknown one, returns
			// true.
			switch (item.ItemId) {
			case CLEAR_ITEM:
				toggleDebug ();
				return true;
			case DISPLAY_SCROLL_ITEM:
				share (true);
				return true;
			case DISPLAY_FAT_SCROLL_ITEM:
				share (false);
				return true;
			case IMPORT_CONFIGS_ITEM:
				copyConfigsToSar ();
				return true;
			case Android.Resource.Id.Home:
				Finish ();
				return true;
			case DEBUG_LEVEL_ITEM:
				selectDebugLevel ();
				return true;        
			case SHARE_ITEM:
				StartActivity (new Intent (this, typeof(WebHelp))
					.PutExtra (StringTable.GetString2 (312), StringTable.GetString2 (9144)));
				return true;
			}
			return true;
		}

		void CreateMenuItem (IMenu menu, int id, string menuText, Android.Views.ShowAsAction showAsAction, int icon, bool visible)
		{
			// All items share group 0 and order 0, so they appear in the order they are added.
			var menuItem = menu.Add (0, id, 0, menuText);
			menuItem.SetShowAsAction (showAsAction);
			// Passing 0 as icon means no icon, and visibility is changed only when false, so true
			// keeps the default.
			if (icon > 0)
            	menuItem.SetIcon (icon);
            if (!visible)
            	menuItem.SetVisible (visible);
        }

		void toggleDebug() 
		{
			// After clearing, the file is read again, so the view shows what remains in it rather
			// than an empty string.
			gc.glmain.debug.clear (true);
			debugText.Text = GlinkPrivileges.readFileString (gc.glmain.server.fileDebugPath ());
		}

		void share(bool aShare) {
			Debugger.ShareFile (this, aShare, gc.glmain.server.fileDebugPath (), null, StringTable.GetString2 (9181), StringTable.GetString2 (9200), StringTable.GetString2 (9245));
		}
      
		void cb_cDlg_DebugAdvancedConfigs( Object sender, DialogClickEventArgs e ) {
			copyJar(true);
		}

		void cb_cDlg_DebugBasicConfigs( Object sender, DialogClickEventArgs e ) {
			copyJar(false);
		}

		void copyConfigsToSar()  {
			AlertDialog.Builder alert = new AlertDialog.Builder( this );
			alert.SetTitle( StringTable.GetString2 (9310) );
			// When a config was imported before, the dialog offers both export variants; otherwise
			// only the non-overwriting one, plus a neutral button that just dismisses.
			if (ImportConfigs.HasImportedConfig(gc.glmain))  {
				alert.SetMessage( StringTable.GetString2 (9347) );
				alert.SetNegativeButton( StringTable.GetString2 (9394), cb_cDlg_DebugBasicConfigs);
				alert.SetPositiveButton( StringTable.GetString2 (9399), cb_cDlg_DebugAdvancedConfigs);
			}
			else
			{
				alert.SetMessage( StringTable.GetString2 (9406) );
				alert.SetPositiveButton( StringTable.GetString2 (9479), cb_cDlg_DebugBasicConfigs );
			}
			alert.SetNeutralButton( StringTable.GetString2 (7972), (System.EventHandler<DialogClickEventArgs>)null );
			alert.Show();
		}

		void copyJar( bool anOverwrite ) {
			// ExportConfigs returns a path, which ShareFile then copies and sends as an
			// attachment.
			string resultMsg = ImportConfigs.ExportConfigs(gc.glmain, anOverwrite, StringTable.GetString2 (1364));
			Debugger.ShareFile (this, true, resultMsg, null, StringTable.GetString2 (1377), StringTable.GetString2 (9484), StringTable.GetString2 (9533));
		}

		internal static void ShareFile (Activity a, bool aFileAttach, string fileName, string content, string targetFileName, string subject, string title)
		{
			// Every shared file lands in one folder under external storage, named by
			// targetFileName, so a later share replaces an earlier copy.
			string sdCard = System.IO.Path.Combine (Android.OS.Environment.ExternalStorageDirectory.ToString (), StringTable.GetString2 (9630));
			string tmpFile = System.IO.Path.Combine (sdCard, targetFileName);

			// A file path takes precedence over content; if both are null, nothing is written and
			// the intent refers to whatever is already at tmpFile.
			if (fileName != null) {
				if (System.IO.File.Exists (fileName)) {
					if (!System.IO.Directory.Exists (sdCard))
						System.IO.Directory.CreateDirectory (sdCard);
					System.IO.File.Copy (fileName, tmpFile, true);
				} else {
					error (a, StringTable.GetString2 (9643), StringTable.GetString2 (9674));
					return;
				}
			} else if (content != null) {
				if (content.Length <= 0) {
					error (a, StringTable.GetString2 (9735), StringTable.GetString2 (9754));
					return;
				} else {
					if (!System.IO.Directory.Exists (sdCard))
						System.IO.Directory.CreateDirectory (sdCard);
					// The old file is deleted first so the new text replaces it fully.
					if (System.IO.File.Exists (tmpFile))
						System.IO.File.Delete (tmpFile);
					System.IO.File.WriteAllText (tmpFile, content);
				}
			}

			Intent share = new Intent (StringTable.GetString2 (8573));
		        Java.IO.File file = new Java.IO.File(tmpFile);
			Android.Net.Uri uri = Android.Net.Uri.FromFile (file);
			// setReadable with ownerOnly true grants read permission to the owner only.
			file.SetReadable (true, true);

			share.PutExtra (StringTable.GetString2 (8679), subject);
			share.PutExtra (StringTable.GetString2 (9795), uri);
			// With aFileAttach a title extra and a chooser are added; otherwise the intent starts
			// directly with a different MIME type.
			if (aFileAttach) {
				share.PutExtra (StringTable.GetString2 (9850), title);
				share.SetType (StringTable.GetString2 (8779));
				a.StartActivity (Intent.CreateChooser(share, StringTable.GetString2 (8808)));
			} else {
				share.SetType (StringTable.GetString2 (9901));
				a.StartActivity (share);
			}
		}

		static void error(Activity a, string header, string body) {
			AlertDialog.Builder builder = new AlertDialog.Builder(a);
			builder.SetTitle( header );                            
			builder.SetMessage(body);
			builder.SetPositiveButton(StringTable.GetString2 (9479), (System.EventHandler<DialogClickEventArgs>)null );
			builder.Create();
			AlertDialog alert = builder.Show();
		}

		void selectDebugLevel() {
			// The dialog holds one checkbox, whose start state comes from currentDebug100.
			string[] DEBUG_ITEMS = { StringTable.GetString2 (9922) };
			bool[] DEBUG_FLAGS = { so.ViewController.currentDebug100 };
			AlertDialog.Builder builder = new AlertDialog.Builder( this );
			builder.SetTitle(StringTable.GetString2 (9955));
			builder.SetMultiChoiceItems(DEBUG_ITEMS, DEBUG_FLAGS, cb_cDlg_DebugCheckboxes );
			builder.SetPositiveButton (StringTable.GetString2 (9479), cb_Ok );
			AlertDialog alert = builder.Show();
		}

		/// <summary>
		/// The flag is written at once on each toggle, so the OK button needs no handler logic and
		/// dismissing still keeps the change.
		/// </summary>
		void cb_cDlg_DebugCheckboxes (Object sender, DialogMultiChoiceClickEventArgs e) {
			if (e.Which == 0)
				so.ViewController.currentDebug100 = e.IsChecked;
		}

		void cb_Ok( Object sender, DialogClickEventArgs e ) {}
    }
}
