using System.Text;
using Android.App;
using Xunit;

namespace GlinkA.Tests
{
	// the session's Settings: the "Screen and font" panel, the colour table's rows and the screen colours.
	public class ScreenSettingsTests
	{
		/// <summary>Connects the session to a VT host that sends plain text and SGR 31 text; returns the screen.</summary>
		private static string ConnectAndShow(AndroidHost host)
		{
			using var vt = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("plain \x1b[31mRED\x1b[0m\r\n"));
				LoopbackHost.ReadUntil(s, "never");
			});
			App.Connect(host, vt.Port);
			Assert.True(App.WaitFor(host, () => host.Screen().Contains("plain RED")));
			return host.Screen();
		}

		[Fact]
		public void ScreenAndFontListsTheScreenOptionsAndTheFontSizeChosenIsDrawn()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			host.Menu("Settings");
			host.Item("lv_settings", 8);
			string panel = host.Screen();
			Assert.Contains("title: Screen and font", panel);
			Assert.Contains("item 0: Font size 12", panel);
			Assert.DoesNotContain("Missing text", panel);
			host.Item("optionsTbl", 0);
			host.PressDialog("16");	// 20
			host.Back();
			host.Back();
			Assert.Contains("drawn: size 45 ", ConnectAndShow(host));	// 27 at size 12
		}

		[Fact]
		public void ScreenColoursDrawPlainTextAndTheRedRowEditsSgr31()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			host.Menu("Settings");
			host.Item("lv_settings", 9);
			host.Item("colorlist", 1);
			host.PressDialog("6");	// Screen text Yellow
			host.Item("colorlist", 2);
			host.PressDialog("1");	// Background Sky blue
			host.Item("colorlist", 6);	// Colour table, Foreground
			Assert.Contains("item 4: Red", host.Screen());
			host.Item("colorlist", 4);
			host.SetText("AdjColorSeekbarG", "128");
			for (int i = 0; i < 4; i++)
				host.Back();
			string screen = ConnectAndShow(host);
			Assert.Contains("#FFC0C000 on #FF0000E0", screen);	// plain text
			Assert.Contains("#FFC08000 on #FF0000E0", screen);	// SGR 31, the red row as edited
		}
	}
}
