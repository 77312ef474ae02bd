/*
 * Base of the terminal types. Host bytes, typed characters and function keys each enter through
 * one override (comChar, keyChar, functionKey) that calls a fixed chain of empty virtual hooks, so
 * a subclass overrides only the hooks it needs and the rest do nothing. reset runs its own chain
 * under a lock and ends with Initialize, which is where subclasses apply their panel settings. The
 * remaining members are shared helpers: byte output to host.com with optional UTF-8 encoding,
 * UTF-8 or table decoding of host bytes in interpVT, a linear cursor offset over
 * Screen.LOGICALXMAX columns, mode setters, scrollback, bell and printing.
 */
using System;
using StringTable = global::Glink.Internal.StringTable;

namespace no.gallavo.glink.Emulation2
{
	/// <summary>
	/// Base of the terminal types: the hooks each one overrides (host byte, typed character, function key, reset),
	/// and the state and helpers they share.
	/// </summary>
	public abstract class Emulator : Emu
	{
		/// <summary>The session (the name some VtEmulator pieces use for host)</summary>
		internal GlinkMain EmulatorHost
		{
			get
			{
				return host;
			}
		}

		/// <summary>Parser state of the host data (Forms: transfer state)</summary>
		internal int cursorRow;

		/// <summary>Highest 8 bit character, also the "no key" value</summary>
		internal short dummyChar = 255;

		internal bool[] tabStops;
		internal bool ansiMode = true;
		internal int currentAttr;
		internal bool transparentMode;
		internal int[] cellAttrs = new int[0];
		internal int[] screenChars;
		internal int[] screenAttrs;
		internal int[] screenBuffer;
		internal int[] screenAtt;
		internal int[] attrValue;
		internal int[] extAttrValue;
		internal int[] attData;
		internal int[] charTangMap;
		internal int[] colorOverride = new int[32];
		internal int[] colorOverrideMask = new int[32];

		// 3270
		internal const int ATR_DBCd = 1024;
		internal string commandString = string.Empty;
		/// <summary>true while a key (not host data) runs through the hooks: Emu3270 takes both in ProcessKeyCode</summary>
		internal bool localKeyboard;
		internal bool printerEnabled;

		// DKU terminal
		internal int wideSpace = 12288;
		internal string commandText = string.Empty;
		internal bool appKeypad;
		internal bool originMode;
		internal bool printCapture;
		internal bool printTail;
		internal int savedCursorCol;
		internal int savedCursorRow;
		internal bool hostOption;
		internal int vtOption;

		// ANSI
		internal bool blockMode;
		internal bool cmdOnScreen;
		internal string ctrlPrintChar = string.Empty;
		internal bool ctrlPrintCommand;
		internal bool emuMode;
		internal int hostParam;
		internal int ibmPara;
		internal bool lineMode;
		internal int modifyOtherKeys;
		internal bool protectedMode;

		// Minitel
		internal bool _disable_cursor;
		internal int _saveCursorPositionCol;
		internal int _saveCursorPositionRow = 1;
		internal bool doScrollback = true;
		internal bool pageMode;
		internal bool keyPadModeAppl;

		// ViewData
		internal bool beepState;
		internal bool beepToggle;
		internal int escapeState;
		internal bool saveHold;
		internal bool writeHold;

		// Forms
		internal bool checkSumMode;
		internal bool hostCanceled;

		/// <summary>UTF-8 sequence being decoded</summary>
		private int utfValue;
		private int utfCount;

		internal override void allocBuffers()
		{
			// Each per-cell array gets the full logical grid plus two spare cells, while tabStops
			// gets at least 137 entries so columns up to 136 are valid indexes even on a narrower
			// grid.
			int n = Screen.LOGICALXMAX * Screen.LOGICALYMAX + 2;
			tabStops = new bool[Math.Max(Screen.LOGICALXMAX, 136) + 1];
			screenChars = new int[n];
			screenAttrs = new int[n];
			screenBuffer = new int[n];
			screenAtt = new int[n];
			attrValue = new int[n];
			extAttrValue = new int[n];
			attData = new int[n];
			charTangMap = new int[n];
		}

		// Host data: every terminal type overrides one of these

		internal override void comChar(int c)
		{
			// Every host byte goes through all seven hooks in this order; the base versions are
			// empty, so the order only matters when a subclass overrides more than one of them.
			ProcessInputByte(c);
			ProcessInputChar(c);
			ProcessInput(c);
			WriteChar(c);
			receiveChar(c);
			WriteByte(c);
			ProcessKeyCode(c);
		}

