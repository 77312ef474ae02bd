using System.Text;
using System.Threading;
using Android.App;
using no.gallavo.glink;
using Xunit;

namespace GlinkA.Tests
{
	public class VtEmulatorTests
	{
		/// <summary>The lite edition's Telnet session (VT emulation), connected to the loopback host.</summary>
		private static GlinkMain Connect(LoopbackHost vt, out AndroidHost host)
		{
			host = App.Start("no.gallavo.GlinkVTlite");
			host.Item("SelectSession_ListView", 0);
			host.Menu("Connect");
			host.SetText("host", "127.0.0.1");
			host.SetText("port", vt.Port.ToString());
			host.PressDialog("OK");
			GlinkMain gm = App.Glink(host);
			Assert.True(App.WaitFor(host, () => gm.com != null && gm.com.isComGoing()));
			return gm;
		}

		private static string Row(GlinkMain gm, int y, int x, int n)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < n; i++)
				sb.Append((char)gm.screen.moveCharFromScreen(y, x + i));
			return sb.ToString();
		}

		[Fact]
		public void HostBytesReachTheScreenWithTheirAttributes()
		{
			var sent = new ManualResetEventSlim();
			using var vt = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("Hello\r\nWorld\r\nLine3\u001b[6;1Hx\u001b[3b\u001b[5;10HAt\u001b[1;31mRed\u001b[0m!\u001b[2;1H\u001b[K\u001b[3;3H\u001b[1K\u001b[7mR"));
				sent.Set();
				LoopbackHost.ReadUntil(s, "never");
			});
			GlinkMain gm = Connect(vt, out AndroidHost host);
			Assert.True(sent.Wait(5000));
			Assert.True(App.WaitFor(host, () => gm.screen.moveCharFromScreen(2, 2) == 'R'));

			Assert.Equal("Hello", Row(gm, 0, 0, 5));
			Assert.Equal("     ", Row(gm, 1, 0, 5));   // CSI K: erased to the end of line
			Assert.Equal("  Re3", Row(gm, 2, 0, 5));   // CSI 1K: erased to the cursor, then reverse 'R'
			Assert.Equal("AtRed!", Row(gm, 4, 9, 6)); // CSI 5;10H
			Assert.Equal("xxxx ", Row(gm, 5, 0, 5)); // CSI 3b: the last character three more times
			int normal = gm.screen.moveAttFromScreen(4, 9);
			// bold red: red; the monochrome map draws bold in the screen text colour (no placeholder adds intensity)
			Assert.Equal(4, gm.screen.moveAttFromScreen(4, 11) & (Screen.SAT_BOLD | Screen.SAT_FOREGROUND));
			Assert.Equal(normal, gm.screen.moveAttFromScreen(4, 14)); // SGR 0
			Assert.NotEqual(normal, gm.screen.moveAttFromScreen(2, 2)); // SGR 7
			Assert.Equal((3, 2), (gm.emu.getCursorPos().X, gm.emu.getCursorPos().Y));
		}

		[Fact]
		public void KeysComeOutAsTheirBytesAndToggleConnectReconnects()
		{
			string got = null;
			using var vt = new LoopbackHost(s =>
			{
				got = LoopbackHost.ReadUntil(s, "\u001b[A");
				LoopbackHost.ReadUntil(s, "never");
			});
			GlinkMain gm = Connect(vt, out AndroidHost host);
			host.TypeText("ls");
			host.Key("Enter");
			host.Key("Up");
			Assert.True(App.WaitFor(host, () => got != null));
			Assert.EndsWith("ls\r\n\u001b[A", System.Text.RegularExpressions.Regex.Replace(got, "\u00ff[\u00fb-\u00fe].", "")); // less the telnet negotiation

			gm.commands.commands[13].actionPerformed(); // disconnect
			Assert.True(App.WaitFor(host, () => !gm.com.isComGoing()));
			gm.commands.commands[44].actionPerformed(); // toggle connect while not connected: connect again, asking for the host again
			Assert.True(App.WaitFor(host, () => host.OpenDialog != null));
			host.PressDialog("OK");
			Assert.True(App.WaitFor(host, () => gm.com.isComGoing()));
		}
	}
}
