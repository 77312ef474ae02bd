/*
 * Drives the New session wizard and the settings screens of the VT lite edition, then reads the
 * saved profiles back to check what was stored. OpenSettings opens the first session's settings at
 * a chosen row, and Saved looks a profile up by name and type in the store GlinkMain uses. One
 * theory skips the UI and calls OptionTable's private setOptions through reflection, checking
 * which option panel a settings name selects.
 */
using System;
using Android.App;
using Glink.Internal;
using GlinkI;
using no.gallavo.glink;
using no.gallavo.glink.config;
using Xunit;
using Screen = no.gallavo.glink.config.Screen;

namespace GlinkA.Tests
{
	public class WizardAndSettingsScreensTests
	{
		/// <summary>
		/// The cast throws if the stored profile is not of type T.
		/// </summary>
		static T Saved<T>(GlinkMain gm, string name, int type) where T : Profile
		{
			return (T)Profile.findProfile(gm, name, type, gm.usePersonalDir);
		}

		// Opens the settings of the first session (Telnet, from the default config) and the row at rowInSettings.
		static AndroidHost OpenSettings(int rowInSettings)
		{
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			host.Item("SelectSession_ListView", 0);
			host.Menu("Settings");
			host.Item("lv_settings", rowInSettings);
			return host;
		}

		[Fact]
		public void WizardRefusesAnEmptyNameAndSavesANamedSessionFromTheTemplates()
		{
			// Save with no name entered must leave the wizard open; only after "s12" is typed does
			// Save go back to the session list.
			AndroidHost host = App.Start("no.gallavo.GlinkVTlite");
			GlinkMain gm = App.Glink(host);
			host.Menu("New session");
			host.Menu("Save");
			Assert.IsType<NewSession>(host.Top);
			host.Item("optionTable", 1);
			host.TypeText("s12");
			host.Key("Enter");
			host.Menu("Save");
			Assert.IsType<Sessions>(host.Top);
			Assert.Contains("s12", host.Screen());
			Configuration c = Saved<Configuration>(gm, "s12", Profile.CONFIG_PROFILE);
			c.loadProfiles(gm);
			// The new session's communication and emulation profiles both take the session's name.
			Assert.Equal(("s12", "Telnet", "s12", "VT"), (c.com.getName(), c.com.type, c.emu.getName(), c.emu.type));
		}

		[Theory]
		[InlineData("Telnet", "TelnetPanel")]
		[InlineData("GGATE", "GgatePanel")]
		[InlineData("RAW", "RawPanel")]
		[InlineData("SSH", "SSHPanel")]
		[InlineData("VT", "PanelVT")]
		[InlineData("3270", "Panel3270")]
		[InlineData(7902, "FormsDkuPanel")]
		[InlineData(7940, "Print")]
		[InlineData(6041, "Keyboard")]
		public void SettingsRowNamesFindTheirOptionPanels(object type, string panel)
		{
			// Settings names a connection panel type+"Panel", an emulation panel "Panel"+type, the others by StringTable id
			string name = type is int id ? StringTable.GetString2(id)
				: char.IsDigit(((string)type)[0]) || type.Equals("VT") ? StringTable.GetString2(7730) + type : type + StringTable.GetString2(7730);
			// For "VT" or "3270" the id-7730 string goes before the type; for "Telnet" it goes
			// after; numeric cases use the id's string alone.
			var table = new OptionTable();
			typeof(OptionTable).GetMethod("setOptions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(table, new object[] { name });
			var found = (GlinkI.config.OptionPanel)typeof(OptionTable).GetField("optionPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(table);
			// The panel must be the expected class and have at least one option.
			Assert.Equal(("GlinkI.config." + panel, true), (found?.GetType().FullName, found.optionNames.Length > 0));
		}

		[Fact]
		public void TextSwitchAndListOptionsAreShownAndSavedToTheProfile()
		{
			AndroidHost host = OpenSettings(1);		// Telnet settings
			GlinkMain gm = App.Glink(host);
			Assert.Contains("Host name @127.0.0.1:23", host.Screen());
			host.Item("optionsTbl", 0);
			host.TypeText("0");
			host.Key("Enter");
			host.Back();
			host.Item("lv_settings", 3);			// VT settings
			Assert.Contains("Device attributes alias Default (VT420)", host.Screen());	// stored -1 shows the first entry
			host.Item("optionsTbl", 2);				// switch
			// The list stores the chosen index, so pressing entry 3 saves vtAliasDA = 3.
			host.Item("optionsTbl", 6);				// list, value = index
			host.PressDialog("3");
			host.Back();
			Emulation e = Saved<Emulation>(gm, "Default", Profile.EMULATION_PROFILE);
			Assert.Equal((true, 3), (e.vtAddLFs, e.vtAliasDA));
			Assert.Equal("@127.0.0.1:230", Saved<Host>(gm, "Telnet", Profile.HOST_PROFILE).serverName);
		}

		[Fact]
		public void ColourLinksPaletteAndSgrMappingAreSavedAsScreenValues()
		{
			AndroidHost host = OpenSettings(9);		// Colours
			GlinkMain gm = App.Glink(host);
			// Read before any change so the untouched upper four bits can be checked afterwards.
			int before = Saved<Screen>(gm, "Default", Profile.SCREEN_PROFILE).scrColor;
			host.Item("colorlist", 1);				// screen text colour
			host.PressDialog("2");
			host.Item("colorlist", 6);				// colour table, foreground
			host.Item("colorlist", 4);
			host.SetText("AdjColorSeekbarR", "200");
			host.Back();
			host.Back();
			host.Back();
			host.Item("lv_settings", 10);			// VT attributes
			host.Item("listView1", 5);
			host.Item("lstOptions", 4);			// cyan: the normal text follows the screen text colour (green)
			host.Back();
			host.Back();
			Screen s = Saved<Screen>(gm, "Default", Profile.SCREEN_PROFILE);
			// Only the low four bits take the chosen colour: before = 0x17 gives 0x12.
			Assert.Equal((before & 0xF0) | 2, s.scrColor);
			// Red 200 is 0xc8, so colour-table entry 4 (option 17 + 4) is saved as "#c80000" with
			// green and blue left at zero.
			Assert.Equal("#c80000", s.getStringValue(Screen.screenOptionNames[17 + 4][0]));
			Assert.Equal(4, s.sgrColor);
		}
	}
}
