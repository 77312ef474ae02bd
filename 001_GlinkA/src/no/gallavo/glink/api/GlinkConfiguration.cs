/*
 * Holds one named terminal-session configuration as a table of "key=" to value entries and renders
 * parts of it as bracketed, INI-style text. The four-argument constructor turns emulation and
 * protocol codes into emu.* and com.* entries through setParameter. setParameter splits at the
 * first '=' and keeps the '=' inside the key, so rendering only has to join key and value.
 * setProfileName stores profile names under entries such as "HostProfile=", and getProfileName
 * reads them back. getProfile renders either one header-prefixed group of entries or, for type 6,
 * the list of profile names.
 */
using System;
using System.Collections;

namespace no.gallavo.glink.api
{
	// Emulation types
	public class GlinkConfiguration 
	{
		public const int EMULATION_VT         =  1;
		public const int EMULATION_DKU        =  2;
		public const int EMULATION_VIP7804    =  3;
		public const int EMULATION_VIP7801    =  4;
		public const int EMULATION_VIP7700    =  5;
		public const int EMULATION_3270       =  6;
		public const int EMULATION_5250       =  7;
		public const int EMULATION_MINITEL    =  8;
		public const int EMULATION_ANSI       =  9;
		public const int EMULATION_TTY        = 10;
		public const int EMULATION_VIEWDATA   = 11;
		
		// Communication protocol type
		public const int PROTOCOL_TELNET      =  1;
		public const int PROTOCOL_TELNET3270  =  2;
		public const int PROTOCOL_TELNET5250  =  3;
		public const int PROTOCOL_GGATE_DSA   =  4;
		public const int PROTOCOL_GGATE_DSA_CXI =  5;
		public const int PROTOCOL_GGATE_DIWS  =  6;
		public const int PROTOCOL_TNVIP       =  7;
		public const int PROTOCOL_MINITEL     =  8;
		public const int PROTOCOL_TCP_RAW     =  9;
		public const int PROTOCOL_DSA         = 10;
		public const int PROTOCOL_GTEA        = 11;
		
		// Configuration profile type
		public const int PROFILE_HOST         = 0;
		public const int PROFILE_EMULATION    = 1;
		public const int PROFILE_SCREEN       = 3;
		public const int PROFILE_PRINTER      = 4;
		public const int PROFILE_KEYBOARD     = 2;
		public const int PROFILE_TOOLBAR      = 5;
		
		public const string OVERRIDE_PARAMS = "$OVERRIDE$";
		
		private const string HOST_ENTRY     = "HostProfile=";
		private const string EMU_ENTRY      = "EmulationProfile=";
		private const string SCREEN_ENTRY   = "ScreenProfile=";
		private const string PRINT_ENTRY    = "PrinterProfile=";
		private const string KEY_ENTRY      = "KeyboardProfile=";
		private const string TOOLBAR_ENTRY  = "ToolBarProfile=";
		private const string COM_HEADER     = "com.";
		private const string EMU_HEADER     = "emu.";
		private const string SCREEN_HEADER  = "screen.";
		private const string PRINT_HEADER   = "print.";
		private const string KEY_HEADER     = "keyboard.";
		private const string TOOLBAR_HEADER = "toolbar.";
		
		private string _name;
		/// <summary>
		/// Keys end with '=' (for example "com.Port=") and map to the text after it; every write
		/// goes through setParam, so each key holds exactly one value.
		/// </summary>
		private Hashtable _table;
		
		
		public GlinkConfiguration(string name)
		{
			_table = new Hashtable();
			_name = name;
		}

