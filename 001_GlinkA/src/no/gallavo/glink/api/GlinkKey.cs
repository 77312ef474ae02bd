/*
 * Maps emulator key codes to display names and back. toString and toKey each fill their own static
 * Hashtable on first call and then look keys up in it. The two tables are built separately, so an
 * entry added to one is not seen by the other. toKey also accepts two prefixed forms that it
 * converts by arithmetic instead of looking them up, and it reports every failure as -1. toString
 * never fails and falls back to a prefix plus the number.
 */
namespace no.gallavo.glink.api
{
	using Glink.Internal;

	public class GlinkKey
	{

		/// <summary>
		/// The codes are listed alphabetically, not by value; numerically F1 to F12 run 20 to 31,
		/// SF1 to SF12 run 32 to 43, and PA1 to PA4 run 120 to 123.
		/// </summary>
		public const int ALPHA_OVERIDE = 1001;
		public const int BACK_TAB = 59;
		public const int BACKSPACE = 1008;
		public const int BREAK = 15;
		public const int CLEAR = 47;
		public const int CURSOR_SELECT = 1003;
		public const int DELETE = 189;
		public const int DISCONNECT = 13;
		public const int DOWN = 52;
		public const int DUP = 1004;
		public const int END = 46;
		public const int ENTER = 44;
		public const int EOL = 49;
		public const int EOP = 48;
		public const int F1 = 20;
		public const int F10 = 29;
		public const int F11 = 30;
		public const int F12 = 31;
		public const int F2 = 21;
		public const int F3 = 22;
		public const int F4 = 23;
		public const int F5 = 24;
		public const int F6 = 25;
		public const int F7 = 26;
		public const int F8 = 27;
		public const int F9 = 28;
		public const int FIELD_MARK = 1006;
		public const int HOME = 45;
		public const int HOST_HELP = 126;
		public const int INSERT = 50;
		public const int LEFT = 54;
		public const int NEW_LINE = 1010;
		public const int PA1 = 120;
		public const int PA2 = 121;
		public const int PA3 = 122;
		public const int PA4 = 123;
		public const int PGDN = 56;
		public const int PGUP = 55;
		public const int PRINT_SCREEN = 2003;
		public const int RESET_EMULATION = 109;
		public const int RESET_KEYBOARD = 400;
		public const int RIGHT = 53;
		public const int SF1 = 32;
		public const int SF10 = 41;
		public const int SF11 = 42;
		public const int SF12 = 43;
		public const int SF2 = 33;
		public const int SF3 = 34;
		public const int SF4 = 35;
		public const int SF5 = 36;
		public const int SF6 = 37;
		public const int SF7 = 38;
		public const int SF8 = 39;
		public const int SF9 = 40;
		public const int SYSREQ = 124;
		public const int TAB = 58;
		public const int TESTREQ = 125;
		public const int TRANSMIT = 57;
		public const int UP = 51;

		/// <summary>
		/// Code-to-name table, null until the first toString call fills it.
		/// </summary>
		private static System.Collections.Hashtable keyNames;
		/// <summary>
		/// Name-to-code table, null until the first toKey call fills it, independently of keyNames.
		/// </summary>
		private static System.Collections.Hashtable keyCodes;

