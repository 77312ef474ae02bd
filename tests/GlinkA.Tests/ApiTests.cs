using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android.App;
using no.gallavo.glink.api;
using no.gallavo.glink.ext;
using no.gallavo.glink.utils;
using Xunit;

namespace GlinkA.Tests
{
	// the public GlinkApi as an embedding program calls it (example/GlinkApiCaller does the same).
	// No licence check stands on this path: the local server's user "glink" (Assets/config/Logons) logs on.
	public class ApiTests
	{
		/// <summary>The API session "Loopback" (VT over Telnet to 127.0.0.1:port) started; events queued, or to the listener.</summary>
		internal static GlinkApi Start(int port, GlinkEventListener listener = null, params string[] profile) => Start("no.gallavo.GlinkVTlite", port, listener, profile);

		static GlinkApi Start(string package, int port, GlinkEventListener listener, string[] profile)
		{
			App.NewProcess();
			// the caller runs inside the Application: Glink reads its texts and default profiles from the assets
			GlinkPrivileges.context = AndroidHost.Start(typeof(GlinkI.SharedObjects).Assembly, Path.Combine(Path.GetTempPath(), "glink-test-" + Guid.NewGuid().ToString("N")), package).CreateApplication();
			GlinkApi api = GlinkApi.createApi(false);
			GlinkConfiguration cfg = new GlinkConfiguration("Loopback");
			foreach (string p in new[] { "com.type=Telnet", "com.serverName=127.0.0.1:" + port, "emu.type=VT" })
				cfg.setParameter(p);
			foreach (string p in profile)
				cfg.setParameter(p);
			api.addConfiguration(cfg);
			api.setGlinkDirectory(GlinkPrivileges.DIR_ASSET);
			foreach (string p in new[] { "user=glink", "password=glink", "glink=Loopback" })
				api.setParameter(p);
			if (listener != null)
				api.addGlinkEventListener(listener);
			api.queueGlinkEvents(listener == null);
			api.start();
			return api;
		}

		static LoopbackHost Host(string bytes) => new LoopbackHost(s =>
		{
			LoopbackHost.Send(s, Encoding.ASCII.GetBytes(bytes));
			LoopbackHost.ReadUntil(s, "never");
		});

		static string Line(GlinkApi api, int row) => api.getString().Substring((row - 1) * api.getColumns(), api.getColumns()).TrimEnd();

		// The full edition has no licence here: start refuses and no connection is made.
		[Fact]
		public void StartRefusesWithoutLicence()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			GlinkApi api = Start("no.gallavo.Glink", ((IPEndPoint)listener.LocalEndpoint).Port, null, new string[0]);
			GlinkEvent error = api.getGlinkEvent(GlinkEvent.ERROR_DETECTED, 5000);
			Assert.Equal(GlinkEvent.VE_NO_API_LICENSE, error?.getValue());
			Assert.False(listener.Pending());
			listener.Stop();
		}

