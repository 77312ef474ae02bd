// A program that embeds Glink through its public API (no.gallavo.glink.api.GlinkApi): a VT session over Telnet
// to a host on 127.0.0.1:PORT; it reads the host's text and a field, types a line, waits for the answer and stops.
using System;
using System.IO;
using Android.App;
using no.gallavo.glink.api;
using no.gallavo.glink.ext;
using no.gallavo.glink.utils;

class Program
{
	static int Main(string[] args)
	{
		// On Android the caller runs inside an Application: Glink reads its texts and default profiles from the assets.
		AndroidHost host = AndroidHost.Start(typeof(GlinkI.SharedObjects).Assembly, Path.Combine(Path.GetTempPath(), "glinkapi-" + Guid.NewGuid().ToString("N")), args.Length > 1 ? args[1] : null);
		GlinkPrivileges.context = host.CreateApplication();

		GlinkApi api = GlinkApi.createApi(false);
		GlinkConfiguration cfg = new GlinkConfiguration("Loopback");	// the session's profiles, given by the caller
		cfg.setParameter("com.type=Telnet");
		cfg.setParameter("com.serverName=127.0.0.1:" + args[0]);
		cfg.setParameter("emu.type=VT");
		api.addConfiguration(cfg);
		api.setGlinkDirectory(GlinkPrivileges.DIR_ASSET);
		api.setParameter("user=glink");		// the local configuration's user (glink.ini keys)
		api.setParameter("password=glink");
		api.setParameter("glink=Loopback");	// the session to start
		api.queueGlinkEvents(true);
		api.notifyString(": ", true, 1, true);	// the host's prompt
		api.start();

		GlinkEvent started;	// CONNECTED, or ERROR_DETECTED (VE_NO_API_LICENSE where the app's licence check refuses)
		while ((started = api.getGlinkEvent(0, 10000)) != null && started.getEventCode() != GlinkEvent.CONNECTED && started.getEventCode() != GlinkEvent.ERROR_DETECTED)
		{
		}
		if (started?.getEventCode() == GlinkEvent.ERROR_DETECTED)
		{
			Console.WriteLine("error detected: " + started.getValue() + (started.getValue() == GlinkEvent.VE_NO_API_LICENSE ? " (no API licence)" : ""));
			api.stop();
			return 1;
		}
		if (started == null || api.getGlinkEvent(GlinkEvent.STRING_RECEIVED, 5000) == null)
		{
			Console.WriteLine("no session or no prompt");
			api.stop();
			return 1;
		}
		int columns = api.getColumns();
		Console.WriteLine("connected: emulation type " + api.getEmulationType() + ", " + columns + "x" + api.getRows() + ", cursor " + api.getCursor());
		Console.WriteLine("line 1: " + api.getString().Substring(0, columns).TrimEnd());
		Console.WriteLine("field at row 3, column 1, 5 long: " + new string(api.getDataChars(new Point(1, 3), 5)));

		api.notifyString("!\r", true, 2, true);	// the end of the host's answer
		api.sendKeys("glink");
		api.sendCommandKey(GlinkKey.ENTER);
		GlinkEvent answer = api.getGlinkEvent(GlinkEvent.STRING_RECEIVED, 5000);
		Console.WriteLine("answer: " + (answer == null ? "none" : api.getString().Substring(3 * columns, columns).TrimEnd()));

		api.stop();
		Console.WriteLine("stopped: " + (api.getGlinkEvent(GlinkEvent.STOPPED, 5000) != null && !api.isStarted()));
		return answer == null ? 1 : 0;
	}
}
