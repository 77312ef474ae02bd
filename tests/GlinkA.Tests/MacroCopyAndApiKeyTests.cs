using System.Linq;
using System.Text;
using Android.App;
using no.gallavo.glink.api;
using no.gallavo.glink.ext;
using Xunit;

namespace GlinkA.Tests
{
	// a recorded macro key kept over a restart, the screen's Marker and menu Copy, the API's key events.
	public class MacroCopyAndApiKeyTests
	{
		static AndroidHost Connect(AndroidHost host, int port, string text)
		{
			App.Connect(host, port);
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Any(l => l.StartsWith(text))), host.Screen());
			return host;
		}

		// The key bar is saved to the profile with the macro; the app started again on the same data plays it.
		[Fact]
		public void RecordedMacroKeyPlaysAfterARestart()
		{
			string got = null;
			using var loop = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("one"));
				LoopbackHost.ReadUntil(s, "\r");
			});
			AndroidHost host = Connect(App.Start("no.gallavo.GlinkVTlite"), loop.Port, "one");
			host.Menu("Record");
			host.PressDialog("OK");
			host.TypeText("ls,x");
			host.Key("Backspace");
			host.Key("Enter");
			host.Menu("Record");
			host.SetText("editText2", "LS");
			host.PressDialog("Save");
			App.Glink(host).com.comStop();

			using var loop2 = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("two"));
				got = LoopbackHost.ReadUntil(s, "\r");
			});
			AndroidHost again = AndroidHost.Start(typeof(GlinkI.SharedObjects).Assembly, host.DataDir, "no.gallavo.GlinkVTlite");
			again.Launch(again.FindActivity("GlinkI.GlinkIViewController"));
			Connect(again, loop2.Port, "two");
			again.Tap("LS");
			Assert.True(App.WaitFor(again, () => got != null), again.Screen());
			Assert.EndsWith("ls,x\b\r", got);
		}

		// An area marked on the screen (as GlinkApi.markScreenArea marks it) is what menu Copy puts on the clipboard.
		[Fact]
		public void MenuCopyCopiesTheMarkedText()
		{
			using var loop = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("alpha beta\r\ngamma"));
				LoopbackHost.ReadUntil(s, "never");
			});
			AndroidHost host = Connect(App.Start("no.gallavo.GlinkVTlite"), loop.Port, "alpha");
			host.Clipboard = null;
			App.Glink(host).screen.marker.setMark(6, 0, 10, 1);
			host.Menu("Copy");
			Assert.Equal("beta\ngamma", host.Clipboard);
		}

		// A caller that asks for a key and a command key gets their events when they are typed; the marked area comes back.
		[Fact]
		public void ApiCallerGetsKeyEventsAndItsMarkedArea()
		{
			using var loop = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("\x1b[2J\x1b[HName: "));
				LoopbackHost.ReadUntil(s, "never");
			});
			GlinkApi api = ApiTests.Start(loop.Port);	// in a lite edition, which the API's licence check lets run
			api.notifyKey('y');
			api.notifyCommandKey(GlinkKey.ENTER);
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.CONNECTED, 10000));
			api.sendKeys("xy");
			api.sendCommandKey(GlinkKey.ENTER);
			GlinkEvent key = api.getGlinkEvent(GlinkEvent.KEY_TYPED, 5000);
			Assert.Equal("y", key?.getValueText());
			Assert.Equal(GlinkKey.ENTER, api.getGlinkEvent(GlinkEvent.COMMAND_KEY_TYPED, 5000)?.getValue());
			Assert.Null(api.getGlinkEvent(GlinkEvent.KEY_TYPED, 300));

			api.markScreenArea(new Point(1, 1), new Point(5, 1), false);
			Assert.Equal("Name:", api.getMarkedScreenArea()?.getString());
			api.stop();
		}
	}
}