		internal virtual void ProcessInputByte(int c)
		{
		}

		internal virtual void ProcessInputChar(int c)
		{
		}

		internal virtual void ProcessInput(int c)
		{
		}

		internal virtual void WriteChar(int c)
		{
		}

		internal virtual void receiveChar(int c)
		{
		}

		internal virtual void WriteByte(int c)
		{
		}

		internal virtual void ProcessKeyCode(int c)
		{
		}

		// Typed characters

		internal override void keyChar(int c)
		{
			// In local mode a typed character is handled as if the host had sent it, so it reaches
			// the screen through comChar and no key hook runs.
			if (localMode)
			{
				comChar(c);
				return;
			}
			// localKeyboard is true only while the key hooks run, so a hook that also sees host
			// data can tell a key from a host byte.
			localKeyboard = true;
			sendChar(c);
			SendCharacter(c);
			SendOtpKey(c);
			WriteMappedChar(c);
			sendMappedKey(c);
			SendInputKey(c);
			OnControlCode(c);
			localKeyboard = false;
		}

		internal virtual void sendChar(int c)
		{
		}

		internal virtual void SendCharacter(int c)
		{
		}

		internal virtual void SendOtpKey(int c)
		{
		}

		internal virtual void WriteMappedChar(int c)
		{
		}

		internal virtual void sendMappedKey(int c)
		{
		}

		internal virtual void SendInputKey(int c)
		{
		}

		internal virtual void OnControlCode(int c)
		{
		}

		// Function keys

		internal override void functionKey(int key)
		{
			// The flag covers the function key hooks the same way; unlike keyChar there is no
			// local-mode path.
			localKeyboard = true;
			sendKey(key);
			SendKeyCode(key);
			SendSpecialKey(key);
			SendFunctionKey(key);
			sendFunctionKey(key);
			OnStatusCode(key);
			localKeyboard = false;
		}

		internal virtual void sendKey(int key)
		{
		}

		internal virtual void SendKeyCode(int key)
		{
		}

		internal virtual void SendSpecialKey(int key)
		{
		}

		internal virtual void SendFunctionKey(int key)
		{
		}

		internal virtual void sendFunctionKey(int key)
		{
		}

		internal virtual void OnStatusCode(int key)
		{
		}

		internal virtual void SendKeyWithFlag(int c, bool b)
		{
			// The flag is not used here; the base passes the character to SendInputKey only.
			SendInputKey(c);
		}

		internal virtual void SendClearScreenSequence()
		{
		}

		// Reset

		public override void reset()
		{
			// The keyboard is unlocked first, then the five reset hooks run, and Initialize comes
			// last so the settings applied there (such as the roll mode Emu7700 takes from the
			// config) are not undone by the resets.
			lock (this)
			{
				setKeybLocked(false);
				ResetTerminal();
				HardReset();
				ResetEmulation();
				resetTerminal();
				ResetScreen();
				Initialize();
			}
		}

		internal virtual void ResetTerminal()
		{
		}

		internal virtual void HardReset()
		{
		}

		internal virtual void ResetEmulation()
		{
		}

		internal virtual void resetTerminal()
		{
		}

		internal virtual void ResetScreen()
		{
		}

		internal virtual void Initialize()
		{
		}

		internal virtual void Shutdown()
		{
		}

		internal virtual void ResetRemote()
		{
			// A remote reset is the full reset, Initialize included.
			reset();
		}

		internal virtual void ResetLocked()
		{
			setKeybLocked(false);
		}

		internal virtual void ClearDisplay()
		{
			host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
		}

		internal virtual void DiscSignaled()
		{
		}

		internal virtual void ReleaseKeyboardAndRepaint()
		{
			setKeybLocked(false);
			host.screen.repaint(Screen.PAINT_TIMER);
		}

		public override void comBreak()
		{
			sendBreakSequence();
		}

		internal virtual void sendBreakSequence()
		{
		}

		public virtual bool allowMove(int x, int y)
		{
			return true;
		}

		internal virtual bool HasStatusLine()
		{
			return !host.config.emu.noStatusLine;
		}

		internal virtual bool IsGrMode()
		{
			return grMode;
		}

		internal virtual bool IsHostRelayEnabled()
		{
			return false;
		}

		internal virtual bool SupportsBlockMode()
		{
			return false;
		}

		internal virtual bool SupportsLocalEcho()
		{
			return true;
		}

		internal virtual bool usesSoftKeys()
		{
			return false;
		}

		internal virtual bool IsBusy()
		{
			return false;
		}

