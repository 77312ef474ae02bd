using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Android.App;
using no.gallavo.glink;
using Xunit;

namespace GlinkA.Tests
{
	public class IbmTests
	{
		static IbmTests()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		private static string E(string text) => Encoding.Latin1.GetString(Encoding.GetEncoding(37).GetBytes(text));

		private static string B(params int[] bytes) => new string(bytes.Select(b => (char)b).ToArray());

		private static void Send(NetworkStream s, string bytes) => LoopbackHost.Send(s, Encoding.Latin1.GetBytes(bytes));

		/// <summary>The lite edition's one session, its host and emulation profiles made IBM ones, connected to the loopback host.</summary>
		private static GlinkMain Connect(LoopbackHost ibm, string hostProfile, string emuType, out AndroidHost host)
		{
			host = App.Start("no.gallavo.GlinkVTlite");
			string dir = Directory.CreateDirectory(Path.Combine(host.DataDir, "personal", "glink")).FullName;
			foreach (string f in Directory.GetFiles(Path.Combine(host.AssetsDir, "config", "dbg")))
				File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
			File.WriteAllText(Path.Combine(dir, "Sessions"), "[Telnet]\n" + hostProfile);
			File.WriteAllText(Path.Combine(dir, "Emulation"), "[Default]\nemu.type=" + emuType + "\n");
			host.Item("SelectSession_ListView", 0);
			host.Menu("Connect");
			host.SetText("host", "127.0.0.1");
			host.SetText("port", ibm.Port.ToString());
			host.PressDialog("OK");
			GlinkMain gm = App.Glink(host);
			Assert.True(App.WaitFor(host, () => gm.com != null && gm.com.isComGoing()));
			return gm;
		}

		private static bool Shows(AndroidHost host, string text) => App.WaitFor(host, () => host.TerminalLines().Any(l => l.Contains(text)));

		/// <summary>TN3270 (TTYPE/EOR/BINARY, LU after '@') and TN3270E (device type with CONNECT, 5-byte headers): a sign-on
		/// screen with a label, an input field (IC) and a non-display field; typed text goes into the fields, Enter sends
		/// AID 7D, the cursor address and each modified field (SBA + EBCDIC).</summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void Tn3270SessionShowsFieldsAndEnterSendsTheAidRecord(bool extended)
		{
			string negotiated = null, record = null, header = extended ? B(0, 0, 0, 0, 1) : "";
			using var ibm = new LoopbackHost(s =>
			{
				if (extended)
				{
					Send(s, B(255, 253, 40, 255, 250, 40, 8, 2, 255, 240));
					negotiated = LoopbackHost.ReadUntil(s, B(255, 240));
					Send(s, B(255, 250, 40, 2, 4) + "IBM-3278-2-E" + B(1) + "LU1" + B(255, 240));
					LoopbackHost.ReadUntil(s, B(255, 240));
					Send(s, B(255, 250, 40, 3, 4, 2, 4, 255, 240));
				}
				else
				{
					Send(s, B(255, 253, 40, 255, 253, 24, 255, 250, 24, 1, 255, 240));
					negotiated = LoopbackHost.ReadUntil(s, B(255, 240));
					Send(s, B(255, 253, 25, 255, 251, 25, 255, 253, 0, 255, 251, 0));
					LoopbackHost.ReadUntil(s, B(255, 253, 0));
				}
				Send(s, header + B(0xF5, 0xC3, 0x11, 0x40, 0x40, 0x1D, 0x60) + E("USER:") + B(0x1D, 0x40, 0x13, 0x11, 0x40, 0x50, 0x1D, 0x60)
					+ B(0x11, 0xC1, 0x50, 0x1D, 0x60) + E("PASSWORD:") + B(0x1D, 0x4C, 0x11, 0xC1, 0x6E, 0x1D, 0x60, 255, 239));
				record = LoopbackHost.ReadUntil(s, B(255, 239));
				LoopbackHost.ReadUntil(s, "never");
			});
			GlinkMain gm = Connect(ibm, "com.type=TN3270\ncom.tn3270LuName=LU1\n" + (extended ? "com.tn3270Extended=true\ncom.ibm3270Model=11\n" : ""), "3270", out AndroidHost host);
			Assert.True(Shows(host, "PASSWORD:"));
			Assert.True(gm.emu.isEbcdicSession());

			host.TypeText("alice");
			host.Key("Tab");
			host.TypeText("pw");
			host.Key("Enter");
			Assert.True(App.WaitFor(host, () => record != null));

			Assert.EndsWith(extended ? B(255, 251, 40, 255, 250, 40, 2, 7) + "IBM-3278-2-E" + B(1) + "LU1" + B(255, 240)
				: B(255, 252, 40, 255, 251, 24, 255, 250, 24, 0) + "IBM-3279-2@LU1" + B(255, 240), negotiated);
			Assert.Equal(header + B(0x7D, 0xC1, 0x5D, 0x11, 0x40, 0xC7) + E("alice") + B(0x11, 0xC1, 0x5B) + E("pw") + B(255, 239), record);
			Assert.True(Shows(host, "USER: alice"));
			Assert.DoesNotContain(host.TerminalLines(), l => l.Contains("pw")); // non-display field
		}

