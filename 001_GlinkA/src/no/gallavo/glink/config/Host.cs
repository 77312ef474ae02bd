/*
 * Holds per-host connection settings (COM, TCP, SSL, SSH, GGATE, DSA200, Telnet, TN3270/5250) as
 * public fields layered on Profile, together with a static option table. The static constructor
 * fills hostOptionNames, one row per option, whose first element is the option name. The first
 * Host constructed turns that array into the shared hostOptions hashtable, keyed by lowercased
 * name, and every Host then points its inherited options field at that same table. getHelpName
 * chooses a help topic from whatever getValue returns for the first row's option name. setup
 * delegates to an inherited overload before asking the status display to refresh.
 */
using System;
using System.Collections;

using no.gallavo.glink;
using no.gallavo.glink.utils;

using static no.gallavo.glink.Texts;
using static Glink.Internal.StringTable;

/*
 * A Host extends Profile by adding host-specific options.
 */
namespace no.gallavo.glink.config {

	/// <summary>
	/// Adds no per-instance option table of its own: instances differ only in their public field
	/// values and the name passed to Profile, while the option metadata is static and shared.
	/// </summary>
	public class Host : Profile {

		/// <summary>
		/// Assigned first in the static constructor because later rows of hostOptionNames embed
		/// these values: hostName183 and hostName185 appear in two rows, and hostName214 and
		/// hostName216 appear in one. If these assignments moved below the array initializer, those
		/// rows would hold null in these slots.
		/// </summary>
		static string hostName183;
		static string hostName185;
		static string hostName214;
		static string hostName216;
		/// <summary>
		/// Rows have 3, 4, 5 or 7 entries. This class reads only element 0, the option name; every
		/// other slot is carried along unchanged inside the row.
		/// </summary>
		public static string [][] hostOptionNames;
		/// <summary>
		/// Stays null until the first Host is constructed, and is then filled once for all
		/// instances.
		/// </summary>
		public static Hashtable hostOptions;
		public string hostName;

		/// <summary>
		/// Codes stored in parity.
		/// </summary>
		public const int COM_PARITY_BIT7E = 0;
		public const int COM_PARITY_BIT8N = 1;
		public const int COM_PARITY_BIT7O = 2;
		public const int COM_PARITY_BIT8E = 3;
		public const int COM_PARITY_BIT8O = 4;

		/// <summary>
		/// Codes stored in initialTurn.
		/// </summary>
		public const int COM_TURN_DEFAULT = 0;
		public const int COM_TURN_GLINK   = 1;
		public const int COM_TURN_HOST    = 2;

		// COM settings
		public string type = getText(4077); // type
		/// <summary>
		/// Defaults to 1, which is COM_PARITY_BIT8N.
		/// </summary>
		public int    parity = 1;			 // parity
		/// <summary>
		/// Left at 0, so a new host starts with COM_TURN_DEFAULT.
		/// </summary>
		public int    initialTurn;
		public bool   stripPar;
		public bool   sessDebugging = false;

		// TCP settings
		public string serverName;
		public string altServerName;
		public string serverTarget;
		public bool   serverTargetIa;
		public bool   terminateOnDisconnect;
		public bool   serverRedirect;

		// SSL settings
		public int     SSLorSSH;
		public bool    useSSL;
		public string  sslProtocol;
		public bool    valServerCert;
		public int     valServerCertCN;
		public string  serverCertCN;
		public bool    authentClient;
		public string  clientCert;
		public string  clientCertPW;
		public string  keyStoreT;

		// SSH settings
		public bool   useSSH;
		public string sshHost;
		public string sshUser;
		public string sshPassword;
		public bool   sshUseKey;
		public string sshKeyFile;
		public string sshKeyPassword;
		public string sshTerminal;
		public int    sshRows;
		public int    sshCols;

		// TCP extra settings
		public string tcpFirewall;
		public int    tcpBlockSize;
		public int    tcpBlockDelay;
		public int    tcpConnectTimeout;
		public int    tcpConnectDelay;
		public bool   tcpConnectRandom;

