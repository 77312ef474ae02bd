using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Android.App;
using no.gallavo.glink;
using no.gallavo.glink.Emulation2;
using Xunit;

namespace GlinkA.Tests
{
	public class BullTests
	{
		private static string B(params int[] bytes) => new string(bytes.Select(b => (char)b).ToArray());

		private static void Send(NetworkStream s, string bytes) => LoopbackHost.Send(s, Encoding.Latin1.GetBytes(bytes));

		private const string Eor = "\xff\xef", Ga = "\xff\xf9", Header = "`\0  \x02";

		/// <summary>The lite edition's one session made a Bull one (host and emulation profile), connected to the loopback host.</summary>
		private static GlinkMain Connect(LoopbackHost bull, string hostProfile, string emuType, out AndroidHost host)
		{
			AndroidHost a = host = App.Start("no.gallavo.GlinkVTlite");
			string dir = Path.Combine(a.DataDir, "personal", "glink");
			Assert.True(App.WaitFor(a, () => File.Exists(Path.Combine(dir, "Sessions"))));
			File.WriteAllText(Path.Combine(dir, "Sessions"), "[Telnet]\n" + hostProfile);
			File.WriteAllText(Path.Combine(dir, "Emulation"), "[Default]\nemu.type=" + emuType + "\n");
			a.Item("SelectSession_ListView", 0);
			a.Menu("Connect");
			Assert.True(App.WaitFor(a, () => a.OpenDialog != null));
			a.SetText("host", "127.0.0.1");
			a.SetText("port", bull.Port.ToString());
			a.PressDialog("OK");
			GlinkMain gm = App.Glink(a);
			Assert.True(App.WaitFor(a, () => gm.com != null && gm.com.isComGoing()));
			return gm;
		}

		private static bool Shows(AndroidHost host, string text) => App.WaitFor(host, () => host.TerminalLines().Any(l => l.Contains(text)));

		/// <summary>A TNVIP host: asks the terminal type, sends one record (header, data, EOR, GA: the turn), then
		/// collects the records the terminal sends.</summary>
		private static LoopbackHost Tnvip(string screen, StringBuilder got)
		{
			return new LoopbackHost(s =>
			{
				LoopbackHost.ReadUntil(s, B(255, 251, 24));
				Send(s, B(255, 250, 24, 1, 255, 240));
				lock (got)
					got.Append(LoopbackHost.ReadUntil(s, B(255, 251, 0)));
				Send(s, Header + screen + Eor + Ga);
				while (true)
				{
					string r = LoopbackHost.ReadUntil(s, Eor);
					if (r.Length == 0)
						break;
					lock (got)
						got.Append(r);
					Send(s, Header + Eor + Ga);
				}
			});
		}

		private static bool Got(AndroidHost host, StringBuilder got, string text) => App.WaitFor(host, () => { lock (got) return got.ToString().Contains(text); });

		/// <summary>DKU over TNVIP: the terminal type goes in the TTYPE reply; FF and DC3 (row, column + 0x20) place the host's
		/// text; Transmit sends the typed text in a record, F1/F10/F12 send ESC [ 1 u, ESC [ : u, ESC [ &lt; u.</summary>
		[Fact]
		public void DkuSessionOverTnvipShowsTheScreenAndSendsTransmitAndFunctionKeys()
		{
			var got = new StringBuilder();
			using LoopbackHost bull = Tnvip("\x0c\x13\x20\x20HELLO DKU\x13\x22\x20NAME:", got);
			GlinkMain gm = Connect(bull, "com.type=TNVIP\ncom.telnettype=DKU7107\n", "DKU", out AndroidHost host);
			Assert.IsType<DkuEmulator>(gm.emu);
			Assert.True(Shows(host, "HELLO DKU"));
			Assert.True(Got(host, got, B(255, 250, 24, 0) + "DKU7107" + B(255, 240)));
			Assert.True(App.WaitFor(host, () => !gm.emu.isKeybLocked()));
			host.TypeText("BOB");
			host.Key("Enter");
			Assert.True(Shows(host, "NAME:BOB"));
			Assert.True(Got(host, got, Header + "BOB" + Eor));
			foreach (string f in new[] { "F1", "F10", "F12" })
			{
				host.Key(f);
				host.Wait(300);
			}
			Assert.True(Got(host, got, Header + "\x1b[1u" + Eor + Header + "\x1b[:u" + Eor + Header + "\x1b[<u" + Eor));
		}

