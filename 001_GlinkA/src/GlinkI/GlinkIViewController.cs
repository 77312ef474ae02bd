/*
 * Sets up the terminal layout and registers this activity with the application's SharedObjects to
 * get a GlinkControl. It then either shows why the engine did not start or opens the Sessions
 * list. The chosen name comes back through OnActivityResult and is handed to sessionSelected. The
 * options menu is rebuilt from connection state each time it is invalidated, and its items open
 * activities or go to GlinkControl.executeCommand. Methods that the engine calls post their view
 * changes through RunOnUiThread. Hardware keys are translated in handleKeyPreIme into emulator key
 * numbers or characters, and sendAKey also feeds macro recording.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Glink.Internal;
using no.gallavo.glink;
using no.gallavo.glink.utils;
using no.gallavo.glinkui;

namespace GlinkI
{
	/// <summary>
	/// The main terminal screen (launcher): holds the session's GlinkControl, the terminal view,
	/// the function-key bar and the options menu, and is the UI end of the engine's callbacks.
	/// </summary>
	[Activity(Label = "Glink", MainLauncher = true)]
	public class GlinkIViewController : Activity
	{
		// App-wide settings (OptionTable.setGeneralOptions, GlinkControl.resolveLiteVersion)
		internal static bool liteVersion;
		/// <summary>
		/// These static values are shared by every instance. handHelp below reads iPad when each
		/// instance is constructed.
		/// </summary>
		internal static bool iPad;
		internal static int soundType;
		internal static bool osAndroid = true;
		internal static string[] remoteFilePath;
		internal static int menuOrientation;
		internal static string guiLanguage;
		internal static bool callbarAlwaysOn;
		internal static int logLevel;

		/// <summary>
		/// Request code that marks the Sessions result in OnActivityResult.
		/// </summary>
		private const int RequestSession = 1;
		/// <summary>
		/// CmdCopy, CmdPaste, CmdDisconnect and CmdConnect have no case of their own in
		/// OnOptionsItemSelected. They reach executeCommand through the default branch.
		/// </summary>
		private const int CmdCopy = 8;
		private const int CmdPaste = 9;
		private const int CmdDisconnect = 13;
		private const int CmdConnect = 14;
		private const int CmdExit = 191;
		/// <summary>
		/// Menu-only ids lie above the command table's 198 ids, and each one has its own case in
		/// OnOptionsItemSelected.
		/// </summary>
		private const int MenuSessions = 4001;
		private const int MenuKeyboard = 4002;
		private const int MenuRecord = 4003;
		private const int MenuScrollback = 4004;
		private const int MenuPrint = 4005;
		private const int CmdDebug = 114;
		private const int MenuDebugger = 4006;
		private const int MenuCertificate = 4007;

		internal GlinkControl glinkControl;
		internal Graphics graphics;
		internal FnKeyBar toolBarHandler;
		internal View fnkeylayout;
		private TextView statusLine;
		internal bool portraitMode;
		/// <summary>
		/// Set from the static iPad at construction, so a later change to iPad does not affect an
		/// existing instance.
		/// </summary>
		internal bool handHelp = !iPad;
		/// <summary>
		/// Non-null while a caps button is armed. The next typed character is upper-cased and the
		/// button is disarmed.
		/// </summary>
		internal TextView previouslyPressedbutton;
		internal Dialog dialog;
		private RecordMacro recordMacro;
		internal RecordMacro sessionEventDataStore;
		internal bool _hasPrinterSession;
		internal bool _passwordSession;
		internal bool cpView;
		internal bool currentDebug100;
		internal int adInterstitialInterval;
		private int adInterval;
		/// <summary>
		/// Written by signalComBusy; while it is true, the Connect menu item is disabled.
		/// </summary>
		private bool comBusy;
		// view flags kept across a screen re-attach by ViewStateSync (Bca.cs)
		internal bool cb41abe33e865e26a449b91e00371ab46, cb0a13a52087cf01b86b8f799e5df6130, c4f10e9f3452e7830b033744344fcf570, c424cd60489f518ff435bf20cd82b4c63, c1cd5a9bad2df1bb4609ffe7a1f92e274, c574f3cd91e0af1cf955cf7800bb0e77b;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			GlinkPrivileges.context = this;
			SetContentView(Resource.Layout.glinkview);
			graphics = FindViewById<Graphics>(Resource.Id.graphics);
			fnkeylayout = FindViewById(Resource.Id.fnkeylayout);
			statusLine = FindViewById<TextView>(Resource.Id.statusline);
			toolBarHandler = new FnKeyBar(this);

			SharedObjects so = (SharedObjects)ApplicationContext;
			so.ViewController = this;
			glinkControl = so.AddControl(this);
			// A refused logon (GlinkMain.start) has ended the engine: say so instead of listing sessions
			if (!glinkControl.isGlinkStarted())
			{
				string refusal = glinkControl.glmain.server.getLastMessage();
				// If the server's last message is empty, text 2028 is shown instead.
				statusMsg(refusal.Length > 0 ? refusal : Texts.getText(2028), false);
			}
			else
				StartActivityForResult(new Intent(this, typeof(Sessions)), RequestSession);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Only an Ok result with data from the Sessions request counts. Cancelling the list
			// leaves the current session as it is.
			if (requestCode != RequestSession || resultCode != Result.Ok || data == null)
				return;
			// The name comes back under the extra key StringTable.GetString2(1211). The same key
			// carries the session name to ScrollbackView and Debugger.
			string name = data.GetStringExtra(StringTable.GetString2(1211));
			if (name != null && name.Length > 0)
			{
				tbInfoText(name, false);
				glinkControl.sessionSelected(name);
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			GlinkMain glmain = glinkControl == null ? null : glinkControl.glmain;
			// going means a connection is running, and session means an emulator exists. These two
			// flags decide which items appear and which are enabled.
			bool going = glmain != null && glmain.com != null && glmain.com.isComGoing();
			bool session = glmain != null && glmain.emu != null;
			// With |= a printer session turns cpView on, but nothing here turns it off again.
			cpView |= _hasPrinterSession;
			// Exactly one of Disconnect or Connect is added. Connect is greyed out when there is
			// no emulator or the connection is busy.
			if (going)
				menu.Add(0, CmdDisconnect, 0, Texts.getText(10013));
			else
				menu.Add(0, CmdConnect, 0, Texts.getText(10014)).SetEnabled(session && !comBusy);
			// The certificate item appears only on a running connection whose status carries
			// server certificate info.
			if (going && glmain.status.serverCertInfo != null)
				menu.Add(0, MenuCertificate, 0, Texts.getText(4048)).SetIcon(Resource.Drawable.bLockSSL);
			menu.Add(0, MenuSessions, 0, Texts.getText(5001)).SetEnabled(glinkControl.isGlinkStarted());
			menu.Add(0, CmdCopy, 0, Texts.getText(10008)).SetEnabled(session);
			menu.Add(0, CmdPaste, 0, Texts.getText(10009)).SetEnabled(going);
			menu.Add(0, MenuKeyboard, 0, Texts.getText(4213));
			menu.Add(0, MenuRecord, 0, Texts.getText(5007)).SetEnabled(going);
			menu.Add(0, MenuScrollback, 0, Texts.getText(5005)).SetEnabled(session);
			if (cpView)
				menu.Add(0, MenuPrint, 0, Texts.getText(5163));
			// The debug item's tick follows glmain.isDebugging(). Choosing it toggles the trace
			// through executeCommand, and setOptionsMenu then rebuilds the menu so the tick and
			// the Debugger item match.
			menu.Add(0, CmdDebug, 0, Texts.getCommandName(CmdDebug)).SetCheckable(true).SetChecked(session && glmain.isDebugging()).SetEnabled(session);
			if (session && glmain.isDebugging())
				menu.Add(0, MenuDebugger, 0, "Debugger");
			menu.Add(0, CmdExit, 0, Texts.getText(10191));
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case MenuSessions:
					StartActivityForResult(new Intent(this, typeof(Sessions)), RequestSession);
					break;
				case MenuKeyboard:
					popHardKeyboard();
					break;
				case MenuRecord:
					// While a recording runs, the same RecordMacro is toggled off. Otherwise a
					// fresh one replaces the old one, and the toggle starts it.
					if (recordMacro == null || !recordMacro.isRecording)	// a new recording starts empty
						recordMacro = new RecordMacro(this);
					recordMacro.toggleRecording();
					break;
				case MenuScrollback:
					StartActivity(new Intent(this, typeof(ScrollbackView)).PutExtra(StringTable.GetString2(1211), glinkControl.glmain.config.getName()));
					break;
				case CmdDebug:
					glinkControl.executeCommand(CmdDebug);
					setOptionsMenu();
					break;
				case MenuDebugger:
					StartActivity(new Intent(this, typeof(Debugger)).PutExtra(StringTable.GetString2(1211), glinkControl.glmain.config.getName()));
					break;
				case MenuCertificate:
					StartActivity(new Intent(this, typeof(SslCert)).PutExtra("ServerName", glinkControl.glmain.config.com.serverName));
					break;
				case MenuPrint:
					StartActivity(new Intent(this, typeof(PrintView)).PutExtra("ServerName", glinkControl.glmain.config.getName()));
					break;
				case CmdExit:
					// GlinkControl.doExit stops the screen, which exists only once a session has started
					if (glinkControl.screen != null)
						glinkControl.executeCommand(CmdExit);
					else
						glinkControl.glmain.terminate(string.Empty, true);
					// Finish runs after either exit path, closing the activity once the engine has
					// been told to stop.
					Finish();
					break;
				default:
					// Any other id, including copy, paste, connect and disconnect, goes unchanged
					// to the command table.
					glinkControl.executeCommand(item.ItemId);
					break;
			}
			return true;
		}

		internal void setOptionsMenu()
		{
			// InvalidateOptionsMenu is posted to the UI thread. Android then calls
			// OnCreateOptionsMenu again, which rebuilds every item from current state.
			RunOnUiThread(() => InvalidateOptionsMenu());
		}

		internal void statusMsg(string msg, bool going)
		{
			// Posted to the UI thread, so it can be called from engine threads.
			RunOnUiThread(() => statusLine.Text = msg);
		}

		internal void tbInfoText(string text, bool recording)
		{
			RunOnUiThread(() => ActionBar.Subtitle = text);
		}

		internal void signalComBusy(bool busy)
		{
			// The flag is written on the caller's thread; the menu rebuild that reads it is posted
			// to the UI thread.
			comBusy = busy;
			setOptionsMenu();
		}

		internal void cursorUpdatedRemote(bool moved)
		{
			graphics.RequestRefresh(moved);
		}

		internal void enableToolBars()
		{
			RunOnUiThread(() => fnkeylayout.Visibility = ViewStates.Visible);
			setOptionsMenu();
		}

		/// <summary>
		/// Engine thread asks for host/port (and SSH user/password): the dialog answers through dlgBase.sharingParams.
		/// </summary>
		internal void comLogon()
		{
			RunOnUiThread(() => new SshLoginDialog(this));
		}

		/// <summary>
		/// Asks for the password that guards the session's automatic logon, then runs the connect macro;
		/// with no name, takes the request away.
		/// </summary>
		internal void showPasswordView(string name, string password, string macro)
		{
			// _passwordSession is set at once on the calling thread, before the dialog exists. A
			// null name clears it.
			_passwordSession = name != null;
			RunOnUiThread(() =>
			{
				// Any earlier dialog is dismissed first, so at most one prompt stays open. With a
				// null name the work stops after this step.
				if (dialog != null)
					dialog.Dismiss();
				dialog = null;
				if (name == null)
					return;
				View view = LayoutInflater.Inflate(Resource.Layout.CheckPassword, null);
				view.FindViewById<TextView>(Resource.Id.CheckPasswordInfo1).Text = name;
				view.FindViewById<TextView>(Resource.Id.CheckPasswordInfo2).Text = StringTable.GetString2(11296);
				view.FindViewById<TextView>(Resource.Id.CheckPasswordPasswordH).Text = Texts.getText(5053);
				EditText input = view.FindViewById<EditText>(Resource.Id.CheckPasswordPassword);
				AlertDialog.Builder builder = new AlertDialog.Builder(this);
				builder.SetTitle(Texts.getText(5224));
				builder.SetView(view);
				// Cancel only clears state; the connect macro does not run.
				builder.SetNegativeButton(Texts.getText(5062), (s, e) => { dialog = null; _passwordSession = false; });
				builder.SetPositiveButton(Texts.getText(5030), (s, e) =>
				{
					dialog = null;
					_passwordSession = false;
					// The typed text is encrypted and compared with the stored password from the
					// second character on, so the first character of each is not compared. An
					// empty result, or no emulator, skips the macro.
					string tryPass = Crypt.encrypt(input.Text);
					if (tryPass.Length > 0 && tryPass.Substring(1).Equals(password.Substring(1)) && glinkControl.glmain.emu != null)
						glinkControl.glmain.emu.processConnectMacro(macro);
				});
				// The shown dialog is kept so a later call can dismiss it.
				dialog = builder.Show();
			});
		}

		internal bool isKeyboardConnected
		{
			get
			{
				// True only when Android reports the hardware keyboard as not hidden.
				return Resources.Configuration.HardKeyboardHidden == HardKeyboardHidden.No;
			}
		}

		internal bool logKeyEvents
		{
			get
			{
				return currentDebug100;
			}
		}

		internal string license
		{
			get
			{
				return glinkControl.glmain.server.getLicenseInfoString();
			}
		}

		internal void setAdInterstitialInterval(int interval)
		{
			adInterval = interval;	// no ads are shown: the interval is only kept
		}

		// Keys: command ids go to the command table, characters to the emulator

		// A key number goes to the emulator (44 its Enter, 57 Transmit; as a command 44 connects a session that is not connected)
		internal void sendAKey(int id)
		{
			// During a recording, the id is recorded before it is sent to the emulator.
			if (_recording)
				recordFunction(id);
			glinkControl.glmain.emu.actionKey(id, false);
		}

		internal void simulateKeyPress(int id)
		{
			glinkControl.executeCommand(id);
		}

		internal void sendInputAsString(string text)
		{
			if (text == null)
				return;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				// An armed caps button upper-cases only the first character, because
				// setUnArmCapsLock clears it. With "ab" the keys sent are 'A' then 'b'.
				if (previouslyPressedbutton != null)
				{
					c = char.ToUpper(c);
					setUnArmCapsLock();
				}
				glinkControl.sendKey(c);
			}
		}

		internal void setUnArmCapsLock()
		{
			if (previouslyPressedbutton != null)
				previouslyPressedbutton.SetTextColor(Android.Graphics.Color.White);
			previouslyPressedbutton = null;
		}

		internal bool handleKeyPreIme(Keycode keyCode, KeyEvent e)
		{
			// With no engine or emulator yet, the key is left for Android to handle.
			if (glinkControl.glmain == null || glinkControl.glmain.emu == null)
				return false;
			// A Multiple event with Characters carries a whole string at once and is sent
			// character by character.
			if (e.Action == KeyEventActions.Multiple && e.Characters != null)
			{
				sendInputAsString(e.Characters);
				return true;
			}
			// Only key-down events act. Other actions return false so that Android handles them.
			if (e.Action != KeyEventActions.Down)
				return false;
			int id = 0;
			// F1–F12 map to 20–31, or to 32–43 with Shift. For example, Shift+F3 gives 2 + 32 =
			// 34.
			if (keyCode >= Keycode.F1 && keyCode <= Keycode.F12)
				id = (keyCode - Keycode.F1) + (e.IsShiftPressed ? 32 : 20);
			else if (keyCode == Keycode.Enter)
				id = 57;
			else if (keyCode == Keycode.NumpadEnter)
				id = 44;
			else if (keyCode == Keycode.Tab)
				id = 58;
			else if (keyCode == Keycode.DpadUp)
				id = 51;
			else if (keyCode == Keycode.DpadDown)
				id = 52;
			else if (keyCode == Keycode.DpadRight)
				id = 53;
			else if (keyCode == Keycode.DpadLeft)
				id = 54;
			else if (keyCode == Keycode.MoveHome)
				id = 45;
			else if (keyCode == Keycode.MoveEnd)
				id = 46;
			else if (keyCode == Keycode.Insert)
				id = 50;
			else if (keyCode == Keycode.PageUp)
				id = 55;
			else if (keyCode == Keycode.PageDown)
				id = 56;
			else if (keyCode == Keycode.ForwardDel && !glinkControl.glmain.config.emu.vtDelToBs)
				id = 189;
			// Any non-zero id is a mapped key: it goes through sendAKey, including recording, and
			// the event is consumed.
			if (id > 0)
			{
				sendAKey(id);
				return true;
			}
			// Unmapped keys fall back to characters. Del becomes backspace (8), and so does
			// ForwardDel when vtDelToBs is set, since it then got no id. Escape becomes 27;
			// anything else uses its Unicode character.
			int c = keyCode == Keycode.Del || keyCode == Keycode.ForwardDel ? 8 : keyCode == Keycode.Escape ? 27 : e.UnicodeChar;
			// A zero Unicode value means the key has no character, so the event goes back to
			// Android.
			if (c <= 0)
				return false;
			sendInputAsString(((char)c).ToString());
			return true;
		}

		internal void popHardKeyboard()
		{
			InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
			// ToggleSoftInput with Forced shows the soft keyboard, or hides it if it is already
			// showing.
			imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);
		}

		// Macro recording (RecordMacro, menu Record)

		internal bool _recording
		{
			get
			{
				// False whenever no recorder exists, so sendAKey can check it before any recording
				// has been made.
				return recordMacro != null && recordMacro.isRecording;
			}
		}

		internal void sendRecord(int c)
		{
			// recordMacro is used without a null check, so this is only for use while _recording
			// is true.
			recordMacro.recordKey(c);
		}

		internal void recordFunction(int id)
		{
			recordMacro.recordFunction(id);
		}
	}
}