		// GGATE settings
		public string ggateType;
		public string ggateDa;
		public string ggateDn;
		public string ggateDu;
		public string ggatePw;
		public string ggateDp;
		public string ggateDb;
		public string ggateHm;
		public string ggateTm;
		public string ggateUr;
		public string ggateDx;
		public string ggateMn;
		public string ggateLm;
		public string ggateCm;
		public bool ggateDaInteractive;
		public bool ggateDnInteractive;
		public bool ggateDuInteractive;
		public bool ggatePwInteractive;
		public bool ggateDpInteractive;
		public bool ggateDbInteractive;
		public bool ggateHmInteractive;
		public bool ggateTmInteractive;
		public bool ggateUrInteractive;
		public bool ggateDxInteractive;
		public bool ggateMnInteractive;
		public bool ggateLmInteractive;
		public bool ggateCmInteractive;
		public string ggateExtra;
		public int ggateKeepAliveInt;
		public bool ggateCommandsAsData;

		// DSA200 for Glink
		public string dsalscid;
		public bool dsalscidinteractive;

		// DSA200 relay options
		public string dsa200local;
		public string dsa200remote;

		// Telnet settings
		public bool   telnetCRNUL;       // Use CR-NUL sequence instead of CR-LF
		public bool   telnetUseIP;
		public bool   telnetBinary;      // Enable Telnet binary
		public bool   telnetSimulateParity;  // Simulate serial mode parity etc.
		public string telnetType;

		// TN3270 settings
		public string tn3270LuName;     // Session connect LU or DEVICE
		public bool   tn3270LuNameIa;
		public bool   tn3270Extended;
		public bool   tn3270AssociateLU;

		/// <summary>
		/// Codes for ibm3270Model, which defaults to 0 (IBM_3279_2). Each E code is its base code
		/// plus 8, for example IBM_3278_2 is 3 and IBM_3278_2E is 11. IBM_3287_1 (7) has no E
		/// counterpart.
		/// </summary>
		public const int IBM_3279_2  =  0;
		public const int IBM_3279_3  =  1;
		public const int IBM_3278_1  =  2;
		public const int IBM_3278_2  =  3;
		public const int IBM_3278_3  =  4;
		public const int IBM_3278_4  =  5;
		public const int IBM_3278_5  =  6;
		public const int IBM_3287_1  =  7;
		public const int IBM_3279_2E =  8;
		public const int IBM_3279_3E =  9;
		public const int IBM_3278_1E = 10;
		public const int IBM_3278_2E = 11;
		public const int IBM_3278_3E = 12;
		public const int IBM_3278_4E = 13;
		public const int IBM_3278_5E = 14;
		public int ibm3270Model;

		/// <summary>
		/// Codes for ibm5250Model, which defaults to 0 (IBM_3179_2). They reuse the same small
		/// integers as the 3270 codes, so a number only has meaning together with the field it is
		/// stored in.
		/// </summary>
		public const int IBM_3179_2  =  0;
		public const int IBM_3180_2  =  1;
		public const int IBM_3196_A1 =  2;
		public const int IBM_3477_FC =  3;
		public const int IBM_3477_FG =  4;
		public const int IBM_5251_11 =  5;
		public const int IBM_5291_1  =  6;
		public const int IBM_5292_2  =  7;
		public const int IBM_5555_C01 = 8;
		public const int IBM_5555_B01 = 9;
		public const int IBM_3812_1   = 10;
		public const int IBM_5553_B01 = 11;