		// Output to the host

		/// <summary>One character to the host: UTF-8 encoded when the session is, else one byte; flush if asked</summary>
		internal void sendByte(int c, bool flush)
		{
			// Without a connection the character is dropped and nothing is flushed.
			if (host.com == null)
			{
				return;
			}
			// Only codes from 0x80 up are encoded, using their low 16 bits: 0xE9 goes out as the
			// two bytes 0xC3 0xA9. Lower codes, or any code when UTF-8 is off, go to comBSend as
			// given.
			if (c >= 0x80 && host.config.emu.UTF8Encoding)
			{
				byte[] b = System.Text.Encoding.UTF8.GetBytes(char.ConvertFromUtf32(c & 0xFFFF));
				for (int i = 0; i < b.Length; i++)
				{
					host.com.comBSend(b[i]);
				}
			}
			else
			{
				host.com.comBSend(c);
			}
			if (flush)
			{
				host.com.comBFlush();
			}
		}

		internal void charSendB(int c, bool flush)
		{
			sendByte(c, flush);
		}

		internal void sendKey(int c, bool flush)
		{
			sendByte(c, flush);
		}

		internal virtual void SendKey(int c, bool flush)
		{
			sendByte(c, flush);
		}

		internal void SendChar(int c)
		{
			sendByte(c, false);
		}

		internal void flushComms()
		{
			host.com.comBFlush();
		}

		/// <summary>A typed character to the host; shown locally too when the host does not echo</summary>
		internal void queueIntChar(int c, bool noEcho)
		{
			sendByte(c, false);
			// Local echo happens only when the host does not echo (echoPlex off) and the caller
			// did not suppress it; the echo takes the host-data path through comChar.
			if (!echoPlex && !noEcho)
			{
				comChar(c);
			}
		}

		/// <summary>Host bytes for a typed character (national/8 bit set of the session)</summary>
		internal int[] convertUnicodeTo8Bit(int c)
		{
			int[] o = host.config.emu.otpXLP;
			// Codes below 0x80 are kept; higher ones are mapped by the config and only the low
			// byte is kept. The otpXLP table is then applied when it exists and covers the value,
			// so the array always holds exactly one code.
			int h = c < 0x80 ? c : host.config.emu.unicodeToHost(c) & 0xFF;
			return new int[] { o != null && h < o.Length ? o[h] : h };
		}

		internal int[] getBytes(int c)
		{
			return convertUnicodeTo8Bit(c);
		}

		/// <summary>
		/// A host byte to characters for the screen: decoded from UTF-8 when the session is (0 until a character is
		/// complete), else through the input translation table. Returns the number of characters put in buf.
		/// </summary>
		internal int interpVT(int c, short[] buf, int off, bool xlate)
		{
			// With UTF-8 and xlate, a lead byte sets how many continuation bytes follow and keeps
			// its payload bits: 0xC3 gives count 1 and value 0x03, then 0xA9 makes 0x03 << 6 |
			// 0x29 = 0xE9, returned as one character.
			c &= 0xFF;
			if (host.config.emu.UTF8Encoding && xlate)
			{
				if (c < 0x80)
				{
					// An ASCII byte abandons any unfinished sequence and then falls through to the
					// table lookup below.
					utfCount = 0;
				}
				else if (c < 0xC0)
				{
					// A continuation byte with no open sequence is dropped.
					if (utfCount == 0)
					{
						return 0;
					}
					utfValue = utfValue << 6 | c & 0x3F;
					if (--utfCount > 0)
					{
						return 0;
					}
					// Values beyond 16 bits do not fit the short buffer and become the replacement
					// character 0xFFFD.
					c = utfValue > 0xFFFF ? 0xFFFD : utfValue;
					buf[off] = (short)c;
					return 1;
				}
				else
				{
					utfCount = c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
					// The payload mask shrinks with the count: 0x1F for two-byte, 0x0F for
					// three-byte and 0x07 for four-byte lead bytes.
					utfValue = c & (0x3F >> utfCount);
					return 0;
				}
			}
			int[] x = host.config.emu.inpXLP;
			// Outside UTF-8 decoding the byte goes through inpXLP when xlate is set and the table
			// covers it, else it is stored unchanged.
			buf[off] = (short)(xlate && x != null && c < x.Length ? x[c] : c);
			return 1;
		}

		internal int translateHostChar(int c, short[] buf, int off)
		{
			short[] h = host.config.emu.hostToUnicode;
			buf[off] = (short)(h != null && (c & 0xFF) < h.Length ? h[c & 0xFF] : c & 0xFF);
			return 1;
		}

