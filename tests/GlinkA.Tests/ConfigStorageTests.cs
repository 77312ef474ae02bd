/*
 * Tests of where Glink keeps its configuration and how it reads it back. Each test starts its own
 * lite-edition app with App.Start and reaches its GlinkMain through App.Glink. Through that
 * GlinkMain the tests work the config handler's profile files, import of a bundle opened with the
 * app, the user database's administrator check, and the DEBUG trace file. The last test swaps in a
 * Server bound to a local GlinkProServer, so profiles are then read and written in that server's
 * folder.
 */
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using no.gallavo.glink;
using no.gallavo.glink.config;
using no.gallavo.glink.utils;
using ProServer;
using Xunit;

namespace GlinkA.Tests
{
	public class ConfigStorageTests
	{
		/// <summary>
		/// The per-user config folder in the host's data directory; imported files are looked for
		/// here.
		/// </summary>
		static string ConfigDir(AndroidHost host) => Path.Combine(host.DataDir, "personal", "glink");

		// ---- profile files: one [name] section each, read by name, rewritten in place ----

		[Fact]
		public void ProfileEntriesAreReplacedInPlaceAppendedAndDeletedWithTheFileGoingWithTheLast()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = App.Glink(host);
			// The ToolBar profile file is seeded with sections A and B before the handler rewrites
			// it.
			string file = (string)gm.server.getConfigPath("ToolBar", gm.user);
			File.WriteAllText(file, "[A]\nx=1\n\n[B]\nx=2\n");
			ConfigHandler ch = gm.server.configHandler;
			// A exists already, so its section is replaced where it stands, ahead of B; C is new
			// and goes at the end after a blank line, as the expected text shows.
			ch.writeProfile(Profile.createProfile("A", Profile.TOOLBAR_PROFILE), "[A]\nx=9\n", true);
			ch.writeProfile(Profile.createProfile("C", Profile.TOOLBAR_PROFILE), "[C]\nx=3\n", true);
			Assert.Equal("[A]\nx=9\n\n[B]\nx=2\n\n[C]\nx=3\n", File.ReadAllText(file));

			// Keys differ in case between the two sections, yet both set serverName, so
			// readProfile matches key names without regard to case and reads only the named
			// section.
			byte[] data = Encoding.ASCII.GetBytes("[A]\nCOM.SERVERNAME=a\n[B]\ncom.servername=b\n");
			Assert.Equal(("a", "b"), (((Host)Profile.readProfile(data, "A", null, Profile.HOST_PROFILE)).serverName, ((Host)Profile.readProfile(data, "B", null, Profile.HOST_PROFILE)).serverName));

			// After A and C go, B keeps its trailing blank line; deleting B, the last section,
			// removes the file itself.
			foreach (string name in new[] { "A", "C" })
				ch.deleteProfile(Profile.TOOLBAR_PROFILE, name, true);
			Assert.Equal("[B]\nx=2\n\n", File.ReadAllText(file));
			ch.deleteProfile(Profile.TOOLBAR_PROFILE, "B", true);
			Assert.False(File.Exists(file));
		}

		// ---- import: a bundle of "-------=glink NAME.cnf=-------" parts, opened with the app (ACTION_VIEW) ----

		[Theory]
		[InlineData("-------=glink Sessions.cnf=-------\r\n[X1]\r\ncom.type=Telnet\r\n\r\n[X2]\r\ncom.type=SSH\r\n", "Sessions", "[X1]\ncom.type=Telnet\n\n[X2]\ncom.type=SSH\n", "Configuration import")]
		[InlineData("-------=glink ../Escaped.cnf=-------\r\n[X]\r\n", "../Escaped", null, "Configuration import")]
		[InlineData("[X]\r\nno bundle header\r\n", "X", null, "Import failed")]
		public void ImportSplitsTheBundleIntoConfigFilesInsideTheConfigFolderOnly(string bundle, string file, string expected, string title)
		{
			// Rows: a valid bundle is split into Sessions with CRLF turned into LF; a part named
			// ../Escaped writes nothing outside the config folder; text with no part header ends
			// in the "Import failed" dialog.
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			string path = Path.Combine(host.DataDir, "in.cnf");
			File.WriteAllText(path, bundle);
			host.View("file://" + path);
			host.Menu("Import");
			Assert.Contains("dialog: " + title, host.Screen());
			string written = Path.Combine(ConfigDir(host), file);
			// A null expected value means no file may exist at that path.
			Assert.Equal(expected, File.Exists(written) ? File.ReadAllText(written) : null);
		}

		[Fact]
		public void ExportedConfigurationImportedIntoAnEmptyDataFolderBringsTheSessionsBack()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = App.Glink(host);
			// A saved Configuration profile gives the export something beyond the default Telnet
			// session.
			Configuration c = (Configuration)Profile.createProfile("Exported1", Profile.CONFIG_PROFILE);
			c.setValue("hostprofile", (object)"Telnet");
			c.saveProfile(gm);
			host.Launch(host.FindActivity("GlinkI.Debugger"));
			host.Menu("Import configuration");
			host.PressDialog("OK");
			// The export written from the Debugger activity is looked for here.
			string bundle = Path.Combine(host.DataDir, "GlinkA", "config.zip");