		/// <summary>TN5250: NEW-ENVIRON refused without a printer device, TTYPE IBM-3179-2; a record (GDS header, Clear Unit,
		/// Write To Display with a monocase input field, Read MDT Fields) shows; typed text goes into the field upper-cased;
		/// Enter sends the header, cursor row/column, AID F1 and the field (SBA row column + EBCDIC).</summary>
		[Fact]
		public void Tn5250SessionShowsFieldsAndEnterSendsTheAidRecord()
		{
			string negotiated = null, record = null;
			using var ibm = new LoopbackHost(s =>
			{
				Send(s, B(255, 253, 39, 255, 253, 24, 255, 250, 24, 1, 255, 240));
				negotiated = LoopbackHost.ReadUntil(s, B(255, 240));
				Send(s, B(255, 253, 25, 255, 251, 25, 255, 253, 0, 255, 251, 0));
				LoopbackHost.ReadUntil(s, B(255, 253, 0));
				string data = B(4, 0x40, 4, 0x11, 0, 0x08, 0x11, 1, 2, 0x22) + E("SIGN ON") + B(0x20, 0x11, 3, 2) + E("USER:")
					+ B(0x11, 3, 10, 0x1D, 0x40, 0x20, 0x24, 0, 10, 0x20, 0x13, 3, 11, 4, 0x52, 0, 0);
				Send(s, B(0, 10 + data.Length, 0x12, 0xA0, 0, 0, 4, 0, 0, 3) + data + B(255, 239));
				record = LoopbackHost.ReadUntil(s, B(255, 239));
				LoopbackHost.ReadUntil(s, "never");
			});
			GlinkMain gm = Connect(ibm, "com.type=TN5250\n", "5250", out AndroidHost host);
			Assert.True(Shows(host, "USER:"));
			Assert.True(gm.emu.isEbcdicSession());

			host.TypeText("alice");
			host.Key("Enter");
			Assert.True(App.WaitFor(host, () => record != null));

			Assert.Equal(B(255, 252, 39, 255, 251, 24, 255, 250, 24, 0) + "IBM-3179-2" + B(255, 240), negotiated);
			Assert.Equal(B(0, 21, 0x12, 0xA0, 0, 0, 4, 0, 0, 3, 3, 16, 0xF1, 0x11, 3, 11) + E("ALICE") + B(255, 239), record);
			Assert.True(Shows(host, "USER:    ALICE"));
		}

		/// <summary>The 3270 and 5250 types get the EBCDIC host code page; a character it lacks becomes the EBCDIC '?' (6F);
		/// other types keep ASCII '?' (3F).</summary>
		[Theory]
		[InlineData("3270", 'a', 0x81)]
		[InlineData("5250", 'Z', 0xE9)]
		[InlineData("5250", '\u4E00', 0x6F)]
		[InlineData("TTY", '\u4E00', 0x3F)]
		public void IbmTypesTranslateToEbcdic(string type, char c, int host)
		{
			var emu = new no.gallavo.glink.config.Emulation("Default");
			emu.type = type;
			emu.ibmCodePage = "037";
			typeof(no.gallavo.glink.config.Emulation).GetMethod("checkCharset", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(emu, null);
			Assert.Equal(host, emu.unicodeToHost(c));
			if (type != "TTY")
				Assert.Equal(c > 255 ? '?' : c, (char)emu.hostToUnicode[host]);
		}
	}
}
