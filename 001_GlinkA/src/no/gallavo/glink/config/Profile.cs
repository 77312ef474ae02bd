/*
 * Keeps one named set of configuration options in a lowercase-keyed Hashtable and loads, layers,
 * coerces and saves them. Subclasses supply `options`, which maps each option key to a string
 * array: slot 0 is the option name, slot 1 is its type ("string", "integer", "boolean" or a
 * "Profile." type) and slot 4 is an optional default. Loading goes through findProfile, which
 * feeds bytes from the new-config source, the config handler, the API and then local-only data
 * into readProfile, each layer overlaying the last. Writes go through setValue, which coerces to
 * the declared type, then through internalSetValue, which stores the value, fires a property
 * change and mirrors it into a matching public field. saveProfile writes only the values that
 * differ from the inherited or default baseline; `options` must be filled before setValue or
 * setToDefaults run, since both index it.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using no.gallavo.glink;
using no.gallavo.glink.ext;
using no.gallavo.glink.config;
using no.gallavo.glink.ui;
using no.gallavo.glink.utils;

namespace no.gallavo.glink.config
{
	/*
	* Profile: a set of configuration values that affect some aspect of
	* GLink operation.  (e.g. default screen size, which chat server
	* to use, foreground color, etc)
	*
	* Every profile has a set of valid options, which must be defined
	* in the subclasses.
	*/
	public abstract class Profile : PropertyChangeListener
	{
		public const int HOST_PROFILE = 0;
		public const int EMULATION_PROFILE = 1;
		public const int KEYBOARD_PROFILE = 2;
		public const int SCREEN_PROFILE = 3;
		public const int PRINTER_PROFILE = 4;
		public const int TOOLBAR_PROFILE = 5;
		public const int CONFIG_PROFILE = 6;
		public const int PROFILE_CONFIG = CONFIG_PROFILE;
		public const int PROFILE_DEVICE = PRINTER_PROFILE;
		public const int PROFILE_CHARACTER = KEYBOARD_PROFILE;
		public const int OPTION_NAME = 0;

		/// <summary>
		/// Not stored in `values`; the "name" key is routed to this field by getValue and
		/// internalSetValue.
		/// </summary>
		public string name; //name of this profile
		/// <summary>
		/// Keeps the name given at construction across renames, because setName fills it only while
		/// it is null.
		/// </summary>
		public string oldName;

		/// <summary>
		/// Current option values keyed by lowercased option name; a key is absent rather than
		/// holding null, since internalSetValue removes it on null.
		/// </summary>
		internal System.Collections.Hashtable values = null;

		// subclass-specific options, iterated by setToDefaults()
		public System.Collections.Hashtable options = null;
		public GlinkMain glmain = null;

		public abstract void setup(GlinkMain main);

		private PropertyChangeSupport propertyChangeSupport;

		/// <summary>
		/// Cleared after each load by findProfile and readProfile, and set by depersonalize and by
		/// the new-config path.
		/// </summary>
		public bool changed = false;
		/// <summary>
		/// When false, saveProfile writes every value and readProfile builds a fresh profile
		/// instead of overlaying onto the base.
		/// </summary>
		public bool canInherit = true;

		public Profile(string name)
		{
			this.name = name;
			this.oldName = name;
			this.values = new Hashtable(20);
			this.propertyChangeSupport = new PropertyChangeSupport(this);
			// The profile registers itself as a listener, so every change fired by
			// internalSetValue is also delivered to this object.
			addPropertyChangeListener(this);
		}

		public void addPropertyChangeListener(PropertyChangeListener o)
		{
			propertyChangeSupport.addPropertyChangeListener(o);
		}

		public void removePropertyChangeListener(PropertyChangeListener o)
		{
			propertyChangeSupport.removePropertyChangeListener(o);
		}

		/**
		* Creates a new profile of the specified type
		* Subclasses can override this method to define additional
		* types of profiles.
		*/
		public static Profile createProfile(string name, int type)
		{
			Profile profile;
			// An unknown type falls back to a Host profile, matching the default used elsewhere.
			switch (type)
			{

				case HOST_PROFILE:
					profile = new Host(name);
					break;
				case EMULATION_PROFILE:
					profile = new Emulation(name);
					break;
				case SCREEN_PROFILE:
					profile = new Screen(name);
					break;
				case PRINTER_PROFILE:
					profile = new Print(name);
					break;
				case KEYBOARD_PROFILE:
					profile = new Keyboard(name);
					break;
				case TOOLBAR_PROFILE:
					profile = new ToolBar(name);
					break;
				case CONFIG_PROFILE:
					profile = new Configuration(name);
					break;
				default:
					profile = new Host(name);
					break;
			}
			// Defaults are applied through setValue, so each slot-4 default is coerced to its
			// declared type before storage.
			profile.setToDefaults();

			return profile;
		}

		/**
		 * These two are kind of HACKy, depend on Class name 
		 * is identical with initial part of file name in
		 * local directory and properites file in idf directory.
		 */
		public string getHelpName()
		{
			return "Profile";
		}

		public static string getFileName(int type)
		{
			// CONFIG_PROFILE and any unknown type both map to "Configuration", and HOST_PROFILE
			// maps to "Sessions" rather than the class name.
			switch (type)
			{

				case HOST_PROFILE:
					return "Sessions";
				case EMULATION_PROFILE:
					return "Emulation";
				case KEYBOARD_PROFILE:
					return "Keyboard";
				case SCREEN_PROFILE:
					return "Screen";
				case PRINTER_PROFILE:
					return "Print";
				case TOOLBAR_PROFILE:
					return "ToolBar";
				default:
					return "Configuration";
			}
		}

		public int getType()
		{
			// Subclass checks run in this order, and anything unmatched is reported as
			// TOOLBAR_PROFILE.
			if (this is Host)
			{
				return Profile.HOST_PROFILE;
			}
			else if (this is Emulation)
			{
				return Profile.EMULATION_PROFILE;
			}
			else if (this is Keyboard)
			{
				return Profile.KEYBOARD_PROFILE;
			}
			else if (this is Screen)
			{
				return Profile.SCREEN_PROFILE;
			}
			else if (this is Print)
			{
				return Profile.PRINTER_PROFILE;
			}
			else if (this is Configuration)
			{
				return Profile.CONFIG_PROFILE;
			}
			else
			{
				return Profile.TOOLBAR_PROFILE;
			}
		}

		/**
		* saveProfile: output this profile to a file, if it has been modified from
		*              the version in site_config, etc.
		*/
		public void saveProfile(GlinkMain glmain)
		{
			if (Server.configBaseURL != null)
			{ // Don't save any profiles if we are using the config servlet
				return;
			}
			int ptype = getType();
			// Loads the non-personalized copy of this profile; it is used as the comparison
			// baseline only when the personal directory is in use.
			Profile profile = findProfile(glmain, getName(), ptype, false, false);
			// Output is an INI-style section: a "[name]" header followed by one key=value line per
			// written option.
			string o = "[" + getName() + "]\n";

			bool modified = false;

			foreach (string key in values.Keys)
			{
				bool add = false;

				string val;
				object curValObj = getValue(key);

				if (canInherit)
				{
					object lastValObj = null;
					if (glmain.usePersonalDir)
					{
						// With a personal directory, a value is saved only if it differs from the
						// shared profile it would otherwise inherit.
						lastValObj = profile.getValue(key);
					}
					else
					{
						// Without a personal directory, the baseline is the option's declared
						// default from getDefault.
						lastValObj = getDefault(key);
					}

					//treat null and default values as equal
					if (curValObj != null && lastValObj == null)
					{
						if (curValObj is int)
						{
							lastValObj = 0;
						}
						else if (curValObj is string)
						{
							lastValObj = string.Empty;
						}
						else if (curValObj is bool)
						{
							lastValObj = false;
						}
					}

					if ((curValObj == null && lastValObj != null) || (curValObj != null && lastValObj == null) || (!curValObj.Equals(lastValObj)))
					{
						add = true;
					}
				}
				else
				{
					add = true;
				}

				if (add)
				{
					modified = true;
					if (curValObj is bool)
					{
						// Booleans are written in lowercase, as "true" or "false", which getBool
						// reads back as true and false.
						val = curValObj.ToString().ToLower();
					}
					else
					{
						val = string.Empty + curValObj;
					}
					o += key + "=" + val + "\n";
				}
			}

			if (modified)
			{
				glmain.server.configHandler.writeProfile(this, o, glmain.usePersonalDir);
			}
			else
			{
				// When nothing differs, the personal copy is deleted so the shared profile applies
				// again.
				if (glmain.usePersonalDir)
				{
					glmain.server.configHandler.deleteProfile(this, true);
				}
			}
		}

		internal static void ShowProfileError(string name, int type, string msg2)
		{
			// The dialog body is two lines: the localized text for the type id and name, then the
			// caller's detail message.
			string[] msg = { Texts.getText(type, name) + "\n\n", msg2 };
			UI.showMessageDialog(null, msg, Texts.getText(4111), 0);
		}

		public void depersonalize(GlinkMain glmain)
		{
			// Reloads the profile without personalization and copies its values over this one, so
			// local overrides are dropped.
			Profile _base = Profile.findProfile(glmain, getName(), getType(), false, false);
			values.Clear();
			foreach (string key in _base.values.Keys)
			{
				setValue(key, _base.getValue(key));
			}
			// Marked changed, because the values now differ from what was last loaded from the
			// personal copy.
			setChanged(true);
		}

		public static Profile findProfile(GlinkMain glmain, string name, int type, bool personalize)
		{
			// Reports failure by default.
			return findProfile(glmain, name, type, personalize, true);
		}
		/**
		* Check maincfg, site_config and local_config to find a profile of the specified
		* type with the specified name.
		*/
		public static Profile findProfile(GlinkMain glmain, string name, int type, bool personalize, bool reportFailure)
		{
			byte[] inputBytes = null;
			Profile profile = null;

			// A pending new configuration takes priority: if it holds parseable data for this
			// profile, that profile is returned marked changed and no other source is consulted.
			if (glmain.newConfig != null)
			{
				inputBytes = glmain.getNewProfile(type, name);
				if (inputBytes != null)
				{
					profile = readProfile(inputBytes, name, null, type, false);
					if (profile != null)
					{
						profile.setChanged(true);
						return profile;
					}
				}
			}

			bool localOnly = false;

			// Runs at most twice: the first pass reads the shared sources and, when personalize is
			// set, a second pass overlays local-only data onto the result.
			for (int runOnce = 0; runOnce < 2; runOnce++)
			{
				if (name != null)
				{
					inputBytes = glmain.server.configHandler.getProfile(type, name, localOnly);

					if (inputBytes != null && inputBytes.Length > 0)
					{
						// Passing the current profile as the base makes each source overlay the
						// previous one. readProfile returns a default profile when the section is
						// absent, so `profile` stays null only when no source returned any bytes.
						profile = readProfile(inputBytes, name, profile, type, false);
					}

					if (glmain.glinkApi != null)
					{
						inputBytes = glmain.glinkApi.getProfile(type, name);

						if (inputBytes != null)
						{
							if (profile == null)
							{
								profile = readProfile(inputBytes, name, null, type, false);
							}
							else
							{
								profile = readProfile(inputBytes, name, profile, type, false);
							}
						}
						else
						{
							// A missing toolbar or keyboard profile from the API is not reported
							// as an error.
							if (type == Profile.TOOLBAR_PROFILE || type == Profile.KEYBOARD_PROFILE)
							{
								reportFailure = false;
							}
						}
					}
				}

				// After the first pass with personalize set, switch to local-only reads and loop
				// again; every other case ends the loop below.
				if (personalize && !localOnly)
				{
					localOnly = true;
				}
				else
				{
					if (profile == null)
					{
						if (name != null && reportFailure)
						{
							bool showError = true;
							if (glmain.glinkApi != null)
							{
								// When the API is present but not visible, the failure is sent as
								// a notification instead of a dialog.
								if (!glmain.glinkApi.isVisible())
								{
									glmain.notifyGlinkApi(99, 2);
									showError = false;
								}
							}
							if (showError)
							{
								ShowProfileError(name, 4109, GlinkPrivileges.getLastError());
							}
						}
						// Nothing was found, so a profile built from defaults is returned.
						profile = createProfile(name, type);
						profile.setChanged(false);
					}
					break;
				}
			}

			// Every path that reaches here returns a profile marked unchanged.
			profile.setChanged(false);

			return profile;
		}

		public static Profile readProfile(byte[] data, string name, Profile _base, int type)
		{
			// Reports failure by default.
			return readProfile(data, name, _base, type, true);
		}

		public static Profile readProfile(byte[] data, string name, Profile _base, int type, bool reportFailure)
		{
			Profile profile = null;
			string str;
			StreamReader r = null;
			MemoryStream mis = new MemoryStream(data);

			try
			{
				// Tries the ISO encoding named by GByteStringConv, and falls back to the platform
				// default encoding if the lookup throws.
				r = new StreamReader(mis, System.Text.Encoding.GetEncoding(GByteStringConv.isoEncodingName));
			}
			catch (Exception)
			{
				r = new StreamReader(mis, System.Text.Encoding.Default);
			}

			while (true)
			{
				try
				{
					str = r.ReadLine();
					if (str == null)
					{
						break;
					}

					if (str.Length <= 0)
					{
						continue;
					}

					// The first header equal to `name` starts the profile. Headers for other
					// profiles, and the key lines under them, are skipped until that header is
					// found.
					if (str[0] == '[')
					{
						// A second header after the matching one ends this profile's section.
						if (profile != null)
						{
							profile.setChanged(false);
							break;
						}
						// Strips the brackets, assuming the line ends with ']': "[Main]" gives
						// "Main".
						string tmpStr = str.Substring(1, str.Length - 1 - 1); //Kludge, one less since we already removed the first [
						if (name.Equals(tmpStr))
						{
							// Overlays onto the base when it is given and inheritable, so base
							// values not named in this section are kept.
							profile = (_base == null || !_base.canInherit) ? Profile.createProfile(str.Substring(1, str.Length - 1 - 1), type) : _base;
							continue;
						}
					}
					else
					{
						if (profile != null)
						{
							int index = str.IndexOf('='); // Kludge here
							// The key is the text before the first '=', lowercased, and the value
							// is the rest: "Rows=24" sets "rows" to "24". Lines with no '=' or
							// starting with '=' are ignored.
							if (index > 0)
							{
								string tmp = str.Substring(0, index);
								string tmp2 = str.Substring(index + 1);
								profile.setValue(tmp.ToLower(), (object)tmp2);
							}
						}
					}
				}
				catch (Exception)
				{
					// Any read or parse error discards the partly built profile; the base, if
					// given, is then returned below.
					profile = null;
					break;
				}
			}

			try
			{
				r.Close();
				mis.Close();
			}
			catch (IOException)
			{   // ignore, really. *shrug*
			}

			// With no matching section and no base, a default profile is built by the final
			// return, after an optional error dialog.
			if (profile == null && _base == null)
			{
				if (reportFailure)
				{
					ShowProfileError(name, 4109, Texts.getText(4113));
				}
			}
			else if (profile == null && _base != null)
			{
				return _base;
			}
			else
			{
				return profile;
			}
			return Profile.createProfile(name, type);
		}

		// getXYZ: convert a String to a value of the appropriate type.
		public static bool getBool(string s)
		{
			if (s != null)
			{
				// Only "1" is matched exactly; "on", "yes" and "true" match in any case.
				// Everything else, including null, is false.
				if (s.Equals("1") || s.ToLower().Equals("on") || s.ToLower().Equals("yes") || s.ToLower().Equals("true"))
				{
					return true;
				}
			}
			return false;
		}

		// NOTE: In ring.gif, the ring consists of the colors in a clockwise
		// direction in the order: blue(sky), red, magenta, green, cyan,yellow,white

		public static int getColor(string s)
		{
			int motif = 0;
			if (s == null)
			{
				return 0;
			}
			// The ".intense" suffix adds 8 to the base color: "red.intense" gives 2|8 = 10, and
			// "green" gives 4.
			if (s.EndsWith(".intense"))
			{
				motif = 8;
				s = s.Substring(0, s.LastIndexOf(".intense"));
			}
			else if (s.EndsWith(".normal"))
			{
				motif = 0;
				s = s.Substring(0, s.LastIndexOf(".normal"));
			}
			// Each color matches either its localized name or its English name, compared without
			// case.
			if (s.ToLower().Equals(Texts.getText(4124).ToLower()) || s.ToLower().Equals("blue")) //4124 Sky Blue
			{
				return (1 | motif); //sky blue
			}
			else if (s.ToLower().Equals(Texts.getText(4125).ToLower()) || s.ToLower().Equals("red")) //4125 Red
			{
				return (2 | motif); //red
			}
			else if (s.ToLower().Equals(Texts.getText(4126).ToLower()) || s.ToLower().Equals("magenta")) //4126 Magenta
			{
				return (3 | motif); //magenta
			}
			else if (s.ToLower().Equals(Texts.getText(4127).ToLower()) || s.ToLower().Equals("green")) //4127 Green
			{
				return (4 | motif); //green
			}
			else if (s.ToLower().Equals(Texts.getText(4128).ToLower()) || s.ToLower().Equals("cyan")) //4128 Cyan
			{
				return (5 | motif); //cyan
			}
			else if (s.ToLower().Equals(Texts.getText(4129).ToLower()) || s.ToLower().Equals("yellow")) //4129 Yellow
			{
				return (6 | motif); // yellow
			}
			else if (s.ToLower().Equals(Texts.getText(4130).ToLower()) || s.ToLower().Equals("white")) //4130 White
			{
				return (7 | motif); //white
			}
			// An unmatched name yields 0, or 8 if it had the ".intense" suffix.
			return motif; // black
		}

		public static Color getRGB(string s, Color def)
		{
			try
			{
				int val;
				// "0x" or "#" means hex, a leading "0" with more digits means octal, and anything
				// else is decimal: "#FF8000" gives 0xFF8000, which is R 255, G 128, B 0.
				if (s.StartsWith("0x"))
				{
					val = Convert.ToInt32(s.Substring(2), 16);
				}
				else if (s.StartsWith("#"))
				{
					val = Convert.ToInt32(s.Substring(1), 16);
				}
				else if (s.StartsWith("0") && s.Length > 1)
				{
					val = Convert.ToInt32(s.Substring(1), 8);
				}
				else
				{
					val = int.Parse(s);
				}
				// Only the low 24 bits are used, as RGB.
				return Color.FromArgb((val >> 16) & 0xFF, (val >> 8) & 0xFF, (val >> 0) & 0xFF);
			}
			catch (FormatException)
			{
				// Only FormatException falls back to def; other exceptions, such as overflow or a
				// null string, propagate.
				return def;
			}
		}

		public static int getInt(string s, int min, int max, int def)
		{
			int val;
			try
			{
				// "on" and "off" are matched case-sensitively and read as 1 and 0.
				if (s.Equals("on"))
				{
					val = 1;
				}
				else if (s.Equals("off"))
				{
					val = 0;
				}
				else
				{
					val = int.Parse(s);
				}
			}
			catch (Exception)
			{
				val = def;
			}
			// An out-of-range value also becomes def: getInt("12000", -100, 9999, 0) returns 0.
			if (val < min || val > max)
			{
				val = def;
			}
			return val;
		}

		public string getName()
		{
			return name;
		}

		public bool getModifiable()
		{
			// The stored value may be a string, an int or a bool, depending on how it was set;
			// each form is read here.
			object o = getValue("modifiable");
			if (o == null)
			{
				return false;
			}
			if (o is string)
			{
				return getBool((string)o);
			}
			else if (o is int)
			{
				return ((int)o != 0);
			}
			else if (o is bool)
			{
				return (bool)o;
			}
			return false;
		}

		public int getUser()
		{
			object o = getValue("userID");
			if (o == null)
			{
				return 0;
			}
			if (o is string)
			{
				// A string is parsed into the range 0..9999, and a value that fails or falls
				// outside it gives 0.
				return getInt((string)o, 0, 9999, 0);
			}
			else if (o is int)
			{
				return (int)o;
			}
			return 0;
		}

		public int getGroup()
		{
			object o = getValue("groupID");
			if (o == null)
			{
				return 0;
			}
			if (o is string)
			{
				return getInt((string)o, 0, 9999, 0);
			}
			else if (o is int)
			{
				return (int)o;
			}
			return 0;
		}
		public void setName(string s)
		{
			name = s;
			if (oldName == null)
			{
				oldName = name;
			}
		}

		public void setModifiable(bool b)
		{
			setValue("modifiable", b);
		}

		public void setDescription(string s)
		{
			setValue("description", (object)s);
		}

		public void setChanged(bool changed)
		{
			this.changed = changed;
		}

		public void setUser(int u)
		{
			setValue("userID", u);
		}

		public void setGroup(int g)
		{
			setValue("groupID", g);
		}

		public void removeValue(string key)
		{
			if (values.ContainsKey(key))
			{
				values.Remove(key);
			}
		}

		protected void internalSetValue(string key, Object _value)
		{
			key = key.ToLower();
			if (key.Equals("name"))
			{
				// "name" is not stored in `values`: the change is fired with the old name before
				// the field is updated.
				propertyChangeSupport.firePropertyChange(key, getName(), _value);
				setName(_value.ToString());
			}
			else
			{
				Object originalValue = null;
				if (values.ContainsKey(key))
				{
					originalValue = values[key];
					values.Remove(key);
				}
				// A null value leaves the key removed, so setting null deletes the option.
				if (_value != null)
				{
					values.Add(key, _value);
				}
				// The event fires only when the value actually differs, including a change to or
				// from null.
				if ((_value == null && originalValue != null) || (_value != null && originalValue == null || (_value != null && !_value.Equals(originalValue))))
				{
					propertyChangeSupport.firePropertyChange(key, originalValue, _value);
				}

				string[] args = (string[])options[key];
				if (args != null)
				{
					// Mirrors the value into the public instance field named by the text after the
					// first '.' in slot 0: "a.b" targets field "b". Keys starting "view." are not
					// mirrored.
					if (!key.StartsWith("view.") && args[0] != null)
					{
						string name = new string(args[0].ToCharArray());
						name = name.Substring(name.IndexOf('.') + 1);
						try
						{
							Type c = this.GetType();
							System.Reflection.FieldInfo f = c.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
							if (f != null)
							{
								// A type mismatch or any other reflection error is swallowed, so
								// the stored value still stands.
								f.SetValue(this, _value);
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		private Object getDefault(string key)
		{
			string[] info;
			Object val = null;
			info = (string[])options[key];
			if (info != null)
			{ // static default value
				// Returns the slot-4 default converted to the declared type, or the type's zero
				// value when there is none. An unknown key or type gives null.
				if (info[1].ToLower().Equals("string"))
				{
					if (info.Length >= 5 && info[4] != null)
					{
						return info[4];
					}
					return string.Empty;
				}
				else if (info[1].ToLower().Equals("integer"))
				{
					if (info.Length < 5 || info[4] == null)
					{
						val = 0;
					}
					else
					{
						// An integer default outside -100..9999, or one that does not parse,
						// becomes 0.
						val = getInt(info[4], -100, 9999, 0);
					}
				}
				else if (info[1].ToLower().Equals("boolean"))
				{
					if (info.Length < 5 || info[4] == null)
					{
						val = false;
					}
					else
					{
						val = getBool(info[4]);
					}
				}
			}
			return val;
		}

		/**
			* Sets the value of an option.
			*/
		public virtual void setValue(string key, Object v)
		{
			string[] info = (string[])options[key];
			if (info != null)
			{
				// The value is stored only when the option's declared name matches `key` ignoring
				// case.
				if (key.ToLower().Equals(info[0].ToLower()))
				{
					Object val = null;

					if (v == null)
					{
						val = null;
					}
					else if (info[1].ToLower().Equals("string") || info[1].StartsWith("Profile."))
					{
						string str = v.ToString();
						// An empty string is stored as null, which removes the option.
						if (str.Length == 0)
						{
							val = null;
						}
						else
						{
							val = str;
						}
					}
					else if (info[1].ToLower().Equals("integer"))
					{
						if (v is int)
						{
							val = (int)v;
						}
						else if (v is String)
						{
							// Strings are parsed within -100..9999: "abc" or "20000" becomes 0.
							val = getInt((string)v, -100, 9999, 0);
						}
						else
						{
							val = 0;
						}
					}
					else if (info[1].ToLower().Equals("boolean"))
					{
						if (v is int)
						{
							// Only the int 1 counts as true; 2 gives false.
							val = (int)v == 1;
						}
						else if (v is String)
						{
							string s = (string)v;
							val = getBool(s);
						}
						else if (v is bool)
						{
							val = v;
						}
						else
						{
							// For a declared type other than these, `val` stays null, which
							// removes the option.
							val = false;
						}
					}

					internalSetValue(key, val);
					return;
				}
			}
			else
			{
				// Keys with no declared option are stored as given, without coercion.
				internalSetValue(key, v);
			}
		}

		public void setValue(string key, int v)
		{
			string[] info = (string[])options[key];
			if (info != null)
			{
				if (key.ToLower().Equals(info[0].ToLower()))
				{
					Object val = null;

					if (info[1].ToLower().Equals("string"))
					{
						// For a string option, 5 is stored as "5"; for a boolean option, only 1
						// becomes true.
						val = string.Empty + v;
					}
					else if (info[1].ToLower().Equals("integer"))
					{
						val = v;
					}
					else if (info[1].ToLower().Equals("boolean"))
					{
						val = v == 1;
					}

					internalSetValue(key, val);
					return;
				}
			}
			else
			{
				internalSetValue(key, v);
			}
		}

		public void setValue(string key, bool v)
		{
			string[] info = (string[])options[key];
			if (info != null)
			{
				if (key.ToLower().Equals(info[0].ToLower()))
				{
					Object val = null;

					if (info[1].ToLower().Equals("string"))
					{
						// For a string option, the bool's ToString is stored, giving "True" or
						// "False"; for an integer option it is stored as 1 or 0.
						val = string.Empty + v;
					}
					else if (info[1].ToLower().Equals("integer"))
					{
						val = v ? 1 : 0;
					}
					else if (info[1].ToLower().Equals("boolean"))
					{
						val = v;
					}

					internalSetValue(key, val);
					return;
				}
			}
			else
			{
				internalSetValue(key, v);
			}
		}

		/**
		* Gets the value of an option.
		*/
		public Object getValue(string key)
		{
			if (key.ToLower().Equals("name"))
			{
				return name;
			}
			// Lookup is case-insensitive because keys are stored lowercased. A missing key returns
			// null.
			return values[key.ToLower()];
		}

		public string getStringValue(string key)
		{
			// Throws InvalidCastException if the stored value is not a string.
			return (string)getValue(key);
		}

		public int getIntValue(string key)
		{
			// Only a stored int is returned; a numeric string gives 0, not its parsed value.
			Object o = getValue(key);
			if (o != null)
			{
				if (o is int)
				{
					return (int)o;
				}
			}
			return 0;
		}

		public bool getBoolValue(string key)
		{
			Object o = getValue(key);
			if (o != null)
			{
				if (o is bool)
				{
					return (bool)o;
				}
			}
			return false;
		}

		/**
		* Converts this profile into a String -- profiles are just the names
		* they are known by.
		*/
		public string toString()
		{
			return getName();
		}

		public override string ToString()
		{
			return toString();
		}

		/**
		* Return a string representing the entire profile.  Suitable for
		* writing to a config file.
		*/
		public virtual string toFileString()
		{
			string o = "[" + name + "]\n";
			foreach (string key in values.Keys)
			{
				object curValObj = getValue(key);
				object lastValObj = getDefault(key);
				// Skips values equal to a non-null default, so the output holds only the
				// differences plus the header and a trailing blank line.
				if (lastValObj != null && curValObj != null)
				{
					if (curValObj.Equals(lastValObj))
					{
						continue;
					}
				}
				o += key + "=" + curValObj + "\n";
			}
			o += "\n";
			return o;
		}

		/**
		* Copy references to all relevant GlinkMain components into this Profile,
		* and points the applicable Command object to this Profile.
		*/
		public void setup(GlinkMain main, int cmd)
		{
			glmain = main;
			// Stores this profile under "profile" in the command at index `cmd`.
			main.commands.commands[cmd].putValue("profile", this);
		}

		public void Changed(bool b)
		{
			changed = b;
		}

		/**
		* Applies the default option values to the Profile.
		*/
		public void setToDefaults()
		{
			foreach (string[] info in options.Values)
			{
				// Only options with a slot-4 default are applied; options without one keep
				// whatever value they already have.
				if (info.Length > 4)
				{
					setValue(info[0].ToLower(), (object)info[4]);
				}
			}
		}

		public Object clone()
		{
			int tp = 0;
			// Checked in a different order from getType, and an unmatched type stays HOST_PROFILE
			// here.
			if (this is Host)
			{
				tp = Profile.HOST_PROFILE;
			}
			else if (this is Emulation)
			{
				tp = Profile.EMULATION_PROFILE;
			}
			else if (this is Configuration)
			{
				tp = Profile.CONFIG_PROFILE;
			}
			else if (this is Screen)
			{
				tp = Profile.SCREEN_PROFILE;
			}
			else if (this is Print)
			{
				tp = Profile.PRINTER_PROFILE;
			}
			else if (this is Keyboard)
			{
				tp = Profile.KEYBOARD_PROFILE;
			}
			else if (this is ToolBar)
			{
				tp = Profile.TOOLBAR_PROFILE;
			}
			// The new profile is built with defaults, whose values and options are then replaced
			// by shallow copies of this profile's tables, so the descriptor arrays and stored
			// objects are shared.
			Profile c = Profile.createProfile("Copy of " + getName(), tp);
			c.values = (System.Collections.Hashtable)this.values.Clone();
			c.options = (System.Collections.Hashtable)this.options.Clone();
			// Keyboard profiles also get their own copy of the key-to-command table.
			if (tp == Profile.KEYBOARD_PROFILE)
			{
				((Keyboard)c).keysToCommands = (System.Collections.Hashtable)((Keyboard)this).keysToCommands.Clone();
			}

			return c;
		}
	}
}