		/// <summary>true when the cell holds the filler after a double width character</summary>
		internal bool isSecondHalf(int pos)
		{
			// Position 0 is never a second half; otherwise the cell must hold dummyChar (255) and
			// the cell before it a character that doubleSpaceChar counts as wide.
			return pos > 0 && host.screen.shadowChars[pos] == dummyChar && doubleSpaceChar(host.screen.shadowChars[pos - 1] & 0xFFFF);
		}

		internal bool doubleSpaceChar(int c)
		{
			// Wide means 0x1100 or above, and only when both the double byte charset and double
			// spacing are on.
			return host.config.emu.doubleByteCharset && host.config.emu.useDoubleSpace && c >= 0x1100;
		}

		// Cursor as a linear offset (row * Screen.LOGICALXMAX + column)

		internal virtual void SetCursorPosition(int pos)
		{
			// Rows are Screen.LOGICALXMAX cells long, not the visible width: with W such cells,
			// pos 2*W+6 is row 2, column 6. GetCursorIndex is the inverse.
			cursorLeftMargin = pos % Screen.LOGICALXMAX;
			cursorTopMargin = pos / Screen.LOGICALXMAX;
		}

		internal void SetCursor(int pos)
		{
			SetCursorPosition(pos);
		}

		internal void SetPosition(int pos)
		{
			SetCursorPosition(pos);
		}

		internal virtual int GetCursorIndex()
		{
			return cursorTopMargin * Screen.LOGICALXMAX + cursorLeftMargin;
		}

		// Modes

		internal void setInsertMode(bool b)
		{
			insertMode = b;
		}

		internal bool isInsertMode()
		{
			return insertMode;
		}

		internal void setGrMode(bool b)
		{
			grMode = b;
		}

		internal bool isGrMode()
		{
			return grMode;
		}

		internal void setRollMode(bool b)
		{
			rollMode = b;
		}

		internal bool isRollMode()
		{
			return rollMode;
		}

		internal void setAutoLF(bool b)
		{
			autoLF = b;
		}

		internal bool isAutoLF()
		{
			return autoLF;
		}

		internal void setLocalMode(bool b)
		{
			localMode = b;
		}

		internal bool isLocalMode()
		{
			return localMode;
		}

		internal void setVipMode(int m)
		{
			vipMode = m;
		}

		internal void setTXReturn(bool b)
		{
			txReturn = b;
		}

		internal void setXBlockSize(int n)
		{
			xBlockSize = n;
		}

		internal void setHostOption(bool b)
		{
			hostOption = b;
		}

		internal void setVtOption(int n)
		{
			vtOption = n;
		}

		internal void setPageMode(bool b)
		{
			pageMode = b;
		}

		internal void setKeyPadModeAppl(bool b)
		{
			keyPadModeAppl = b;
		}

		internal void setProtectedMode(bool b)
		{
			protectedMode = b;
		}

		internal void setNoStatusLine(bool b)
		{
			host.config.emu.noStatusLine = b;
		}

		internal void setEmuMode(EmuMode m, bool b)
		{
			// Both arguments are ignored; the type is set to the same string EmuVIP.emuShort
			// returns.
			host.config.emu.type = StringTable.GetString2(7321);
		}

		internal void screenSaveHold(bool b)
		{
			saveHold = b;
		}

		internal void screenWriteHold(bool b)
		{
			writeHold = b;
		}

		internal bool isWrapInhibited()
		{
			return !host.config.emu.captureWrap;
		}

		/// <summary>Cursor to the end of the input (last non-blank of the screen)</summary>
		internal void gotoEndInput()
		{
			// Scans backward from the last cell of the used rows, skipping columns beyond the
			// logical width. The first code above 32 wins and the cursor goes one cell past it,
			// which may be the column just after the used width. On an empty screen the cursor
			// goes to 0,0.
			for (int p = host.screen.logicalYSize * Screen.LOGICALXMAX - 1; p >= 0; p--)
			{
				if (p % Screen.LOGICALXMAX < host.screen.logicalXSize && host.screen.shadowChars[p] > 32)
				{
					p++;
					cursorLeftMargin = p % Screen.LOGICALXMAX;
					cursorTopMargin = p / Screen.LOGICALXMAX;
					return;
				}
			}
			cursorLeftMargin = cursorTopMargin = 0;
		}

