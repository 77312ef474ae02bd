/*
 * Activity that shows a help page or web address in a WebView, chosen by the "LocalURL" extra of
 * the intent that starts it. Addresses starting with http, https or ftp load directly. Any other
 * value is a path, resolved against an imported baseUrl setting if there is one, or else against
 * the app assets with a language-specific file tried first. A path ending in GlinkI_Excluded_Node
 * adds an action-bar item that opens the app's store page. Back steps through the WebView history
 * before closing, and mailto links go to MailtoWebViewClient.
 */
using System;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.App;
using Android.Runtime;
using Glink.Internal;
using no.gallavo.glink;

namespace GlinkI
{
    [Android.App.Activity(Label = "Help")]
    public class WebHelp : Android.App.Activity
    {
        private WebView     webView;
        private string      localUrl;
        private bool        showMenu;
        private const int   ActionMenuItem = 1;
        private bool        initialMode    = true;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The LocalURL extra is required, because the next line calls EndsWith on it.
            localUrl = Intent.GetStringExtra("LocalURL");
            // This flag controls both the title text and whether the options menu gets its item.
            showMenu = localUrl.EndsWith("GlinkI_Excluded_Node");
            SetContentView(Resource.Layout.Browser);
            webView = FindViewById<WebView>(Resource.Id.webview);
            webView.Settings.JavaScriptEnabled = true;

            // The scheme check ignores case; for direct web loads the action bar shows the URL
            // itself.
            if(localUrl.ToLower().StartsWith("http://") || localUrl.ToLower().StartsWith("https://") || localUrl.ToLower().StartsWith("ftp://"))
            {
                webView.LoadUrl(localUrl);
                ActionBar.Title = localUrl;
            }
            else 
            {
                // The base is joined to the path by plain concatenation, so baseUrl must supply
                // any separator between them.
                string _baseImport = ImportConfigs.GetSetting("baseUrl");
                if (_baseImport != null)
                {
                    webView.LoadUrl(_baseImport + localUrl);
                }
                else
                {
                    // Only the asset branch tries a language-specific file.
                    localUrl = checkForLocal(localUrl);
                    webView.LoadUrl("file:///android_asset/" + localUrl);
                }
                ActionBar.Title = showMenu? Texts.getText(5015) : Texts.getText(5014);
            }
            webView.SetWebViewClient(new MailtoWebViewClient(this));

            string subTitle = Intent.GetStringExtra("SubTitle");
            // A subtitle is set only when the extra is present and non-empty.
            if(subTitle != null && subTitle.Length > 0) ActionBar.Subtitle = subTitle;
            ActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public override void OnBackPressed()
        {
            // Walks back through the pages loaded in the WebView before leaving the activity.
            if(webView.CanGoBack()) webView.GoBack();
            else base.OnBackPressed(); 
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
                case ActionMenuItem:
                    ShowAndroidSettings();
                    break;
            }
            // Reports every item as handled, including ids it does not recognise.
            return true;
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The item's label is text 5015 followed by the app label.
            if (showMenu) CreateMenu(menu, ActionMenuItem, Texts.getText(5015) + ApplicationInfo.LoadLabel(PackageManager), Android.Views.ShowAsAction.Always | Android.Views.ShowAsAction.WithText, 0, true);
            return true;
        }
        void CreateMenu(IMenu cMenu, int iMenuitem, string strMenuText, ShowAsAction viewAction, int iImage, bool bVisible)
        {
            var item = cMenu.Add(0, iMenuitem, 0, strMenuText);
            item.SetShowAsAction(viewAction);
            // An icon is set only for a positive resource id, and the item is hidden only when
            // bVisible is false.
            if (iImage > 0) item.SetIcon(iImage);
            if (!bVisible) item.SetVisible(bVisible);
        }
        void ShowAndroidSettings()
        {
            string appPackageName = Application.Context.PackageName;
            
            // Cuts four characters off the end, using the length of the activity's PackageName, to
            // form the store id.
            appPackageName        = appPackageName.Substring(0, PackageName.Length - 4);

            try
            {
                // Tries the market: scheme first. If no app handles it, the catch block opens the
                // web store page instead. NewTask is needed because the activity is started from
                // the application context.
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id="+appPackageName)); /// get from playstore
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id="+appPackageName)); /// loads without Google Play Store.
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
        }
        string checkForLocal(string url)
        {
            System.IO.Stream stream = null;

            // A null key or "eng" keeps the path unchanged.
            if (Texts.languageKey == null || Texts.languageKey.Equals("eng")) /// default language English
            {
                return url;
            }

            // Rewrites every "help/" in the path. With key "nor", "help/emu/vt.html" becomes
            // "help/nor_emu/vt.html".
            string localUrl = url.Replace("help/", "help/" + Texts.languageKey + "_"); /// eg help/en_others...

            try
            {
                // Opening the asset serves as an existence test. Any failure falls through to
                // return the original path.
                stream = Assets.Open(localUrl);
                if(stream != null)
                {
                    stream.Close();
                    return localUrl;
                }
            }
            catch(Exception)
            {
                /// do nothing
            }

            return url; /// file does not exist
        }
    }
}
