using System.IO;
using Android.App;
using no.gallavo.glink;
using no.gallavo.glink.config;
using Xunit;

namespace GlinkA.Tests
{
	public class ProfileValuesAndTextsTests
	{
		[Fact]
		public void SessionProfileWrittenByProfileReadsBackWithHostAndPort()
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = App.Glink(host);
			Host h = (Host)Profile.createProfile("Loop", Profile.HOST_PROFILE);
			h.setValue("com.type", (object)"Telnet");
			h.setValue("com.serverName", (object)"127.0.0.1:2323");
			h.setValue("com.telnetType", (object)"vt100");
			h.setValue("com.sshCols", (object)"132");
			h.saveProfile(gm);
			Assert.Contains("com.servername=127.0.0.1:2323", File.ReadAllText(Path.Combine(host.DataDir, "personal/glink/Sessions")));

			Host back = (Host)Profile.findProfile(gm, "Loop", Profile.HOST_PROFILE, gm.usePersonalDir);
			Assert.Equal(("Telnet", "127.0.0.1:2323", "vt100", 132), (back.type, back.serverName, back.telnetType, back.sshCols));
		}

		[Fact]
		public void TextsComeFromTheShippedLanguageFile()
		{
			App.Start("no.gallavo.GlinkVTlite");
			Assert.Equal("Connect", Texts.getText(10014));
			Assert.Equal("Sessions", Texts.getText(5001));
			Assert.Equal("App settings: ", Texts.getText(5015)); // a trailing '/' keeps the space
			Assert.Equal("Could not save profile Loop", Texts.getText(4108, "Loop"));
			Assert.Equal("Missing text: 99999", Texts.getText(99999));
		}

		[Theory]
		[InlineData("on", true)]
		[InlineData("TRUE", true)]
		[InlineData("1", true)]
		[InlineData("no", false)]
		[InlineData(null, false)]
		public void BooleanOptionValues(string s, bool b)
		{
			Assert.Equal(b, Profile.getBool(s));
		}

		[Theory]
		[InlineData("12", 12)]
		[InlineData("on", 1)]
		[InlineData("off", 0)]
		[InlineData("x", 5)]
		[InlineData("200", 5)]
		public void IntegerOptionValuesFallBackToTheDefault(string s, int n)
		{
			Assert.Equal(n, Profile.getInt(s, 0, 100, 5));
		}

		[Theory]
		[InlineData("red", 2)]
		[InlineData("red.intense", 10)]
		[InlineData("White", 7)]
		[InlineData("nonsense", 0)]
		public void ColourOptionNames(string s, int c)
		{
			Assert.Equal(c, Profile.getColor(s));
		}
	}
}
