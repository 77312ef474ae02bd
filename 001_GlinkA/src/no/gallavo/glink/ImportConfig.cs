/*
 * An Android activity registered for view intents on content, file, http and https URIs. It keeps
 * the intent's URI and shows a WebView whose links open in that same view. The options menu then
 * offers either an import item or, for some URIs, an alert instead. Import reads the URI's data
 * over HTTP or through the content resolver and passes it to ImportConfigs.ImportFromStream with a
 * config folder path. On success it clears the current control's cached config DB and session
 * list, and every alert's OK button closes the activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.IO;
using System.Net;

namespace no.gallavo.glink
{
	using Uri = Android.Net.Uri;
	using WebView = Android.Webkit.WebView;
	using GlinkControl = no.gallavo.glinkui.GlinkControl;
	using SharedObjects = GlinkI.SharedObjects;
	using ImportConfigs = GlinkI.ImportConfigs;
	using MyIoStream = GlinkI.MyIoStream;

	[Activity(Label = "Import configurations")]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[] { "content", "file", "http", "https" })]
	public class ImportConfig : Activity
	{

		private WebView mWebView;

		private string serverName;

		private const int menu_exit_id = 1;

		private Uri mIntent;

		private SharedObjects sharedObjects;

		private GlinkControl cpd;

		private string exitText = Texts.getText(5115);

		private string alertNoTextData = Texts.getText(5162);

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// When the application context yields no SharedObjects, cpd stays null, which later
			// selects the local server's config path.
			sharedObjects = (SharedObjects) this.ApplicationContext;
			if (sharedObjects != null)
			{
				cpd = sharedObjects.currentControl;
			}
			// Later steps read the URI from mIntent, so it is captured before the intent's own
			// data is cleared.
			mIntent = Intent.Data;
			if (mIntent != null)
			{
				this.Intent.SetData(null);
			}
			serverName = Glink.Internal.StringTable.GetString2(37408);
			SetContentView(Resource.Layout.browser);
			mWebView = (WebView) FindViewById(Resource.Id.webview);
			mWebView.Settings.JavaScriptEnabled = true;
			// The start page URL is a string table entry with serverName appended.
			mWebView.LoadUrl(Glink.Internal.StringTable.GetString2(8494) + serverName);
			mWebView.SetWebViewClient(new Glink.Internal.LinkWebViewClient());
			ActionBar.Subtitle = exitText;
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}

		public override void OnBackPressed()
		{
			// Back walks the WebView history first; the activity handles back only when no earlier
			// page remains.
			if (mWebView.CanGoBack())
			{
				mWebView.GoBack();
			}
			else
			{
				base.OnBackPressed();
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// IndexOf must be above 0, so a match at the very start of the URI does not count; on
			// a match the import item is never added and an alert opens.
			if (mIntent != null && (mIntent.ToString().IndexOf(Glink.Internal.StringTable.GetString2(37459)) > 0 || mIntent.ToString().IndexOf(Glink.Internal.StringTable.GetString2(37468)) > 0))
			{
				alert(Texts.getText(5234), Texts.getText(5235));
			}
			else
			{
				createMenuItem(menu, menu_exit_id, Texts.getText(5065), ShowAsAction.Always | ShowAsAction.WithText, 0, true);
			}
			return true;
		}

		private void createMenuItem(IMenu m, int itemId, string itemText, ShowAsAction show, int iconRef, bool enabled)
		{
			IMenuItem mi = m.Add(0, itemId, 0, itemText);
			mi.SetShowAsAction(show);
			// An iconRef of 0 means no icon, and enabled false hides the item rather than greying
			// it.
			if (iconRef > 0)
			{
				mi.SetIcon(iconRef);
			}
			if (!enabled)
			{
				mi.SetVisible(enabled);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					// app icon in action bar clicked; go home
					Finish();
					break;
				case menu_exit_id:
					importTextkunne();
					break;
			}
			return true;
		}

		// Every alert built by alert uses this as its positive button, so success, failure and the
		// no-data message all finish the activity.
		private void doExit(object sender, DialogClickEventArgs e)
		{
			Finish();
		}

		private void alert(string title, string message)
		{
			AlertDialog.Builder ad = new AlertDialog.Builder(this);
			AlertDialog.Builder adb = ad.SetTitle(title);
			AlertDialog.Builder ads = ad.SetMessage(message);
			AlertDialog.Builder adp = ad.SetPositiveButton(Texts.getText(5030), doExit);
			AlertDialog d = ad.Create();
			AlertDialog shown = ad.Show();
		}

		private void importTextkunne()
		{
			if (mIntent == null)
			{
				alert(alertNoTextData, Texts.getText(5236));
			}
			else
			{
				string scheme = mIntent.Scheme;
				// The http test is a lowercase prefix match covering https, while the other two
				// schemes must equal the string table entries exactly.
				bool isHttpIntent = scheme.ToLower().StartsWith(Glink.Internal.StringTable.GetString2(8434));
				if (Glink.Internal.StringTable.GetString2(37477).Equals(scheme) || Glink.Internal.StringTable.GetString2(37492).Equals(scheme) || isHttpIntent)
				{
					try
					{
						MyIoStream mis = null;
						Stream inn = null;
						if (isHttpIntent)
						{
							mis = new MyIoStream(WebRequest.Create(mIntent.ToString()).GetResponse().GetResponseStream());
						}
						else
						{
							ContentResolver cr = ApplicationContext.ContentResolver;
							inn = cr.OpenInputStream(mIntent);
							if (inn == null)
							{
								// A null stream ends the import silently, with no alert.
								return;
							}
							mis = new MyIoStream(inn);
						}
						// Without a current control the local server's import folder is used;
						// otherwise the path comes from the control's server for its user.
						string serverPath = cpd == null ? LocalServer.getConfigPath(ImportConfigs.ConfigFolderName) : (string) cpd.glmain.server.getConfigPath(string.Empty, cpd.glmain.user);
						ImportConfigs.ImportFromStream(mis, serverPath);
						if (inn != null)
						{
							inn.Close();
						}
						if (cpd != null && cpd.glmain != null)
						{
							// Clearing these cached objects means the imported configurations are
							// not shadowed by previously loaded data.
							cpd.glmain.configDB = null;
							cpd.glmain.dlgBase.glinkSessions = null;
						}
						alert(exitText, Texts.getText(5237));
					}
					catch (Exception ex)
					{
						// Any failure in reading or importing shows the exception message instead
						// of the success text.
						alert(Texts.getText(5238), ex.Message);
					}
				}
			}
		}
	}
}

namespace Glink.Internal
{
	using WebView = Android.Webkit.WebView;

	internal class LinkWebViewClient : Android.Webkit.WebViewClient
	{
		public LinkWebViewClient()
		{
		}


		/// <summary>
		/// Loading the URL in the same view and returning true keeps every clicked link inside this
		/// WebView.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			view.LoadUrl(url);
			return true;
		}
	}
}
