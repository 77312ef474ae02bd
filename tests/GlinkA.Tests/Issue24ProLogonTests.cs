using System;
using System.IO;
using System.Reflection;
using Android.App;
using no.gallavo.glink.utils;
using ProServer;
using Xunit;

namespace GlinkA.Tests
{
	// Issue #24: in Pro-server mode a wrong password in glink.ini ends in the logon refusal, not in the session list.
	public class Issue24ProLogonTests
	{
		[Fact]
		public void WrongPasswordInProServerModeShowsTheLogonRefusal()
		{
			string folder = Path.Combine(Path.GetTempPath(), "glink-pro-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "config"));
			File.WriteAllText(Path.Combine(folder, "config", "Logons"), "1:glink:" + Crypt.encrypt("glink") + ":0:0:Glink:0\n");
			using var pro = new GlinkProServer(folder);
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			// the app's assets with the shipped glink.ini, its password wrong and host=/port= added
			string assets = Path.Combine(folder, "Assets");
			foreach (string f in Directory.GetFiles(host.AssetsDir, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(assets, Path.GetRelativePath(host.AssetsDir, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			string ini = Path.Combine(assets, "glink.ini");
			File.WriteAllText(ini, File.ReadAllText(ini).Replace("password=glink", "password=wrong") + "host=127.0.0.1\nport=" + pro.Port + "\n");
			typeof(AndroidHost).GetField("<AssetsDir>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, assets);

			host.Launch(host.FindActivity("GlinkI.GlinkIViewController"));
			string screen = host.Screen();
			Assert.Contains("activity: GlinkI.GlinkIViewController", screen);
			Assert.Contains("statusline TextView \"Missing or wrong user name or password\"", screen);
			Assert.Contains("10 glink", pro.Log);
		}
	}
}
