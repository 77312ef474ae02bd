/*
 * Connects the glink core to the Android view controller. It starts the core through a Loader,
 * builds the terminal screen and runs menu and toolbar commands. It also reacts to the status
 * callbacks the core sends through internalCommand. While attachScreen has switched useProcessEar
 * off, those callbacks are queued in initList and replayed in order by detachScreen. When the link
 * drops without a user disconnect and parseRetryConfig has enabled autologon, a background thread
 * retries connecting in two timed phases. Connect macro and password strings live in per-session
 * files and are moved there from the profile on first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Android.Content;
using Android.Media;
using Glink.Internal;
using no.gallavo.glink;
using no.gallavo.glink.utils;

namespace no.gallavo.glinkui {


/// <summary> User interface part of Glink for Android. Implements interfaces needed by glink-core.
/// </summary>
	public class GlinkControl:IGlinkControl {

		
		internal const string MacroKey = "com.macro";
		internal const string PasswordKey = "com.password";
		/// <summary>
		/// Edition numbers returned by resolveEdition; EditionOne is also the default when no
		/// package suffix matches.
		/// </summary>
		internal const int EditionOne = 1;
		internal const int EditionTwo = 2;
		internal const int EditionThree = 3;
		internal const int EditionUnlimited = 99;
		
		/// <summary>
		/// Indexes into glmain.commands.commands, which doExecuteCommand only reaches for ids below
		/// CommandCount.
		/// </summary>
		private const int CmdCopy = 8;
		private const int CmdPaste = 9;
		private const int CmdDisconnect = 13;
		private const int CmdConnect = 14;
		private const int CmdToggleConnect = 44;
		private const int CmdSound = 110;
		private const int CmdClick = 111;
		private const int CmdNotify = 113;
		private const int CmdExit = 191;
		private const int CommandCount = 198;
		
		/// <summary>
		/// Command codes for internalCommand, a separate number space from the Cmd constants, so
		/// the overlap at 110 and 111 does not clash.
		/// </summary>
		private const int InternalComGoing = 100;
		private const int InternalHostMsg = 101;
		private const int InternalErrorMsg = 102;
		private const int InternalSessionName = 103;
		private const int InternalButtonsConfig = 105;
		private const int InternalExecuteCommand = 106;
		private const int InternalSetSound = 107;
		private const int InternalSignalComBusy = 108;
		private const int InternalConnectPassword = 109;
		private const int InternalNotifyAlarm = 110;
		private const int InternalPasswordLogon = 111;
		
		/// <summary>
		/// Clamp ranges used by getAutologonNum for retry counts and for delays in milliseconds.
		/// </summary>
		private const int MIN_RETRY = 1;
		private const int MAX_RETRY = 100;
		private const int MIN_RETRY_DELAY = 1;
		private const int MAX_RETRY_DELAY = 300000;
		
		private Loader load;
		public GlinkMain glmain;
		public const int EditSelectAll = 3001;
		public const int AboutGlink = 3002;
		internal TerminalScreen screen;
		internal GlinkI.GlinkIViewController controller;
		internal ViewStateSync screenBinder;
		/// <summary>
		/// Callbacks that arrived while useProcessEar was false, replayed by detachScreen in
		/// arrival order.
		/// </summary>
		private List<IndexedValue> initList;
		internal bool comGoing;
		private Android.Net.Uri notificationUri;
		/// <summary>
		/// Set when the user disconnects, so statusComGoing does not start autologon for that drop.
		/// </summary>
		private bool disconnectClicked;
		private System.Threading.Thread autoLogonThread;
		/// <summary>
		/// Stays at EditionOne until resolveLiteVersion replaces it with the value from
		/// resolveEdition.
		/// </summary>
		internal int edition = 1;
		
		/// <summary>
		/// Settings handed to load.startGlink; holds at most the one entry read by readODataFile.
		/// </summary>
		private Hashtable odataHash = new Hashtable();
		/// <summary>
		/// When false, internalCommand queues instead of dispatching; guarded by objInit.
		/// </summary>
		private bool useProcessEar = true;
		private System.Object objInit = new System.Object();
		/// <summary>
		/// Monitor that autoLogonPause waits on between retries.
		/// </summary>
		private readonly System.Object objAutologon = new System.Object();
		
		public GlinkControl(GlinkI.GlinkIViewController controller)
		{
			
			this.controller = controller;
			// Edition and version info are resolved before startGlink, and odataHash is filled
			// before it is passed to the loader.
			resolveLiteVersion();
			readODataFile();
			
			startGlink(false);
		}
		
		private static bool autoLog_On = false;
		/// <summary>
		/// Slots: 0 and 1 are the first-phase retry count and delay, 2 and 3 the second-phase count
		/// and delay, all filled by parseRetryConfig.
		/// </summary>
		private static int[] autoLogonCounter = new int[4];
		
		private void  readODataFile()
		{
			string value = GlinkI.ImportConfigs.GetSetting(StringTable.GetString2(8153));
			if (value != null)
			{
				// A value equal to that StringTable entry is skipped, so the hash stays empty.
				if (!value.Equals(StringTable.GetString2(8539)))
				{
					odataHash.Add(StringTable.GetString2(8153), value);
				}
			}
		}
		
		private void  resolveLiteVersion()
		{
			edition = resolveEdition(controller.PackageName);
			try
			{
				// Falls back to a fixed StringTable string if the package info lookup throws.
				GlinkVersion.releaseNumber = controller.PackageManager.GetPackageInfo(controller.PackageName, 0).VersionName;
			}
			catch (System.Exception)
			{
				GlinkVersion.releaseNumber = StringTable.GetString2(11189);
			}
			string prefix = GlinkI.GlinkIViewController.liteVersion ? StringTable.GetString2(11264) : StringTable.GetString2(11273);
			string editionInfo = prefix + edition;
			// Joins the lite or full prefix, the edition number, the Android release and the
			// device model into one info string.
			GlinkVersion.extraInfo = editionInfo + StringTable.GetString2(11280) + Android.OS.Build.VERSION.Release + StringTable.GetString2(11289) + Android.OS.Build.Model;
		}

		/// <summary> The edition that the package name tells (GlinkApi.start asks it too); a name ending in "lite" is the lite version. </summary>
		internal static int resolveEdition(string packageName)
		{
			int edition = EditionOne;
			if (packageName.EndsWith(StringTable.GetString2(1305)))
			{
				// Side effect: the static flag is only ever set here, never cleared, so it stays
				// true for the process.
				GlinkI.GlinkIViewController.liteVersion = true;
				// Strips the four trailing characters so the edition suffixes below are tested on
				// the remaining name.
				packageName = packageName.Substring(0, packageName.Length - 4);
			}
			if (packageName.EndsWith(StringTable.GetString2(11200)))
			{
				edition = EditionUnlimited;
			}
			else if (packageName.EndsWith(StringTable.GetString2(11211)))
			{
				edition = EditionOne;
			}
			else if (packageName.EndsWith(StringTable.GetString2(11226)))
			{
				edition = EditionTwo;
			}
			else if (packageName.EndsWith(StringTable.GetString2(11245)))
			{
				edition = EditionThree;
			}
			return edition;
		}
		
		public no.gallavo.glink.Screen createScreen(GlinkMain glinkMain, int logicalXmax, int logicalYmax)
		{
			// The screen is built against the glmain field, while the scrollback is attached using
			// the glinkMain argument.
			screen = new TerminalScreen(glmain, logicalXmax, logicalYmax);
			screen.graphics = controller.graphics;
			
            glmain.scrollback = new Scrollback();
            ((Scrollback)glmain.scrollback).Attach(glinkMain, screen);

			return screen;
		}
		
		public bool internalCommand(int command, System.Object _value)
		{
			// Before a session config exists, callbacks are dropped rather than queued.
			if (glmain.config == null)
			{
				return true;
			}
			
			lock (objInit)
			{
				if ((!useProcessEar))
				{
					if (initList == null)
					{
						initList = new List<IndexedValue>();
					}
					
					// Queued entries are replayed later by detachScreen through this same method.
					initList.Add(new IndexedValue(command, _value));
					if (command == InternalComGoing)
						comGoing = (bool) _value;
					return true;
				}
			}
			
			switch (command)
			{
				
				case InternalComGoing: 
					statusComGoing((bool) _value);
					break;
				
				case InternalErrorMsg: 
					statusErrorMsg((System.String) _value);
					break;
				
				case InternalHostMsg: 
					statusHostMsg((System.String) _value);
					break;
				
				case InternalSessionName: 
					statusSessionName((System.String) _value);
					break;
				
				case InternalButtonsConfig: 
					controller.toolBarHandler.loadConfig(glmain.config.toolbar);
					controller.setOptionsMenu();
					break;
				
				case InternalExecuteCommand: 
					executeCommand((int) _value);
					break;
				
				case InternalSetSound: 
					setSound((int) _value);
					break;
				
				case InternalSignalComBusy: 
					controller.signalComBusy((bool) _value);
					break;
				
				case InternalConnectPassword: 
					setComConnectPassword((bool) _value);
					break;
				
				case InternalNotifyAlarm: 
					playNotification();
					break;
				
				case InternalPasswordLogon: 
					controller.comLogon();
					break;
			}
			
			// Returns true on every path, including unknown commands.
			return true;
		}
		
		private void  setComConnectPassword(bool display)
		{
			if (display)
			{
				controller.statusMsg(StringTable.GetString2(11296), true);
				// A connect password prompt also marks the session as having a printer, and the
				// menu is rebuilt to match.
				controller._hasPrinterSession = true;
				controller.setOptionsMenu();
			}
			else
			{
				controller.statusMsg(System.String.Empty , true);
			}
		}
		
		public void  sendKey(int c)
		{
			if (controller._recording)
			{
				// Keys go to the controller's recorder and to the session event store first, then
				// to the emulator; without an emulator only the controller recording happens.
				controller.sendRecord(c);
			}
			if (glmain.emu != null)
			{
				if (controller.sessionEventDataStore != null && controller.sessionEventDataStore.isRecording)
				{
					controller.sessionEventDataStore.recordKey(c);
				}
				glmain.emu.simulateKeyData(c);
			}
		}
		
		
		internal void  playKeySound()
		{
			if (GlinkI.GlinkIViewController.soundType > 0)
			{
				AudioManager audioManager = (AudioManager) controller.GetSystemService(StringTable.GetString2(11351));
				// soundType 1 gives a key click; any other positive value, such as 3 from
				// CmdNotify, gives the delete sound; 0 stays silent.
				if (GlinkI.GlinkIViewController.soundType == 1)
					audioManager.PlaySoundEffect(SoundEffect.KeyClick, -1f);
				else
					audioManager.PlaySoundEffect(SoundEffect.KeypressDelete, -1f);
			}
		}
		
		public void  doExecuteCommand(int id)
		{
			if (glmain == null || glmain.emu == null)
				return ;
			
			if (controller._recording)
			{
				controller.recordFunction(id);
			}
			
			playKeySound();
			
			
			if ((id == CmdDisconnect) || (id == CmdConnect))
			{
				// Connect marks the link busy and disconnect clears it; disconnectClicked records
				// whether this was a manual disconnect.
				controller.signalComBusy(id == CmdConnect);
				disconnectClicked = id == CmdDisconnect;
			}
			
			// Ids at or above CommandCount, such as EditSelectAll 3001, are recorded and sounded
			// but run no core command.
			if ((glmain != null) && (id < CommandCount))
			{
				if (controller.sessionEventDataStore != null && controller.sessionEventDataStore.isRecording)
				{
					controller.sessionEventDataStore.recordFunction(id);
				}
				
				glmain.commands.commands[id].actionPerformed();
			}
		}
		
		public void  statusComGoing(bool going)
		{
			comGoing = going;
			if (going)
				// if you can go, you can still print!
				controller._hasPrinterSession = controller.glinkControl.glmain.emu.printer != null;
			controller.setOptionsMenu();
			// Passing 0 when the link goes down resets the advert interval.
			controller.setAdInterstitialInterval(going ? controller.adInterstitialInterval : 0);	// When we go - clear the advert clock!
			if (!going)
			{
				controller.signalComBusy(false);
				// Only an unrequested drop with autologon configured plays the notification and
				// starts the retry thread.
				if (!disconnectClicked && autoLog_On)
				{
					playNotification();
					startAutoLogon();
				}
			}
			else
			{
				((Scrollback)glmain.scrollback).clearScrollback();
			}
			if (going)
			{
				// Each read goes through getConnectStringValue, which may move a profile value
				// into its file.
				System.String conMacro = connectMacro;
				controller._hasPrinterSession = glmain.emu.printer != null;
				if (conMacro != null)
				{
					if (conMacro.Length > 0)
					{
						System.String conPassword = connectPassword;
						if (conPassword != null && conPassword.Length > 0)
						{
							// With a stored password the macro is held back: an empty macro is
							// sent and the password view gets both values to run it after logon.
							glmain.emu.processConnectMacro(System.String.Empty );
							controller.showPasswordView(glmain.config.name, conPassword, conMacro);
						}
						else
						{
							glmain.emu.processConnectMacro(conMacro);
						}
					}
				}
			}
			else if (controller._passwordSession)
			{
				controller.showPasswordView(null, null, null);
			}
		}
		
		public void  statusHostMsg(System.String msg)
		{
			controller.statusMsg(msg, glmain.com.isComGoing());
		}
		public void  statusErrorMsg(System.String msg)
		{
			controller.statusMsg(msg, glmain.com.isComGoing());
		}
		public void  statusSessionName(System.String name)
		{
			controller.tbInfoText (name, false);
		}
		
		public void  updateScreen(bool update)
		{
			
			if (screen != null)
			{
				if (update)
				{
					screen.LoadConfiguration();
				}
				// Pauses painting while the configuration reloads; update false resumes it.
				screen.SetPaused(update);
			}
		}

        private string getExtStoragePath ()
        {
            string path;

            if (GlinkI.GlinkIViewController.osAndroid)
            {
                path = StringTable.GetString2(1954);
            }
            else
            {
                path = StringTable.GetString2(1440);
            }
            return path;

        }
		
		private void  aboutGlink()
		{
		}
		
		internal void  notifyGlinkReady()
		{
		}
		
		private void  playNotification()
		{
			if (notificationUri == null)
			{
				notificationUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
				if (notificationUri == null)
				{
					return;
				}
			}
			// A new MediaPlayer is created on each call; the URI is cached after the first lookup.
			MediaPlayer player = MediaPlayer.Create(controller, notificationUri);
			if (player != null)
			{
				player.Start();
			}
		}
		
		internal virtual void  startGlink(bool texmode)
		{
			// A first call or a stopped loader builds a fresh core; otherwise the existing core is
			// just told to connect.
			if (load == null || !load.isStarted())
			{
				load = new Loader();
				
				glmain = load.glmain;
				
				glmain.dlgBase = new no.gallavo.glinkui.ui.DlgBase(glmain);
				glmain.glinkControl = this;
				
				string path = getExtStoragePath();
				if (path == null)
				{
					// Without a storage path the core is not started, and glmain stays set on the
					// unstarted loader.
					return;
				}
				no.gallavo.glink.Main.setGlinkDirectory(path);
				load.startGlink(odataHash, null);
			}
			else
			{
				doExecuteCommand(CmdConnect);
			}
		}
		
		private void  doExit()
		{
			doExecuteCommand(CmdDisconnect);
			screen.StopPaintThread();
			// After the fields are cleared, doExecuteCommand and executeCommand return early for
			// commands that need glmain.
			glmain.terminate(System.String.Empty , true);
			screen = null;
			glmain = null;
		}
		
		private void  setSound(int i)
		{
			GlinkI.GlinkIViewController.soundType = i;
		}
		
		public no.gallavo.glink.ext.Point getCursorPos()
		{
			return glmain.emu.getCursorPos();
		}
		
		public void  sessionSelected(System.String sessionName)
		{
			if (glmain.config == null)
			{
				glmain.start(sessionName);
			}
			else
			{
				glmain.dlgBase.sessionName = sessionName;
				doExecuteCommand(CmdConnect);
			}
		}
		
		public void  executeCommand(int cmd)
		{
			
			// Connect, exit and about are handled before the glmain null check, so they work
			// before the core exists.
			if (cmd == CmdConnect)
			{
				startGlink(false);
			}
			else if (cmd == CmdExit)
			{
				doExit();
			}
			else if (cmd == AboutGlink)
			{
				aboutGlink();
			}
			else if (glmain == null)
			{
				return ;
			}
			else if (cmd == CmdToggleConnect)
			{
				if (glmain.com.isComGoing())
				{
					// Passes the toggle id itself to the core when connected; when disconnected
					// the core is started or told to connect.
					doExecuteCommand(cmd);
				}
				else
				{
					startGlink(false);
				}
			}
			else if (cmd == CmdSound)
			{
				this.setSound (0);
			}
			else if (cmd == CmdClick)
			{
				this.setSound (1);
			}
			else if (cmd == CmdNotify)
			{
				this.setSound (3);
			}
			else if (cmd == CmdCopy)
			{
				screen.doCopy ();
			}
			else if (cmd == CmdPaste)
			{
				screen.doPaste ();
			}
			else
			{
				doExecuteCommand(cmd);
			}
		}
		
		
		public bool isGlinkStarted()
		{
			
			if (glmain == null)
			{
				return false;
			}
			
			// True only while the loader still holds its glmain reference.
			return !(glmain.loader.glmain == null);
		}
		
		private string getConnectFilePath(bool password)
		{
			Server server = glmain.server;
			// The file name combines a password or macro prefix with the current session name,
			// resolved by the server for the user.
			string prefix = password ? StringTable.GetString2(10524) : StringTable.GetString2(10519);
			return (string) server.getConfigPath(prefix + glmain.dlgBase.sessionName, glmain.user);
		}
		
		private void  saveConnectString(string value, bool password)
		{
			if (value == null || value.Length <= 0)
			{
				// A null or empty value deletes the file instead of writing an empty one.
				GlinkPrivileges.deleteFile((Server) null, getConnectFilePath(password));
			}
			else if (password)
			{
				GlinkPrivileges.writeFile(getConnectFilePath(password), value);
			}
			else
			{
				// Macros are stored hex encoded, and getConnectStringValue decodes them when
				// reading.
				GlinkPrivileges.writeFile(getConnectFilePath(password), GlinkI.FnKey.charToHex(value));
			}
		}
		
		private string getConnectStringValue(bool password)
		{
			string key = password ? StringTable.GetString2(11362) : StringTable.GetString2(11387);
			string value = GlinkPrivileges.readFileString(getConnectFilePath(password));
			if (!password && value != null)
			{
				value = GlinkI.FnKey.hexToChars(value);
			}
			if (value == null || value.Length <= 0)
			{
				// Migration: an empty file falls back to the profile value, which is then cleared
				// from the profile and written to the file.
				value = glmain.config.com.getStringValue(key);
				if (value != null && value.Length > 0)
				{
					glmain.config.com.setValue(key, string.Empty);
					glmain.config.com.Changed(true);
					glmain.config.com.saveProfile(glmain);
					if (!password)
					{
						// The macro is transformed by XorString before it is saved and returned;
						// the password is kept as read.
						value = EncryptB.XorString(value);
					}
					saveConnectString(value, password);
				}
			}
			return value;
		}
		
		public virtual string connectMacro
		{
			
			get
			{
				return getConnectStringValue(false);
			}
			
			set
			{
				saveConnectString(value, false);
			}
		}
		
		public virtual string connectPassword
		{
			
			get
			{
				return getConnectStringValue(true);
			}
			
			set
			{
				saveConnectString(value, true);
			}
		}
		
		internal void  attachScreen()
		{
			// Make sure no-one invokes internalCommand while the ui stuff is set up...
			
			lock (objInit)
			{
				
				// While the view is being attached, status callbacks are queued instead of
				// reaching UI objects.
				useProcessEar = false;
				
				if (screenBinder == null)
				{
					screenBinder = new ViewStateSync();
				}
				
				screenBinder.Restore(controller, controller.graphics);
				
				updateScreen(false);
			}
		}
		
		internal void  detachScreen()
		{
			
			if (screenBinder == null)
				return ;
			
			// The view state is saved before dispatching resumes; toolbar config is applied first,
			// then queued callbacks replay in order.
			screenBinder.Capture(controller, controller.graphics);
			useProcessEar = true;
			
			internalCommand(InternalButtonsConfig, null);
			
			controller.enableToolBars();
			
			if (initList != null)
			{
				if (initList.Count > 0)
				{
					int i = 0;
					while (i < initList.Count)
					{
						internalCommand(initList[i].Index, initList[i].Value);
						i++;
					}
					
					initList.Clear();
				}
			}
		}
		
		private static int getAutologonNum(System.String s, int i, int j)
		{
			try
			{
				// Parse failure returns 0, which parseRetryConfig treats as disabled; out-of-range
				// numbers are clamped, e.g. "500" with range 1 to 100 gives 100 and "0" gives 1.
				int num = System.Int32.Parse(s);
				if (num < i)
				{
					num = i;
				}
				else if (num > j)
				{
					num = j;
				}
				return num;
			}
			catch (System.Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Reads the autologon retry counts and delays and enables autologon if they are valid.
		/// </summary>
		internal static void parseRetryConfig(string countDefaults) {
			
			// Default values
			//
			autoLogonCounter[0] = 0;
			// Defaults are 2000 ms for the first phase and 60000 ms for the second, with both
			// counts 0 until parsed.
			autoLogonCounter[1] = 2000;
			autoLogonCounter[2] = 0;
			autoLogonCounter[3] = 60000;
			
			autoLog_On = false;
			
			if(countDefaults == null || countDefaults.Length == 0)
				return;

			string[] split;

			// Entries are comma separated if that StringTable separator appears after the first
			// character, otherwise semicolon separated; each entry is count*delay.
			if(countDefaults.IndexOf(StringTable.GetString2(2166)) > 0) {
				split = countDefaults.Split(',');
			}else {
				split = countDefaults.Split(';');
			}
			
			if(split.Length <= 0)
				return;
			
			string[] split2 = split[0].Split('*');
			if(split2.Length <= 0)
				return;
			
			// Example in semicolon form "5*3000;2*60000": five retries 3000 ms apart, then two
			// retries 60000 ms apart, and autologon is enabled.
			autoLogonCounter[0] = getAutologonNum(split2[0], MIN_RETRY, MAX_RETRY);
			
			if(split2.Length > 1)
				autoLogonCounter[1] = getAutologonNum(split2[1], MIN_RETRY_DELAY, MAX_RETRY_DELAY);
			
			if(split.Length > 1) {
				split2 = split[1].Split('*');
				if(split2.Length > 0)
					autoLogonCounter[2] = getAutologonNum(split2[0], MIN_RETRY, MAX_RETRY);
				
				if(split2.Length > 1)
					autoLogonCounter[3] = getAutologonNum(split2[1], MIN_RETRY_DELAY, MAX_RETRY_DELAY);
			}
			
			if(autoLogonCounter[0] == 0)
				return;
			if(autoLogonCounter[1] == 0)
				return;
			
			// A second phase with a count but an unparsable delay disables autologon entirely.
			if(autoLogonCounter[2] > 0 && autoLogonCounter[3] == 0)
				return;
			
			
			autoLog_On = true;
		}
		
		private void  autoLogonPause(int waitMilliseconds) 
		{
			if (waitMilliseconds < 0)
				return;
			
			lock (objAutologon) {

				try
				{
					// Waits up to the delay, or less if the monitor is pulsed; an interrupt just
					// ends the wait early.
					System.Threading.Monitor.Wait(objAutologon, waitMilliseconds);
				}
				catch(System.Threading.ThreadInterruptedException)
				{
				}
			}
		}
		
		private void  startAutoLogon()
		{
			// The field is nulled when autoLogonRun finishes, so at most one retry thread is
			// started at a time.
			if (autoLogonThread == null)
			{
				System.Threading.ThreadStart start = new System.Threading.ThreadStart(autoLogonRun);
				autoLogonThread = new System.Threading.Thread(start);
				autoLogonThread.Name = StringTable.GetString2(11406);
				autoLogonThread.Start();
			}
		}
		
		private void  autoLogonRun()
		{
			int retries = autoLogonCounter[0];
			int delay = autoLogonCounter[1];
			for (int pass = 0; pass < 2; pass++)
			{
				// Each phase stops early once comGoing turns true; comGoing is checked again after
				// the pause so no connect is sent after the link comes up.
				for (; !comGoing && retries > 0; retries--)
				{
					autoLogonPause(delay);
					if (!comGoing)
					{
						doExecuteCommand(CmdConnect);
					}
				}
				retries = autoLogonCounter[2];
				delay = autoLogonCounter[3];
			}
			autoLogonThread = null;
		}
		
		/// <summary> Keys of the logon values shared with the connection dialog (DlgBase.sharingParams). </summary>
		public enum ComLogonParam
		{
			/// <summary>
			/// Positions in this order are the keys used for the logon values.
			/// </summary>
			Server, Port, User, Password, SSH, Ok
		}
	}
}
