using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using Android.App;
using GlinkI;
using no.gallavo.glink;
using no.gallavo.glink.config;
using Xunit;

namespace GlinkA.Tests
{
	public class Issue24SlipsTests
	{
		/// <summary>The lite edition's VT session, its printer profile set up, connected to the host.</summary>
		private static GlinkMain Connect(AndroidHost host, LoopbackHost vt, System.Action<Print> printer = null)
		{
			GlinkMain gm = App.Glink(host);
			host.Menu("Connect");
			printer?.Invoke(gm.config.print);
			host.SetText("port", vt.Port.ToString());
			host.PressDialog("OK");
			Assert.True(App.WaitFor(host, () => gm.com != null && gm.com.isComGoing()));
			return gm;
		}

		// ---- LPD: a printer nobody answers on 127.0.0.1:515 gives the printer error; the session goes on ----

		[Fact]
		public void UnreachableLpdPrinterShowsItsErrorAndTheSessionGoesOn()
		{
			using var vt = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("Hi\r\n\u001b[5iInvoice 42\r\n\u001b[4iBye\r\n"));
				LoopbackHost.ReadUntil(s, "never");
			});
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = Connect(host, vt, p => { p.type = "LPD"; p.lpdServerName = "127.0.0.1"; });
			Assert.True(App.WaitFor(host, () => host.Screen().Contains("Bye")));
			Assert.Contains("statusline TextView \"Printer host unknown or not reachable\"", host.Screen());
			Assert.True(gm.com.isComGoing());
		}

		// ---- debug trace: the hex dump's rows are numbered by their byte offset ----

		[Fact]
		public void TraceDumpRowsCountTheirOffsets()
		{
			using var vt = new LoopbackHost(s =>
			{
				LoopbackHost.ReadUntil(s, "a");
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!\r\n"));
				LoopbackHost.ReadUntil(s, "never");
			});
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = Connect(host, vt);
			string trace = gm.server.fileDebugPath();
			File.Delete(trace);
			host.Menu("Debug");
			host.TypeText("a");
			Assert.True(App.WaitFor(host, () => File.Exists(trace) && File.ReadAllText(trace).Contains("*6789!")));
			host.Menu("Debug");
			string dump = File.ReadAllText(trace);
			Assert.Contains("\r\n00000  41 42 ", dump);
			Assert.Contains("\r\n00010  51 52 ", dump);
			Assert.Contains("\r\n00020  36 37 ", dump);
		}

		// ---- the Edit key dialog's buttons ----

		[Fact]
		public void EditKeyDialogHasOkAndCancel()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			host.Menu("Settings");
			host.Item("lv_settings", 7);
			host.Menu("Add keys");
			host.Item("glFnKeyBarList", 0);
			host.Menu("Add selected keys");
			host.Menu("Edit key");
			Assert.Contains("  buttons: [OK] [Cancel]", host.Screen());
		}

		// ---- option names of the Printer and DKU settings have their texts ----

		[Theory]
		[InlineData("VT", 13, "Font size")]
		[InlineData("DKU", 3, "Cursor forward")]
		public void SettingsScreensHaveNoMissingTexts(string emulation, int settingsItem, string label)
		{
			AndroidHost host = App.Start("no.gallavo.Glinklite");
			GlinkMain gm = App.Glink(host);
			Profile emu = Profile.findProfile(gm, "Default", Profile.EMULATION_PROFILE, true);
			emu.setValue("emu.type", (object)emulation);
			emu.saveProfile(gm);
			host.Menu("Settings");
			host.Item("lv_settings", settingsItem);
			string screen = host.Screen();
			Assert.Contains(label, screen);
			Assert.DoesNotContain("Missing text", screen);
		}

		// ---- activation: "activated" only when the server's licence file was saved ----

		[Theory]
		[InlineData(false, "Activate license", "Glink is now activated.")]
		[InlineData(true, "Activation failed", "System.UnauthorizedAccessException")]
		public void ActivationSaysActivatedOnlyWhenTheLicenceFileIsSaved(bool unwritable, string title, string message)
		{
			AndroidHost host = App.Start();
			GlinkMain gm = App.Glink(host);
			string answer = "Please enter keycode: not a licence";
			using LoopbackHost server = new LoopbackHost(s =>
			{
				LoopbackHost.ReadUntil(s, "deviceModel=");
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + answer.Length + "\r\n\r\n" + answer));
			});
			if (unwritable)
				Directory.CreateDirectory(gm.dlgBase.licensesFile); // a folder where the file would go
			Hashtable ini = (Hashtable)typeof(Loader).GetField("iniParams", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gm.getApplet());
			ini["activationserver"] = "http://127.0.0.1:" + server.Port;
			host.Menu("Activate");
			for (int i = 1; i <= 4; i++)
				host.SetText("ActivationEditText" + i, "ABCD");
			host.Tap("ActivateButton");
			Assert.True(App.WaitFor(host, () => host.OpenDialog != null));
			Assert.Contains("dialog: " + title + "\n  message: " + message, host.Screen());
			Assert.Equal(!unwritable, File.Exists(gm.dlgBase.licensesFile));
			Assert.Equal(0, gm.getAllowedEmulations());
		}
	}
}
