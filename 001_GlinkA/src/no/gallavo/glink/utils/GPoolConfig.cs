/*
 * Keeps named pools of host connection parameters that hosts can borrow from and return. setupPool
 * checks that a host's type is one the pool accepts and that its fields carry bracketed numeric
 * ranges, then stores a HostParameters entry under the config name in a shared instance held on
 * Host.poolList, creating that instance on first use. getEntry takes a free slot from the named
 * entry and copies its values onto the host's fields for that connection type, and freeEntry hands
 * the slot back. Each of these three operations runs under the Host.poolSync lock.
 */
using System;
using System.Collections;
using Glink.Internal;
using no.gallavo.glink.config;

namespace no.gallavo.glink.utils
{
	public class GPoolConfig
	{
		/// <summary>
		/// Connection kinds a pool can serve, where ModeNone means the host cannot be pooled.
		/// </summary>
		internal const int ModeNone = 0;
		internal const int ModeTn3270 = 1;
		internal const int ModeTn5250 = 2;
		internal const int ModeGgate = 3;

		/// <summary>
		/// Maps a config name to its HostParameters entry.
		/// </summary>
		Hashtable poolMap;
		public GPoolConfig ()
		{
			// Setup a pool (i.e. hashtable) for pooling the config
			poolMap = new Hashtable (8);
		}

		/// <summary>
		/// Returns true when the name is already pooled or was just added, and false when the
		/// host's type or fields fail validation. An existing entry is kept as it is, even if h now
		/// holds different values.
		/// </summary>
		public static bool setupPool (string configName, Host h)
		{
			// We must serialize all of this beginning here
			lock (Host.poolSync) {

				GPoolConfig pl = Host.poolList;
				if (pl != null) {
					if (pl.poolExists (configName)) {
						return true;
					}
				}
				// Type must be validated first
				int type = poolValidateType (h);
				if (type == ModeNone) {
					return false;
				}

				if (pl == null) {
					pl = Host.poolList = new GPoolConfig ();
				}
				HostParameters pe = new HostParameters (h, type);
				// Hashtable.Add would throw on a duplicate key, but the existence check above ran
				// under the same lock, so the name is new here.
				pl.poolMap.Add (configName, pe);
				return true;
			}
		}

		/// <summary>
		/// Leaves h unchanged when the name is unknown or every slot is taken. Otherwise it writes
		/// only the fields that belong to the entry's connection type.
		/// </summary>
		public void getEntry (string configName, Host h)
		{
			// We must serialize all of this beginning here
			lock (Host.poolSync) {

				HostParameters pe = (HostParameters)poolMap [configName];
				if (pe == null) {
					return;
				}

				ParameterSet gpa = pe.TakeFreeSlot ();
				if (gpa == null) {
					return;
				}

				switch (pe.ConnectionType) {
				case ModeNone:
					break;
				case ModeTn3270:
					h.tn3270LuName = gpa.LuNameValue;
					break;
				case ModeTn5250:
					h.tn5250MainDevice = gpa.MainDeviceValue;
					h.tn5250AltDevice = gpa.AltDeviceValue;
					break;
				case ModeGgate:
					h.ggateDa = gpa.DaValue;
					h.ggateDx = gpa.DxValue;
					h.ggateDu = gpa.DuValue;
					h.ggatePw = gpa.PwValue;
					h.ggateDp = gpa.DpValue;
					h.ggateDb = gpa.DbValue;
					break;
				}
			}
		}

		/// <summary>
		/// An unknown name is ignored. The release itself is done by HostParameters, using h to
		/// find the slot.
		/// </summary>
		public void freeEntry (string configName, Host h)
		{
			// We must serialize all of this beginning here
			lock (Host.poolSync) {

				HostParameters pe = (HostParameters)poolMap [configName];
				if (pe == null) {
					return;
				}

				pe.ReleaseSlot (h);
			}
		}

		bool poolExists (string curConfigName)
		{
			// The Hashtable indexer yields null for a missing key, so this is a plain presence
			// test.
			return poolMap [curConfigName] != null;
		} // end poolExists

		// Validate the bracket strings
		// if in the format [nn-mm], check that both bounds are digits
		static bool bracketStringValidate (string a)
		{
			// Passes only when a '[' comes before the first '-' and that dash comes before the
			// first ']', and every character between them is a digit. For "LU[01-20]" the brackets
			// sit at 2 and 8 and the dash at 5, so "01" and "20" are checked and the result is
			// true. "[-]" also passes, because both loops run zero times. A dash anywhere before
			// the '[' makes the check fail.
			if (a == null) {
				return false;
			}
			bool rc = false;
			int open_b, dash, close_b;

			open_b = a.IndexOf ('[');
			if (open_b >= 0) {
				dash = a.IndexOf ('-');
				if (open_b < dash) {
					close_b = a.IndexOf (']');
					if (dash < close_b) {
						rc = true; // OK, so far
						for (int i = open_b + 1; i < dash; i++) {
							int ch = a [i];
							if (ch < '0' || ch > '9') {
								rc = false;
								break;
							}
						}
						for (int i = dash + 1; i < close_b; i++) {
							int ch = a [i];
							if (ch < '0' || ch > '9') {
								rc = false;
								break;
							}
						}

					}
				}
			}
			return rc;
		} // end bracketStringValidate

		static int poolValidateType (Host c)
		{
			int type = ModeNone;
			// The 3270 and 5250 names are matched case-sensitively, while the three names accepted
			// for Ggate are compared against the upper-cased type.
			if (c.type.Equals (StringTable.GetString2 (1287))) {
				type = ModeTn3270;
			} else if (c.type.Equals (StringTable.GetString2 (1296))) {
				type = ModeTn5250;
			} else if (c.type.ToUpper ().Equals (StringTable.GetString2 (14952)) ||
			           c.type.ToUpper ().Equals (StringTable.GetString2 (37663)) ||
			           c.type.ToUpper ().Equals (StringTable.GetString2 (37595))) {
				type = ModeGgate;
			}

			switch (type) {
			case ModeNone:
				break;
			case ModeTn3270:
				// 3270 needs its LU name in range form. For 5250, one of the two device fields is
				// enough, and for Ggate one of the six fields is enough.
				if (!bracketStringValidate (c.tn3270LuName)) {
					type = ModeNone;
				}
				break;
			case ModeTn5250:
				if ((!bracketStringValidate (c.tn5250MainDevice)) &&
				    (!bracketStringValidate (c.tn5250AltDevice))) {
					type = ModeNone;
				}
				break;
			case ModeGgate:
				if ((!bracketStringValidate (c.ggateDa)) &&
				    (!bracketStringValidate (c.ggateDx)) &&
				    (!bracketStringValidate (c.ggateDu)) &&
				    (!bracketStringValidate (c.ggatePw)) &&
				    (!bracketStringValidate (c.ggateDp)) &&
				    (!bracketStringValidate (c.ggateDb))) {
					type = ModeNone;
				}
				break;
			}

			return type;
		} // end poolValidateType
	}
}
