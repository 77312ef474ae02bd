/*
 * Shows the saved sessions in a list, lets the user launch, edit, create or delete them, and gates
 * all of this on a licence check. OnCreate calls CheckLicense, which first tries checkLocalLicense
 * and otherwise starts an asynchronous LicenseChecker whose callbacks (Allow, DontAllow,
 * ApplicationError) set the allowed emulations and the server's last error. Every path that
 * changes that state calls createOrSessions, which rebuilds the menu through OnCreateOptionsMenu.
 * Menu picks go through OnOptionsItemSelected to HandleMenuAction, sometimes by way of a
 * ProfileTask. The session list itself belongs to glmain.dlgBase and is shared with the rest of
 * the program.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Glink.Internal;
using no.gallavo.glink;
using no.gallavo.glink.config;
using no.gallavo.glink.misc;
using no.gallavo.glink.utils;
using no.gallavo.glinkui;
using no.gallavo.gscloud.printing;

using LicenseVerificationLibrary;
using LicenseVerificationLibrary.Policy;
using Android.App.Job;
using Android.Media;

using Android.Graphics;

namespace GlinkI
{
	/// <summary>
	/// Implements ILicenseCheckerCallback so the LicenseChecker built in CheckLicense reports its
	/// verdict back to this activity instance.
	/// </summary>
	[Activity (Label = "Sessions")]			
	public class Sessions : Activity, ILicenseCheckerCallback
	{
        /// <summary>
        /// Returns the ArrayList object held by dlgBase rather than a copy, so deletions and
        /// profile moves elsewhere show up here, and list-view row positions index straight into
        /// it.
        /// </summary>
        internal ArrayList sessionNames { get { return glinkControl.glmain.dlgBase.glinkSessions; } }

        private SharedObjects sharedObjects;
        private DraggableListView draggableListView;
        private GlinkControl glinkControl;
        /// <summary>
        /// These values are used both as menu item IDs and as request codes for
        /// StartActivityForResult; OnActivityResult tells the two returning activities apart by
        /// SESSION_NEW and SESSION_LICENSE_CHECK.
        /// </summary>
        const int SESSION_DIRECT = 1;
        const int SESSION_SETTINGS = 2;
        const int SESSION_NEW = 3;
        const int SESSION_FILE = 4;
        const int SESSION_WEB = 5;
        const int SESSION_LICENSE_CHECK = 6;
        const int SESSION_HELP = 7;
        const int SESSION_LOAD_LICENSE = 8;
        const int SESSION_RELEASE_LIC = 9;
        const int SESSION_LICENSE = 10;
        const int SESSION_ABOUT = 11;
        /// <summary>
        /// Error codes stored with server.setLastError by the licence callbacks and read back with
        /// getLastError to choose menu items, dialogs and CheckLicenseState's result.
        /// </summary>
        const int GLINK_NO_LICENSE_FILE = 99;
        const int GLINK_LICENSE_TIMEOUT = 100;
        /// <summary>
        /// When true, the next HandleMenuAction first rewrites every profile through
        /// moveSessionsArray, which resets it.
        /// </summary>
        internal bool pendingDeletions = false;
        /// <summary>
        /// Taken from the launching intent: above 0 asks OnStart to hand back the first session
        /// name at once, and above 1 also a second name. It is forced to 0 unless OnCreate takes
        /// its early return.
        /// </summary>
        int startSessions;
        /// <summary>
        /// Set after a new session is created so the settings item shows on the action bar;
        /// OnCreateOptionsMenu clears it, so it lasts for one menu rebuild.
        /// </summary>
        private bool allowMove;
        // Salt for the device identifier; supply the real values.
        private static readonly byte[] Hash = new byte[20];

        /// <summary>
        /// Created lazily in CheckLicense on first need and then reused for later checks by this
        /// activity.
        /// </summary>
        LicenseChecker mChecker;

        public Sessions()
		{
		}
        /// <summary>
        /// The early return skips SetContentView, so draggableListView stays null on that path.
        /// This holds only because OnStart, under the same conditions (licence allowed,
        /// startSessions above 0, at least one session), finishes before it touches the list view.
        /// </summary>
        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

            sharedObjects = (SharedObjects)ApplicationContext;
            glinkControl = sharedObjects.currentControl;

            bool allowRedisplay = Intent.GetBooleanExtra(StringTable.GetString2(1185), false);
            startSessions = Intent.GetIntExtra(StringTable.GetString2(1198), 0);

            // CheckLicense can return false while an asynchronous server check is still running;
            // in that case auto-start is dropped and the normal list is shown.
            if (CheckLicense() == true)
            {
                if (allowRedisplay == true && startSessions > 0 && allowEmulate == true && sessionNames.Count > 0)
                {
                    return;
                }
            }
            // Reached whenever auto-start does not apply, so OnStart falls through to refreshing
            // the adapter rather than finishing.
            startSessions = 0;

            SetContentView (Resource.Layout.SelectSession);

            draggableListView = FindViewById<DraggableListView> (Resource.Id.SelectSession_ListView);
            draggableListView.ChoiceMode = ChoiceMode.Single;
            draggableListView.Adapter = new SessionsAdapter(this);

            draggableListView.ItemClick += glinkSessionsOnClick;

            // Must come after the adapter is set, because it checks a row by position.
            CheckCurrentSession();

            ActionBar.Title = Texts.getText(5001);
        }

        /// <summary>
        /// A licence-check result is handled whatever the result code, because the licence state
        /// may have changed even if the user backed out. Other results are ignored when canceled.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == SESSION_LICENSE_CHECK)
            {
                CheckLicense();
                createOrSessions();
                return;
            } else if (resultCode == Result.Canceled)
            {
                return;
            }
            // The newly created session is treated as the last entry: the list is refreshed, that
            // row checked and scrolled to, and allowMove makes the settings item prominent on the
            // rebuilt menu.
            if (requestCode == SESSION_NEW)
            {
                ((BaseAdapter)(draggableListView.Adapter)).NotifyDataSetChanged();
                draggableListView.SetItemChecked (sessionNames.Count - 1, true);
                draggableListView.SmoothScrollToPosition (sessionNames.Count - 1);
                allowMove = true;
                createOrSessions();
            }
        }

        /// <summary>
        /// In auto-start mode the activity returns session names to its caller through the result
        /// intent and closes without showing anything.
        /// </summary>
        protected override void OnStart ()
        {
            base.OnStart ();
            if (allowEmulate == true)
            {
                if (startSessions > 0)
                {
                    if (sessionNames.Count > 0)
                    {
                        Intent feedbackIntent = new Intent();
                        feedbackIntent.PutExtra (StringTable.GetString2(1211), (string)sessionNames[0]);
                        if (startSessions > 1)
                        {
                            // With only one session the second extra repeats the first: for names
                            // ["A"] and startSessions 2, both extras carry "A".
                            feedbackIntent.PutExtra (StringTable.GetString2(1198), (string)(sessionNames.Count > 1 ? sessionNames[1] : sessionNames[0]));
                        }
                        SetResult (Result.Ok, feedbackIntent);
                        Finish ();
                        return;
                    }
                }
            }
            ((BaseAdapter)(draggableListView.Adapter)).NotifyDataSetChanged();
        }

        /// <summary>
        /// Loads every session's profile, deletes each from storage, then saves them all again in
        /// the order of sessionNames. The Configuration objects are kept in a list so they are
        /// still available to save after all the deletions.
        /// </summary>
        private void moveSessionsArray ()
        {
            List<Configuration> list = new List<Configuration>();
     
            pendingDeletions = false;
            for (int i = 0; i < sessionNames.Count; i++)
            {
                string name = (string)(sessionNames[i]);
                Configuration cfg = (Configuration)Profile.findProfile (glinkControl.glmain, name, 6, glinkControl.glmain.usePersonalDir);
                list.Add(cfg);
                glinkControl.glmain.server.configHandler.deleteProfile (cfg, glinkControl.glmain.usePersonalDir);
            }
            for (int i = 0; i < list.Count; i++)
            {
                list[i].saveProfile (glinkControl.glmain);
            }
        }

        /// <summary>
        /// Checks the row whose name equals the current configuration's name, for example row 1 for
        /// config "B" and names ["A","B"]. With no match or no configuration it checks row 0, and
        /// with an empty list it checks nothing.
        /// </summary>
        private void CheckCurrentSession ()
        {
            if (sessionNames.Count <= 0)
            {
                return;
            }
            if (glinkControl.glmain.config != null)
            {
                if (glinkControl.glmain.config.name != null)
                {
                    string sessionName = glinkControl.glmain.config.name;
                    for (int i = 0; i < sessionNames.Count; i++)
                    {
                        if (sessionName.Equals ((string)(sessionNames[i])))
                        {
                            draggableListView.SetItemChecked (i, true);
                            return;
                        }
                    }
                }
            }
            //default: check first selection
            draggableListView.SetItemChecked (0, true);
        }

        private void glinkSessionsOnClick (object sender, AdapterView.ItemClickEventArgs e)
        {
        }

        /// <summary>
        /// Builds the menu from licence state and session count. It runs again on every
        /// createOrSessions call, so it must reflect the current state each time.
        /// </summary>
        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            if (glinkControl.glmain.config != null)
            {
                ActionBar.SetDisplayHomeAsUpEnabled (true);
            }
            // When emulation is not allowed, the subtitle shows the server's last message if there
            // is one, and the only action-bar item is help.
            ActionBar.Title = (allowEmulate == true ? Texts.getText(5001) : Texts.getText(5227));
            if (allowEmulate == false)
            {
                string messageString = glinkControl.glmain.server.getLastMessage();
                if (messageString != null && messageString.Length > 0)
                {
                    ActionBar.Subtitle = messageString;
                }
                else
                {
                    ActionBar.Subtitle = Texts.getText(5227);
                }
                addItem(menu, SESSION_HELP, Texts.getText (5228), ShowAsAction.Always | ShowAsAction.WithText, 0, true);
            }
            else
            {
                // With no sessions only "new" is offered, since launch, settings and delete all
                // index into the list by the checked row.
                if (sessionNames.Count <= 0)
                {
                    ActionBar.Subtitle = Texts.getText (5026);
                    addItem(menu, SESSION_NEW, Texts.getText (5016), ShowAsAction.Always | ShowAsAction.WithText, Resource.Drawable.Settings, true);
                }
                else
                {
                    ActionBar.Subtitle = null;
                    addItem(menu, SESSION_DIRECT, Texts.getText (5002), ShowAsAction.Always | ShowAsAction.WithText, Resource.Drawable.Launch, true);
                    // Settings goes on the action bar only right after a new session is created;
                    // otherwise it stays in the overflow.
                    addItem(menu, SESSION_SETTINGS, Texts.getText (5004), ShowAsAction.WithText | (allowMove == true ? ShowAsAction.Always : ShowAsAction.Never), Resource.Drawable.File, true);
                    addItem(menu, SESSION_NEW, Texts.getText (5016), ShowAsAction.WithText, Resource.Drawable.Settings, true);
                    addItem(menu, SESSION_FILE, Texts.getText (5068), ShowAsAction.Never, Resource.Drawable.Delete, true);
                }
            }
            addItem(menu, SESSION_WEB, Texts.getText (5014), ShowAsAction.Never, Resource.Drawable.Help, true);
            // Licence-management entries appear only while emulation is not allowed.
            if (allowEmulate == false)
            {
                addItem(menu, SESSION_ABOUT, Texts.getText (5200) + glinkControl.controller.license, ShowAsAction.Never, 0, true);
                if (File.Exists(glinkControl.glmain.dlgBase.licensesFile))
                {
                    addItem(menu, SESSION_LICENSE, Texts.getText (5229), ShowAsAction.Never, 0, true);
                }
                // Offered when either file exists, matching the two files that SESSION_RELEASE_LIC
                // deletes.
                if (File.Exists(glinkControl.glmain.dlgBase.licensesFile) || File.Exists(DeviceIdFilePath))
                {
                    addItem(menu, SESSION_RELEASE_LIC, Texts.getText (5230), ShowAsAction.Never, 0, true);
                }
                int lastError = glinkControl.glmain.server.getLastError();
                // The load-licence item appears only after DontAllow or ApplicationError stored
                // GLINK_NO_LICENSE_FILE.
                if (lastError == GLINK_NO_LICENSE_FILE)
                {
                    addItem(menu, SESSION_LOAD_LICENSE, Texts.getText (5231), ShowAsAction.Never, 0, true);
                }
            }
            // Clears the one-shot flag set in OnActivityResult, so the next rebuild puts settings
            // back in the overflow.
            allowMove = false;

            return true;
        }
        /// <summary>
        /// Adds an item in group 0 at order 0. A drawableID of 0 means no icon, and visibility is
        /// changed only when false is passed; every call in this class passes true.
        /// </summary>
        private void addItem(IMenu menu, int key, string title, ShowAsAction showAs, int drawableID, bool visible)
        {
            IMenuItem thisItem = menu.Add (0, key, 0, title);
            thisItem.SetShowAsAction (showAs);
            if (drawableID > 0)
            {
                thisItem.SetIcon (drawableID);
            }
            if (visible == false)
            {
                thisItem.SetVisible (visible);
            }
        }


        /// <summary>
        /// Shows a dialog whose single positive button only dismisses it.
        /// </summary>
        private void displayAlert(string displayTitle, string displayMessage)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle (displayTitle);
            builder.SetMessage (displayMessage);
            builder.SetPositiveButton (Texts.getText (5030), (object sender, DialogClickEventArgs arg) => {});
            builder.Create();
            builder.Show();
        }

        /// <summary>
        /// Shows the licence file's text, or a fixed table string when the file is missing,
        /// unreadable or shorter than 10 characters.
        /// </summary>
        private void showLicenseDetails()
        {
            string fileStr = GlinkPrivileges.readFileString(glinkControl.glmain.dlgBase.licensesFile);
            if (fileStr == null || fileStr.Length < 10)
            {
                fileStr = StringTable.GetString2(2259);
            }
            displayAlert(Texts.getText (5233), fileStr);
        }
        /// <summary>
        /// Posts InvalidateOptionsMenu to the UI thread, so the licence callbacks and UI handlers
        /// can all use it to refresh the menu.
        /// </summary>
        private void createOrSessions()
        {
            RunOnUiThread(() => InvalidateOptionsMenu());// << calls OnCreateOptionsMenu
        }
        /// <summary>
        /// Nonzero while some emulation is allowed. The licence paths set it through
        /// setAllowedEmulations, and releasing the licence sets it to 0.
        /// </summary>
        private bool allowEmulate
        {
            get { return (glinkControl.glmain.getAllowedEmulations() != 0); }
        }
        /// <summary>
        /// If the licence now checks out, it just shows a message. Otherwise it opens WebHelp for a
        /// missing licence file or Bomvei for any other error, passing the server's last message.
        /// The SESSION_LICENSE_CHECK request code makes OnActivityResult re-run the check when that
        /// activity returns.
        /// </summary>
        private void displayError ()
        {
            int lastError = glinkControl.glmain.server.getLastError();
            if (CheckLicense() == true)
            {
                displayAlert(Texts.getText (5002), Texts.getText(5232));
            }
            else
            {
                Intent download;
                if (lastError == GLINK_NO_LICENSE_FILE)
                {
                    download = new Intent(this, typeof(WebHelp));
                }
                else
                {
                    download = new Intent(this, typeof(Bomvei));
                }
                // PutExtra returns the same intent, so both extras end up on download; the first
                // extra's value depends on whether the error was GLINK_NO_LICENSE_FILE.
                Intent activity = download.PutExtra(StringTable.GetString2(312), (lastError == GLINK_NO_LICENSE_FILE ? StringTable.GetString2(2320) : StringTable.GetString2(2357)));
                Intent message = download.PutExtra(StringTable.GetString2(1211), glinkControl.glmain.server.getLastMessage());
                StartActivityForResult(download, SESSION_LICENSE_CHECK);
            }
        }
        /// <summary>
        /// Same as displayError except it always opens Bomvei with the second choice of extra,
        /// whatever the last error was.
        /// </summary>
        private void displayOffline()
        {
            int lastError = glinkControl.glmain.server.getLastError();
            if (CheckLicense() == true)
            {
                displayAlert(Texts.getText (5002), Texts.getText(5232));
            }
            else
            {
                Intent download = new Intent(this, typeof(Bomvei));
                Intent activity = download.PutExtra(StringTable.GetString2(312), StringTable.GetString2(2357));
                Intent message = download.PutExtra(StringTable.GetString2(1211), glinkControl.glmain.server.getLastMessage());
                StartActivityForResult(download, SESSION_LICENSE_CHECK);
            }
        }

        /// <summary>
        /// When remote log files are set, settings and new are deferred to a ProfileTask that calls
        /// HandleMenuAction with the same item ID through its callback. Every other item is handled
        /// at once.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            string[] remoteLogfiles = GlinkIViewController.remoteFilePath;
            if (remoteLogfiles != null && remoteLogfiles.Length > 0)
            {
                if (item.ItemId == SESSION_SETTINGS || item.ItemId == SESSION_NEW)
                {
                    new ProfileTask(sharedObjects.ViewController, this, remoteLogfiles, new ProfileTask.ProfileTaskCallback(HandleMenuAction), item.ItemId);
                    return true;
                }
            }
            return HandleMenuAction(item.ItemId);
        }
        /// <summary>
        /// Shared by direct menu picks and ProfileTask callbacks. Pending profile moves are flushed
        /// first, so whatever action follows sees the stored profiles in list order.
        /// </summary>
        internal bool HandleMenuAction(int itemId)
        {
            if (pendingDeletions == true)
            {
                moveSessionsArray ();
            }
            switch (itemId)
            {
                case Android.Resource.Id.Home:
                    Finish ();
                    break;
                // Once emulation is allowed, help and load-licence both just confirm and rebuild
                // the menu; the unlicensed menu is what offers them.
                case SESSION_HELP:
                    if (allowEmulate == true)
                    {
                        displayAlert(Texts.getText (5002), Texts.getText(5232));
                        createOrSessions();
                    }
                    else
                    {
                        displayError ();
                    }
                    break;
                case SESSION_LOAD_LICENSE:
                    if (allowEmulate == true)
                    {
                        displayAlert(Texts.getText (5002), Texts.getText(5232));
                        createOrSessions();
                    }
                    else
                    {
                        displayOffline();
                    }
                    break;
                // Removes both licence files and zeroes the allowed emulations, so the rebuilt
                // menu switches to the unlicensed layout.
                case SESSION_RELEASE_LIC:
                    if (File.Exists(glinkControl.glmain.dlgBase.licensesFile))
                    {
                        File.Delete(glinkControl.glmain.dlgBase.licensesFile);
                    }
                    if (File.Exists(DeviceIdFilePath))
                    {
                        File.Delete(DeviceIdFilePath);
                    }
                    glinkControl.glmain.setAllowedEmulations (0);
                    createOrSessions();
                    break;
                case SESSION_ABOUT:
                    new AboutGlink (glinkControl.controller, this);
                    break;
                case SESSION_LICENSE:
                    showLicenseDetails();
                    break;
                // Hands the checked session's name back to the caller and closes. This relies on a
                // checked row, which CheckCurrentSession provides whenever the list is not empty.
                case SESSION_DIRECT:
                    if (allowEmulate == true)
                    {
                        Intent feedbackIntent = new Intent();
                        feedbackIntent.PutExtra (StringTable.GetString2(1211), (string)sessionNames[draggableListView.CheckedItemPosition]);
                        SetResult (Result.Ok, feedbackIntent);
                        Finish ();
                        return true;
                    }
                    break;
                case SESSION_SETTINGS:
                    // Clears the shared configuration before Settings opens for the checked
                    // session.
                    sharedObjects.configuration = null;
                    Intent settings = new Intent (this, typeof (Settings));
                    settings.PutExtra (StringTable.GetString2(1211), (string)sessionNames[draggableListView.CheckedItemPosition]);
                    this.StartActivity (settings);
                    break;
                case SESSION_NEW:
                    // Uses StartActivityForResult so OnActivityResult can select the new entry.
                    StartActivityForResult (typeof (NewSession), SESSION_NEW);
                    break;
                case SESSION_FILE:
                    deleteSession ();
                    break;
                case SESSION_WEB:
                    Intent license = new Intent (this, typeof (WebHelp));
                    // The help page chosen depends on whether emulation is currently allowed.
                    Intent licenseActivity = license.PutExtra (StringTable.GetString2(312), (allowEmulate == true ? StringTable.GetString2(2400) : StringTable.GetString2(2443)));
                    this.StartActivity (license);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Runs when deletion is confirmed. It returns early if no row is checked or the name is
        /// empty. After the delete, the checked position is pulled back into range: with 3 sessions
        /// and row 2 checked, the count drops to 2, and 2 &gt; 1 moves the check to row 1.
        /// </summary>
        void deleteSessionOnClick (object sender, DialogClickEventArgs e)
        {
            if (draggableListView.CheckedItemPosition < 0)
            {
                return;
            }
            string deleteName = (string)(sessionNames[draggableListView.CheckedItemPosition]);
            if (deleteName == null || deleteName.Length <= 0)
            {
                return;
            }
            Configuration cfg = (Configuration)Profile.findProfile (glinkControl.glmain, deleteName, 6, glinkControl.glmain.usePersonalDir);
            if (cfg != null)
            {
                cfg.delete (glinkControl.glmain);
            }
            ((BaseAdapter)(draggableListView.Adapter)).NotifyDataSetChanged();
            if (draggableListView.CheckedItemPosition > sessionNames.Count - 1)
            {
                draggableListView.SetItemChecked (sessionNames.Count - 1, true);
            }
            createOrSessions();
        }
        /// <summary>
        /// Asks for confirmation, showing the checked session's name. The positive button goes to
        /// deleteSessionOnClick, and the neutral button does nothing.
        /// </summary>
        private void deleteSession ()
        {
            var builder = new AlertDialog.Builder(this);
            AlertDialog.Builder actionTitle = builder.SetTitle (Texts.getText (5068));
            AlertDialog.Builder confirmation = builder.SetMessage ((string)(sessionNames[draggableListView.CheckedItemPosition]));
            AlertDialog.Builder okButton = builder.SetPositiveButton (Texts.getText (5030), deleteSessionOnClick);
            AlertDialog.Builder cancelButton = builder.SetNeutralButton (Texts.getText (5062), (object sender, DialogClickEventArgs arg) => {});
            builder.Create();
            builder.Show();
        }

        /// <summary>
        /// Masking with 0x0F keeps only the low four bits, so the index is always 0–15 and the last
        /// four bytes of Hash are never read. For example, 'c' (0x63) selects index 3.
        /// </summary>
        private static char rotatedChar(int charToRotate)
        {
            charToRotate &= 0x0F;
            return ((char)(Hash[charToRotate] & 0xFF));
        }
        /// <summary>
        /// Checks in a fixed order: the device-id file first (0), then a licence file (2), then a
        /// stored timeout error (3); if none applies it returns 1.
        /// </summary>
        internal static int CheckLicenseState(GlinkMain glmain)
        {
            if (File.Exists(DeviceIdFilePath))
            {
                return (0);
            }
            if (File.Exists(glmain.dlgBase.licensesFile))
            {
                return (2);
            }
            if (glmain.server.getLastError() == GLINK_LICENSE_TIMEOUT)
            {
                return (3);
            }
            return (1);
        }

        /// <summary>
        /// Sits in the same config directory as DeviceIdFilePath but under a different file name.
        /// </summary>
        private static string drmLicensePath
        {
            get
            {
                return (LocalServer.getConfigPath(StringTable.GetString2(2623)) + StringTable.GetString2(2634));
            }
        }
        /// <summary>
        /// Deletes any existing file before writing, so the file holds only deviceId.
        /// </summary>
        internal static void WriteLocalConfig(string deviceId)
        {
            if (File.Exists(drmLicensePath))
            {
                File.Delete(drmLicensePath);
            }
            GlinkPrivileges.writeFile(drmLicensePath, deviceId);
        }
        /// <summary>
        /// Returns whatever readFileString gives for that file.
        /// </summary>
        internal static string LocalConfigContent
        {
            get
            {
                return (GlinkPrivileges.readFileString(drmLicensePath));
            }
        }
        /// <summary>
        /// Written by saveNewDeviceFile and compared in checkLocalLicense; its existence alone also
        /// makes CheckLicenseState return 0.
        /// </summary>
        internal static string DeviceIdFilePath
        {
            get
            {
                return (LocalServer.getConfigPath(StringTable.GetString2(2623)) + StringTable.GetString2(2645));
            }
        }
        /// <summary>
        /// Wraps the device's secure-settings value between two characters taken from Hash, chosen
        /// by its characters at index 4 and index 2, passes it through User's password setter and
        /// getter, and then through DeviceId.getDeviceIdSting. The length check guards those
        /// indexes: a value shorter than 5 gives an empty string, which saveNewDeviceFile rejects.
        /// </summary>
        private static string deviceIDfromDevice(Context context)
        {
            // Get device ID
            string mDevID = Android.Provider.Settings.Secure.GetString (context.ContentResolver, StringTable.GetString2(2662));
            if (mDevID == null || mDevID.Length < 5)
            {
                return (string.Empty);
            }

            // Build device specific string
            StringBuilder str = new StringBuilder();
            str.Append (rotatedChar(mDevID[4]));
            str.Append (mDevID);
            str.Append (rotatedChar(mDevID[2]));
            User user = new User();
            user.setPassword (str.ToString());
            return (DeviceId.getDeviceIdSting (user.getPassword()));
        }
        /// <summary>
        /// Called from Allow, so a successful server check leaves a file that later
        /// checkLocalLicense calls can match without contacting the server. Nothing is written when
        /// the derived ID is shorter than 5 characters.
        /// </summary>
        private void saveNewDeviceFile()
        {
            string deviceID = deviceIDfromDevice((Context)glinkControl.controller);
            if (deviceID == null || deviceID.Length < 5)
            {
                return;
            }

            string devicePath = DeviceIdFilePath;
            if (File.Exists(devicePath))
            {
                File.Delete(devicePath);
            }
            bool writeSuccess = GlinkPrivileges.writeFile(devicePath, deviceID);
        }
        /// <summary>
        /// Unlike deviceIDfromDevice, passes the raw secure-settings value to getDeviceIdSting
        /// without the added characters; it is used for the server logon in the licence-file path.
        /// </summary>
        private static string deviceIDstring(Context context)
        {
            String mDevID = Android.Provider.Settings.Secure.GetString (context.ContentResolver, StringTable.GetString2(2662));

            return (DeviceId.getDeviceIdSting (mDevID));
        }
        /// <summary>
        /// Returns the local result immediately when there is one. Otherwise it builds the checker
        /// once, with a public key chosen by edition, starts CheckAccess and returns false right
        /// away; the real answer comes later through the callbacks. Each such call starts a new
        /// CheckAccess.
        /// </summary>
        private bool CheckLicense ()
        {
            bool? local = checkLocalLicense(glinkControl.glmain, (Context)glinkControl.controller, glinkControl.edition);
            if (local != null)
            {
                return (local.Value);
            }
        
            // Not currently verified, so try license server
            if (mChecker == null)
            {
                // We're using a strict policy.
                StrictPolicy policy = new StrictPolicy ();
                string publicKey;

                if (glinkControl.edition == 1)
                {
                    publicKey = StringTable.GetString2(2683);
                }
                else if (glinkControl.edition == 3)
                {
                    publicKey = StringTable.GetString2(3469);
                 }
                 else if (glinkControl.edition == 2)
                {
                    publicKey = StringTable.GetString2(4255);
                }
                else if (glinkControl.edition == 99)
                {
                    publicKey = StringTable.GetString2(5041);
                }
                else
                {
                    publicKey = string.Empty;
                }
                mChecker = new LicenseChecker ((Context)glinkControl.controller, policy, publicKey);
            }
            // Call check on the LicenseChecker
            mChecker.CheckAccess (this);
                    
            return (false);
        }
        /// <summary> The steps of the licence check that need no Activity, taken by GlinkApi.start too: the device-id file,
        /// a licence file, the lite version. Null when only the Google Play check can tell. </summary>
        internal static bool? checkLocalLicense(GlinkMain glmain, Context context, int edition)
        {
            // A matching device file grants the edition's emulation count. A file that does not
            // match falls through to the licence-file and lite checks rather than failing.
            if (File.Exists(DeviceIdFilePath))
            {
                string devicePath = DeviceIdFilePath;
                string fileLine = GlinkPrivileges.readFileString(devicePath);
                if (fileLine != null && fileLine.Length > 0)
                {
                    if (fileLine.Equals(deviceIDfromDevice(context)) == true)
                        {
                            glmain.setAllowedEmulations (minimumEmulations(edition));
                        
                            return (true);
                        }
                }
            }
            // With a licence file present, the result is whatever the server logon returns, so
            // this path never yields null.
            if (File.Exists(glmain.dlgBase.licensesFile))
            {
                return (glmain.server.logon (deviceIDstring(context)));
            }
            if (GlinkIViewController.liteVersion == true)
            {
                glmain.setAllowedEmulations (minimumEmulations(edition));
                return (true);
            }
            // Null tells CheckLicense that only the licence server can decide.
            return (null);
        }
        /// <summary>
        /// Maps edition to an emulation count: 1 gives 1, 2 gives 64, 3 gives 128, 99 gives 255,
        /// and any other edition gives 0, which leaves allowEmulate false.
        /// </summary>
        private static int minimumEmulations(int edition)
        {
            int result = 0;
            if (edition == 1)
            {
                result = 1;
            }
            else if (edition == 3)
            {
                result = 128;
            }
            else if (edition == 2)
            {
                result = 64;
            }
            else if (edition == 99)
            {
                result = 255;
            }
            return (result);
        }
        
        #region ILicenseCheckerCallback implementation

        /// <summary>
        /// Stores the device file so future checks pass locally, clears the last error, grants the
        /// edition's emulations and rebuilds the menu.
        /// </summary>
        public void Allow (PolicyServerResponse response)
        {
            saveNewDeviceFile();
            glinkControl.glmain.server.setLastError(0, string.Empty);
            glinkControl.glmain.setAllowedEmulations (minimumEmulations(glinkControl.edition));
            createOrSessions();
        }

        /// <summary>
        /// Retry is stored as GLINK_NO_LICENSE_FILE, with the server-contact error code as text;
        /// any other refusal is stored as GLINK_LICENSE_TIMEOUT. Allowed emulations are left
        /// unchanged.
        /// </summary>
        public void DontAllow (PolicyServerResponse response)
        {
            if (response == PolicyServerResponse.Retry)
            {
                glinkControl.glmain.server.setLastError(GLINK_NO_LICENSE_FILE, string.Empty + ServerResponseCode.ErrorContactingServer);
            }
            else
            {
                glinkControl.glmain.server.setLastError(GLINK_LICENSE_TIMEOUT, string.Empty);
            }
            createOrSessions();
        }

        /// <summary>
        /// NotMarketManaged maps to GLINK_LICENSE_TIMEOUT and every other error code to
        /// GLINK_NO_LICENSE_FILE, with the code's name kept as the last message.
        /// </summary>
        public void ApplicationError (CallbackErrorCode errorCode)
        {
            string logData = string.Empty + errorCode;
            glinkControl.glmain.server.setLastError(errorCode == CallbackErrorCode.NotMarketManaged ? GLINK_LICENSE_TIMEOUT : GLINK_NO_LICENSE_FILE, logData);
            createOrSessions();
        }

        #endregion
    }
}
