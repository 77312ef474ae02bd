using System.Collections;
using System.IO;
using System.Reflection;
using Android.App;
using GlinkI;
using LicenseVerificationLibrary;
using LicenseVerificationLibrary.Policy;
using no.gallavo.glink;
using Xunit;

namespace GlinkA.Tests
{
	// The full edition (default package) has no licence here: every check refuses and nothing is allowed.
	public class LicenceTests
	{
		static string DeviceIdFile => (string)typeof(Sessions).GetProperty("DeviceIdFilePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		[Fact]
		public void NewUserOfTheFullEditionGetsTheUnlicensedSessionList()
		{
			AndroidHost host = App.Start();
			GlinkMain gm = App.Glink(host);
			Assert.IsType<Sessions>(host.Top);
			Assert.Contains("title: No valid license\nsubtitle: ErrorContactingServer\nmenu: Activate | Help | About Glink \n", host.Screen());
			Assert.Equal(0, gm.getAllowedEmulations());
			// Without a licence file the local check answers "no licence file"
			Assert.False(gm.server.logon("x"));
			Assert.Equal(LocalServer.ERRNO_NOLICFILE, gm.server.getLastError());
		}

		[Theory]
		[InlineData(false, "Invalid license", "Show license | Release license")]
		[InlineData(true, "ErrorContactingServer", "Release license | Load license file")]
		public void MadeUpLicenceOrDeviceFileIsRefusedAndCanBeReleased(bool deviceFile, string subtitle, string entries)
		{
			AndroidHost host = App.Start();
			GlinkMain gm = App.Glink(host);
			string file = deviceFile ? DeviceIdFile : gm.dlgBase.licensesFile;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "made up, issued by nobody");
			host.Menu("Activate");
			host.Back(); // back in the list, the licence is checked again
			Assert.Contains("subtitle: " + subtitle + "\nmenu: Activate | Help | About Glink  | " + entries + "\n", host.Screen());
			Assert.Equal(0, gm.getAllowedEmulations());
			if (!deviceFile)
			{
				host.Menu("Show license");
				Assert.Contains("dialog: License\n  message: made up, issued by nobody", host.Screen());
				host.PressDialog("OK");
			}
			host.Menu("Release license");
			Assert.False(File.Exists(file));
			Assert.DoesNotContain("Release license", host.Screen());
		}

		[Theory]
		[InlineData(true, 99, true)]
		[InlineData(false, 100, false)]
		public void PlayLicensingAnswersLeaveNothingAllowed(bool dontAllowRetry, int error, bool loadLicenceEntry)
		{
			AndroidHost host = App.Start();
			GlinkMain gm = App.Glink(host);
			Sessions sessions = (Sessions)host.Top;
			if (dontAllowRetry)
				sessions.DontAllow(PolicyServerResponse.Retry);
			else
				sessions.ApplicationError(CallbackErrorCode.NotMarketManaged);
			host.Wait(50);
			Assert.Equal(error, gm.server.getLastError());
			Assert.Equal(0, gm.getAllowedEmulations());
			Assert.Equal(loadLicenceEntry, host.Screen().Contains("| Load license file"));
		}

		// Activation: a short key code stays on the device; a refused connection and a server's answer are shown as they come;
		// "activated" only when the server's licence file was saved (which is not a licence that passes the check).
		[Theory]
		[InlineData("ABCD", null, "Activation failed", "Enter the 16-character key code.")]
		[InlineData("ABCDEFGHIJKLMNOP", null, "Activation failed", "Connection refused")]
		[InlineData("ABCDEFGHIJKLMNOP", "Unknown key code", "Please respond:", "Unknown key code")]
		[InlineData("ABCDEFGHIJKLMNOP", "Please enter keycode: not a licence", "Activate license", "Glink is now activated.")]
		[InlineData("ABCDEFGHIJKLMNOP", "Please enter keycode: not a licence", "Activation failed", "System.UnauthorizedAccessException", true)]
		public void ActivationIsRefusedOrSaysActivatedOnlyWhenTheFileIsSaved(string keycode, string answer, string title, string message, bool unwritable = false)
		{
			AndroidHost host = App.Start();
			GlinkMain gm = App.Glink(host);
			string request = null;
			using LoopbackHost server = new LoopbackHost(s =>
			{
				request = LoopbackHost.ReadUntil(s, "deviceModel=");
				byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + answer.Length + "\r\n\r\n" + answer);
				s.Write(reply, 0, reply.Length);
			});
			int port = server.Port;
			if (answer == null)
				server.Dispose(); // nobody listens on the port any more
			if (unwritable)
				Directory.CreateDirectory(gm.dlgBase.licensesFile); // a folder where the file would go
			Hashtable ini = (Hashtable)typeof(Loader).GetField("iniParams", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gm.getApplet());
			ini["activationserver"] = "http://127.0.0.1:" + port;
			host.Menu("Activate");
			Assert.IsType<Bomvei>(host.Top);
			for (int i = 0; i < 4 && i * 4 < keycode.Length; i++)
				host.SetText("ActivationEditText" + (i + 1), keycode.Substring(i * 4, 4));
			host.Tap("ActivateButton");
			Assert.True(App.WaitFor(host, () => host.OpenDialog != null));
			Assert.Contains("dialog: " + title + "\n  message: " + message, host.Screen());
			if (answer != null)
				Assert.Contains("deviceid=" + no.gallavo.glink.misc.DeviceId.getDeviceIdSting(host.AndroidId) + "&keyavailable=ABCDEFGHIJKLMNOP", request);
			Assert.Equal(message == "Glink is now activated.", File.Exists(gm.dlgBase.licensesFile));
			Assert.Equal(0, gm.getAllowedEmulations());
		}

		// A lite edition, chosen by the package name, runs without a licence with its edition's emulations.
		[Fact]
		public void LiteEditionRunsWithItsEmulations()
		{
			AndroidHost host = App.Start("no.gallavo.Glink3270lite");
			Assert.Contains("title: Sessions\nmenu: Connect | Settings | New session | Delete session | Help\n", host.Screen());
			Assert.Equal(64, App.Glink(host).getAllowedEmulations());
			Assert.False(File.Exists(DeviceIdFile));
		}
	}
}