		/// <summary>
		/// Entries are written in this order: emulation-specific ones, then emu.Type, then
		/// protocol-specific ones, then com.Protocol, then com.HostName. Unrecognised emulation
		/// codes fall back to TTY and unrecognised protocol codes to rawtcp.
		/// </summary>
		public GlinkConfiguration(string name, int emulation, int protocol, string address)
		{
			_table = new Hashtable();
			_name = name;
			string val;
			
			switch (emulation) 
			{
				case EMULATION_VT:    setParameter("emu.type=VT");         val = "VT"; break;
				case EMULATION_DKU:   setParameter("emu.type=DKU");        val = "DKU"; break;
				case EMULATION_VIP7804: 
				{   
					setParameter("emu.type=VIP7804"); 
					setParameter("emu.Keyboard.Send=Query");
					setParameter("emu.Keyboard.StarProtect=Enabled");
					setParameter("emu.Keyboard.DelKeyScrollsFields=No");
					val = "VIP7804";
					break;
				}
				case EMULATION_VIP7801: 
				{
					setParameter("emu.type=VIP7801"); 
					setParameter("emu.Keyboard.Send=AllKeys");
					setParameter("emu.Keyboard.StarProtect=Disabled");
					val = "VIP7804";
					break;
				}
				case EMULATION_VIP7700: val = "VIP7700";  break;
				case EMULATION_3270:    val = "TTY3270"; break;
				case EMULATION_5250:    val = "TTY5250"; break;
				case EMULATION_MINITEL: val = "MINITEL"; break;
				case EMULATION_ANSI:    val = "TTYVT52"; break;
				case EMULATION_VIEWDATA:    val = "VIEWDATA"; break;
				default :               val = "TTY";   break;
			}
			
			setParameter("emu.Type=" + val);
			
			switch (protocol) 
			{
				case PROTOCOL_TELNET:     val = "telnet";         break;
				case PROTOCOL_TELNET3270: val = "tn3270";         break;
				case PROTOCOL_TELNET5250: val = "tn5250";         break;
				case PROTOCOL_GGATE_DSA:
				{
					setParameter("com.Port=35");   
					val = "dsa";                   
					break;
				}
				case PROTOCOL_GGATE_DSA_CXI:
				{
					setParameter("com.HostName=relay.example");
					setParameter("com.Port=35");
					val = "dsa";
					break;
				}
				case PROTOCOL_GGATE_DIWS:
				{   
					setParameter("com.Port=80"); 
					val = "dsa"; 
					break;
				}
				case PROTOCOL_TNVIP:     val = "tnvip";         break;
				case PROTOCOL_MINITEL:   val = "minitel";       break;
				case PROTOCOL_TCP_RAW:   val = "rawtcp";        break;
				case PROTOCOL_DSA:       val = "dsa";        break;
				case PROTOCOL_GTEA:      val = "gtea";      break;
				default:                 val = "rawtcp";        break;
			}

			setParameter("com.Protocol=" + val);
			
			// Because setParam replaces existing keys, a non-null address overwrites any
			// com.HostName the protocol switch stored; a null address leaves that entry as it was.
			if (address != null) 
			{
				setParameter("com.HostName=" + address);
			}
		}
		
		public String getName()
		{
			return _name;
		}
		
		public string getProfile(int type, string name)
		{	
			// Only this configuration's own name is served; any other name yields null, and so
			// does a null name, since CompareTo(null) returns a positive value.
			if (_name.CompareTo(name) != 0)
			{
				return null;
			}
			
			string result = null;
			switch (type) 
			{
				case PROFILE_HOST:       result = pr(COM_HEADER, name); break;
				case PROFILE_EMULATION:  result = pr(EMU_HEADER, name); break;
				case PROFILE_SCREEN:     result = pr(SCREEN_HEADER, name); break;
				case PROFILE_PRINTER:    result = pr(PRINT_HEADER, name); break;
				case PROFILE_KEYBOARD:   result = pr(KEY_HEADER, name); break;
				case PROFILE_TOOLBAR:     result = pr(TOOLBAR_HEADER, name); break;
				// Type 6 has no named constant; it renders the list of profile names from saveText
				// instead of a parameter group.
				case 6: result = saveText(); break;
			}
			
			return result;
		}
		
