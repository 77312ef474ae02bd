/*
 * Acts as the server for local mode: it checks the product licence at logon, counts open local
 * connections against the licensed limit, and passes file operations to GlinkPrivileges. Licence
 * results and paths live in static fields, so every instance shares them; the first successful
 * logon caches the licence details, and later logons replay that cache instead of rereading the
 * licence file. File members reset errno, delegate, and on failure copy the last error into errno
 * and errmsg. Static helpers authenticate a user and list their sessions from two files, and
 * private helpers match this machine's addresses against an address mask.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using Glink.Internal;
using no.gallavo.glink;
using no.gallavo.glink.utils;
using no.gallavo.glink.config;
using no.gallavo.glink.com;
using no.gallavo.glink.misc;

namespace no.gallavo.glink {
	public class LocalServer : Server {

		private const int KEY_INDEX_0 = 0;

		private const int KEY_INDEX_1 = 1;

		private const int KEY_INDEX_2 = 2;

		private const int KEY_INDEX_3 = 3;

		/// <summary>
		/// Error codes that logon and proxyConnect store in errno; logon turns most of them into a
		/// message text.
		/// </summary>
		public const int ERRNO_NOCONFIGDIR = 6;

		public const int ERRNO_DUPLICENSE = 7;

		public const int ERRNO_INVALID = 8;

		public const int ERRNO_EXPIRED = 9;

		public const int ERRNO_NOLICENSE = 10;

		public const int ERRNO_NOSERVER = 11;

		public const int ERRNO_IOERROR = 12;

		public const int ERRNO_NOLICFILE = 13;

		public const int ERRNO_NOTWS = 14;

		public const int ERRNO_TOOMANY = 15;

		public const int ERRNO_BETACHECK = 16;

		public const int ERRNO_INVRELEASE = 17;

		public const int ERRNO_NOAPI = 18;

		public const int ERRNO_GUI = 19;

		public const int ERRNO_ZEROLICENSES = 20;

		public const int ERRNO_MACHINEID = 21;

		public const int ERRNO_KEYCRC = 22;

		/// <summary>
		/// The four keys logon tries in order; the index of a matching key picks the emulation bits
		/// granted.
		/// </summary>
		private static string[] licenseKeys = new string[] {
			StringTable.GetString2(62685),
			StringTable.GetString2(11211),
			StringTable.GetString2(62702),
			StringTable.GetString2(62719)
		};

		/// <summary>
		/// Last job number handed out by jobnoLPD, kept in the range 1 to 999.
		/// </summary>
		private static int jobSeqNoLPD = 0;

		/// <summary>
		/// Local connections currently logged on, shared by all instances; logon raises it and
		/// logoff lowers it.
		/// </summary>
		private static int currLocConnNumber = 0;

		/// <summary>
		/// When true, logon allows more than one matching key and logoff also lowers the per-type
		/// session counters.
		/// </summary>
		private static bool allowMultiple = false;

		private static int sessionCounterBeforeTS = 0;

		private static int sessionCounterAfterTS = 0;

		/// <summary>
		/// Bytes of the licences file, read once by readLicenseData and cleared by resetLicense.
		/// </summary>
		private static byte[] licenseData = null;

		/// <summary>
		/// Results of the last successful licence check, which logon copies back while
		/// licenseChecked is true.
		/// </summary>
		private static int cachedEmulations = 0;

		private static int cachedErrno = 0;

		private static string cachedErrmsg = null;

		private static bool licenseChecked = false;

		private static string cachedAgent = string.Empty;

		private static string cachedSite = string.Empty;

		private static string cachedPlatform = string.Empty;

		private static string cachedProduct = string.Empty;

		private static string cachedExpiry = string.Empty;

		private static string cachedRelease = string.Empty;

		private static int cachedLimit = -1;

		private static int cachedVersion = -1;

		private static int cachedSiteLimit = -1;

		private static int cachedCustomer = -1;

		private static int cachedRefnum = -1;

		/// <summary>
		/// Cached result of getGlinkKitRelease.
		/// </summary>
		private static string catalogueKey = null;

		/// <summary>
		/// Set only by the first constructor and always ending in a separator.
		/// </summary>
		private static string glinkRoot = null;

		private static string rootPath = null;

		private static string relativeRoot = StringTable.GetString2(40482);

		/// <summary>
		/// Set on the first copyDebugFiles call, so getConfigPath attempts the copy once per
		/// process even when it returns early.
		/// </summary>
		private static bool debugFilesCpyd = false;

		/// <summary>
		/// Works out glinkRoot only on the first construction, from a parameter or else from the
		/// install directory plus relativeRoot; configPersonalPath is rebuilt under the user's
		/// Documents folder every time.
		/// </summary>
		public LocalServer(Main glmain)
		{
			this.glmain = glmain;
			configHandler = new ConfigHandler(glmain, this);

			if (glinkRoot == null) {
				glinkRoot = glmain.getParameter(StringTable.GetString2(37557));
				// A parameter shorter than two characters counts as absent.
				if (glinkRoot == null || glinkRoot.Length < 2) {
					glinkRoot = (Main.getGlinkDir() + relativeRoot);
				}
				// The platform separator is added only when the root ends in none of the three
				// accepted terminators.
				if (!glinkRoot.EndsWith(Main.dirSep)) {
					if (!glinkRoot.EndsWith(StringTable.GetString2(8555))) {
						if (!glinkRoot.EndsWith(StringTable.GetString2(60804))) {
							glinkRoot += Main.dirSep;
						}
					}
				}
				rootPath = glinkRoot;
			}
			LocalServer.configPersonalPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			LocalServer.configPersonalPath = LocalServer.configPersonalPath + Main.dirSep + StringTable.GetString2(1645) + Main.dirSep;
		}

		/// <summary>
		/// Fills a user's personal config directory with the files from a folder under glinkRoot,
		/// unless that directory already holds the file that getSessionList reads as its session
		/// file.
		/// </summary>
		private void copyDebugFiles(string dbg_unzipped)
		{
			// The flag is set before any early return, so a skipped or failed copy is not retried.
			debugFilesCpyd = true;
			if (GlinkPrivileges.fileExists(Path.Combine(dbg_unzipped, StringTable.GetString2(53923)))) {
				return;
			}
			Directory.CreateDirectory(dbg_unzipped);
			string text = glinkRoot + StringTable.GetString2(62332);
			if (!GlinkPrivileges.dirExists(text)) {
				return;
			}
			if (!GlinkPrivileges.dirExists(dbg_unzipped)) {
				return;
			}
			// Copying goes through fileCopy, so a failure sets errno and errmsg without stopping
			// the loop.
			foreach (string file in GlinkPrivileges.dirFiles(text)) {
				fileCopy(file, Path.Combine(dbg_unzipped, Path.GetFileName(file)));
			}
		}

		/// <summary>
		/// Adds the agent, site and platform, each with its own label and skipped when null or
		/// empty, then the limit unless it is -1. A closing text is added only when something came
		/// before it. isLocalMode returns true here, so the first label of each pair is always the
		/// one used.
		/// </summary>
		public override string getLicenseInfoString()
		{
			string text = string.Empty;
			string t1 = LicenseChecker2.getAgent();
			if (t1 != null) {
				if (t1.Length > 0) {
					text = text + StringTable.GetString2(62341) + t1;
				}
			}
			t1 = LicenseChecker2.getSite();
			if (t1 != null) {
				if (t1.Length > 0) {
					text = text + StringTable.GetString2(62368) + t1;
				}
			}
			t1 = LicenseChecker2.getPlatform();
			if (t1 != null) {
				if (t1.Length > 0) {
					text = text + StringTable.GetString2(62385) + t1;
				}
			}
			int num = licLimit;
			if (num != -1) {
				string text2 = text;
				string text3;
				if (isLocalMode()) {
					text3 = StringTable.GetString2(62410);
				} else {
					text3 = StringTable.GetString2(62429);
				}
				text = text2 + text3 + num;
			}
			if (text.Length > 0) {
				string text4 = text;
				string text5;
				if (isLocalMode()) {
					text5 = StringTable.GetString2(62454);
				} else {
					text5 = StringTable.GetString2(62491);
				}
				text = text4 + text5;
			}
			return text;
		}

		/// <summary>
		/// Keeps the trimmed release number to five characters plus at most one more. A length of 6
		/// is kept whole; a length of 7 with '.' at index 5 drops the dot, so "12345.6" becomes
		/// "123456"; any other length is kept whole. The result is lowercased and computed only
		/// once.
		/// </summary>
		private static string getGlinkKitRelease()
		{
			if (catalogueKey == null) {
				string text = GlinkVersion.releaseNumber.Trim();
				string text2;
				if (text.Length < 5) {
					text2 = text;
				} else {
					text2 = text.Substring(0, 5);
				}
				string text3 = text2;
				switch (text.Length) {
				case 5:
					break;
				case 6:
					text3 += text[5];
					break;
				case 7:
					if (text[5] == '.') {
						text3 += text[6];
					} else {
						text3 = text;
					}
					break;
				default:
					text3 = text;
					break;
				}
				catalogueKey = text3.ToLower();
			}
			return catalogueKey;
		}

		/// <summary>
		/// A null read is not cached, so the next call tries the file again.
		/// </summary>
		private byte[] readLicenseData()
		{
			if (licenseData == null) {
				string text = ((GlinkMain)glmain).dlgBase.licensesFile;
				licenseData = GlinkPrivileges.readFile(text);
			}
			return licenseData;
		}

		public override void reloadDatabases()
		{
		}

		/// <summary>
		/// Paths pass through unchanged; fileRead, fileWrite and fileCopy call this.
		/// </summary>
		private string resolvePath(string path)
		{
			return path;
		}

		public override bool isLocalMode()
		{
			return true;
		}

		/// <summary>
		/// Turns a LicCheck result into an errno. logon never passes 0 or 2, and any value not
		/// listed maps to 0.
		/// </summary>
		private int licCheckErrno(int checkResult)
		{
			switch (checkResult) {
			case 3:
				return ERRNO_INVALID;
			case 4:
				return ERRNO_EXPIRED;
			case 5:
				return ERRNO_IOERROR;
			case 1:
				return ERRNO_NOLICFILE;
			case 6:
				return ERRNO_INVRELEASE;
			case 7:
				return ERRNO_BETACHECK;
			case 8:
				return ERRNO_KEYCRC;
			}
			return 0;
		}

		/// <summary>
		/// After a failed check this clears the flag and the file bytes, so the next logon runs the
		/// full check again from a fresh read.
		/// </summary>
		private void resetLicense()
		{
			licenseChecked = false;
			licenseData = null;
			LicenseChecker2.resetReadFlags();
		}

		/// <summary>
		/// Checks the licence and claims one local connection. After an earlier success it copies
		/// the cached details back and tests only the connection limit. Otherwise it tries every
		/// key, then checks the machine id, the limit, the connection count and the key count in
		/// that order. Each step runs only while errno is still 0, so the first failure decides the
		/// message.
		/// </summary>
		public override bool logon(string myId)
		{
			lock (this) {
				errno = 0;
				if (licenseChecked) {
					if (cachedErrno != 0) {
						errno = cachedErrno;
						errmsg = cachedErrmsg;
						return false;
					}
					licLimit = cachedLimit;
					licAgent = cachedAgent;
					licSite = cachedSite;
					licPlatform = cachedPlatform;
					licProduct = cachedProduct;
					licExpiry = cachedExpiry;
					licRelease = cachedRelease;
					licVersion = cachedVersion;
					licSiteLimit = cachedSiteLimit;
					licCustomer = cachedCustomer;
					licRefnum = cachedRefnum;
					glmain.setAllowedEmulations(cachedEmulations);
					// The counter is raised first and lowered again on failure. Going over the
					// limit fails when allowMultiple is set, when bit 131072 is set, or when bit
					// 65536 is clear.
					if (++currLocConnNumber > licLimit) {
						if (allowMultiple || (cachedEmulations & 131072) != 0 || (cachedEmulations & 65536) == 0) {
							errno = ERRNO_TOOMANY;
							errmsg = Texts.getText(2027);
							currLocConnNumber--;
						}
					}
					return errno == 0;
				}
				if (rootPath == null) {
					return false;
				}
				SessionId = 0;
				int keyCount = 0;
				int keyIndex = -1;
				bool workstation = false;
				int checkResult = 0;
				int emulations = 0;
				if (errno == 0) {
					// A result of 0 records the key and copies the licence details into both the
					// instance fields and the cache; a later match overwrites earlier details. A
					// result of 2 means this key did not match and the loop goes on. Any other
					// result becomes an errno and ends the loop.
					for (int i = 0; i < licenseKeys.Length; i++) {
						checkResult = LicenseChecker2.LicCheck(licenseKeys[i], readLicenseData(), getGlinkKitRelease());
						if (checkResult == 0) {
							switch (i) {
							case 0:
							case 1:
							case 2:
							case 3:
								keyIndex = i;
								keyCount++;
								workstation = true;
								licLimit = cachedLimit = LicenseChecker2.lastLimit();
								licAgent = cachedAgent = LicenseChecker2.getAgent();
								licSite = cachedSite = LicenseChecker2.getSite();
								licPlatform = cachedPlatform = LicenseChecker2.getPlatform();
								licProduct = cachedProduct = LicenseChecker2.getProduct();
								licExpiry = cachedExpiry = LicenseChecker2.getExpiry();
								licRelease = cachedRelease = LicenseChecker2.getRelease();
								licVersion = cachedVersion = LicenseChecker2.getVersion();
								licSiteLimit = cachedSiteLimit = LicenseChecker2.getSiteLimit();
								licCustomer = cachedCustomer = LicenseChecker2.getCustomer();
								licRefnum = cachedRefnum = LicenseChecker2.getRefnum();
								break;
							}
						} else if (checkResult != 2) {
							errno = licCheckErrno(checkResult);
						}
						if (errno != 0) {
							break;
						}
					}
				}
				if (errno == 0) {
					// The machine id stored in the licence must equal the caller's id exactly.
					if (!myId.Equals(LicenseChecker2.getLicMachineid())) {
						errno = ERRNO_MACHINEID;
					}
				}
				// A limit of zero or below is rejected before any connection is counted.
				if (errno == 0 && licLimit <= 0) {
					errno = ERRNO_ZEROLICENSES;
				}
				if (errno == 0) {
					if (++currLocConnNumber > licLimit) {
						if (allowMultiple || (emulations & 131072) != 0 || (emulations & 65536) == 0) {
							errno = ERRNO_TOOMANY;
							currLocConnNumber--;
						}
					}
				}
				// No matching key gives ERRNO_NOLICENSE; two or more matches give ERRNO_DUPLICENSE
				// unless allowMultiple is set.
				if (errno == 0) {
					if (keyCount == 0) {
						errno = ERRNO_NOLICENSE;
					} else if (!allowMultiple && keyCount > 1) {
						errno = ERRNO_DUPLICENSE;
					} else if (!workstation) {
						errno = ERRNO_NOTWS;
					}
				}
				// Codes 17 and 21 build their message inline, showing the expected value and the
				// value found; code 20 reuses the text for ERRNO_INVALID. textNo stays -1 on
				// success and for 17 and 21, so those also reach the emulation branch, but the
				// bits are applied only when errno is 0.
				int textNo = -1;
				switch (errno) {
				case 0:
					break;
				case 7:
					textNo = 2020;
					break;
				case 8:
					textNo = 2021;
					break;
				case 9:
					textNo = 2022;
					break;
				case 10:
					textNo = 2023;
					break;
				case 12:
					textNo = 2024;
					break;
				case 13:
					textNo = 2025;
					break;
				case 14:
					textNo = 2026;
					break;
				case 15:
					textNo = 2027;
					break;
				case 16:
					textNo = 2050;
					break;
				case 17:
					errmsg = Texts.getText(2051) + StringTable.GetString2(62518) + getGlinkKitRelease() + StringTable.GetString2(62537) + LicenseChecker2.getRelease();
					break;
				case 18:
					textNo = 2052;
					break;
				case 19:
					textNo = 2053;
					break;
				case 20:
					textNo = 2021;
					break;
				case 21:
					errmsg = Texts.getText(2054) + StringTable.GetString2(7339) + LicenseChecker2.getLicMachineid();
					break;
				case 22:
					textNo = 2056;
					break;
				}
				if (textNo != -1) {
					errmsg = Texts.getText(textNo);
				} else {
					emulations = 0;
					// Key 0 grants 255, key 1 grants 1, key 2 grants 128 and key 3 grants 64; a
					// keyIndex of -1 leaves 0.
					switch (keyIndex) {
					case 0:
						emulations |= 255;
						break;
					case 1:
						emulations |= 1;
						break;
					case 2:
						emulations |= 128;
						break;
					case 3:
						emulations |= 64;
						break;
					}
				}
				if (errno == 0) {
					glmain.setAllowedEmulations(emulations);
					cachedEmulations = emulations;
				}
				// The result is cached even on failure, but resetLicense then clears
				// licenseChecked, so a failure is never replayed.
				cachedErrno = errno;
				cachedErrmsg = errmsg;
				licenseChecked = true;
				if (errno != 0) {
					resetLicense();
				}
				return errno == 0;
			}
		}

		/// <summary>
		/// Releases one connection without going below zero. With allowMultiple set and outside
		/// admin mode, it also lowers the session counter for the current emulation type, again not
		/// below zero; other types leave both counters alone.
		/// </summary>
		public override void logoff()
		{
			lock (this) {
				if (currLocConnNumber > 0) {
					currLocConnNumber--;
				}
				if (allowMultiple && !glmain.adminMain) {
					string type = ((GlinkMain)glmain).config.emu.type;
					if (type.Equals(StringTable.GetString2(1287)) || type.Equals(StringTable.GetString2(1296)) || type.Equals(StringTable.GetString2(7481)) || type.Equals(StringTable.GetString2(5857))) {
						if (sessionCounterAfterTS > 0) {
							sessionCounterAfterTS--;
						}
					} else if (type.Equals(StringTable.GetString2(37672)) || type.Equals(StringTable.GetString2(7270)) || type.Equals(StringTable.GetString2(7294)) || type.Equals(StringTable.GetString2(7321)) || type.Equals(StringTable.GetString2(37622)) || type.Equals(StringTable.GetString2(41077))) {
						if (sessionCounterBeforeTS > 0) {
							sessionCounterBeforeTS--;
						}
					}
				}
			}
		}

		public bool registerOemLicense(string eType, string cType)
		{
			lock (this) {
				bool result = true;
				return result;
			}
		}

		/// <summary>
		/// The lock serialises this with every other member that locks this instance; on failure,
		/// errno and errmsg come from GlinkPrivileges' last error.
		/// </summary>
		public override byte[] fileRead(string path)
		{
			lock (this) {
				errno = 0;
				string text = resolvePath(path);
				byte[] array = GlinkPrivileges.readFile(text);
				if (array == null) {
					errno = GlinkPrivileges.getLastErrorCode(this, text);
					errmsg = GlinkPrivileges.getLastError();
				}
				return array;
			}
		}

		public override bool fileWrite(string path, byte[] buffer, int len, int type)
		{
			lock (this) {
				errno = 0;
				string text = resolvePath(path);
				bool flag = GlinkPrivileges.writeFile(text, buffer, len, type);
				if (!flag) {
					errno = GlinkPrivileges.getLastErrorCode(this, text);
					errmsg = GlinkPrivileges.getLastError();
				}
				return flag;
			}
		}

		/// <summary>
		/// Reads the whole source into memory and writes it with type 1. A failed read and a failed
		/// write both report the error against the source path.
		/// </summary>
		public override bool fileCopy(string fromPath, string toPath)
		{
			lock (this) {
				errno = 0;
				string text = resolvePath(fromPath);
				string path = resolvePath(toPath);
				bool result = false;
				byte[] array = GlinkPrivileges.readFile(text);
				if (array != null) {
					result = GlinkPrivileges.writeFile(path, array, array.Length, 1);
				}
				if (!result) {
					errno = GlinkPrivileges.getLastErrorCode(this, text);
					errmsg = GlinkPrivileges.getLastError();
				}
				return result;
			}
		}

		/// <summary>
		/// The path is passed as it is, without resolvePath.
		/// </summary>
		public override bool fileDelete(string path)
		{
			lock (this) {
				errno = 0;
				bool flag = GlinkPrivileges.deleteFile(this, path);
				if (!flag) {
					errno = GlinkPrivileges.getLastErrorCode(this, path);
					errmsg = GlinkPrivileges.getLastError();
				}
				return flag;
			}
		}

		public override byte[] fileCatalog(string path, int type)
		{
			lock (this) {
				errno = 0;
				byte[] result = GlinkPrivileges.catalogFile(path, type);
				if (result == null) {
					errno = GlinkPrivileges.getLastErrorCode(this, path);
					errmsg = GlinkPrivileges.getLastError();
				}
				return result;
			}
		}

		/// <summary>
		/// Local mode has no proxy: this sets ERRNO_NOSERVER and returns null.
		/// </summary>
		public override GSocket proxyConnect(string host, int port, bool localPrivPort)
		{
			lock (this) {
				errno = ERRNO_NOSERVER;
				return null;
			}
		}

		/// <summary>
		/// Returns 1, 2, … 999 and then starts again at 1.
		/// </summary>
		public override int jobnoLPD()
		{
			lock (this) {
				if (++jobSeqNoLPD > 999) {
					jobSeqNoLPD = 1;
				}
				return jobSeqNoLPD;
			}
		}

		/// <summary>
		/// With a user, the path sits under configPersonalPath and the user's name, and the first
		/// such call seeds that folder with copyDebugFiles. If configPersonalPath is null, a folder
		/// under glinkRoot is used instead. Without a user, the result is glinkRoot plus path.
		/// </summary>
		public override object getConfigPath(string path, User personal)
		{
			if (personal != null) {
				if (LocalServer.configPersonalPath != null) {
					if (!debugFilesCpyd) {
						copyDebugFiles(LocalServer.configPersonalPath + personal.getName());
					}
					return LocalServer.configPersonalPath + personal.getName() + Main.dirSep + path;
				}
				return glinkRoot + StringTable.GetString2(62560) + Main.dirSep + personal.getName() + Main.dirSep + path;
			}
			return glinkRoot + path;
		}

		/// <summary>
		/// Builds the same personal folder as the constructor, followed by the user name and a
		/// separator.
		/// </summary>
		public static string getConfigPath(string userName)
		{
			string text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			text = text + Main.dirSep + StringTable.GetString2(1645) + Main.dirSep;
			return text + userName + Main.dirSep;
		}

		/// <summary>
		/// A fixed file name in the temp directory; the directory is created first if it is
		/// missing.
		/// </summary>
		public override string fileDebugPath()
		{
			string text = Path.GetTempPath();
			if (!Directory.Exists(text)) {
				Directory.CreateDirectory(text);
			}
			return text + StringTable.GetString2(62571);
		}

		/// <summary>
		/// Authenticates the user from the users file, then adds to rv the name of each session
		/// they may open. Returns 0 on success, 6 or 7 when the users file or the session file
		/// cannot be read, 8 on a read error, and 1 when no line matches both name and password.
		/// </summary>
		public static int getSessionList(ArrayList rv, string uName, string pw)
		{
			string userName, password;
			int userNo = 0;
			int groupNo = 0;
			int altGroupNo = 0;
			string path = Main.getGlinkDir();
			// Without an install directory, a fixed fallback prefix is used.
			if (path == null || path.Length == 0) {
				path = StringTable.GetString2(1440) + Main.dirSep;
			}
			path = path + relativeRoot + Main.dirSep;

			byte[] array = GlinkPrivileges.readFile(path + StringTable.GetString2(58537));
			if (array == null) {
				return 6;
			}
			Stream fileContents = new MemoryStream(array);
			StreamReader streamReader = new StreamReader(fileContents, System.Text.Encoding.Default);
			bool found = false;
			string text;
			while (!found) {
				try {
					text = streamReader.ReadLine();
				} catch (IOException) {
					return 8;
				}
				if (text == null) {
					break;
				}
				if (text.Length == 0) {
					continue;
				}
				// Fields are separated by colons: number, name, password, group, alternate group.
				// Lines with fewer than three fields are skipped. A missing or unparsable number,
				// group or alternate group becomes 0; an absent fourth or fifth field raises an
				// index error, which the catch also handles.
				string[] fields = text.Split(new char[] { ':' });
				if (fields.Length < 3) {
					continue;
				}
				try {
					userNo = int.Parse(fields[0]);
				} catch (Exception) {
					userNo = 0;
				}
				userName = fields[1];
				password = fields[2];
				try {
					groupNo = int.Parse(fields[3]);
				} catch (Exception) {
					groupNo = 0;
				}
				try {
					altGroupNo = int.Parse(fields[4]);
				} catch (Exception) {
					altGroupNo = 0;
				}
				// The loop stops at the first match, so userNo and both group numbers come from
				// the matching line.
				if (userName.Equals(uName)) {
					// Compares the encrypted given password with the stored one from the second
					// character on, so the first character plays no part.
					if (Crypt.encrypt(pw).Substring(1).Equals(password.Substring(1))) {
						found = true;
					}
				}
			}
			if (!found) {
				return 1;
			}

			array = GlinkPrivileges.readFile(path + StringTable.GetString2(53923));
			if (array == null) {
				return 7;
			}
			Stream fileContents2 = new MemoryStream(array);
			streamReader = new StreamReader(fileContents2, System.Text.Encoding.Default);
			string section = null;
			int sessionUser = 0;
			int sessionGroup = 0;
			while (true) {
				try {
					text = streamReader.ReadLine();
				} catch (IOException) {
					return 8;
				}
				// Empty lines are skipped. A '[' header or the end of the file closes the current
				// section, which is added when its user filter is 0 or userNo, and its group
				// filter is 0 or either of the user's groups. For example, user 0 with group 5
				// matches any user whose group or alternate group is 5.
				if (text != null && text.Length == 0) {
					continue;
				}
				if (text == null || text[0] == '[') {
					if (section != null) {
						if (sessionUser == 0 || sessionUser == userNo) {
							if (sessionGroup == 0 || sessionGroup == groupNo || sessionGroup == altGroupNo) {
								rv.Add(section);
							}
						}
					}
					if (text == null) {
						break;
					}
					// Drops the first and last characters, so "[Host1]" gives "Host1".
					section = text.Substring(1, text.Length - 2);
					sessionUser = sessionGroup = 0;
					continue;
				}
				// The number is read after a five- or six-character prefix; a bad number resets
				// the filter to 0, which matches everyone.
				if (text.StartsWith(StringTable.GetString2(62594))) {
					try {
						sessionUser = int.Parse(text.Substring(5));
					} catch (FormatException) {
						sessionUser = 0;
					}
				}
				if (text.StartsWith(StringTable.GetString2(62605))) {
					try {
						sessionGroup = int.Parse(text.Substring(6));
					} catch (FormatException) {
						sessionGroup = 0;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// First address of the local host, or a fixed fallback text when none resolves.
		/// </summary>
		private string getLocalAddress()
		{
			IPAddress iPAddress = resolveHost(string.Empty);
			if (iPAddress == null) {
				return StringTable.GetString2(62618);
			}
			return iPAddress.ToString();
		}

		/// <summary>
		/// Text that starts with a digit is first parsed as a literal address. Otherwise, or if
		/// parsing fails, DNS is asked and the first address is returned, or null on error or an
		/// empty result. An empty host looks up the local machine.
		/// </summary>
		private IPAddress resolveHost(string host)
		{
			IPAddress[] addresses;
			if (host.Length > 0) {
				int first = host[0];
				if (first >= '0' && first <= '9') {
					try {
						return IPAddress.Parse(host);
					} catch (Exception) {
					}
				}
			}
			try {
				addresses = Dns.GetHostAddresses(host);
			} catch (Exception) {
				addresses = null;
			}
			if (addresses == null || addresses.Length <= 0) {
				return null;
			}
			return addresses[0];
		}

		/// <summary>
		/// Tells whether any address of this machine matches mask, given as an address or host name
		/// with an optional "/bits". An empty mask, or one with no '.' after its first character,
		/// allows everything. A DNS failure, a null local address, a bad bit count or a mask that
		/// cannot be resolved denies.
		/// </summary>
		private bool isLocalAddressAllowed(string name, string mask)
		{
			if (mask == null || mask.Length <= 0) {
				return true;
			}
			if (mask.IndexOf('.') <= 0) {
				return true;
			}
			IPAddress iPAddress = null;
			int num = 32;
			IPAddress[] array;
			bool flag;
			try {
				array = Dns.GetHostAddresses(string.Empty);
			} catch (Exception) {
				array = null;
			}
			if (array == null || array.Length <= 0) {
				return false;
			}
			for (int i = 0; i < array.Length; i++) {
				IPAddress iPAddress2 = array[i];
				if (iPAddress2 == null) {
					return false;
				}
				// The mask is parsed while handling the first local address and reused for the
				// others. Without '/', the bit count stays at 32, so the match must be exact,
				// after a direct string comparison is tried first.
				if (iPAddress != null) {
					flag = addressMatch(iPAddress2.GetAddressBytes(), iPAddress.GetAddressBytes(), num);
					if (flag) {
						return true;
					}
				} else {
					int index = mask.IndexOf('/');
					if (index > 0) {
						string text = mask.Substring(index + 1);
						try {
							num = int.Parse(text);
						} catch (FormatException) {
							return false;
						}
						mask = mask.Substring(0, index);
						iPAddress = resolveHost(mask);
						if (iPAddress == null) {
							return false;
						}
						flag = addressMatch(iPAddress2.GetAddressBytes(), iPAddress.GetAddressBytes(), num);
						if (flag) {
							return true;
						}
					} else {
						if (iPAddress2.ToString().Equals(mask)) {
							return true;
						}
						iPAddress = resolveHost(mask);
						if (iPAddress == null) {
							return false;
						}
						flag = addressMatch(iPAddress2.GetAddressBytes(), iPAddress.GetAddressBytes(), num);
						if (flag) {
							return true;
						}
					}
				}
			}
			return false;
		}

		private bool addressMatch(byte[] address1, byte[] address2, int maskBits)
		{
			long num = address1[0];
			for (int i = 1; i < address1.Length; i++) {
				num = (num << 8) + (address1[i] & 255);
			}
			long num2 = address2[0];
			for (int j = 1; j < address2.Length; j++) {
				num2 = (num2 << 8) + (address2[j] & 255);
			}
			long num3 = -1L;
			if (maskBits < 64) {
				num3 <<= 32 - maskBits;
			}
			num &= num3;
			num2 &= num3;
			return num == num2;
		}
	}
}
