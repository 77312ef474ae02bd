using Android.App;
using Xunit;

namespace GlinkA.Tests
{
	// picking an emulation in the New session wizard selects the communication that goes with it.
	public class WizardEmulationPickTests
	{
		[Fact]
		public void PickingAnEmulationSelectsItsCommunication()
		{
			AndroidHost host = App.Start("no.gallavo.Glinklite");
			host.Menu("New session");
			foreach ((int emulation, string communication) in new[] { (3, "TN3270"), (4, "TN5250"), (5, "TNVIP"), (0, "Telnet") })
			{
				host.Item("optionTable", 1);
				host.PressDialog(emulation.ToString());
				Assert.Contains("item 2: Communication " + communication + " ", host.Screen());
			}
		}
	}
}