		public string getProfileName(int type) 
		{
			String result = null;
			switch (type) 
			{
				case PROFILE_HOST:       result = (string)_table[HOST_ENTRY]; break;
				case PROFILE_EMULATION:  result = (string)_table[EMU_ENTRY]; break;
				case PROFILE_SCREEN:     result = (string)_table[SCREEN_ENTRY]; break;
				case PROFILE_PRINTER:    result = (string)_table[PRINT_ENTRY]; break;
				case PROFILE_KEYBOARD:   result = (string)_table[KEY_ENTRY]; break;
				case PROFILE_TOOLBAR:     result = (string)_table[TOOLBAR_ENTRY]; break;
				default: {result = _name; break;};
			}
			
			// Unset profile names fall back to the configuration name, so callers and saveText
			// always get a non-null value.
			return result ?? _name;
		}
		
		public void setParameter(string parameter)
		{
			// Splits at the first '=', so "emu.Keyboard.Send=Query" gives key "emu.Keyboard.Send="
			// and value "Query"; any later '=' stays in the value. Text without an '=' is ignored.
			int sep = parameter.IndexOf("=");
			if (sep < 0)
			{
				return;
			}
			
			string key = parameter.Substring(0, (sep + 1));
			string value = parameter.Substring(sep + 1);
			setParam(key, value);
		}
		
		/// <summary>
		/// Type codes outside the six profile constants, including 6, are silently ignored.
		/// </summary>
		public void setProfileName(int type, string name) 
		{
			switch (type) 
			{
				case PROFILE_HOST:       setParameter(HOST_ENTRY + name); break;
				case PROFILE_EMULATION:  setParameter(EMU_ENTRY + name); break;
				case PROFILE_SCREEN:     setParameter(SCREEN_ENTRY + name); break;
				case PROFILE_PRINTER:    setParameter(PRINT_ENTRY + name); break;
				case PROFILE_KEYBOARD:   setParameter(KEY_ENTRY + name); break;
				case PROFILE_TOOLBAR:     setParameter(TOOLBAR_ENTRY + name); break;
			}
		}
		
		private void setParam(string key, string value)
		{
			// Hashtable.Add throws on an existing key, so the old entry is removed first; this
			// makes every set a replace.
			_table.Remove(key);
			_table.Add(key, value);
		}
		
		private string saveText()
		{
			// For a configuration named "A" with no profile names set, this produces "[A]",
			// "name=A", and then "HostProfile=A" through "ToolBarProfile=A", one per line.
			string r = "[" + _name + "]\nname=" + _name + "\n";
			r += HOST_ENTRY + getProfileName(PROFILE_HOST) + "\n";
			r += EMU_ENTRY + getProfileName(PROFILE_EMULATION) + "\n";
			r += SCREEN_ENTRY + getProfileName(PROFILE_SCREEN) + "\n";
			r += PRINT_ENTRY + getProfileName(PROFILE_PRINTER) + "\n";
			r += KEY_ENTRY + getProfileName(PROFILE_KEYBOARD) + "\n";
			r += TOOLBAR_ENTRY + getProfileName(PROFILE_TOOLBAR) + "\n";
			return r;
		}
		
		/// <summary>
		/// c is a key prefix such as "com.". Because stored keys already end in '=', each match
		/// prints as a complete "key=value" line under the "[n]" header. Hashtable enumeration
		/// order is unspecified, so the order of these lines is not fixed.
		/// </summary>
		private string pr(String c, string n)
		{
			string r = "[" + n + "]\nname=" + n + "\n";
			if (_table != null) 
			{
				IDictionaryEnumerator i = _table.GetEnumerator();
				while (i.MoveNext()) 
				{
					string key = (string)i.Key;
					if (key.StartsWith(c)) 
					{
						r += key + i.Value + "\n";
					}
				}
			}
			
			return r;
		}
	}
}
