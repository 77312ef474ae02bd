/*
 * Shows the server's connection details as a list of label and value rows. OnCreate takes the
 * current GlinkControl from the application object and fills optionCells from
 * status.serverCertInfo. It uses the key=value layout when SSH is on without SSL and the tab-field
 * layout otherwise, then hands the list to SslCertAdapter.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using System.Linq;
using no.gallavo.glink;
using no.gallavo.glinkui;

namespace GlinkI
{
	[Activity (Label = "Connection is encrypted")]			
	public class SslCert : Activity
	{
		private SharedObjects Singleton;
		private ListView mainLv;
		private GlinkControl bc;
		private List<OptionCell> optionCells = new List<OptionCell> ();


		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			Singleton = (SharedObjects)ApplicationContext;
			bc = Singleton.currentControl;
			SetContentView (Resource.Layout.sslcert);
			mainLv = FindViewById<ListView> (Resource.Id.mylist3);
			mainLv.ChoiceMode = ChoiceMode.Single;
			if (!bc.glmain.config.com.useSSL && bc.glmain.config.com.useSSH)
				createCerificatePage ();
			else
				createErrCerificatePage ();
			mainLv.Adapter = new SslCertAdapter (this, optionCells);

			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.Title = Texts.getText (4048);
			ActionBar.Subtitle = Intent.GetStringExtra ("ServerName");
		}

		private void createErrCerificatePage()
		{
			// Fields are tab-separated. For "a\tb\tc" the rows are a title, a under text 4051, b
			// under text 4052, and c with no label.
			string[] data = bc.glmain.status.serverCertInfo.Split (new char[]{'\t'});

			optionCells.Add (new OptionCell (Texts.getText (4050), true));
			if (data == null)
				optionCells.Add (new OptionCell (string.Empty, Texts.getText(4049), string.Empty));
			if (data.Count () > 0)
				optionCells.Add (new OptionCell (string.Empty, Texts.getText(4051), data [0]));
			if (data.Count () > 1)
				optionCells.Add (new OptionCell (string.Empty, Texts.getText(4052), data [1]));
			if (data.Count () > 2) {
				for (int i = 2; i < data.Count (); i++) {
					optionCells.Add (new OptionCell (string.Empty, string.Empty, data [i]));
				}
			}
		}

		private void createCerificatePage()
		{
			string[] data = bc.glmain.status.serverCertInfo.Split (new char[]{'\t'});

			optionCells.Add (new OptionCell (Texts.getText (4036), true));
			if (data == null)
				optionCells.Add (new OptionCell (string.Empty, Texts.getText(4053), string.Empty));
			for (int i = 0; i < data.Count (); i++) {
				// Each field is split on '='. Fields without '=' are skipped, and for "k=v=w" only
				// v is shown.
				string[] props = data [i].Split (new char[] { '=' });
				if (props.Count () > 1)
					optionCells.Add (new OptionCell (string.Empty, props [0], props [1]));
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
				// The up arrow closes the page; the method returns true for every item.
				case Android.Resource.Id.Home:
					Finish ();
                    break;
			}
            return true;
        }


	}
}
