using System.Linq;
using System.Text;
using Android.App;
using ScanAPI;
using Xunit;

namespace GlinkA.Tests
{
	// the scanner. The pairing screen offers its codes and Bluetooth pairing (no adapter here);
	// a barcode decoded by ScanAPI (the stand-in's ScanApi.Supply, as a scanner in application mode gives it) is typed
	// into the running session's terminal by the app's ScanAPI consumer (Ui/DlgBase).
	public class ScannerTests
	{
		[Fact]
		public void PairingScreenShowsCodesAndFindsNoBluetooth()
		{
			AndroidHost host = App.Start(null, "GlinkI.ScanApiPairing");
			host.Item("optionListView", 4);	// Bluetooth pairing
			string screen = host.Screen();
			Assert.Contains("does not support Bluetooth", screen);
			Assert.Equal("ScanApiPairing", host.Top.GetType().Name);	// no device list is opened

			host.PressDialog("OK");
			host.Item("optionListView", 3);	// the scanner-mode code
			screen = host.Screen();
			Assert.Contains("activity: GlinkI.BarcodeView", screen);
			Assert.Contains("txtMain TextView \"#FNB00F40002#\"", screen);
		}

		[Fact]
		public void DecodedBarcodeIsTypedIntoTheRunningSession()
		{
			string got = null;
			using var loop = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("\x1b[2J\x1b[HItem: "));
				got = LoopbackHost.ReadUntil(s, "4006381333931");
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("4006381333931"));	// the host echoes
				s.Read(new byte[1], 0, 1);
			});
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			App.Connect(host, loop.Port);
			Assert.True(App.WaitFor(host, () => host.TerminalLines().Any(l => l.StartsWith("Item:"))), string.Join("\n", host.TerminalLines()));

			ScanApi.Supply("4006381333931");
			Assert.True(App.WaitFor(host, () => host.TerminalLines()[0].StartsWith("Item: 4006381333931")), string.Join("\n", host.TerminalLines()));
			Assert.EndsWith("4006381333931", got);
			Assert.Null(loop.Failure);
		}
	}
}
