using Android.App;
using no.gallavo.glink;
using Xunit;

namespace GlinkA.Tests
{
	// the New session wizard makes a session of the edition's own type from the shipped templates and lists;
	// the model chosen there is kept.
	public class Tn5250WizardTests
	{
		[Fact]
		public void Tn5250WizardSavesASessionThatSendsItsModelAsTerminalType()
		{
			string got = null;
			using var ibm = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, 255, 253, 24, 255, 250, 24, 1, 255, 240);	// DO TERMINAL-TYPE, SB TERMINAL-TYPE SEND
				got = LoopbackHost.ReadUntil(s, "IBM-3477-FC");
				s.Read(new byte[1], 0, 1);
			});
			AndroidHost host = App.Start("no.gallavo.Glink5250lite");
			host.Menu("New session");
			host.Item("optionTable", 1);
			host.TypeText("w21");
			host.Key("Enter");
			host.Item("optionTable", 3);
			host.TypeText("127.0.0.1:" + ibm.Port);
			host.Key("Enter");
			Assert.Contains("Host language 3179-2", host.Screen());	// the 5250 model list (.XMPP)
			host.Item("optionTable", 4);
			host.PressDialog("0");		// code page 037, single-byte: a model of its own kind stays
			host.Item("optionTable", 5);
			host.PressDialog("3");		// 3477-FC
			host.Menu("Save");			// the code page list too: setTouch finds its entry
			Assert.IsType<GlinkI.Sessions>(host.Top);
			host.Item("SelectSession_ListView", 1);
			host.Menu("Connect");
			Assert.True(App.WaitFor(host, () => got != null && got.Contains("IBM-3477-FC")), got);
			GlinkMain gm = App.Glink(host);
			Assert.Equal(("w21", "TN5250", "5250"), (gm.config.getName(), gm.config.com.type, gm.config.emu.type));
		}
	}
}