		/// <summary>true when the cursor sits on a protected cell</summary>
		internal bool csrCheckProtect()
		{
			// Only the Screen.SAT_SIXELSEP bit of the attribute under the cursor is tested.
			return (host.screen.moveAttFromScreen(cursorTopMargin, cursorLeftMargin) & Screen.SAT_SIXELSEP) != 0;
		}

		internal void bumpTerminal(bool b)
		{
			if (b)
			{
				reset();
			}
			// All lines are redrawn whether or not the reset ran.
			host.screen.updateAllLines();
		}

		internal void hostCommand(int n)
		{
			// n indexes the command array directly, so it must be in range; hostCommand and
			// executeLocalCommand behave the same.
			host.commands.commands[n].doAction(n, false);
		}

		internal void executeLocalCommand(int n)
		{
			host.commands.commands[n].doAction(n, false);
		}

		internal void emuReqTermParms(int p)
		{
			// Only request values 0 and 1 get a reply.
			if (p > 1)
			{
				return;
			}
			// The reply type is p + 2: for p 0 this sends ESC [2;1;1;120;120;1;0x, and for p 1 the
			// same string with 3 in place of the 2.
			host.com.comSendStr("\u001b[" + (p + 2) + ";1;1;120;120;1;0x");
		}

		internal void processCsiX(int p)
		{
			emuReqTermParms(p);
		}

		// Scrollback

		internal void saveLineToScrollback(int row)
		{
			if (host.scrollback != null)
			{
				// Moves the single given row into scrollback; without a scrollback nothing
				// happens.
				host.scrollback.moveToScrollback(row, 1);
			}
		}

		internal void saveUp(int row)
		{
			saveLineToScrollback(row);
		}

		// Sound

		internal void soundAlarm()
		{
			// Without a control the alarm is silently skipped; beep, ringBell and keyboardBell all
			// end here.
			if (host.glinkControl != null)
			{
				host.glinkControl.internalCommand(110, null);
			}
		}

		internal void beep()
		{
			soundAlarm();
		}

		internal void ringBell()
		{
			soundAlarm();
		}

		internal void keyboardBell()
		{
			soundAlarm();
		}

		// Printing

		internal bool printingActive
		{
			get
			{
				return printFromHost;
			}
		}

		internal void setPrintFromHost(bool b)
		{
			// Enabling starts a printer when none exists; disabling stops it only if host printing
			// was on.
			if (b && printer == null)
			{
				printer = no.gallavo.glink.print.Print.printStart(host, false);
			}
			else if (!b && printFromHost)
			{
				printStop();
			}
			// Host printing counts as on only when a printer exists, so a failed printStart leaves
			// it off.
			printFromHost = b && printer != null;
		}

		internal void setPrintLogging(bool b)
		{
			// The logging flag is set and shown even when the printer cannot be started.
			printLogging = b;
			host.status.setPrintLogging(b);
			if (b && printer == null)
			{
				printer = no.gallavo.glink.print.Print.printStart(host, false);
			}
		}

		/// <summary>A character to the printer; false when it could not be printed</summary>
		internal bool print(int c, int a)
		{
			// A printer is started on first use; the result is false when none could be started or
			// the printer did not take the character.
			if (printer == null)
			{
				printer = no.gallavo.glink.print.Print.printStart(host, false);
			}
			return printer != null && printer.print(c, a);
		}

		internal void printByte(int c)
		{
			print(c, 0);
		}

		internal void printFlush()
		{
			printStop();
		}

		internal bool printTransparent(int c)
		{
			if (printer == null)
			{
				printer = no.gallavo.glink.print.Print.printStart(host, false);
			}
			return printer != null && printer.printTransparent(c);
		}

		/// <summary>Prints the screen (only the rows and columns in use)</summary>
		internal void printScreen(bool b)
		{
			// This printer is separate from the printer field; it is started with true and stopped
			// before returning.
			var screenPrinter = no.gallavo.glink.print.Print.printStart(host, true);
			if (screenPrinter == null)
			{
				return;
			}
			for (int y = 0; y < host.screen.logicalYSize; y++)
			{
				int last = host.screen.logicalXLast;
				// Cells with codes of 32 or less are trimmed from logicalXLast backward, so a
				// fully blank row prints only CR LF.
				while (last >= 0 && host.screen.moveCharFromScreen(y, last) <= 32)
				{
					last--;
				}
				for (int x = 0; x <= last; x++)
				{
					screenPrinter.print(host.screen.moveCharFromScreen(y, x), 0);
				}
				screenPrinter.print(13, 0);
				screenPrinter.print(10, 0);
			}
			screenPrinter.printStop();
		}
	}
}
