using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android.App;
using no.gallavo.glink;
using Xunit;

namespace GlinkA.Tests
{
	// the start and a Telnet session with VT emulation. The lite edition's package name passes the
	// session list's licence check (as the code has it); its default session "Telnet" (Assets config/dbg)
	// asks host and port ("@127.0.0.1:23"), which the dialog points at a loopback telnet host.
	public class TelnetTests
	{
		const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;

		static AndroidHost Connect(int port)
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			App.Connect(host, port);	// the session list's Connect (SESSION_DIRECT) on the checked session
			return host;
		}

		static byte[] Bytes(params object[] parts) => parts.SelectMany(p => p is string s ? Encoding.ASCII.GetBytes(s) : new[] { Convert.ToByte(p) }).ToArray();

		static void Expect(NetworkStream stream, byte[] expected)
		{
			byte[] got = new byte[expected.Length];
			for (int n = 0, r; n < got.Length; n += r)
				if ((r = stream.Read(got, n, got.Length - n)) <= 0)
					throw new Exception("connection closed");
			if (!got.SequenceEqual(expected))
				throw new Exception("expected " + BitConverter.ToString(expected) + " got " + BitConverter.ToString(got));
		}

		[Fact]
		public void TelnetSessionShowsHostTextAndTypedLineReachesHost()
		{
			bool done = false;
			using var loop = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Bytes(IAC, DO, 24, IAC, SB, 24, 1, IAC, SE));
				LoopbackHost.ReadUntil(s, "vt220");
				LoopbackHost.Send(s, Bytes("\x1b[2J\x1b[HGlink \x1b[1mtest\x1b[0m host\r\n\x1b[3;5Hlogin: "));
				LoopbackHost.ReadUntil(s, "hello\r\n");
				LoopbackHost.Send(s, Bytes("\r\nWelcome, hello\r\n"));
				done = true;
				s.Read(new byte[1], 0, 1);
			});
			AndroidHost host = Connect(loop.Port);
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Any(l => l.StartsWith("    login:"))), string.Join("\n", host.TerminalLines()));
			Assert.Equal("Glink test host", host.TerminalLines()[0].TrimEnd());

			host.TypeText("hello");
			host.Key("Enter");
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Any(l => l.StartsWith("Welcome, hello"))), string.Join("\n", host.TerminalLines()));
			Assert.True(done);
			Assert.Null(loop.Failure);
		}

		// ComTelnet's answers: its first offer, then host option requests in turn (terminal type = the session's com.telnettype).
		[Fact]
		public void TelnetOptionRequestsGetComTelnetsAnswers()
		{
			bool done = false;
			using var loop = new LoopbackHost(s =>
			{
				Expect(s, Bytes(IAC, WILL, 3, IAC, DO, 3));
				Expect(s, Bytes(IAC, DO, 1));	// the emulator starts echoplex: the host is asked to echo
				(byte[] ask, byte[] answer)[] rows =
				{
					(Bytes(IAC, WILL, 1), Bytes(IAC, DO, 1)),
					(Bytes(IAC, WILL, 3), Bytes(IAC, DO, 3)),
					(Bytes(IAC, DO, 24), Bytes(IAC, WILL, 24)),
					(Bytes(IAC, SB, 24, 1, IAC, SE), Bytes(IAC, SB, 24, 0, "vt220", IAC, SE)),
					(Bytes(IAC, DO, 31), Bytes(IAC, WILL, 31, IAC, SB, 31, 0, 80, 0, 24, IAC, SE)),
					(Bytes(IAC, WILL, 5), Bytes(IAC, DONT, 5)),
					(Bytes(IAC, DO, 5), Bytes(IAC, WONT, 5)),
					(Bytes(IAC, WILL, 0), Bytes(IAC, DO, 0)),
					(Bytes(IAC, DO, 0), Bytes(IAC, WILL, 0)),
					(Bytes(IAC, DO, 60), Bytes(IAC, WONT, 60)),	// no security token: nothing was offered, so the host's request is refused
				};
				foreach (var row in rows)
				{
					LoopbackHost.Send(s, row.ask);
					Expect(s, row.answer);
				}
				done = true;
				s.Read(new byte[1], 0, 1);
			});
			AndroidHost host = Connect(loop.Port);
			Assert.True(App.WaitFor(host, () => done || loop.Failure != null));
			Assert.Null(loop.Failure);
		}

		// Keys from the terminal view reach the host as VT bytes; keypad Enter is the emulator's key 44 (Transmit), not Connect/Disconnect.
		[Fact]
		public void KeysReachHostAsVtSequences()
		{
			string got = null;
			using var loop = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Bytes("ready> "));
				string seen = LoopbackHost.ReadUntil(s, "end\r\n");
				got = seen.Substring(seen.IndexOf('a'));
			});
			AndroidHost host = Connect(loop.Port);
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Any(l => l.StartsWith("ready>"))));
			host.TypeText("a");
			foreach (string key in new[] { "F1", "F5", "F6", "F12", "Up", "Down", "Right", "Left", "Tab", "Backspace", "Enter", "NumpadEnter" })
				host.Key(key);
			host.TypeText("end");
			host.Key("Enter");
			Assert.True(App.WaitFor(host, () => got != null || loop.Failure != null));
			Assert.Equal("a\x1bOP\x1bOT\x1b[17~\x1b[24~\x1b[A\x1b[B\x1b[C\x1b[D\t\b\r\n\r\nend\r\n", got);
		}

		[Fact]
		public void RefusedPortShowsTheConnectionError()
		{
			var closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			int port = ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();
			AndroidHost host = Connect(port);
			Assert.True(App.WaitFor(host, () => host.Screen().Contains("statusline TextView \"" + Texts.getText(895))), host.Screen());
			Assert.Contains("menu: Connect |", host.Screen());
		}
	}
}