		public int ibm5250Model;
		public string tn5250MainDevice;
		public string tn5250AltDevice;
		public bool ibmTransform;
		public string ibm5250IBMMSGQNAME;
		public string ibm5250IBMMSGQLIB;
		public int ibm5250IBMFONT;
		public string ibm5250IBMFORMFEED;
		public string ibm5250IBMBUFFERSIZE;
		public string ibm5250IBMMFRTYPMDL;
		public string ibm5250IBMPPRSRC1;
		public string ibm5250IBMPPRSRC2;
		public string ibm5250IBMENVELOPE;
		public string ibm5250IBMASCII899;
		public string ibm5250User;
		public string ibm5250SUBSPW;
		public bool debugAdvanced = false;
		public bool debugSwitch = false;
		public bool debugDisable;
		public bool usePooling;			// Any connection may be pooled
		public string scriptInit;		// Initial scripting commands

		// Connection pool
		public static GPoolConfig poolList = null;
		/// <summary>
		/// Static like poolList, so a single object is shared by every Host rather than one per
		/// host.
		/// </summary>
		public static Object poolSync = new Object();

		/// <summary>
		/// Runs once, before the first use of Host. It fills the hostName fields before building
		/// hostOptionNames, because the array initializer reads them.
		/// </summary>
		static Host() {
			hostName183 = GetString2(44696);
			hostName185 = GetString2(44842);
			hostName214 = GetString2(44919);
			hostName216 = GetString2(45016);

			// Element 0 of each row is the name that the instance constructor lowercases into a
			// hostOptions key. The first row's name is the same string that getHelpName passes to
			// getValue and getStringValue.
			hostOptionNames = new string[][] {
				new string[] { GetString2(44476), GetString2(8128), GetString2(45063), null },
				new string[] { GetString2(45080), GetString2(8113), GetString2(45101), null },
				new string[] { GetString2(45114), GetString2(8081), null, null },
				new string[] { GetString2(45139), GetString2(8081), null, null },
				new string[] { GetString2(45174), GetString2(8128), null, null },
				new string[] { GetString2(45203), GetString2(8128), null, null },
				new string[] { GetString2(45238), GetString2(8128), null, null },
				new string[] { GetString2(45271), GetString2(8081), null, null },
				new string[] { GetString2(45308), GetString2(8081), null, null },
				new string[] { GetString2(45359), GetString2(8081), null, null },
				new string[] { GetString2(45396), GetString2(8113), GetString2(8096), null, null, GetString2(45427), null },
				new string[] { GetString2(45446), GetString2(8081), null, null },
				new string[] { GetString2(45467), GetString2(8128), null, null },
				new string[] { GetString2(45498), GetString2(8081), null, null },
				new string[] { GetString2(45533), GetString2(8113), null, null },
				new string[] { GetString2(45572), GetString2(8128), null, null },
				new string[] { GetString2(45605), GetString2(8081), null, null },
				new string[] { GetString2(45640), GetString2(8128), null, null },
				new string[] { GetString2(45669), GetString2(8128), null, null },
				new string[] { GetString2(45702), GetString2(8128), null, null },
				new string[] { GetString2(45729), GetString2(8081), null, null },
				new string[] { GetString2(45750), GetString2(8128), null, null },
				new string[] { GetString2(45773), GetString2(8128), null, null },
				new string[] { GetString2(45796), GetString2(8128), null, null },
				new string[] { GetString2(45827), GetString2(8081), null, null },
				new string[] { GetString2(45854), GetString2(8128), null, null },
				new string[] { GetString2(45883), GetString2(8128), null, null },
				new string[] { GetString2(45920), GetString2(8128), null, null, GetString2(33565) },
				new string[] { GetString2(45951), GetString2(8113), null, null, GetString2(41381) },
				new string[] { GetString2(45974), GetString2(8113), null, null, GetString2(41332) },
				new string[] { GetString2(45997), GetString2(8128), null },
				new string[] { GetString2(46028), GetString2(8113), null },
				new string[] { GetString2(46061), GetString2(8113), null },
				new string[] { GetString2(46096), GetString2(8113), null },
				new string[] { GetString2(46139), GetString2(8113), null },
				new string[] { GetString2(46178), GetString2(8081), null },
				new string[] { GetString2(46219), GetString2(8128), GetString2(8096), null, GetString2(14952), GetString2(46246), GetString2(46246) },
				new string[] { GetString2(46263), GetString2(8128), null, null },
				new string[] { GetString2(46286), GetString2(8128), null, null },
				new string[] { GetString2(46309), GetString2(8128), null, null },
				new string[] { GetString2(46332), GetString2(8128), null, null },
				new string[] { GetString2(46355), GetString2(8128), null, null },
				new string[] { GetString2(46378), GetString2(8128), null, null },
				new string[] { GetString2(46401), GetString2(8128), GetString2(8096), null, GetString2(37615), GetString2(46424), GetString2(46424) },
				new string[] { GetString2(46489), GetString2(8128), GetString2(8096), null, GetString2(46512), GetString2(46527), GetString2(46527) },
				new string[] { GetString2(46562), GetString2(8128), null, null },
				new string[] { GetString2(46585), GetString2(8128), null, null },
				new string[] { GetString2(46608), GetString2(8128), null, null },
				new string[] { GetString2(46631), GetString2(8128), null, null },
				new string[] { GetString2(46654), GetString2(8128), GetString2(46677), null },
				new string[] { GetString2(46714), GetString2(8128), null, null },
				new string[] { GetString2(46743), GetString2(8113), null, null },
				new string[] { GetString2(46786), GetString2(8081), null, null },
				new string[] { GetString2(46833), GetString2(8081), null, null },
				new string[] { GetString2(46878), GetString2(8081), null, null },
				new string[] { GetString2(46923), GetString2(8081), null, null },
				new string[] { GetString2(46968), GetString2(8081), null, null },
				new string[] { GetString2(47013), GetString2(8081), null, null },
				new string[] { GetString2(47058), GetString2(8081), null, null },
				new string[] { GetString2(47103), GetString2(8081), null, null },
				new string[] { GetString2(47148), GetString2(8081), null, null },
				new string[] { GetString2(47193), GetString2(8081), null, null },
				new string[] { GetString2(47238), GetString2(8081), null, null },
				new string[] { GetString2(47283), GetString2(8081), null, null },
				new string[] { GetString2(47328), GetString2(8081), null, null },
				new string[] { GetString2(47373), GetString2(8081), null, null },
				new string[] { GetString2(47418), GetString2(8128), null, null },
				new string[] { GetString2(47443), GetString2(8081), null, null },
				new string[] { GetString2(47490), GetString2(8128), null, null, GetString2(47521) },
				new string[] { GetString2(47528), GetString2(8128), null, null, GetString2(47561) },
				new string[] { GetString2(47568), GetString2(8081), null, null },
				new string[] { GetString2(47599), GetString2(8081), null, null },
				new string[] { GetString2(47630), GetString2(8081), null, null },
				new string[] { GetString2(47663), GetString2(8081), null, null },
				new string[] { GetString2(47712), GetString2(8128), null, null },
				new string[] { GetString2(39739), GetString2(8128), null, null },
				new string[] { GetString2(47741), GetString2(8081), null, null },
				new string[] { GetString2(47778), GetString2(8081), null, null },
				new string[] { GetString2(47815), GetString2(8081), null, null },
				new string[] { GetString2(47858), GetString2(8113), GetString2(8096), null, GetString2(23863), GetString2(47891), null },
				new string[] { GetString2(47928), GetString2(8128), null, null },
				new string[] { GetString2(47969), GetString2(8113), GetString2(8096), null, GetString2(23863), GetString2(48002), null },
				new string[] { GetString2(48039), GetString2(8081), null, null },
				new string[] { GetString2(48072), GetString2(8128), null, null },
				new string[] { GetString2(48103), GetString2(8128), null, null },
				new string[] { GetString2(48138), GetString2(8128), null, null, GetString2(48183) },
				new string[] { GetString2(48198), GetString2(8128), null, null, GetString2(48241) },
				new string[] { GetString2(48252), GetString2(8113), null, null, GetString2(43769) },
				new string[] { GetString2(48289), GetString2(8128), GetString2(8096), null, GetString2(48334), GetString2(48337), GetString2(48442) },
				new string[] { GetString2(48453), GetString2(8128), null, null, GetString2(48502) },
				new string[] { GetString2(48509), GetString2(8128), null, null, GetString2(48556) },
				new string[] { GetString2(48565), GetString2(8128), GetString2(8096), null, GetString2(48608), hostName183, hostName185 },
				new string[] { GetString2(48613), GetString2(8128), GetString2(8096), null, GetString2(48608), hostName183, hostName185 },
				new string[] { GetString2(48656), GetString2(8128), GetString2(8096), null, GetString2(48701), hostName214, hostName216 },
				new string[] { GetString2(48706), GetString2(8128), null, null },
				new string[] { GetString2(48751), GetString2(8081), null, null, GetString2(37775) },
				new string[] { GetString2(48786), GetString2(8081), null, null },
				new string[] { GetString2(48817), GetString2(8081), null, null },
				new string[] { GetString2(48850), GetString2(8128), null, null },
				new string[] { GetString2(44405), GetString2(8128), null, null },
				new string[] { GetString2(44414), GetString2(8128), null, null }
			};
		}

