/*
 * Collects an activation code from the user and exchanges it with the server for a license file.
 * The code is typed into four fields, or pasted into them from the clipboard. The button handler
 * joins the fields and hands the code to a worker thread, which checks the device id and the code.
 * It then POSTs the device id, the code, the OS version and the model, and saves a successful
 * reply as the licenses file. Dialogs and the title-bar spinner are always posted to the UI
 * thread, because the worker thread drives them.
 */
using System;
using System.Text;

using Android.App;
using Android.OS;
using Android.Views.Animations;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Content.Res;
using Android.Provider;
using no.gallavo.glink;
using no.gallavo.glink.misc;
using no.gallavo.glink.utils;
using no.gallavo.glinkui;
using System.Threading;
using System.Net;
using System.IO;

namespace GlinkI
{
    [Activity(Label = "Glink activation")]			
    public class Bomvei : Activity
    {
        /// <summary>
        /// The application object cast to SharedObjects; it supplies currentControl and the server
        /// base address used by the request.
        /// </summary>
        private SharedObjects so;
        /// <summary>
        /// Controller taken from so in OnCreate; clipboard access and the licenses file path are
        /// reached through it.
        /// </summary>
        private GlinkControl gc;
        private const int BackMenu = 1;
        /// <summary>
        /// Id of the single item OnCreateOptionsMenu adds; selecting it opens WebHelp at the
        /// activation how-to page.
        /// </summary>
        private const int HelpMenu = 99;

        public Bomvei()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            // AdjustPan pans the window instead of resizing it, so the input fields stay visible
            // when the keyboard opens.
            Window.SetSoftInputMode(SoftInput.AdjustPan);
            // Must come before SetContentView, or Android throws; it enables the indeterminate
            // title progress that setInProgess toggles.
            this.RequestWindowFeature(WindowFeatures.IndeterminateProgress);

            // so and gc have to be set before initView wires the handlers that use them.
            this.so = (SharedObjects)this.ApplicationContext;
            this.gc = so.currentControl;
            
            SetContentView(Resource.Layout.activate);

            this.ActionBar.Title = Texts.getText(5208);
            this.ActionBar.SetDisplayHomeAsUpEnabled(true);
            
            initView();
        }

        private void initView() {
            TextView deviceIdTextView = (TextView)FindViewById(Resource.Id.deviceIdTextView);
            deviceIdTextView.Text = Texts.getText(5209);
            ((TextView)FindViewById<Button>(Resource.Id.ActivateButton)).Text = Texts.getText(5228);
            ((TextView)FindViewById<Button>(Resource.Id.FromClipboardButton)).Text = Texts.getText(10009);
            FindViewById<Button>(Resource.Id.ActivateButton).Click += activateButton_Click;
            FindViewById<Button>(Resource.Id.FromClipboardButton).Click += FromClipboardButton_Click;
        
            setInProgess(false);
        }

        /// <summary>
        /// Text shorter than 16 characters is ignored. Longer text has dashes removed, then spaces
        /// if it is still too long, and the first 16 characters fill the fields in groups of four.
        /// For example, "ABCD-EFGH-IJKL-MNOP" (19 characters) becomes ABCD, EFGH, IJKL, MNOP.
        /// </summary>
        void FromClipboardButton_Click(object sender, EventArgs e) {
            ClipboardManager manager = (ClipboardManager)gc.controller.GetSystemService(Activity.ClipboardService);
            if (manager != null) {
                if (manager.Text != null) {
                    string clip = manager.Text;
                    if (clip.Length < 16) {
                        return;
                    }
                    // Separators are stripped only when the text is too long, so a 16-character
                    // text containing a dash is used as is.
                    if (clip.Length > 16) {
                        clip = clip.Replace("-", String.Empty);
                    }
                    if (clip.Length > 16) {
                        clip = clip.Replace(" ", String.Empty);
                    }
                    // Stripping can drop below 16 characters, in which case the fields are left
                    // untouched.
                    if (clip.Length < 16) {
                        return;
                    }
                    ((EditText)FindViewById(Resource.Id.ActivationEditText1)).Text = clip.Substring(0, 4);
                    ((EditText)FindViewById(Resource.Id.ActivationEditText2)).Text = clip.Substring(4, 4);
                    ((EditText)FindViewById(Resource.Id.ActivationEditText3)).Text = clip.Substring(8, 4);
                    ((EditText)FindViewById(Resource.Id.ActivationEditText4)).Text = clip.Substring(12, 4);
                }
            }
        }

