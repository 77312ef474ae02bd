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
	public class LpdTraceKeysAndTextsTests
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

		// ---- LPD: a printer nobody answers on 127.0.0.1:515, or none named, gives the printer error; the session goes on ----

		[Theory]
		[InlineData("127.0.0.1", "Printer host unknown or not reachable")]
		[InlineData(null, "No printer host name")]
		public void UnreachableLpdPrinterShowsItsErrorAndTheSessionGoesOn(string server, string status)
		{
			using var vt = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("Hi\r\n\u001b[5iInvoice 42\r\n\u001b[4iBye\r\n"));
				LoopbackHost.ReadUntil(s, "never");
			});
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = Connect(host, vt, p => { p.type = "LPD"; p.lpdServerName = server; });
			Assert.True(App.WaitFor(host, () => host.Screen().Contains("Bye")));
			Assert.Contains("statusline TextView \"" + status + "\"", host.Screen());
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
		[InlineData("VT", 14, "Alternative input")]	// the Keyboard row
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
	}
}