			AndroidHost fresh = App.Start("no.gallavo.GlinkVTlite");
			File.Copy(bundle, Path.Combine(fresh.DataDir, "got.cnf"));
			fresh.View("file://" + Path.Combine(fresh.DataDir, "got.cnf"));
			fresh.Menu("Import");
			fresh.PressDialog("OK");
			// The fresh app lists the default Telnet session first, then the imported Exported1.
			Assert.Equal(new[] { "Telnet", "Exported1" }, App.Glink(fresh).dlgBase.glinkSessions.Cast<string>());
		}

		// ---- users and groups: administrator rights come from the user or from one of its groups ----

		[Theory]
		[InlineData("21:eva:{0}:0:0:Eva:1", "", true)]
		[InlineData("22:eva:{0}:0:31:Eva:0", "31:ops:1", true)]
		[InlineData("23:eva:{0}:31:0:Eva:0", "31:ops:0", false)]
		public void AdministratorLogonNeedsAnAdministratorUserOrGroup(string userLine, string groupLine, bool admitted)
		{
			GlinkMain gm = App.Glink(App.Start("no.gallavo.GlinkVTlite"));
			UserDatabase db = UserDatabase.getUserDB(gm);
			// The user line's {0} takes the encrypted password, and the group, if any, is added
			// before the user that names it.
			if (groupLine.Length > 0)
				db.addGroup(new Group(groupLine));
			db.addUser(new User(db, string.Format(userLine, Crypt.encrypt("pw9"))));
			gm.server.configHandler.open = false;
			// Admitted means validUser returns a user when asked for administrator logon; the
			// third row's user and group both carry 0 in their last field and are refused.
			Assert.Equal(admitted, gm.dlgBase.validUser("eva", "pw9", true) != null);
		}

		// ---- debug trace: command DEBUG switches the host data into the trace file and out again ----

		[Fact]
		public void DebugCommandTracesHostDataUntilSwitchedOff()
		{
			using var telnetHost = new LoopbackHost(s =>
			{
				LoopbackHost.ReadUntil(s, "a");
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("FIRSTDATA\r\n"));
				LoopbackHost.ReadUntil(s, "b");
				LoopbackHost.Send(s, Encoding.ASCII.GetBytes("LATERDATA\r\n"));
				LoopbackHost.ReadUntil(s, "never");
			});
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = App.Glink(host);
			string trace = gm.server.fileDebugPath();
			// Deleting any earlier trace makes the existence check below depend on this run alone.
			File.Delete(trace);
			Host h = (Host)Profile.findProfile(gm, "Telnet", Profile.HOST_PROFILE, true);
			// The default Telnet host profile is pointed at the loopback port before Connect.
			h.setValue("com.servername", (object)("127.0.0.1:" + telnetHost.Port));
			h.saveProfile(gm);
			host.Menu("Connect");
			Assert.True(App.WaitFor(host, () => gm.com != null && gm.com.isComGoing()));
			// Tracing is on only after Debug; typing "a" then makes the host send FIRSTDATA, which
			// must reach the trace file.
			host.Menu("Debug");
			host.TypeText("a");
			Assert.True(App.WaitFor(host, () => File.Exists(trace) && File.ReadAllText(trace).Contains("FIRSTDATA")));
			// The second Debug switches tracing off; LATERDATA is awaited on screen first so it
			// has surely arrived before the trace is checked.
			host.Menu("Debug");
			host.TypeText("b");
			Assert.True(App.WaitFor(host, () => host.Screen().Contains("LATERDATA")));
			Assert.DoesNotContain("LATERDATA", File.ReadAllText(trace));
		}

		// ---- Pro server mode: profiles come from the server; its licence logon refuses ----

		[Fact]
		public void ProServerModeListsAndWritesSessionsOfTheServersFolderBehindItsRefusedLicenceLogon()
		{
			string folder = Path.Combine(Path.GetTempPath(), "glink-pro-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "config"));
			File.WriteAllText(Path.Combine(folder, "config", "Logons"), "1:glink:" + Crypt.encrypt("glink") + ":0:0:Glink:0\n");
			// The Hidden section has no hostprofile key; the lists asserted below hold only ProOne
			// and ProNew.
			File.WriteAllText(Path.Combine(folder, "config", "Configuration"), "[ProOne]\nhostprofile=ProOne\n\n[Hidden]\nuser=7\n");
			using var pro = new GlinkProServer(folder);
			GlinkMain gm = App.Glink(App.Start("no.gallavo.GlinkVTlite"));
			// Turning localServer off and installing a Server on the Pro server's port sends
			// profile reads and writes to that server.
			gm.localServer = false;
			gm.fromHost = "127.0.0.1";
			Server server = new Server(gm);
			server.setPort(pro.Port);
			gm.server = server;

			Assert.False(server.logon("device"));
			// The refused logon leaves error 74 as the last error.
			Assert.Equal(74, server.getLastError());

			// what runs once the licence check has passed (GlinkMain.start after the logon)
			gm.user = gm.dlgBase.logon();
			// Clearing the cached session list makes the next read fetch it again, which is how
			// the saved ProNew shows up after the second reset.
			gm.dlgBase.glinkSessions = null;
			Assert.Equal(new[] { "ProOne" }, gm.dlgBase.glinkSessions.Cast<string>());
			Configuration c = (Configuration)Profile.createProfile("ProNew", Profile.CONFIG_PROFILE);
			c.setValue("hostprofile", (object)"ProNew");
			c.saveProfile(gm);
			gm.dlgBase.glinkSessions = null;
			Assert.Equal(new[] { "ProOne", "ProNew" }, gm.dlgBase.glinkSessions.Cast<string>());
			// The new profile is written into the logged-on user's Configuration file under the
			// server folder.
			Assert.Contains("[ProNew]", File.ReadAllText(Path.Combine(folder, "config", "users", "glink", "Configuration")));
		}
	}
}
