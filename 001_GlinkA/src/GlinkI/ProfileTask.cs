using System;
using System.IO;
using System.Net;
using System.Threading;
using Android.App;
using Android.Widget;
using no.gallavo.glinkui;

namespace GlinkI
{
	// Before the session settings are opened or a session is made, imports the configuration bundles named
	// in GlinkIViewController.remoteFilePath (file paths or URLs, in the ImportConfigs format) into the
	// configuration directory on a worker thread, then runs the menu action that asked on the UI thread.
	public class ProfileTask
	{
		public delegate bool ProfileTaskCallback(int itemId);

		private Activity activity;
		private string[] remoteFiles;
		private ProfileTaskCallback callback;
		private int itemId;

		public ProfileTask(GlinkIViewController controller, Activity activity, string[] remoteFiles, ProfileTaskCallback callback, int itemId)
		{
			this.activity = activity;
			this.remoteFiles = remoteFiles;
			this.callback = callback;
			this.itemId = itemId;
			Thread t = new Thread(run);
			t.Name = "ProfileTask";
			t.Start();
		}

		private void run()
		{
			GlinkControl gc = ((SharedObjects)activity.ApplicationContext).currentControl;
			string error = null;
			try
			{
				string cfgPath = (string)gc.glmain.server.getConfigPath(string.Empty, gc.glmain.user);
				foreach (string f in remoteFiles)
				{
					if (string.IsNullOrEmpty(f))
					{
						continue;
					}
					Stream s;
					if (f.StartsWith("http://") || f.StartsWith("https://") || f.StartsWith("ftp://"))
					{
						s = WebRequest.Create(f).GetResponse().GetResponseStream();
					}
					else
					{
						s = File.OpenRead(f.StartsWith("file://") ? new Uri(f).LocalPath : f);
					}
					ImportConfigs.ImportFromStream(new MyIoStream(s), cfgPath);
				}
				// Imported once: later edits are not overwritten; the databases and session list are read again
				GlinkIViewController.remoteFilePath = null;
				gc.glmain.configDB = null;
				gc.glmain.dlgBase.glinkSessions = null;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			activity.RunOnUiThread(() =>
			{
				if (error != null)
				{
					Toast.MakeText(activity, error, ToastLength.Long).Show();
				}
				callback(itemId);
			});
		}
	}
}
