/*
 * Keeps the names of one host, emulation, keyboard, screen, printer and toolbar profile as option
 * values and manages those component profiles as one unit. The setup method runs under a lock: it
 * calls loadProfiles to turn each stored name into a profile object, then sets up each component
 * and decides host pooling. The addProfile method swaps in a replacement component. The
 * saveChangesMaybe method asks the user through the dialog and saves the changed parts. The delete
 * method removes the configuration and its same-named components through the ConfigHandler.
 */
using System;
using System.Collections;

using no.gallavo.glink.utils;

namespace no.gallavo.glink.config
{
	/// <summary>
	/// basic configuration profile
	/// </summary>
	public class Configuration:Profile
	{
		/// <summary>
		/// Each row starts with an option name, then "Profile.Default", then two nulls; the
		/// constructor uses the lowercased first element as the key in configOptions.
		/// </summary>
		public static String[][] configOptionNames = new String[][]{

			new String[] { "HostProfile", "Profile.Default", null, null },
			new String[] { "EmulationProfile", "Profile.Default", null, null }, 
			new String[] { "KeyboardProfile", "Profile.Default", null, null }, 
			new String[] { "ScreenProfile", "Profile.Default", null, null }, 
			new String[] { "PrinterProfile", "Profile.Default", null, null },
			new String[] { "ToolBarProfile", "Profile.Default", null, null },
		};
		
		/// <summary>
		/// This table is shared by all instances: the first constructor builds it, and every
		/// instance's options field points to that same Hashtable.
		/// </summary>
		public static Hashtable configOptions = null;
		public Host HostProfile;
		public Emulation EmulationProfile;
		/// <summary>
		/// com and emu are aliases, so reading or setting them uses the same fields as HostProfile
		/// and EmulationProfile.
		/// </summary>
		public Host com { get { return HostProfile; } set { HostProfile = value; } }
		public Emulation emu { get { return EmulationProfile; } set { EmulationProfile = value; } }
		public Screen screen;
		public Keyboard keyboard;
		public Print print;
		public ToolBar toolbar;
		/// <summary>
		/// The setup method sets this flag when glmain.newConfig carries this configuration's name.
		/// While it is set, saveChangesMaybe renames and saves every component.
		/// </summary>
		public bool clientCreatedConfig;
		
		// constructor
		public Configuration(String name)
			: base(name)
		{
			HostProfile = null;
			EmulationProfile = null;
			screen = null;
			keyboard = null;
			print = null;
			if (configOptions == null)
			{
				configOptions = new Hashtable(configOptionNames.Length);
				for (int i = 0; i < configOptionNames.Length; i++)
				{
					// The keys are lowercase, so "HostProfile" is stored as "hostprofile". That
					// matches the lowercase names passed to getStringValue and setValue in this
					// class.
					configOptions.Add(configOptionNames[i][0].ToLower(), configOptionNames[i]);
				}
			}
			this.options = configOptions;
		}

		public String getHelpName()
		{
			return "configuration";
		}

		/// <summary>
		/// loads the configuration profiles specified in the actual Configuration
		/// </summary>
		/// <param name="glmain">the GLINK Main instance</param>
		public void  loadProfiles(GlinkMain glmain)
		{
			// The numeric argument is the profile type index that ConfigHandler also uses: 0 host,
			// 1 emulation, 2 keyboard, 3 screen, 4 printer, 5 toolbar.
			HostProfile = (Host) findProfile(glmain, getStringValue("hostprofile"), 0, glmain.usePersonalDir);
			screen = (Screen) findProfile(glmain, getStringValue("screenprofile"), 3, glmain.usePersonalDir);
			EmulationProfile = (Emulation) findProfile(glmain, getStringValue("emulationprofile"), 1, glmain.usePersonalDir);
			keyboard = (Keyboard) findProfile(glmain, getStringValue("keyboardprofile"), 2, glmain.usePersonalDir);
			// The emulation profile has to be loaded before this line, because the keyboard's
			// default mappings are chosen from EmulationProfile.type.
			keyboard.setDefaultMappings(EmulationProfile.type);
			print = (Print) findProfile(glmain, getStringValue("printerprofile"), 4, glmain.usePersonalDir);
			toolbar = (ToolBar) findProfile(glmain, getStringValue("toolbarprofile") , 5, glmain.usePersonalDir);
		}