        /// <summary>
        /// Wrapped in RunOnUiThread because do_keycode calls it from the worker thread.
        /// </summary>
        private void setInProgess(Boolean inprogress) {
            RunOnUiThread(delegate() {
                SetProgressBarIndeterminateVisibility(inprogress);    
            });
        }

        void activateButton_Click(object sender, EventArgs e) {
            string keycode = ((EditText)FindViewById(Resource.Id.ActivationEditText1)).Text;
            keycode += ((EditText)FindViewById(Resource.Id.ActivationEditText2)).Text;
            keycode += ((EditText)FindViewById(Resource.Id.ActivationEditText3)).Text;
            keycode += ((EditText)FindViewById(Resource.Id.ActivationEditText4)).Text;
            // A joined code of fewer than four characters is sent on as an empty string, which
            // do_keycode then rejects through its length check.
            if (keycode == null || keycode.Length < 4)
            {
                keycode = string.Empty;
            }
            // The network call blocks, so it runs off the UI thread.
            thread_do_keycode(keycode);
        }

        private void onActivationSelectedOk(object sender, DialogClickEventArgs e) {
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            AddMenu(menu, HelpMenu, Texts.getText(5014), ShowAsAction.Always, 0, true);
            return true;
            
        }

        /// <summary>
        /// Adds the item in group 0 at order 0. An icon is set only for a positive resource id, and
        /// visibility is touched only when hiding, since items start visible.
        /// </summary>
        private void AddMenu(IMenu menu, int menuItem, string titletext, ShowAsAction showas, int iconResourceId, bool visible)
        {
            IMenuItem refreshMenuItem = menu.Add(0,menuItem,0, titletext);
            refreshMenuItem.SetShowAsAction(showas);
            if (iconResourceId > 0) {
                IMenuItem iws = refreshMenuItem.SetIcon(iconResourceId);
            }
            if (!visible) {
                refreshMenuItem.SetVisible(visible);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId)
            {
                case BackMenu:
                    this.Finish();
                    break;
                case HelpMenu:
                    Intent Web = new Intent(this, typeof(WebHelp));
                    Web.PutExtra("LocalURL", "?q=node/laptop_activation_howto");
                    // The subtitle and the local URL travel as extras for WebHelp to read.
                    Intent wi = Web.PutExtra("SubTitle", Texts.getText(5208));
                    this.StartActivity(Web);
                    break;
                // Home is the up arrow enabled in OnCreate; finishing returns to the previous
                // activity.
                case Android.Resource.Id.Home:
                    this.Finish();
                    break;
                default:
                    break;
            }
            return true;
        }

        private void onActivationFinishedOk(object sender, DialogClickEventArgs e) {
            Finish();
        }

        /// <summary>
        /// The builder is set up on the calling thread and shown on the UI thread. The OK button
        /// finishes the activity only when shouldFinish is true; otherwise it just dismisses the
        /// dialog.
        /// </summary>
        private void myMessageBox(string value, string text, Boolean shouldFinish) {
            AlertDialog.Builder messageBox = new AlertDialog.Builder(this);
            messageBox.SetTitle(value);
            messageBox.SetMessage(text);
            messageBox.SetPositiveButton(Texts.getText(5030), shouldFinish ? new EventHandler<DialogClickEventArgs>(onActivationFinishedOk) : null);
            RunOnUiThread(delegate() {
                AlertDialog alert = messageBox.Create();
                messageBox.Show();
            });
        }

        private void myMessageBox(string value, string text) {
            myMessageBox(value, text, false);
        }