		/// <summary>VIP over TNVIP: ESC [ 0 o … ESC [ 1 o mark input fields, ESC M turns on forms mode; Tab goes to the next
		/// field and Transmit sends the input fields (HT between every field, protected ones empty).</summary>
		[Fact]
		public void VipSessionOverTnvipSendsTheFormsFields()
		{
			var got = new StringBuilder();
			using LoopbackHost bull = Tnvip("\x0c\x13\x20\x20HELLO VIP\x13\x22\x20NAME:\x1b[0o          \x1b[1o\x13\x23\u0020AGE:\x1b[0o   \x1b[1o\x1bM\x13\x22\x25", got);
			GlinkMain gm = Connect(bull, "com.type=TNVIP\ncom.telnettype=VIP7800\n", "VIP", out AndroidHost host);
			Assert.IsType<EmuVIP>(gm.emu);
			Assert.True(Shows(host, "HELLO VIP"));
			Assert.True(App.WaitFor(host, () => gm.emu.getVipMode() == 2 && !gm.emu.isKeybLocked()));
			host.TypeText("BOB");
			host.Key("Tab");
			host.TypeText("42");
			host.Key("Enter");
			Assert.True(App.WaitFor(host, () => gm.emu.readField(4).TrimEnd() == "AGE:42"));
			Assert.True(Got(host, got, Header + "BOB\t\t42\t" + Eor));
		}

		/// <summary>Host bytes of DKU over TNVIP (the emulator's screen): DC3 addressing, FF clearing, and an ETX in the data
		/// that is not the protocol's (GA) holding the rest back until the real one.</summary>
		[Theory]
		[InlineData("\x13\x20\u0025ABC", "     ABC")]
		[InlineData("XYZ\x0c" + "ABC", "ABC")]
		[InlineData("\u000cA\x03" + "B", "A")]
		[InlineData("\x1b[;;;;;;;;;;;;;;;;c" + "ABC", "ABC")]
		public void DkuHostStream(string screen, string line)
		{
			using LoopbackHost bull = Tnvip(screen + "\x13\x30\u0020END", new StringBuilder());
			GlinkMain gm = Connect(bull, "com.type=TNVIP\n", "DKU", out AndroidHost host);
			Assert.True(App.WaitFor(host, () => !gm.emu.isKeybLocked()));
			Assert.Equal(line, gm.emu.readField(1).TrimEnd());
		}

		/// <summary>A G-Gate host (2-byte length, type, data): Init, Hello, Init, Ack, InitAck, a status Init, then the screen
		/// in a TurnSwitch. Transmit and F2 go back in TurnSwitch packets (204); "$*$" text goes as a command (3).</summary>
		[Fact]
		public void GgateSessionShowsTheScreenAndSendsTheTurn()
		{
			var got = new StringBuilder();
			using var bull = new LoopbackHost(s =>
			{
				void Packet(int type, string data) => Send(s, B((data.Length + 1) >> 8, (data.Length + 1) & 255, type) + data);
				string Read()
				{
					byte[] b = new byte[3];
					if (s.Read(b, 0, 2) < 2)
						return null;
					byte[] p = new byte[b[0] << 8 | b[1]];
					for (int n = 0; n < p.Length; n += s.Read(p, n, p.Length - n)) { }
					string r = p[0] + ":" + Encoding.Latin1.GetString(p, 1, p.Length - 1) + "|";
					lock (got)
						got.Append(r);
					return r;
				}
				Read();
				Packet(100, B(0, 2));
				Read();
				Packet(100, B(0, 0));
				Read();
				Packet(101, B(0, 0));
				Packet(100, B(0, 1) + "READY");
				Packet(204, "\x0c\x13\x20\x20HELLO GGATE\x13\x22\x20NAME:");
				for (string r; (r = Read()) != null; )
					if (r.StartsWith("204:"))
						Packet(204, "");
			});
			GlinkMain gm = Connect(bull, "com.type=GGATE\n", "VIP", out AndroidHost host);
			Assert.True(Shows(host, "HELLO GGATE"));
			Assert.True(App.WaitFor(host, () => host.Screen().Contains("READY") && !gm.emu.isKeybLocked()));
			host.TypeText("BOB");
			host.Key("Enter");
			Assert.True(Got(host, got, "204:BOB|"));
			host.Key("F2");
			Assert.True(Got(host, got, "204:\x1b[2u|"));
			host.TypeText("$*$ST");
			host.Key("Enter");
			Assert.True(Got(host, got, "3:$*$ST|"));
			lock (got)
			{
				Assert.StartsWith("0:\x03TYPE", got.ToString());
				Assert.Contains("\nUSER=;glink\n", got.ToString());	// the logged-on user's name
			}
		}
	}
}
