using System;
using System.IO;
using System.Reflection;
using Android.App;
using no.gallavo.glink.utils;
using ProServer;
using Xunit;

namespace GlinkA.Tests
{
	// in Pro-server mode a wrong password in glink.ini ends in the logon refusal, not in the session list;
	// so does a Pro server that is not running, with the connection's error.
	public class ProLogonTests
	{
		[Theory]
		[InlineData(true, "Missing or wrong user name or password")]
		[InlineData(false, "Cannot connect to host: : Connection refused")]
		public void ARefusedOrUnreachableProServerShowsWhyAndNoSessionList(bool running, string status)
		{
			string folder = Path.Combine(Path.GetTempPath(), "glink-pro-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "config"));
			File.WriteAllText(Path.Combine(folder, "config", "Logons"), "1:glink:" + Crypt.encrypt("glink") + ":0:0:Glink:0\n");
			using var pro = new GlinkProServer(folder);
			int port = pro.Port;
			if (!running)
				pro.Dispose();
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			// the app's assets with the shipped glink.ini, its password wrong (or the server stopped) and host=/port= added
			string assets = Path.Combine(folder, "Assets");
			foreach (string f in Directory.GetFiles(host.AssetsDir, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(assets, Path.GetRelativePath(host.AssetsDir, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			string ini = Path.Combine(assets, "glink.ini");
			File.WriteAllText(ini, File.ReadAllText(ini).Replace("password=glink", running ? "password=wrong" : "password=glink") + "host=127.0.0.1\nport=" + port + "\n");
			typeof(AndroidHost).GetField("<AssetsDir>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, assets);

			host.Launch(host.FindActivity("GlinkI.GlinkIViewController"));
			string screen = host.Screen();
			Assert.Contains("activity: GlinkI.GlinkIViewController", screen);
			Assert.Contains("statusline TextView \"" + status, screen);
			Assert.Contains("Sessions (disabled)", screen);
			Assert.DoesNotContain("exception", screen);
			if (running)
				Assert.Contains("10 glink", pro.Log);
		}
	}
}