        /// <summary>
        /// Reads ANDROID_ID through the controller's content resolver on every access. A null or
        /// short id is returned unchanged so do_keycode can reject it; otherwise
        /// DeviceId.getDeviceIdSting transforms it.
        /// </summary>
        private string deviceId { get {

                string androidId = Android.Provider.Settings.Secure.GetString(so.currentControl.controller.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

                if (androidId == null || androidId.Length < 5) { // for å være sikker på at vi ikker får crash, og uansett ikke kan aktivere
                    return androidId;
                }
                string s = DeviceId.getDeviceIdSting(androidId);
                return s;

            }
        }

        /// <summary>
        /// Puts a space before every fourth character after the first, e.g. "ABCDEFGHIJ" becomes
        /// "ABCD EFGH IJ".
        /// </summary>
        private string formatDeviceId(string inForm)
        {
            string formed = string.Empty;
            for (int i = 0; i < inForm.Length; i++) {
                if (i > 0) {
                    if (i % 4 == 0) {
                        formed += (char)32;
                    }
                }
                formed += inForm[i];
            }
            return formed;
        }
        
        private void thread_do_keycode(string keycode) {
            // The thread is not joined; results reach the user only through dialogs.
            Thread t = new Thread(delegate() { do_keycode(keycode); });
            t.Name = "do_keycode thread";
            t.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It rejects a missing device id, handles two special
        /// checksums, requires 16 characters, then posts the request and stores the license.
        /// </summary>
        private void do_keycode(string keycode) {
            /* vi har foreløpig bare en eneste ting å gjøre med keycode'n:
             * sende den til grunnvollen sammen med deviceidt, for å få tilbake enten en activation key eller en feilmelding.
            */

            if (this.deviceId == null || this.deviceId.Length < 5) {
                myMessageBox(Texts.getText(5211), "What the fuck?\n"+ this.deviceId);
                return;
            }

            // Adds up the UTF-16 code units of the keycode characters.
            int sum = 0;
            foreach (int b in keycode) {
                sum += b;
            }

            // For a sum of 252 or 317 no activation is attempted and the spaced device id is
            // shown; 317 also copies the raw id to the clipboard. This test runs before the length
            // check, so any code with these sums lands here.
            if (sum == 252 || sum == 317) {
                if (sum == 317) {
                    ClipboardManager cbman = (ClipboardManager)gc.controller.GetSystemService(Activity.ClipboardService);
                    if (cbman != null) {
                        cbman.Text = this.deviceId;
                    }
                }
                myMessageBox(Texts.getText(5211), Texts.getText(5212) + formatDeviceId(this.deviceId));
                return;
            }
            // Every other code must be exactly 16 characters.
            if (keycode.Length != 16) {
                myMessageBox(Texts.getText(5211), Texts.getText(5212));
                return;
            }

            string osVersion = Android.OS.Build.VERSION.Release;
            string deviceModel = Android.OS.Build.Model;

            // The fields go to the server base address from so as form-urlencoded key=value pairs.
            string url = this.so.server + "/greg_android.php?getLicenseFile";
            string data = "deviceid="+this.deviceId + 
                "&keyavailable=" + keycode + 
                "&osversion=" + osVersion + 
                "&deviceModel=" + deviceModel;
            // The spinner is cleared at the end on both success and exception, since the catch
            // block does not return.
            setInProgess(true);
            try {
                WebRequest reg = System.Net.WebRequest.Create(url);
                
                reg.Method = "POST";
                reg.ContentLength = data.Length;
                reg.ContentType = "application/x-www-form-urlencoded"; 
                WebHeaderCollection Headers = reg.Headers;
                Headers.Add("apikey", "YOUR_API_KEY");
                
                Stream ReqStream = reg.GetRequestStream();
                StreamWriter SWriter = new StreamWriter(ReqStream);
                SWriter.Write(data);
                SWriter.Close();
                
                Stream std = reg.GetResponse().GetResponseStream();
                // The reply is decoded as ISO-8859-1 before it is inspected or stored.
                StreamReader reader = new StreamReader(std, Encoding.GetEncoding("iso8859-1"));
                string licResponse = reader.ReadToEnd();
                reader.Close();
                
                // A reply starting with "Please enter keycode:" counts as the license content and
                // is written whole; any other reply is shown to the user as the server's message.
                if (licResponse.StartsWith("Please enter keycode:")) {
                    // The folder is created first so that writing the file cannot fail on a
                    // missing directory; CreateDirectory does nothing if it already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(this.gc.glmain.dlgBase.licensesFile));
                    bool ok = GlinkPrivileges.writeFile(this.gc.glmain.dlgBase.licensesFile, licResponse);
                    if (ok) {
                        // The keycode is saved to local config only after the license file is
                        // written, and the success dialog then closes the activity.
                        Sessions.WriteLocalConfig(keycode);
                        myMessageBox(Texts.getText(5208), Texts.getText(5210), true);
                    } else {
                        myMessageBox(Texts.getText(5211), GlinkPrivileges.getLastError());
                    }
                } else {
                    myMessageBox("Please respond:", licResponse);
                }
                

            }
            catch (Exception eex)
            {
                // Any failure in the request or the file write is reported by its message, and the
                // activity stays open for another try.
                myMessageBox(Texts.getText(5211), eex.Message);
            }
            setInProgess(false);
        }

    }

}
