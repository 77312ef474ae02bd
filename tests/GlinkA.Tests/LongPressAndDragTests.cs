using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Xunit;

namespace GlinkA.Tests
{
	// a long press on the terminal (LongPressAction) and the session list's drag (DraggableListView).
	public class LongPressAndDragTests
	{
		[Fact]
		public void LongPressOnAUrlOpensItAndOnAWordCopiesIt()
		{
			using var loop = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("see http://example.org or alpha\r\n"));
				LoopbackHost.ReadUntil(s, "never");
			});
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			App.Connect(host, loop.Port);
			Assert.True(App.WaitFor(host, () => host.TerminalLines().FirstOrDefault()?.StartsWith("see") == true));

			host.LongTapAt("graphics", 8, 1);
			host.Back();	// the URL is also a hotspot, which the lift opens (WebHelp)
			Assert.Contains("dialog: Web address\n  ListView\n    item 0: Open link \"http://example.org\"", host.Screen());
			Assert.Contains("intent: Intent { act=android.intent.action.VIEW dat=http://example.org }", host.PressDialog("0"));

			host.LongTapAt("graphics", 30, 1);
			Assert.Contains("item 0: Copy \"alpha\"", host.Screen());
			host.PressDialog("0");
			Assert.Equal("alpha", host.Clipboard);
		}

		[Fact]
		public void DragInTheSessionListStoresTheNewOrder()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			host.Menu("New session");
			host.Item("optionTable", 1);
			host.TypeText("s22");
			host.Key("Enter");
			host.Menu("Save");
			host.Drag("SelectSession_ListView", 1, 0);	// s22 above Telnet
			host.Menu("Help");							// any menu item stores the order
			string stored = File.ReadAllText(Path.Combine(host.DataDir, "personal", "glink", "Configuration"));
			Assert.True(stored.IndexOf("[s22]") < stored.IndexOf("[Telnet]"), stored);
		}
	}
}