		/// <summary>
		/// Returns the stored name for key; a code without an entry gets the fallback prefix
		/// followed by its decimal number, so 999 yields the prefix then "999", and null is never
		/// returned.
		/// </summary>
		public static string toString(int key)
		{
			// Built once on first use. Codes with no entry here, such as DELETE, DUP, HOST_HELP
			// and SYSREQ, get the fallback name.
			if (keyNames == null) {
				keyNames = new System.Collections.Hashtable();
				keyNames.Add(F1, StringTable.GetString2(38826));
				keyNames.Add(F2, StringTable.GetString2(38831));
				keyNames.Add(F3, StringTable.GetString2(38836));
				keyNames.Add(F4, StringTable.GetString2(38841));
				keyNames.Add(F5, StringTable.GetString2(38846));
				keyNames.Add(F6, StringTable.GetString2(38851));
				keyNames.Add(F7, StringTable.GetString2(38856));
				keyNames.Add(F8, StringTable.GetString2(38861));
				keyNames.Add(F9, StringTable.GetString2(38866));
				keyNames.Add(F10, StringTable.GetString2(38871));
				keyNames.Add(F11, StringTable.GetString2(38878));
				keyNames.Add(F12, StringTable.GetString2(38885));
				keyNames.Add(SF1, StringTable.GetString2(38892));
				keyNames.Add(SF2, StringTable.GetString2(38899));
				keyNames.Add(SF3, StringTable.GetString2(38906));
				keyNames.Add(SF4, StringTable.GetString2(38913));
				keyNames.Add(SF5, StringTable.GetString2(38920));
				keyNames.Add(SF6, StringTable.GetString2(38927));
				keyNames.Add(SF7, StringTable.GetString2(38934));
				keyNames.Add(SF8, StringTable.GetString2(38941));
				keyNames.Add(SF9, StringTable.GetString2(38948));
				keyNames.Add(SF10, StringTable.GetString2(38955));
				keyNames.Add(SF11, StringTable.GetString2(38964));
				keyNames.Add(SF12, StringTable.GetString2(38973));
				keyNames.Add(ENTER, StringTable.GetString2(38982));
				keyNames.Add(HOME, StringTable.GetString2(38993));
				keyNames.Add(BREAK, StringTable.GetString2(39002));
				keyNames.Add(CLEAR, StringTable.GetString2(39013));
				keyNames.Add(END, StringTable.GetString2(39024));
				keyNames.Add(EOP, StringTable.GetString2(39031));
				keyNames.Add(EOL, StringTable.GetString2(39038));
				keyNames.Add(INSERT, StringTable.GetString2(39045));
				keyNames.Add(UP, StringTable.GetString2(39058));
				keyNames.Add(DOWN, StringTable.GetString2(39063));
				keyNames.Add(RIGHT, StringTable.GetString2(39072));
				keyNames.Add(LEFT, StringTable.GetString2(39083));
				keyNames.Add(PGUP, StringTable.GetString2(39092));
				keyNames.Add(PGDN, StringTable.GetString2(39101));
				keyNames.Add(TRANSMIT, StringTable.GetString2(39110));
				keyNames.Add(TAB, StringTable.GetString2(39127));
				keyNames.Add(BACK_TAB, StringTable.GetString2(39134));
				keyNames.Add(BACKSPACE, StringTable.GetString2(39151));
				keyNames.Add(NEW_LINE, StringTable.GetString2(39170));
				keyNames.Add(PA1, StringTable.GetString2(39187));
				keyNames.Add(PA2, StringTable.GetString2(39194));
				keyNames.Add(PA3, StringTable.GetString2(39201));
				keyNames.Add(PA4, StringTable.GetString2(39208));
				keyNames.Add(DISCONNECT, StringTable.GetString2(39215));
			}
			// The Hashtable indexer returns null for a missing key instead of throwing, which
			// sends unknown codes to the fallback below.
			string v = (string) keyNames[key];
			if (v == null) {
				v = StringTable.GetString2(39224) + key;
			}
			return v;
		}

