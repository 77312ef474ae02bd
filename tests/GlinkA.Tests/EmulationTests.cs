/*
 * Each test builds a session from profile files, connects it to a LoopbackHost and checks how an
 * emulation handles host bytes and key codes. Connect writes a Configuration that points the
 * Telnet session at Default profiles, creates those profiles with the chosen protocol, loopback
 * port and emulation type, connects through the session list, and waits until the connection is
 * going. Session adds a host that sends the given bytes and then records replies. It returns got,
 * a predicate that says whether the recorded text ends with a string once telnet negotiation is
 * removed. Row reads characters straight from the screen buffer. Shows and Sends poll Row and got
 * for up to 5000 ms, so host data and replies that arrive late still pass.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using no.gallavo.glink;
using Xunit;

namespace GlinkA.Tests
{
	public class EmulationTests
	{
		/// <summary>
		/// Latin-1 maps each char from 0 to 255 to the byte of the same value, so test strings
		/// carry raw bytes such as ESC or 0x89 unchanged.
		/// </summary>
		private static byte[] L(string s) => Encoding.Latin1.GetBytes(s);

		/// <summary>The lite edition's one session made a session of the given protocol and emulation type, pointing at the loopback host, connected.</summary>
		private static GlinkMain Connect(LoopbackHost lh, string com, string emu, out AndroidHost host)
		{
			host = App.Start("no.gallavo.GlinkVTlite");
			string dir = Path.Combine(host.DataDir, "personal", "glink");
			// Makes sure the profile folder exists before the files below are written; it does
			// nothing if the folder is already there.
			Directory.CreateDirectory(dir);
			// Links the Telnet session to Default profiles, so each of the files written next
			// supplies one of those sections.
			File.WriteAllText(Path.Combine(dir, "Configuration"), "[Telnet]\nhostprofile=Telnet\nemulationprofile=Default\nkeyboardprofile=Default\nscreenprofile=Default\nprinterprofile=Default\ntoolbarprofile=Default\n");
			// These profiles get an empty Default section, so only the Sessions and Emulation
			// settings vary between tests.
			foreach (string f in new[] { "Keyboard", "Print", "Screen", "ToolBar" })
				File.WriteAllText(Path.Combine(dir, f), "[Default]\n");
			// Unlike the servername in the connect tests, this one carries the loopback port, so
			// Connect does not ask for it.
			File.WriteAllText(Path.Combine(dir, "Sessions"), "[Telnet]\ncom.type=" + com + "\ncom.servername=127.0.0.1:" + lh.Port + "\n");
			File.WriteAllText(Path.Combine(dir, "Emulation"), "[Default]\nemu.type=" + emu + "\n");
			host.Item("SelectSession_ListView", 0);
			host.Menu("Connect");
			GlinkMain gm = App.Glink(host);
			// com is checked for null first because the connection object may not exist yet while
			// the poll runs.
			Assert.True(App.WaitFor(host, () => gm.com != null && gm.com.isComGoing()));
			return gm;
		}

		/// <summary>A session whose host sends the bytes, then collects what the terminal sends (less the telnet negotiation) until it ends with the text.</summary>
		private static GlinkMain Session(string com, string emu, string bytes, out AndroidHost host, out System.Func<string, bool> got)
		{
			var seen = new StringBuilder();
			// The host thread sends the scripted bytes at once, so the emulation can process them
			// before any key is pressed.
			var lh = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, L(bytes));
				var b = new byte[1];
				while (s.Read(b, 0, 1) == 1)
					lock (seen)
						seen.Append((char)b[0]);
			});
			GlinkMain gm = Connect(lh, com, emu, out host);
			// EndsWith is used, so earlier bytes (such as replies sent during setup) do not affect
			// a check for the latest key codes.
			got = text => { lock (seen) return Regex.Replace(seen.ToString(), "\u00ff[\u00fb-\u00fe].", "").EndsWith(text); };
			return gm;
		}

		/// <summary>
		/// Reads n cells of row y from column x on, with both counted from 0, and casts each stored
		/// value to a char.
		/// </summary>
		private static string Row(GlinkMain gm, int y, int x, int n)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < n; i++)
				sb.Append((char)gm.screen.moveCharFromScreen(y, x + i));
			return sb.ToString();
		}

		/// <summary>
		/// Regex.Escape makes control characters in the row readable in the failure message.
		/// </summary>
		private static void Shows(AndroidHost host, GlinkMain gm, int y, int x, string text) =>
			Assert.True(App.WaitFor(host, () => Row(gm, y, x, text.Length) == text, 5000), "row " + y + ": " + Regex.Escape(Row(gm, y, x, text.Length)));

		private static void Sends(AndroidHost host, System.Func<string, bool> got, string text) =>
			Assert.True(App.WaitFor(host, () => got(text), 5000), "not sent: " + Regex.Escape(text));

		/// <summary>Each emulation on the protocol the code pairs it with: host bytes become text and attributes (red = 4),
		/// typed keys ("x", host key names, Enter) come out as that terminal's codes.</summary>
		[Theory]
		[InlineData("Telnet", "ANSI", "\u001b[2J\u001b[3;5HAB\u001b[31mC\u001b[0m", 2, 4, "ABC", 2, 7, 4, "x|F1|F6|Up|Enter", "x\u001bOP\u001b[17~\u001b[A\r\n")]
		[InlineData("Telnet", "TTY", "one\r\ntwX\bo", 1, 0, "two", 2, 0x7F, 112, "x|Delete|Enter", "x\u007f\r\n")]
		[InlineData("RAW", "TTY", "raw", 0, 0, "raw", 0, 0x7F, 112, "x|Enter", "x\r")]
		[InlineData("Telnet", "ViewData", "\f\u001bARed", 0, 0, " Red", 1, 7, 4, "x|F3|Up|Enter", "x#\u000b\r\n")]
		[InlineData("Minitel", "Minitel", "\f\u001fAAMini\u001bAR", 1, 0, "MiniR", 4, 7, 4, "x|F1|Backspace|Enter", "x\u0013A\u0013G\u0013A")]
		public void SessionShowsHostDataAndSendsTheTerminalsKeyCodes(string com, string emu, string bytes, int y, int x, string text, int attrX, int mask, int attr, string keys, string sent)
		{
			// y and x locate text; attrX is an offset from x to the cell whose attribute, masked,
			// must equal attr. In the first ANSI case, ESC[3;5H puts "ABC" at row 2, column 4;
			// column 6 holds the red C, and its attribute masked with 7 gives 4.
			GlinkMain gm = Session(com, emu, bytes, out AndroidHost host, out var got);
			// Confirms that the Emulation profile's type reached the running config.
			Assert.Equal(emu, gm.config.emu.type);
			Shows(host, gm, y, x, text);
			Assert.Equal(attr, gm.screen.moveAttFromScreen(y, x + attrX) & mask);
			// A one-character entry is typed as text; a longer one is a host key name.
			foreach (string k in keys.Split('|'))
			{
				if (k.Length == 1)
					host.TypeText(k);
				else
					host.Key(k);
			}
			Sends(host, got, sent);
		}

		/// <summary>A protocol the code does not know gets ComNone: no connection, error 713, the terminal still works locally.</summary>
		[Fact]
		public void UnknownProtocolGetsComNone()
		{
			// Serial is not a protocol the code knows, so the session gets ComNone.
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			File.WriteAllText(Path.Combine(host.DataDir, "personal", "glink", "Sessions"), "[Telnet]\ncom.type=Serial\ncom.servername=127.0.0.1:1\n");
			File.WriteAllText(Path.Combine(host.DataDir, "personal", "glink", "Emulation"), "[Default]\nemu.type=TTY\n");
			host.Item("SelectSession_ListView", 0);
			host.Menu("Connect");
			GlinkMain gm = App.Glink(host);
			Assert.True(App.WaitFor(host, () => gm.com is no.gallavo.glink.com.ComNone));
			Assert.Equal(no.gallavo.glink.ui.Status.COMERROR_NOTRANSPORT, gm.status.getError());
			// With no transport the typed text still shows at row 0, column 0.
			host.TypeText("hi");
			Shows(host, gm, 0, 0, "hi");
		}

		/// <summary>ANSI escape sequences: cursor moves, erase, insert/delete characters, save/restore, DEC graphics set.</summary>
		[Theory]
		[InlineData("\u001b[2;3HAB", 1, 2, "AB")]
		[InlineData("XXXX\u001b[1;2H\u001b[K", 0, 0, "X   ")]
		[InlineData("XXXX\u001b[1;3H\u001b[1K", 0, 0, "   X")]
		[InlineData("ABC\u001b[1;1H\u001b[2@", 0, 0, "  ABC")]
		[InlineData("ABCD\u001b[1;2H\u001b[2P", 0, 0, "AD  ")]
		[InlineData("\u001b[3;3H\u001b[sX\u001b[9;9H\u001b[uY", 2, 2, "Y")]
		[InlineData("ABCDE\u001b[3D\u001b[1CX", 0, 0, "ABCXE")]
		[InlineData("\u001b[3;1HA\u001b[2AB\u001b[BC", 1, 0, "  C")]
		[InlineData("\u001b[25;1HA\r\nB", 23, 0, "A")]
		[InlineData("\u001b(0qx\u001b(Bq", 0, 0, "\u0089\u008aq")]
		[InlineData("\u001b(0A\u001b(B", 0, 0, "A")]
		[InlineData("XXXX\r\nXXXX\u001b[2;3H\u001b[1J", 1, 0, "   X")]
		public void AnsiEscapeSequences(string bytes, int y, int x, string text)
		{
			// The trailing ESC[24;80H moves the cursor to the last row, so cursor row 23 means all
			// earlier bytes were processed. For example, "XXXX" then ESC[1;2H ESC[K erases from
			// column 1 to the line end and leaves "X   ".
			GlinkMain gm = Session("Telnet", "ANSI", bytes + "\u001b[24;80H", out AndroidHost host, out _);
			Assert.True(App.WaitFor(host, () => gm.emu.getCursorPos().Y == 23));
			Assert.Equal(text, Row(gm, y, x, text.Length));
		}

		/// <summary>ANSI SGR: bold, reverse, colours and reset, as screen attributes.</summary>
		[Fact]
		public void AnsiSgrAttributes()
		{
			// N is plain, B bold, C blue on yellow, R reverse after a reset, and the last N plain
			// again after ESC[0m.
			GlinkMain gm = Session("Telnet", "ANSI", "N\u001b[1mB\u001b[34;43mC\u001b[0;7mR\u001b[0mN", out AndroidHost host, out _);
			Shows(host, gm, 0, 0, "NBCRN");
			int[] a = new int[5];
			for (int i = 0; i < 5; i++)
				a[i] = gm.screen.moveAttFromScreen(0, i);
			// The first and last cells match, which shows that ESC[0m restored the plain
			// attribute.
			Assert.Equal(a[0], a[4]);
			// The screen's colour bits are the SGR numbers with red and blue swapped: red 31 gave
			// 4 elsewhere, blue 34 gives 1, and yellow 43 gives a background of 6 shifted left by
			// 4.
			Assert.Equal((1, 6 << 4), (a[2] & 7, a[2] & Screen.SAT_BACKGROUND));
			Assert.NotEqual(a[0], a[3]);
		}

		/// <summary>ANSI answers the host's status requests (cursor position, device status, device attributes) and sends its key codes.</summary>
		[Theory]
		[InlineData("\u001b[3;4H\u001b[6n", -1, "\u001b[003;004R")]
		[InlineData("\u001b[5n", -1, "\u001b[0n")]
		[InlineData("\u001b[c", -1, "\u001b[?1;6c")]
		[InlineData("", 24, "\u001bOT")]
		[InlineData("", 31, "\u001b[24~")]
		[InlineData("", 36, "\u001b[28~")]
		[InlineData("", 45, "\u001b[H")]
		[InlineData("", 54, "\u001b[D")]
		[InlineData("", 189, "\u007f")]
		public void AnsiRepliesAndFunctionKeys(string bytes, int key, string sent)
		{
			// key -1 means no key: the reply comes only from the host's request, for example
			// ESC[3;4H ESC[6n answers ESC[003;004R with a zero-padded row and column counted from
			// 1.
			GlinkMain gm = Session("Telnet", "ANSI", bytes, out AndroidHost host, out var got);
			if (key > 0)
				gm.emu.actionKey(key, false);
			Sends(host, got, sent);
		}

		/// <summary>TTY: printable characters, BS, CR, LF, wrap at the last column and scrolling at the bottom row.</summary>
		[Theory]
		[InlineData("ab\bc\rd", 0, "dc")]
		[InlineData("a\nb", 1, " b")]
		[InlineData("{80}Z", 1, "Z")]
		[InlineData("top\r\n{25}\r\nlast", 23, "last")]
		public void TtyControlCharacters(string bytes, int y, string text)
		{
			// {80} becomes 80 'x' characters, filling row 0 so that Z wraps to row 1; any other
			// {n} becomes n line feeds, so {25} scrolls and "last" ends on row 23.
			bytes = Regex.Replace(bytes, @"\{(\d+)\}", m => new string(m.Value == "{80}" ? 'x' : '\n', int.Parse(m.Groups[1].Value)));
			GlinkMain gm = Session("Telnet", "TTY", bytes, out AndroidHost host, out _);
			Shows(host, gm, y, 0, text);
		}

		/// <summary>ViewData: serial attributes (colour, background, mosaics), cursor addressing, repeat, form feed; its key codes.</summary>
		[Theory]
		[InlineData("\u001bAR", 0, "\u0020R", 1, 7, 4)]
		[InlineData("\u001bC\u001b]\u001bDB", 0, "   B", 3, 0x77, 0x61)]
		[InlineData("\u001bQ\u007f", 0, "\u0000\u003f", 1, Screen.SAT_SIXEL, Screen.SAT_SIXEL)]
		[InlineData("\u001fCEAt", 2, "    At", 4, 0, 0)]
		[InlineData("A\u0012C", 0, "AAAA", 0, 0, 0)]
		[InlineData("old\fnew", 0, "new", 0, 0, 0)]
		public void ViewDataScreenCodes(string bytes, int y, string text, int attrX, int mask, int attr)
		{
			// In the first case ESC A takes a cell that shows as a space at column 0, and R at
			// column 1 carries foreground red (attribute masked with 7 gives 4).
			GlinkMain gm = Session("Telnet", "ViewData", bytes, out AndroidHost host, out _);
			Shows(host, gm, y, 0, text);
			Assert.Equal(attr, gm.screen.moveAttFromScreen(y, attrX) & mask);
		}

		/// <summary>
		/// Each internal key number sent through actionKey must give its one ViewData code, for
		/// example 20 gives "*" and 54 gives backspace.
		/// </summary>
		[Theory]
		[InlineData(20, "*")]
		[InlineData(21, "_")]
		[InlineData(22, "#")]
		[InlineData(51, "\u000b")]
		[InlineData(52, "\n")]
		[InlineData(53, "\t")]
		[InlineData(54, "\b")]
		[InlineData(45, "\f")]
		public void ViewDataKeys(int key, string sent)
		{
			// The host sends no bytes, so any byte recorded comes from the key.
			GlinkMain gm = Session("Telnet", "ViewData", "", out AndroidHost host, out var got);
			gm.emu.actionKey(key, false);
			Sends(host, got, sent);
		}

		/// <summary>Minitel (Videotex): addressing, attributes, repeat, semi-graphics, CSI cursor moves and erase, the status row, SGR colours in the 80-column mode.</summary>
		[Theory]
		[InlineData("\u001fCEAt", 3, 4, "At", 0, 0, 0)]
		[InlineData("\u001bAR\u001bD\u001b]I", 1, 0, "RI", 0, 7, 4)]
		[InlineData("\u001b]I\u001b\\N", 1, 0, "IN", 0, Screen.SAT_INVERSE, Screen.SAT_INVERSE)]
		[InlineData("A\u0012C", 1, 0, "AAAA", 0, 0, 0)]
		[InlineData("\u000e\u007f\u000fA", 1, 0, "\u003fA", 0, Screen.SAT_SIXEL, Screen.SAT_SIXEL)]
		[InlineData("\u001b[5;7HX", 5, 6, "X", 0, 0, 0)]
		[InlineData("ABCD\u001b[1;2H\u001b[K", 1, 0, "A   ", 0, 0, 0)]
		[InlineData("\u001f@AStatus\nB", 0, 0, "Status", 0, 0, 0)]
		[InlineData("\u001b:1}\u001b[31mR", 1, 0, "R", 0, 7, 4)]
		public void MinitelScreenCodes(string bytes, int y, int x, string text, int attrX, int mask, int attr)
		{
			// The leading form feed clears the screen before each case. Ordinary text is then
			// checked from row 1, and the status-row case expects its text on row 0.
			GlinkMain gm = Session("Minitel", "Minitel", "\f" + bytes, out AndroidHost host, out _);
			Shows(host, gm, y, x, text);
			Assert.Equal(attr, gm.screen.moveAttFromScreen(y, x + attrX) & mask);
		}

		/// <summary>Minitel keys: SEP (0x13) + the key letter; CR and BS typed are Envoi and Correction; the cursor position request.</summary>
		[Theory]
		[InlineData("", 44, "\u0013A")]
		[InlineData("", 21, "\u0013B")]
		[InlineData("", 29, "\u0013D")]
		[InlineData("", 189, "\u0013E")]
		[InlineData("", 45, "\u0013F")]
		[InlineData("", 56, "\u0013H")]
		[InlineData("", 48, "\u0013I")]
		[InlineData("", 51, "\u000b")]
		[InlineData("", -13, "\u0013A")]
		[InlineData("", -8, "\u0013G")]
		[InlineData("\f\u001fCE\u001ba", 0, "\u001fCE")]
		public void MinitelKeys(string bytes, int key, string sent)
		{
			// A positive key goes through actionKey; a negative one is a character code for
			// simulateKeyData, so -13 (CR) gives SEP A and -8 (BS) gives SEP G; 0 presses nothing,
			// and the last case checks the reply to the host's cursor request.
			GlinkMain gm = Session("Minitel", "Minitel", bytes, out AndroidHost host, out var got);
			if (key > 0)
				gm.emu.actionKey(key, false);
			else if (key < 0)
				gm.emu.simulateKeyData(-key);
			Sends(host, got, sent);
		}

		/// <summary>A connect macro with wait-for parts: each part runs when its text has come from the host.</summary>
		[Fact]
		public void ConnectMacroWaitsForTheHost()
		{
			// Filled on the host thread and read on the test thread, so both sides lock it.
			var sent = new System.Collections.Generic.List<string>();
			using var lh = new LoopbackHost(s =>
			{
				// The host waits for the typed "0", so the macro is in place before the login
				// prompt arrives.
				LoopbackHost.ReadUntil(s, "0");
				LoopbackHost.Send(s, L("Welcome\r\nlogin: "));
				lock (sent)
					sent.Add(LoopbackHost.ReadUntil(s, "\r"));
				LoopbackHost.Send(s, L("Password: "));
				lock (sent)
					sent.Add(LoopbackHost.ReadUntil(s, "\r").TrimStart('\n'));
				// Waiting for a string that never comes keeps the connection open until the test
				// ends.
				LoopbackHost.ReadUntil(s, "never");
			});
			GlinkMain gm = Connect(lh, "Telnet", "ANSI", out AndroidHost host);
			// ^"?text" waits for that text from the host and ^M sends CR, giving two wait-and-send
			// pairs that should reach the host as "guest\r" and "secret\r".
			gm.emu.processConnectMacro("^\"?login: \"guest^M^\"?word: \"secret^M");
			host.TypeText("0");
			Assert.True(App.WaitFor(host, () => { lock (sent) return sent.Count == 2; }));
			Assert.Equal(new[] { "guest\r", "secret\r" }, sent);
		}

		/// <summary>Recording a macro keeps the host's last characters as a wait-for part that a connect macro runs again.</summary>
		[Fact]
		public void RecordedWaitForStringRunsAsConnectMacro()
		{
			string line = null;
			using var lh = new LoopbackHost(s =>
			{
				LoopbackHost.ReadUntil(s, "0");
				LoopbackHost.Send(s, L("login: "));
				LoopbackHost.ReadUntil(s, "1");
				LoopbackHost.Send(s, L("login: "));
				line = LoopbackHost.ReadUntil(s, "\r");
				LoopbackHost.ReadUntil(s, "never");
			});
			GlinkMain gm = Connect(lh, "Telnet", "TTY", out AndroidHost host);
			var events = new no.gallavo.glink.Emulation2.MacroEvents(gm);
			// The test then waits until the recorded wait-for string is longer than 6 characters,
			// which happens once the host's first "login: " has been recorded.
			events.startRecording(6);
			gm.emu.macroEvents = events;
			host.TypeText("0");
			Assert.True(App.WaitFor(host, () => events.getWaitForString().Length > 6));
			// Adds "me^M", so the replayed macro waits for the recorded text and then sends
			// "me\r".
			string macro = events.getWaitForString() + "me^M";
			// Recording is detached before replay, so the macro's own output is not recorded.
			gm.emu.macroEvents = null;
			gm.emu.processConnectMacro(macro);
			// The "1" makes the host send the second "login: ", which is the point where the
			// replayed macro must answer.
			host.TypeText("1");
			Assert.True(App.WaitFor(host, () => line != null));
			Assert.Equal("me\r", line);
		}
	}
}