		/// <summary>
		/// opens and sets up the actual configuration profiles
		/// </summary>
		/// <param name="glmain">the GLINK Main instance</param>
		override public void setup(GlinkMain glmain)
		{
			lock(this)
			{
				loadProfiles(glmain);
				screen.setup(glmain);
				EmulationProfile.setup(glmain, true);
				HostProfile.setup(glmain);
				// If GPoolConfig accepts pooling for this configuration name, the host is also
				// registered in Host.poolList under that name.
				if (GPoolConfig.setupPool(name, HostProfile))
				{
					HostProfile.usePooling = true;
					Host.poolList.getEntry(name, HostProfile);
				}
				else
					HostProfile.usePooling = false;
				keyboard.setup(glmain);
				print.setup(glmain);
				if (toolbar != null)
				{
					toolbar.setup(glmain);
				}
				// The method clears glmain.newConfig whether or not the name matched. As a result,
				// only the first setup after a configuration is created can mark it as
				// client-created.
				if (glmain.newConfig != null)
				{
					if (glmain.newConfig.getName().Equals(name))
						clientCreatedConfig = true;
					glmain.newConfig = null;
				}
			}
		}
		
		/// <summary>
		/// The runtime type of p picks which component is replaced. The option value is rewritten
		/// only when the name differs. The toolbar is the one component that may still be null
		/// beforehand.
		/// </summary>
		public void  addProfile(Profile p)
		{
			if (p is Host)
			{
				if (!p.getName().Equals(HostProfile.getName()))
					setValue("hostprofile", p.getName());
				HostProfile = (Host) p;
			}
			else if (p is Emulation)
			{
				if (!p.getName().Equals(EmulationProfile.getName()))
					setValue("emulationprofile", p.getName());
				EmulationProfile = (Emulation) p;
			}
			else if (p is Keyboard)
			{
				if (!p.getName().Equals(keyboard.getName()))
					setValue("keyboardprofile", p.getName());
				keyboard = (Keyboard) p;
			}
			else if (p is Screen)
			{
				if (!p.getName().Equals(screen.getName()))
					setValue("screenprofile", p.getName());
				screen = (Screen) p;
			}
			else if (p is Print)
			{
				if (!p.getName().Equals(print.getName()))
					setValue("printerprofile", p.getName());
				print = (Print) p;
			}
			else if (p is ToolBar)
			{
				if (toolbar == null || !p.getName().Equals(toolbar.getName()))
					setValue("toolbarprofile", p.getName());
				toolbar = (ToolBar) p;
			}
		}
		
		/// <summary>
		/// saves all parts of this configuration profile if not default profile
		/// </summary>
		/// <param name="glmain">the GLINK Main instance</param>
		/// <returns>false if save canceld by user</returns>
		public bool saveChangesMaybe(GlinkMain glmain)
		{
			bool change = false;

			// The non-short-circuit | reads every flag. The toolbar term uses && because toolbar
			// can be null.
			change = clientCreatedConfig | this.changed | HostProfile.changed
				| EmulationProfile.changed | keyboard.changed | screen.changed
				| print.changed | (toolbar != null && toolbar.changed); 
			if (!change)
				return true;
			// ret stays 2 when there is no dialog, so nothing is saved and the method returns
			// true. A return of 1 saves the changes, 0 means cancel and gives false, and any other
			// value skips saving but still returns true.
			int ret = 2;
			if (glmain.dlgBase != null)
				ret = glmain.dlgBase.saveConfig(glmain);
			if (ret == 1)
			{
				// save configuration with all aggregates
				if (clientCreatedConfig)
				{
					// This has to run before the saves so that each component is written under the
					// configuration's name.
					setupNewConfig();
				}
				if (changed || clientCreatedConfig)
					saveProfile(glmain);
				if (HostProfile.changed || clientCreatedConfig)
					HostProfile.saveProfile(glmain);
				if (EmulationProfile.changed || clientCreatedConfig)
					EmulationProfile.saveProfile(glmain);
				if (keyboard.changed || clientCreatedConfig)
					keyboard.saveProfile(glmain);
				if (screen.changed || clientCreatedConfig)
					screen.saveProfile(glmain);
				if (print.changed || clientCreatedConfig)
					print.saveProfile(glmain);
				if (toolbar != null)
				{
					if (toolbar.changed || clientCreatedConfig)
						toolbar.saveProfile(glmain);
				}
				// After a new configuration is saved, glmain.configDB and dlgBase.glinkSessions
				// are cleared. The flag is also reset, so a later save writes only the changed
				// parts.
				if (clientCreatedConfig)
				{
					// a new configuration has been created and saved
					glmain.configDB = null;
					glmain.dlgBase.glinkSessions = null;
					clientCreatedConfig = false;
				}
			}
			return (ret != 0); // cancel button released ?
		}

