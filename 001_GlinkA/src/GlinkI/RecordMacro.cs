/*
 * Records terminal input as macro text and saves it either as the connection's auto-logon macro or
 * as a new toolbar function key. toggleRecording is the entry point. When idle, it shows a choice
 * dialog whose selection sets mode and whose OK button starts recording or clears the stored
 * auto-logon. While recording, it shows a confirm dialog whose save button stores the result.
 * recordKey, recordString and recordFunction append to the shared macro buffer only while
 * isRecording is set. Keys and functions may first append a pending screen-position marker, and
 * when creating an auto-logon they may also append a wait-for-string token.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using no.gallavo.glink;
using no.gallavo.glink.Emulation2;
using no.gallavo.glink.utils;
using GLink.Resource;

namespace GlinkI
{
	public class RecordMacro
	{
		internal enum MacroMode {CreateAutoLogon, Macro, AutoLogon}

		private GlinkIViewController controller;
		private string macroName;
		private string password;
		/// <summary>
		/// This buffer is cleared by cancelling or by recordString(null). In CreateAutoLogon mode
		/// it starts from the existing connect macro.
		/// </summary>
		private string macro = string.Empty;
		internal MacroMode mode = MacroMode.Macro;
		internal bool isRecording;
		/// <summary>
		/// Set by flagScreenPosRecording and used up by the next recordScreenPos, so at most one
		/// marker is written per flag.
		/// </summary>
		private bool screenPosPending;
		private GlinkMain glink;
		/// <summary>
		/// Set when recording starts and after each function. It is cleared only when
		/// flagWFSRecording writes a token.
		/// </summary>
		private bool recordWaitForString;

		public RecordMacro (GlinkIViewController controller)
		{
			this.controller = controller;
			glink = controller.glinkControl.glmain;
		}

		public void recordScreenPos()
		{
			if (screenPosPending)
			{
				screenPosPending = false;
				
				// The flag is already cleared, so when VIP mode is not 2 the pending position is
				// dropped. An offset of 85 writes "{sp=85}".
				if (glink.emu.getVipMode() == 2)
					this.macro += "{sp=" + glink.emu.getScreenOffset (glink.emu.getCursorPos(), false) + "}";
			}
		}

		public void flagScreenPosRecording()
		{
			if (isRecording)
				screenPosPending = true;
		}
		
		/// <summary>
		/// Writes the wait-for-string token at most once per flag, and only when creating an
		/// auto-logon with echoplex on.
		/// </summary>
		void flagWFSRecording ()
		{
			if (recordWaitForString && mode == MacroMode.CreateAutoLogon) {
				if (glink.emu.isEchoPlex ()) {
					recordWaitForString = false;
					this.macro += glink.emu.macroEvents.getWaitForString ();
				}
			}
		}

		public void recordKey(int key)
		{
			if (isRecording)
			{
				flagWFSRecording ();
				recordScreenPos();

				// Codes below 32 are written as text, so 13 becomes "<...13>". Other keys go in as
				// characters, so 65 appends 'A'.
				if (key < 32)
					this.macro += "<..." + key + ">";
				else
					this.macro += (Char)key;
			}
		}

		public void recordString (string macro)
		{
			// A null string clears the buffer even when not recording. Unlike keys and functions,
			// strings never trigger the wait-for-string token.
			if (macro == null)
				this.macro = string.Empty;
			else if (isRecording) {
				recordScreenPos ();
				this.macro += macro;
			}
		}
		
		public void recordFunction(int command)
		{
			if (isRecording)
			{
				flagWFSRecording();
				recordScreenPos();
				
				// When isComGoing() is false, command 44 is recorded as 14, giving "<cmd14}".
				if (command == 44)
					if (!glink.com.isComGoing())
						command = 14;
				
				this.macro += "<cmd" + command + "}";
				recordWaitForString = true;
			}
		}
		
		/// <summary>
		/// Creates macroEvents on first use before starting its recording. In CreateAutoLogon mode
		/// it seeds the buffer with the stored connect macro and then invokes commands[14].
		/// </summary>
		private void startRecord ()
		{
			isRecording = true;
			recordWaitForString = true;

			if (glink.emu.macroEvents == null)
				glink.emu.macroEvents = new MacroEvents (glink);
			
			glink.emu.macroEvents.startRecording (6);
			
			if (mode == MacroMode.CreateAutoLogon)
				if (controller.glinkControl.connectMacro != null)
					this.macro = controller.glinkControl.connectMacro;
			
			if (mode == MacroMode.CreateAutoLogon)
				glink.commands.commands[14].actionPerformed();
			
			controller.tbInfoText(Texts.getText(5146) + " " + Texts.getText(5145), true);
		}
		
		private void storeRecord()
		{
			// password is set in record before this runs. An empty entry stores an empty password;
			// anything else is stored encrypted.
			if (password.Length == 0)
				controller.glinkControl.connectPassword = string.Empty;
			else
				controller.glinkControl.connectPassword = no.gallavo.glink.utils.Crypt.encrypt(password);

			// Every "<wfs" and "<discon>" is removed from the text before it becomes the connect
			// macro.
			if (this.macro.IndexOf("<wfs") >= 0)
				this.macro = this.macro.Replace("<wfs", string.Empty);

			if (this.macro.IndexOf("<discon>") >= 0)
				this.macro = this.macro.Replace("<discon>", string.Empty);

			controller.glinkControl.connectMacro = this.macro;		
		}
		
		/// <summary>
		/// Appends a key to the toolbar's current row, with macroName as its action and the macro
		/// text as its extra data. It then flags the toolbar as changed, saves it to the profile
		/// and reloads the keyboard.
		/// </summary>
		private void storeFnKey()
		{
			FnKey fnKey = new FnKey ("FnKey");
			
			fnKey.Label = "RecordMacro";
			fnKey.Action = this.macroName;
			fnKey.Extra = this.macro;
			fnKey.IsExtended = true;
			
			controller.toolBarHandler.CurrentRow.Add (fnKey);
			
			glink.config.toolbar.changed = true;
			
			controller.toolBarHandler.SaveKeysToProfile (glink, glink.config.toolbar);
			controller.toolBarHandler.loadKeyboard (false);
		}

		private void alertRecord (string title, string message)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this.controller);
			builder.SetTitle (title);
			builder.SetMessage (message);
			builder.SetPositiveButton (Texts.getText (5030), null);
			builder.Show ();
		}
		
		/// <summary>
		/// Shared by the cancel buttons of all three dialogs. It stops recording, discards the
		/// buffer and restores the info text to the configuration name.
		/// </summary>
		private void recordCancelled (Object dialog, DialogClickEventArgs e)
		{
			isRecording = false;
			this.macro = string.Empty;
			this.controller.tbInfoText (glink.config.getName (), false);
			this.controller.dialog = null;
		}
		
		/// <summary>
		/// AutoLogon mode only clears the stored password and macro, without recording. The other
		/// modes start recording.
		/// </summary>
		private void yes (Object dialog, DialogClickEventArgs e)
		{
			if (mode == MacroMode.AutoLogon)
			{
				this.controller.glinkControl.connectPassword = string.Empty;
				this.controller.glinkControl.connectMacro = string.Empty;
			}
			else
				startRecord ();
		}
		
		/// <summary>
		/// Recording stops before the dialog is read. The cast and editText ids rely on the
		/// matching layout: recorddialog2 holds editText1 for CreateAutoLogon, and recorddialog1
		/// holds editText2 for a macro key.
		/// </summary>
		private void record (Object dialog, EventArgs e)
		{
			isRecording = false;
			controller.tbInfoText (glink.config.getName (), false);
			
			if (mode == MacroMode.CreateAutoLogon)
			{
				password = ((Android.App.AlertDialog)dialog).FindViewById <EditText> (Resource.Id.editText1).Text;
				storeRecord ();
			}
			else
			{
				macroName = ((Android.App.AlertDialog)dialog).FindViewById <EditText> (Resource.Id.editText2).Text;
				// An empty name falls back to "RecordMacro".
				if (macroName.Length <= 0)
					macroName = "RecordMacro";
				storeFnKey ();
			}
			
			this.controller.dialog = null;
		}

		private void triggerRecordMacro (Object dialog, DialogClickEventArgs e)
		{
			// The choice index maps 0 to Macro, 1 to CreateAutoLogon and 2 to AutoLogon. Index 2
			// is listed only when a connect macro exists.
			if (e.Which == 2)
				mode = MacroMode.AutoLogon;
			else if (e.Which == 1)
				mode = MacroMode.CreateAutoLogon;
			else
				mode = MacroMode.Macro;
		}
		
		private void confirmRecordFnKey ()
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this.controller);
			builder.SetTitle (Texts.getText (5223));
			
			FrameLayout frame0 = new FrameLayout (this.controller);
			int res = Resource.Layout.recorddialog1;
			
			Android.Views.View view = this.controller.LayoutInflater.Inflate (res, frame0);
			view.FindViewById <TextView> (Resource.Id.textView_description).Text = Texts.getText (5154);
			view.FindViewById <TextView> (Resource.Id.textView1).Text = Texts.getText (5100);
			view.FindViewById <TextView> (Resource.Id.textView2).Text = Texts.getText (5145);
			((TextView)view.FindViewById <EditText> (Resource.Id.editText2)).Text = string.Empty;
						
			builder.SetView (view);
			builder.SetCancelable (false);
			builder.SetNegativeButton (Texts.getText (5062), recordCancelled);
			// With no handler, this button just closes the dialog. isRecording stays set, so
			// recording carries on.
			builder.SetNeutralButton (Texts.getText(5075), null);
			builder.SetPositiveButton (Texts.getText (5064), record);
			
			builder.Show ();
		}
		
		private void confirmRecordLogon ()
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this.controller);
			builder.SetTitle (Texts.getText (5224));
			
			FrameLayout frame0 = new FrameLayout (this.controller);
			int res = Resource.Layout.recorddialog2;
			
			Android.Views.View view = this.controller.LayoutInflater.Inflate (res, frame0);
			view.FindViewById <TextView> (Resource.Id.textView3).Text = Texts.getText (5152);
			view.FindViewById <TextView> (Resource.Id.textView4).Text = Texts.getText (5153);
			((TextView)view.FindViewById <EditText> (Resource.Id.editText1)).Text = string.Empty;
						
			builder.SetView (view);
			builder.SetCancelable (false);
			builder.SetNegativeButton (Texts.getText (5062), recordCancelled);
			builder.SetNeutralButton (Texts.getText(5075), null);
			builder.SetPositiveButton (Texts.getText (5064), record);
			
			builder.Show ();
		}
		
		private void showConfirmDialog ()
		{
			// True only for a non-null, non-empty connect macro, which adds the third option.
			bool confirmAutoLogon = this.controller.glinkControl.connectMacro != null ? this.controller.glinkControl.connectMacro.Length > 0 : false;
			// Reset to Macro to match the preselected item 0, because triggerRecordMacro runs only
			// when the user taps an item.
			mode = MacroMode.Macro;
			
			string text0 = Texts.getText (5223);
			string text1 = Texts.getText (5224);
			string text2 = Texts.getText (5225);
			
			string[] items = confirmAutoLogon ? new string[] {text0, text1, text2} : new string[] {text0, text1};
			
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this.controller);
			builder.SetTitle (Texts.getText (5007));
			builder.SetSingleChoiceItems (items, 0, triggerRecordMacro);
			builder.SetNegativeButton (Texts.getText (5062), recordCancelled);
			builder.SetPositiveButton (Texts.getText (5030), yes);
			
			builder.Show ();
		}
		
		/// <summary>
		/// While recording in AutoLogon mode, neither confirm dialog matches, so nothing is shown.
		/// </summary>
		internal void toggleRecording ()
		{
			if (this.isRecording)
			{
				if (this.mode == MacroMode.Macro)
					confirmRecordFnKey ();
				else if (this.mode == MacroMode.CreateAutoLogon)
					confirmRecordLogon ();
			}
			else
				showConfirmDialog ();
		}
	}
}
