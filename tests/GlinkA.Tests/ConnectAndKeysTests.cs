/*
 * Each test runs the VT lite package against a LoopbackHost that first sends "up\r\n" and then
 * records every byte the terminal sends. Some tests write a profile file into the app's data
 * folder before connecting, so the session starts with that setting. Each test then uses
 * App.WaitFor to poll the screen, the connection or the recorded bytes. The StringBuilder is
 * shared between the loopback reader thread and the test thread, so both sides lock it. Sent
 * removes three-byte telnet option commands, so the assertions compare only the bytes produced by
 * keys.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android.App;
using no.gallavo.glink;
using Xunit;

namespace GlinkA.Tests
{
	// connect again after a failed connect, the launcher's editing keys, Tab in TTY, key click, the user's own disconnect.
	public class ConnectAndKeysTests
	{
		/// <summary>A loopback host that greets and collects what the terminal sends (less the telnet negotiation).</summary>
		static LoopbackHost Collecting(StringBuilder seen) => new LoopbackHost(s =>
		{
			// The greeting gives the tests a line starting with "up" to wait for, which shows that
			// data flows from the host to the screen.
			LoopbackHost.Send(s, Encoding.ASCII.GetBytes("up\r\n"));
			var b = new byte[1];
			// Reads one byte at a time until Read returns 0 when the connection closes, and keeps
			// each byte as a char in arrival order.
			while (s.Read(b, 0, 1) == 1)
				lock (seen)
					seen.Append((char)b[0]);
		});

		static string Sent(StringBuilder seen)
		{
			lock (seen)
				return System.Text.RegularExpressions.Regex.Replace(seen.ToString(), "\u00ff[\u00fb-\u00fe].", "");
		}

		// every connection type (TNVIP's own SetComGoing returns early when nothing changes)
		[Theory]
		[InlineData("Telnet")]
		[InlineData("TNVIP")]
		public void RefusedConnectLeavesConnectEnabledAndTheRightPortConnects(string type)
		{
			// Binding to port 0 makes the OS pick a free port; stopping the listener right away
			// leaves that port closed, so a connect to it is refused.
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int refused = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			var seen = new StringBuilder();
			using LoopbackHost loop = Collecting(seen);
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			File.WriteAllText(Path.Combine(host.DataDir, "personal", "glink", "Sessions"), "[Telnet]\ncom.type=" + type + "\ncom.servername=@127.0.0.1:23\n");
			GlinkMain gm = App.Glink(host);
			// The same refused port is tried twice, so the second attempt proves that the first
			// failure left Connect usable and again reported "Cannot connect".
			foreach (int port in new[] { refused, refused })
			{
				App.Connect(host, port);
				Assert.True(App.WaitFor(host, () => host.Screen().Contains("Cannot connect")));
			}
			// After two failures, a connect to the listening port must report no error and end
			// with the connection going.
			Assert.DoesNotContain("error", App.Connect(host, loop.Port));
			Assert.True(App.WaitFor(host, () => gm.com.isComGoing()), host.Screen());
		}

		[Fact]
		public void EditingKeysSendTheirVtSequencesAndDeleteFollowsDeleteSendsBackspace()
		{
			var seen = new StringBuilder();
			using LoopbackHost loop = Collecting(seen);
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			App.Connect(host, loop.Port);
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Exists(l => l.StartsWith("up"))));
			// In order these give ESC[1~, ESC[4~, ESC[5~, ESC[6~, ESC[2~ and ESC[3~, which are the
			// first six parts of expected.
			foreach (string k in new[] { "Home", "End", "PageUp", "PageDown", "Insert", "Delete" })
				host.Key(k);
			// Changed on the live config with no reconnect, so only the second Delete comes out as
			// the closing "\b".
			App.Glink(host).config.emu.vtDelToBs = true;
			host.Key("Delete");
			const string expected = "\u001b[1~\u001b[4~\u001b[5~\u001b[6~\u001b[2~\u001b[3~\b";
			// Exact equality, so one stray byte fails the test; the message shows what did arrive.
			Assert.True(App.WaitFor(host, () => Sent(seen) == expected, 5000), Sent(seen));
		}

		[Fact]
		public void TabReachesATtyHost()
		{
			var seen = new StringBuilder();
			using LoopbackHost loop = Collecting(seen);
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			// Written before connecting so the session is created with TTY emulation.
			File.WriteAllText(Path.Combine(host.DataDir, "personal", "glink", "Emulation"), "[Default]\nemu.type=TTY\n");
			App.Connect(host, loop.Port);
			Assert.True(App.WaitFor(host, () => App.Glink(host).com.isComGoing()));
			host.Key("Tab");
			Assert.True(App.WaitFor(host, () => Sent(seen) == "\t", 5000), Sent(seen));
		}

		// Function keys "Click" (command 111, key click) and F1 (key 20): F1 clicks once key click is on.
		[Fact]
		public void KeyClickCommandMakesTheNextKeyClick()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			File.WriteAllText(Path.Combine(host.DataDir, "personal", "glink", "ToolBar"), "[Default]\nfkeybar_key0=111,Click\nfkeybar_key1=20,F1\n");
			host.Item("SelectSession_ListView", 0);
			host.Menu("Connect");
			// Waits until the function key bar shows the "Click" key before tapping any key.
			Assert.True(App.WaitFor(host, () => host.Screen().Contains("TextView \"Click\"")));
			// Played is a shared static list, so it is cleared under its lock to keep earlier
			// sounds out of the count.
			lock (Android.Media.AudioManager.Played)
				Android.Media.AudioManager.Played.Clear();
			try
			{
				host.Tap("F1");
				// With key click still off, F1 plays nothing.
				Assert.Empty(Android.Media.AudioManager.Played);
				host.Tap("Click");
				host.Tap("F1");
				Assert.Equal(new[] { "effect KeyClick" }, Android.Media.AudioManager.Played);
			}
			finally
			{
				// soundType is private static state, so it is reset in finally; otherwise key
				// click would stay on for later tests in the same process.
				typeof(GlinkI.GlinkIViewController).GetField("soundType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
			}
		}

		[Fact]
		public void UsersDisconnectDoesNotSayClosedByHost()
		{
			var seen = new StringBuilder();
			using LoopbackHost loop = Collecting(seen);
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = App.Glink(host);
			App.Connect(host, loop.Port);
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Exists(l => l.StartsWith("up"))));
			host.Wait(300);		// the read thread waits in its read again
			host.Menu("Disconnect");
			// Gives the disconnect time to finish before the status and screen are checked.
			host.Wait(500);
			// The error code COMERROR_NETDISCONNECT must not be set for a disconnect the user
			// asked for.
			Assert.NotEqual(no.gallavo.glink.ui.Status.COMERROR_NETDISCONNECT, gm.status.getError());
			Assert.DoesNotContain("closed by host", host.Screen());
		}
	}
}