		/// <summary>
		/// prepare the new configuration profile for saving
		/// </summary>
		private void  setupNewConfig()
		{
			// Every option and every component is renamed to the configuration's own name. For a
			// configuration named "A", hostprofile becomes "A" and HostProfile is named "A".
			setValue("hostprofile", name);
			setValue("emulationprofile", name);
			setValue("screenprofile", name);
			setValue("toolbarprofile", name);
			setValue("keyboardprofile", name);
			setValue("printerprofile", name);
			HostProfile.setName(name);
			EmulationProfile.setName(name);
			screen.setName(name);
			if (toolbar != null)
				toolbar.setName(name);
			keyboard.setName(name);
			print.setName(name);
		}
		
		/// <summary>
		/// delete this and all other related configuration profiles
		/// </summary>
		/// <param name="glmain">the GLINK Main instance</param>
		public void  delete(GlinkMain glmain)
		{
			bool userprof = true;
			String cname = getName();
			// The first pass deletes from the personal profiles (userprof true) and the second
			// from the shared ones. Each pass removes only the components whose name equals the
			// configuration name.
			for (int cfg = 0; cfg < 2; cfg++)
			{
				glmain.server.configHandler.deleteProfile((Profile) this, userprof);
				glmain.server.configHandler.deleteProfile(0, cname, userprof);
				glmain.server.configHandler.deleteProfile(1, cname, userprof);
				glmain.server.configHandler.deleteProfile(3, cname, userprof);
				glmain.server.configHandler.deleteProfile(5, cname, userprof);
				glmain.server.configHandler.deleteProfile(2, cname, userprof);
				glmain.server.configHandler.deleteProfile(4, cname, userprof);
				userprof = false;
			}
			glmain.configDB = null;
			glmain.dlgBase.glinkSessions = null;
			// The changed flags are cleared so that a later saveChangesMaybe does not write back
			// the profiles that were just deleted.
			changed = false;
			if (HostProfile != null)
				HostProfile.changed = false;
			if (EmulationProfile != null)
				EmulationProfile.changed = false;
			if (keyboard != null)
				keyboard.changed = false;
			if (screen != null)
				screen.changed = false;
			if (print != null)
				print.changed = false;
			if (toolbar != null)
				toolbar.changed = false;
		}
	
		/// <summary>
		/// resets changed flag of profile accoridng to the type index from "Profile_Filenames"
		/// </summary>
		public void resetChangedFlag(int type)
		{
			// The type indices match those used by ConfigHandler, with 6 meaning this
			// configuration itself. A type outside 0 to 6 does nothing.
			switch (type)
			{
				case 0:
					HostProfile.changed = false;
					break;
				case 1:
					EmulationProfile.changed = false;
					break;
				case 2:
					keyboard.changed = false;
					break;
				case 3:
					screen.changed = false;
					break;
				case 4:
					print.changed = false;
					break;
				case 5:
					toolbar.changed = false;
					break;
				case 6:
					changed = false;
					break;
			}
		}
	}
}