		[Fact]
		public void CallerConnectsReadsScreenSendsLineSeesAnswerAndStops()
		{
			using var loop = new LoopbackHost(s =>
			{
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("\x1b[2J\x1b[HGlink API host\r\n\x1b[3;1HName: "));
				string typed = LoopbackHost.ReadUntil(s, "\r");
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("\r\nHello, " + typed.Substring(typed.IndexOf('g')).TrimEnd('\r') + "!\r\n"));
				LoopbackHost.ReadUntil(s, "never");
			});
			GlinkApi api = Start(loop.Port);
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.CONNECTED, 10000));
			Assert.Equal(GlinkConfiguration.EMULATION_VT, api.getEmulationType());
			Assert.True(App.WaitFor(AndroidHost.Current, () => Line(api, 3) == "Name:"), api.getString());
			Assert.Equal("Glink API host", Line(api, 1));
			Assert.Equal("Name:", new string(api.getDataChars(new Point(1, 3), 5)));
			Assert.Equal(new Point(7, 3), api.getCursor());

			api.notifyString("Hello, glink!", true, 2, true);
			api.sendKeys("glink");
			api.sendCommandKey(GlinkKey.ENTER);
			Assert.Equal(2, api.getGlinkEvent(GlinkEvent.STRING_RECEIVED, 5000)?.getValue());
			Assert.True(App.WaitFor(AndroidHost.Current, () => Line(api, 4) == "Hello, glink!"), api.getString());

			api.stop();
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.STOPPED, 5000));
			Assert.False(api.isStarted());
			Assert.Null(loop.Failure);
		}

		// disconnect ends the line; connect opens it again (the host's listener is still there)
		[Fact]
		public void DisconnectAndConnectAgain()
		{
			using var loop = Host("");
			GlinkApi api = Start(loop.Port);
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.CONNECTED, 10000));
			api.disconnect();
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.DISCONNECTED, 5000));
			Assert.False(api.isConnected());
			api.connect();
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.CONNECTED, 5000));
			Assert.True(api.isConnected());
			api.stop();
		}

		// Without the queue the events go to the listeners (EventDispatcher, a thread each); a removed listener gets none.
		[Fact]
		public void EventsReachAnAddedListenerUntilItIsRemoved()
		{
			using var loop = Host("");
			var got = new List<int>();
			var listener = new Listener(e => { lock (got) got.Add(e.getEventCode()); });
			GlinkApi api = Start(loop.Port, listener);
			Assert.True(App.WaitFor(AndroidHost.Current, () => { lock (got) return got.Contains(GlinkEvent.STARTED) && got.Contains(GlinkEvent.CONNECTED); }));
			api.removeGlinkEventListener(listener);
			api.stop();
			AndroidHost.Current.Wait(300);
			lock (got)
				Assert.DoesNotContain(GlinkEvent.STOPPED, got);
		}

		// A print from the host (VT print controller mode) with the printer type GlinkApi comes to the caller as events.
		[Fact]
		public void HostPrintComesToTheCallerAsPrintEvents()
		{
			using var loop = Host("\x1b[5iInvoice 42\r\n\x1b[4i");
			GlinkApi api = Start(loop.Port, null, "print.type=GlinkApi");
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.PRINT_STARTED, 10000));
			GlinkEvent data = api.getGlinkEvent(GlinkEvent.PRINT_DATA, 5000);
			Assert.Equal(1, data?.getValue());
			Assert.Contains("Invoice 42", data.getValueText());
		}

		// emulate() gives the emulator host data; findString searches forward or backward, within length, with or without case.
		[Fact]
		public void FindStringFollowsDirectionLengthAndCase()
		{
			using var loop = Host("");
			GlinkApi api = Start(loop.Port);
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.CONNECTED, 10000));
			api.emulate("\x1b[2J\x1b[3;5HName: Glink");
			Point end = new Point(api.getColumns(), api.getRows());
			Assert.Equal(new Point(5, 3), api.findString("Name:", new Point(1, 1), 2000, GlinkApi.SEARCH_FORWARD, true));
			Assert.Equal(new Point(5, 3), api.findString("NAME:", new Point(1, 1), 2000, GlinkApi.SEARCH_FORWARD, false));
			Assert.Equal(Point.Empty, api.findString("NAME:", new Point(1, 1), 2000, GlinkApi.SEARCH_FORWARD, true));
			Assert.Equal(Point.Empty, api.findString("Name:", new Point(1, 1), 100, GlinkApi.SEARCH_FORWARD, true));
			Assert.Equal(new Point(5, 3), api.findString("Name:", end, 5000, GlinkApi.SEARCH_BACKWARD, true));
			api.stop();
		}

		// Keys a caller sends: action keys, control characters (1000 + code) and key names (GlinkKey.toKey "#n").
		[Fact]
		public void CommandKeysReachTheHostAsTheirBytes()
		{
			string typed = null;
			using var loop = new LoopbackHost(s => typed = LoopbackHost.ReadUntil(s, "\n"));
			GlinkApi api = Start(loop.Port);
			Assert.NotNull(api.getGlinkEvent(GlinkEvent.CONNECTED, 10000));
			api.sendKeys("a");
			api.sendCommandKey(1000 + 9);
			api.sendCommandKey(GlinkKey.toKey("#1027"));
			api.sendCommandKey(GlinkKey.ENTER);
			Assert.True(App.WaitFor(AndroidHost.Current, () => typed != null));
			Assert.EndsWith("a\t\x1b\r\n", typed);
			api.stop();
		}

		[Theory]
		[InlineData("ENTER", GlinkKey.ENTER)]
		[InlineData("enter", GlinkKey.ENTER)]
		[InlineData("MACRO1", 129)]
		[InlineData("macro60", 188)]
		[InlineData("MACRO61", -1)]
		[InlineData("#1013", 1013)]
		[InlineData("NOKEY", -1)]
		public void KeyNamesGiveTheKeyCodesSendCommandKeyTakes(string name, int key)
		{
			Assert.Equal(key, GlinkKey.toKey(name));
		}

		sealed class Listener : GlinkEventListener
		{
			readonly Action<GlinkEvent> action;
			public Listener(Action<GlinkEvent> action) => this.action = action;
			public void onGlinkEvent(GlinkEvent e) => action(e);
		}
	}
}
