namespace no.gallavo.glink
{
	using System;
	using no.gallavo.glink.utils;
	using System.Threading;
	using no.gallavo.glink.config;
	using Glink.Internal;
	//
	// Pro version
	//
	
	public abstract class Main
	{
		public const int GJS_EMU_VT     = 0x1;
		public const int GJS_EMU_ANSI   = 0x2;
		public const int GJS_EMU_MTEL   = 0x4;
		public const int GJS_EMU_DKU    = 0x8;
		public const int GJS_EMU_7800   = 0x10;
		public const int GJS_EMU_7700   = 0x20;
		public const int GJS_EMU_3270   = 0x40;
		public const int GJS_EMU_5250   = 0x80;
		/// <summary>
		/// Covers only the emulation bits 0x1 to 0x80; API and edition flags must be set
		/// separately.
		/// </summary>
		public const int GJS_EMU_ALL    = 0xFF;
		public const int GJS_EMU_NONE   = 0;
		/// <summary>
		/// Edition and API flags start at bit 16, so they share one int with the eight emulation
		/// bits without overlapping.
		/// </summary>
		public const int GJS_API_PRO    = 0x10000;
		public const int GJS_API_ENT    = 0x20000;
		public const int GJS_API_CNX    = 0x40000;
		public const int GJS_API_DSA    = 0x80000;
		public const int GJS_API_GGEN   = 0x100000;
		public const int GJS_API_LU62   = 0x200000;
		public const int GJS_API_OEM    = 0x400000;
		public const int GJS_DSA_SCR    = 0x800000;
		/// <summary>
		/// Bit 30 stays below the sign bit, so a combined flag value remains positive.
		/// </summary>
		public const int GJS_READONLY   = 0x40000000;

		public bool adminMain;
		public bool adminReadOnly;
		//
		// Force global directory to be located under user directory %USERPROFILE%
		// Default is <path to GLink>/Data/settings.cfg

		public bool usePersonalDir;
		//
		// Protected data, so that subclasses can add to it 
		protected static int allowedEmulations = 0;

		public System.Uri codeBase = null;
		public string fromHost = null;

		private static string glDir;
		//
		// System thread
		public System.Threading.Thread threadGroup;
		//
		// The two main objects,
		// the Server holds a connection to the host
		// the Commands implements the emulator, transforming host data to screen layout
		public Server server;
		public Commands commands;
		//
		// The configuration databases

		public Configuration config;
		public ConfigDatabase configDB;
		public HostDatabase hostDB;
		public UserDatabase userDB;
		public EmuDatabase emuDB;
		public ScreenDatabase screenDB;
		public KeyboardDatabase keybDB;
		public PrinterDatabase printDB;
		public ToolBarDatabase toolBarDB;
		public Loader applet;
		private byte[] userName;
		private byte[] password;
		//
		// Tell the Server if this is a local session
		//
		public bool localServer = true;
		public String lastEmuType = "";
		//
		// TRACING
		// This is the file protocol, Java may need extended permissions to perform this
		// Android doesn't allow this, intent used via Loader
		public static String fileProtocol = "";
		//
		// Platform specific temporary directory
		// Used for Sixel
		public static string dirSep = "/";
		//
		// Where the Java classes live, e.g. file:///storage/emulated/0/Android/data/no.gallavo.glink/file/
		public static string fileBase = "";
		//
		// Pro Server not started in applet context
		// always true for PRO/ENT Server
		public static bool inApplet = true;

		public void init()
		{
			applet.init();
			// Dropping the cached databases after loader init forces the next read to reload them
			// from file.
			destroyDatabases();
			return;
		}

		public void setStub(Loader stub)
		{
			applet = stub;
			return;
		}

		public void setUserName(String un)
		{
			if (un != null)
			{
				userName = GByteStringConv.stringToByteArray(un);
				// The bytes are kept XOR-masked in memory; the getter applies the same XOR to
				// recover the text.
				EncryptB.XorBuffer(userName, 0, userName.Length);
			}
			else
			{
				userName = null;
			}

			return;
		}

		public void setPassword(String pw)
		{
			if (pw != null)
			{
				password = GByteStringConv.stringToByteArray(pw);
				EncryptB.XorBuffer(password, 0, password.Length);
			}

			return;
		}

		public static void setGlinkDirectory(String glDir)
		{
			// Ensures exactly one trailing separator, e.g. "data" becomes "data/" while
			// "C:\GLink\" is kept as is. glDir must not be null.
			if (!glDir.EndsWith("/") && !glDir.EndsWith("\\"))
			{
				Main.glDir = glDir + "/";
			}
			else
			{
				Main.glDir = glDir;
			}

			return;
		}

		public String getUserName()
		{
			String returnValue = null;
			if (userName != null)
			{
				EncryptB.XorBuffer(userName, 0, userName.Length);
				returnValue = GByteStringConv.byteArrayToString(userName);
			}

			return returnValue;
		}

