using Android.App;
using Xunit;

namespace GlinkA.Tests
{
	// Exit ends the app also before any session has started.
	public class ExitTests
	{
		[Fact]
		public void ExitBeforeAnySessionEndsTheApp()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			host.Back();
			Assert.DoesNotContain("exception", host.Menu("Exit"));
			Assert.True(App.WaitFor(host, () => host.Top == null));
		}
	}
}
