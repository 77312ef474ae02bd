/*
 * Covers logon against the user database and the round trip of a session profile through storage.
 * Each test starts the VT lite edition and works on its GlinkMain: one adds a user and checks
 * names and passwords at logon; the other saves host, emulation and printer profiles, saves a
 * session naming them, then reads the session back.
 */
using Android.App;
using no.gallavo.glink;
using no.gallavo.glink.config;
using no.gallavo.glink.utils;
using Xunit;

namespace GlinkA.Tests
{
	public class UserAndSessionProfileTests
	{
		[Fact]
		public void StoredPasswordIsAcceptedAtLogonAndAWrongOneRefused()
		{
			GlinkMain gm = App.Glink(App.Start("no.gallavo.GlinkVTlite"));
			User u = new User();
			u.setName("ola");
			u.setPassword("Hemmelig 1");
			UserDatabase.getUserDB(gm).addUser(u);

			// Each row is a name, a password and whether logon must succeed; password case
			// matters, and an unknown name fails.
			foreach ((string name, string pass, bool ok) in new[] { ("ola", "Hemmelig 1", true), ("ola", "hemmelig 1", false),
				("glink", "glink", true), ("glink", "Glink", false), ("kari", "Hemmelig 1", false) })
			{
				// Each row resets configHandler.open to false before validUser runs, so every
				// check starts from the same state.
				gm.server.configHandler.open = false;
				Assert.Equal(ok, gm.dlgBase.validUser(name, pass, false) != null);
			}
		}

		[Fact]
		public void SessionReadsBackWithItsHostEmulationAndPrinterProfiles()
		{
			GlinkMain gm = App.Glink(App.Start("no.gallavo.GlinkVTlite"));
			Host h = (Host)Profile.createProfile("H1", Profile.HOST_PROFILE);
			h.setValue("com.serverName", (object)"127.0.0.1:2323");
			// XorString is used to store the password and again at the read-back, where it yields
			// "pass=word".
			h.setValue("com.sshPassword", (object)EncryptB.XorString("pass=word"));
			h.saveProfile(gm);
			Emulation e = (Emulation)Profile.createProfile("E1", Profile.EMULATION_PROFILE);
			e.setValue("emu.type", (object)"ANSI");
			e.saveProfile(gm);
			Print p = (Print)Profile.createProfile("P1", Profile.PRINTER_PROFILE);
			p.setValue("print.type", (object)"File");
			p.setValue("print.timeout", (object)"30");
			p.saveProfile(gm);
			Configuration c = (Configuration)Profile.createProfile("S1", Profile.CONFIG_PROFILE);
			c.setValue("hostprofile", (object)"H1");
			c.setValue("emulationprofile", (object)"E1");
			c.setValue("printerprofile", (object)"P1");
			c.saveProfile(gm);

			// The saved session only names its parts; loadProfiles fills com, emu and print from
			// the H1, E1 and P1 profiles.
			Configuration back = (Configuration)Profile.findProfile(gm, "S1", Profile.PROFILE_CONFIG, gm.usePersonalDir);
			back.loadProfiles(gm);
			Assert.Equal(("H1", "127.0.0.1:2323", "pass=word"), (back.com.getName(), back.com.serverName, EncryptB.XorString(back.com.sshPassword)));
			Assert.Equal(("E1", "ANSI"), (back.emu.getName(), back.emu.type));
			// The timeout saved as the text "30" reads back as the number 30.
			Assert.Equal(("P1", "File", 30), (back.print.getName(), back.print.type, back.print.timeout));
		}
	}
}