		/// <summary>
		/// Converts a key name to its code, returning -1 when the name is not recognised; a null
		/// name throws at ToUpper.
		/// </summary>
		public static int toKey(string keyName)
		{
			// Besides the names toString produces, this table also holds HOST_HELP, SYSREQ and the
			// raw codes 14 and 1027, so toKey accepts these although toString has no name for
			// them.
			if (keyCodes == null) {
				keyCodes = new System.Collections.Hashtable();
				keyCodes.Add(StringTable.GetString2(38826), F1);
				keyCodes.Add(StringTable.GetString2(38831), F2);
				keyCodes.Add(StringTable.GetString2(38836), F3);
				keyCodes.Add(StringTable.GetString2(38841), F4);
				keyCodes.Add(StringTable.GetString2(38846), F5);
				keyCodes.Add(StringTable.GetString2(38851), F6);
				keyCodes.Add(StringTable.GetString2(38856), F7);
				keyCodes.Add(StringTable.GetString2(38861), F8);
				keyCodes.Add(StringTable.GetString2(38866), F9);
				keyCodes.Add(StringTable.GetString2(38871), F10);
				keyCodes.Add(StringTable.GetString2(38878), F11);
				keyCodes.Add(StringTable.GetString2(38885), F12);
				keyCodes.Add(StringTable.GetString2(38892), SF1);
				keyCodes.Add(StringTable.GetString2(38899), SF2);
				keyCodes.Add(StringTable.GetString2(38906), SF3);
				keyCodes.Add(StringTable.GetString2(38913), SF4);
				keyCodes.Add(StringTable.GetString2(38920), SF5);
				keyCodes.Add(StringTable.GetString2(38927), SF6);
				keyCodes.Add(StringTable.GetString2(38934), SF7);
				keyCodes.Add(StringTable.GetString2(38941), SF8);
				keyCodes.Add(StringTable.GetString2(38948), SF9);
				keyCodes.Add(StringTable.GetString2(38955), SF10);
				keyCodes.Add(StringTable.GetString2(38964), SF11);
				keyCodes.Add(StringTable.GetString2(38973), SF12);
				keyCodes.Add(StringTable.GetString2(38982), ENTER);
				keyCodes.Add(StringTable.GetString2(38993), HOME);
				keyCodes.Add(StringTable.GetString2(39002), BREAK);
				keyCodes.Add(StringTable.GetString2(39024), END);
				keyCodes.Add(StringTable.GetString2(39013), CLEAR);
				keyCodes.Add(StringTable.GetString2(39031), EOP);
				keyCodes.Add(StringTable.GetString2(39038), EOL);
				keyCodes.Add(StringTable.GetString2(39045), INSERT);
				keyCodes.Add(StringTable.GetString2(39058), UP);
				keyCodes.Add(StringTable.GetString2(39063), DOWN);
				keyCodes.Add(StringTable.GetString2(39072), RIGHT);
				keyCodes.Add(StringTable.GetString2(39083), LEFT);
				keyCodes.Add(StringTable.GetString2(39092), PGUP);
				keyCodes.Add(StringTable.GetString2(39101), PGDN);
				keyCodes.Add(StringTable.GetString2(39110), TRANSMIT);
				keyCodes.Add(StringTable.GetString2(39127), TAB);
				keyCodes.Add(StringTable.GetString2(39134), BACK_TAB);
				keyCodes.Add(StringTable.GetString2(39151), BACKSPACE);
				keyCodes.Add(StringTable.GetString2(39170), NEW_LINE);
				keyCodes.Add(StringTable.GetString2(39187), PA1);
				keyCodes.Add(StringTable.GetString2(39194), PA2);
				keyCodes.Add(StringTable.GetString2(39201), PA3);
				keyCodes.Add(StringTable.GetString2(39208), PA4);
				keyCodes.Add(StringTable.GetString2(39236), HOST_HELP);
				keyCodes.Add(StringTable.GetString2(39255), SYSREQ);
				keyCodes.Add(StringTable.GetString2(39268), 14);
				keyCodes.Add(StringTable.GetString2(39215), DISCONNECT);
				keyCodes.Add(StringTable.GetString2(39283), 1027);
			}
			// Upper-casing comes before both prefix checks and the table lookup, so all three
			// compare against the upper-cased form.
			keyName = keyName.ToUpper();
			// First prefixed form: the text after the first five characters must be a number from
			// 1 to 60, which maps onto codes 129 to 188.
			if (keyName.StartsWith(StringTable.GetString2(39290))) {
				keyName = keyName.Substring(5);
				if (keyName == null) {
					return -1;
				}
				int pf;
				try {
					// A non-numeric suffix raises FormatException, which becomes -1 and then fails
					// the range check.
					pf = int.Parse(keyName);
				} catch (System.FormatException) {
					pf = -1;
				}
				// Worked example: suffix "12" gives 129 + 12 - 1 = 140, while "0" or "61" fall
				// outside the range and return -1.
				if (pf >= 1 && pf <= 60) {
					return 129 + pf - 1;
				}
				return -1;
			}
			// Second prefixed form: everything after the first character is parsed and returned as
			// the code with no range check, so a suffix of "300" returns 300 and an unparsable
			// suffix returns -1.
			if (keyName.StartsWith(StringTable.GetString2(7722))) {
				keyName = keyName.Substring(1);
				if (keyName == null) {
					return -1;
				}
				int control;
				try {
					control = int.Parse(keyName);
				} catch (System.FormatException) {
					control = -1;
				}
				return (control);
			}
			// Names that match neither prefix must be exact keys in the table after upper-casing.
			if (!keyCodes.ContainsKey(keyName)) {
				return -1;
			}
			int rv = (int) keyCodes[keyName];
			return rv;
		}

		/// <summary>
		/// Every member is static, so instances carry no state.
		/// </summary>
		public GlinkKey()
		{
		}
	}
}