		/// <summary>
		/// Builds the shared table only when hostOptions is still null, with its capacity set to
		/// the row count. Hashtable.Add throws ArgumentException if two rows lower to the same key.
		/// Because hostOptions is assigned before the loop, such a throw would leave a non-null,
		/// partly filled table that later constructors would not rebuild.
		/// </summary>
		public Host(string name) : base(name) {

			// Later hosts skip this block and reuse the Hashtable that already exists.
			if (hostOptions == null) {
				hostOptions = new Hashtable(hostOptionNames.Length);
				for (int i=0; i < hostOptionNames.Length; i++) {
					// The value is the whole row, so a lookup by lowercased name returns the name
					// and all its remaining slots. For example, a row named AbC is stored under
					// abc.
					hostOptions.Add(hostOptionNames[i][0].ToLower(), hostOptionNames[i]);
				}
			}
			// Runs only after base(name) has returned, so all work in Profile's constructor
			// happened before options pointed at the host table. Every Host instance ends up
			// referring to this one Hashtable object.
			options = hostOptions;
		}

		/*
		 * Returns the help topic for the
		 * host's connection type.
		 */
		public string getHelpName() {
			// Default topic, returned when the option has no value or its value matches none of
			// the seven compared strings.
			string result = GetString2(44447); // Default
			// getValue is checked first so that getStringValue is only called for an option that
			// has a value.
			if (getValue(GetString2(44476)) != null) {
				// This local hides the instance field type of the same name; the field is not
				// consulted here.
				string type = getStringValue(GetString2(44476));
				// string.Equals compares ordinally and case-sensitively, so a value that differs
				// only in letter case falls through to the default topic. The first matching
				// branch wins.
				if (type.Equals(GetString2(7342))) {
					result = GetString2(44493);
				} else if (type.Equals(GetString2(37595))) {
					result = GetString2(44524);
				} else if (type.Equals(GetString2(37637))) {
					result = GetString2(44553);
				} else if (type.Equals(GetString2(7301))) {
					result = GetString2(44584);
				} else if (type.Equals(GetString2(37650))) {
					result = GetString2(44613);
				} else if (type.Equals(GetString2(14952))) {
					result = GetString2(44644);
				} else if (type.Equals(GetString2(37663))) {
					result = GetString2(44669);
				}
			}
			return result;
		}

		/// <summary>
		/// Calls the inherited two-argument setup with 110, then refreshes the status display only
		/// after that call returns, so the refresh sees the updated configuration. When main.status
		/// is null, the refresh is skipped and setup still completes.
		/// </summary>
		public override void setup(GlinkMain main) {
			setup(main, 110);
			if (main.status != null) {
				main.status.configUpdate();
			}
		}
	}
}