		public String getPassword()
		{
			String returnValue = null;
			if (password != null)
			{
				EncryptB.XorBuffer(password, 0, password.Length);
				returnValue = GByteStringConv.byteArrayToString(password);
			}

			return returnValue;
		}

		public void setAllowedEmulations(int eFlags)
		{
			// Writes the static field, so the flags apply to every Main instance, not just this
			// one.
			allowedEmulations = eFlags;
			return;
		}

		public int getAllowedEmulations()
		{
			return allowedEmulations;
		}

		public bool ggenAllowed()
		{
			return (allowedEmulations & GJS_API_GGEN) != 0;
		}

		public bool dsaAllowed()
		{
			return (allowedEmulations & GJS_API_DSA) != 0;
		}

		public bool vtAllowed()
		{
			return (allowedEmulations & GJS_EMU_VT) != 0;
		}

		public bool ansiAllowed()
		{
			return (allowedEmulations & GJS_EMU_ANSI) != 0;
		}

		public bool minitelAllowed()
		{
			return (allowedEmulations & GJS_EMU_MTEL) != 0;
		}

		public bool dkuAllowed()
		{
			return (allowedEmulations & GJS_EMU_DKU) != 0;
		}

		public bool v7800Allowed()
		{
			return (allowedEmulations & GJS_EMU_7800) != 0;
		}

		public bool v7700Allowed()
		{
			return (allowedEmulations & GJS_EMU_7700) != 0;
		}

		public bool i3270Allowed()
		{
			return (allowedEmulations & GJS_EMU_3270) != 0;
		}

		public bool i5250Allowed()
		{
			return (allowedEmulations & GJS_EMU_5250) != 0;
		}

		public bool isProVersion()
		{
			// Either the PRO or the ENT bit counts, so an Enterprise licence also passes as Pro.
			return (allowedEmulations & (GJS_API_PRO | GJS_API_ENT)) != 0;
		}

		public bool isEnterpriseVersion()
		{
			return (allowedEmulations & GJS_API_ENT) != 0;
		}

		public bool isConnectorVersion()
		{
			return (allowedEmulations & GJS_API_CNX) != 0;
		}

		public bool isConnectorRunning()
		{
			String temp = getParameter("CONNECTOR");
			// A missing CONNECTOR parameter means not running; any casing of "yes" means running.
			return temp != null ? temp.ToUpper().Equals("YES") : false;
		}

		public void statusMessage(String s)
		{
		}

		public void showHelpFile(String name)
		{
			return;
		}

		public System.Uri getCodeBase()
		{
			return applet.getCodeBase();
		}

		public System.Uri getDocumentBase()
		{
			return applet.getDocumentBase();
		}

		public String getParameter(String param)
		{
			return applet.getParameter(param);
		}
		//
		// Remove all databases from memory
		// Reading data will force refresh from file
		public void destroyDatabases()
		{
			configDB = null;
			screenDB = null;
			emuDB = null;
			hostDB = null;
			toolBarDB = null;
			printDB = null;
			keybDB = null;
			userDB = null;
			return;
		}

		public static String getGlinkDir()
		{
			if (glDir != null)
			{
				return glDir;
			}
			else
			{
				// The default is cached, so later calls return the same "./" until
				// setGlinkDirectory replaces it.
				glDir = "./";
				return glDir;
			}
		}

		public static void setFileBase(bool applet, String paramFileBase)
		{
			// It's an error to call this on the Applet
			// It's up to main to emit a warning/error
			// This does no harm, but will return wrong results silently in getGlinkDir()
			if (applet)
			{
				return;
			}

			// The file base is fixed on first use; once it is non-empty, later calls change
			// nothing.
			if (fileBase.Length > 0)
			{
				return;
			}

			String tempFile = paramFileBase;
			if (tempFile == null)
			{
				// Built from the current GLink directory, so setGlinkDirectory must run before
				// this to take effect.
				tempFile = fileProtocol + getGlinkDir();
			}
			else if (tempFile.StartsWith("content:"))
			{
				tempFile = StringTable.GetString2(11433) + tempFile;
			}
			else if (!tempFile.StartsWith(StringTable.GetString2(62764))
				&& !tempFile.StartsWith("ftp:")
				&& !tempFile.StartsWith("http:"))
			{
				// Plain paths get leading slashes added until they begin with the expected prefix.
				while (!tempFile.StartsWith(StringTable.GetString2(62784)))
				{
					tempFile = "/" + tempFile;
				}
			}

			// Adds dirSep only when no separator already ends the path, so "a/b" becomes "a/b/"
			// and "a/b/" is unchanged.
			if (!tempFile.EndsWith(dirSep) && !tempFile.EndsWith("/") && !tempFile.EndsWith("\\"))
			{
				tempFile = tempFile + dirSep;
			}
			
			fileBase = tempFile;
			return;
		}

		public Loader getApplet()
		{
			return applet;
		}
		/// <summary>
		/// Main constructor
		/// </summary>
		public Main()
		{
			return;
		}

		public void stop()
		{
			return;
		}

		public abstract void start();

		public abstract void terminate(String text1, bool really);
	}
}
