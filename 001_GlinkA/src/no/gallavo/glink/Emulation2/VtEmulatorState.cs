/*
 * Parser state fields of VtEmulator and thin wrappers that give the parser's names to Emulator
 * helpers: mode setters, resets, UTF-8 decoding through interpVT, printing, scrollback and replies
 * to the host. Status line entry and exit save and restore the cursor around writes to the status
 * line, and status text goes to rows below the logical screen.
 */
namespace no.gallavo.glink.Emulation2 {
	/// <summary>
	/// VtEmulator: parser state, the names the other pieces use for shared methods,
	/// mode and status line handlers, character mapping and replies to the host.
	/// </summary>
	public partial class VtEmulator : Emulator {
		/// <summary>Escape sequence parser state (0 = text)</summary>
		private int parseState;
		private int currentAttribute;
		private int[] cellChars = new int[0];
		private string pendingMessage = string.Empty;
		private bool discSignaled;
		private bool enqMsg;
		private bool hostPrintFlag;
		private bool newCharset;
		private bool overmode;
		private bool destructiveBackspace = true;
		private bool checkEchoPlex;
		private bool keyLabelMode;
		private bool reverseScreen;
		private bool driftFF;
		private bool statusLineHost;
		private bool statusLineActive;
		private int statusSavedRow;
		private int statusSavedColumn;
		private int lastKey;
		private int statCounter;
		private int statPos;

		/// <summary>CSI l</summary>
		private void DisableMode() {
			ResetModes();
		}

		/// <summary>CSI r</summary>
		private void SetScrollRegion() {
			SetTopBottomMargins();
		}

		/// <summary>CSI s: left/right margins when DECLRMM is set, else save cursor</summary>
		private void SaveCursor() {
			// originMode chooses what CSI s means: when set the parameters are left and right
			// margins, otherwise the cursor state is saved.
			if (originMode) {
				SetLeftRightMargins();
			} else {
				SaveCursorState();
			}
		}

		/// <summary>CSI $ p</summary>
		private void ReportMode() {
			ReportModeStatus();
		}

		private void SendCursorInformation() {
			ReportCursorInformation();
		}

		/// <summary>CSI 997 x</summary>
		private void HandleExtendedRequest() {
			ResetTerminal();
		}

		private void ProcessExtendedParameter(int p) {
			emuReqTermParms(p);
		}

		/// <summary>ESC c</summary>
		private void resetToInitialState() {
			ResetTerminal();
		}

		private void ApplyModeFlag(bool b) {
			setGrMode(b);
		}

		private void set_csr_char(bool b) {
			setGrMode(b);
		}

		private void SetKeypadMode(bool b) {
			keypadAppMode = b;
		}

		private void SetKeyLabelMode(bool b) {
			keyLabelMode = b;
		}

		private void SetReverseScreen(bool b) {
			reverseScreen = b;
		}

		private void driftFE(bool b) {
			driftFF = b;
		}

		private bool isVirtualSetupMode() {
			return false;
		}

		// Status line: host writable (DECSSDT) and active (DECSASD)

		private void setStatusLine(bool hostWritable) {
			statusLineHost = hostWritable;
			RefreshStatus();
		}

		private void SetStatusLineActive(bool b) {
			statusLineHost = b;
		}

		private bool hasStatusReport() {
			return statusLineHost;
		}

		private bool IsStatusLineShown() {
			return statusLineHost;
		}

		private void do_csiReport() {
			// The status line is cleared before every line is redrawn.
			ClearStatusLine();
			RefreshStatus();
		}

		private bool IsStatusLineActive() {
			return statusLineActive;
		}

		private bool IsModeFlagSet() {
			return statusLineActive;
		}

		private bool IsCursorRowLocked() {
			return statusLineActive;
		}

		private void EnterStatusLine() {
			statusLineActive = true;
			// The position saved here is the one LeaveStatusLine restores; a second entry without
			// a leave overwrites it.
			statusSavedRow = cursorTopMargin;
			statusSavedColumn = cursorLeftMargin;
			cursorLeftMargin = 0;
		}

		private void LeaveStatusLine() {
			statusLineActive = false;
			cursorTopMargin = statusSavedRow;
			cursorLeftMargin = statusSavedColumn;
		}

		/// <summary>Writes len characters of text into the status line at column col</summary>
		private void WriteStatusText(string text, int len, int row, int col) {
			// row counts from the first row after the logical screen. Output stops at len, at the
			// end of text or at the logical width, whichever comes first.
			for (int i = 0; i < len && i < text.Length && col + i < host.screen.logicalXSize; i++) {
				host.screen.moveCharToScreen(text[i], host.screen.logicalYSize + row, col + i);
			}
		}

		private void RefreshStatus() {
			host.screen.updateAllLines();
			host.screen.repaint(Screen.PAINT_TIMER);
		}

		// Characters

		private int csaToChar(int c) {
			return c;
		}

		private int ToDisplayChar(int c) {
			return c;
		}

		private int MapCharacter(int c) {
			short[] buf = new short[4];
			// This shares the UTF-8 state of interpVT, so in the middle of a multi-byte sequence
			// it returns the raw byte c; only buf[0] is read.
			return MapCharacter(c, buf, 0, true) > 0 ? buf[0] : c;
		}

		private int MapCharacter(int c, short[] buf, int off, bool xlate) {
			return interpVT(c, buf, off, xlate);
		}

		private int decodeUTF8(int c, short[] buf, int off, bool xlate) {
			return interpVT(c, buf, off, xlate);
		}

		private int[] MapCharToCodes(short c) {
			// Only the low 16 bits of the character are passed on.
			return convertUnicodeTo8Bit(c & 0xFFFF);
		}

		private void OutputCode(int c) {
			this.print(c, 0);
		}

		/// <summary>End of a screen print: form feed and stop</summary>
		private void pLaser() {
			// 12 is a form feed, which ends the page before the printer stops.
			this.print(12, 0);
			printStop();
		}

		private void saveScrbackLn(int row) {
			saveLineToScrollback(row);
		}

		private void dumpScreenToScrback() {
			if (host.scrollback != null) {
				// Moves all used rows, starting at row 0, into scrollback.
				host.scrollback.moveToScrollback(0, host.screen.logicalYSize);
			}
		}

		// Replies to the host

		private void SendText(string s) {
			for (int i = 0; i < s.Length; i++) {
				// Each character goes through SendChar, so codes from 0x80 up are UTF-8 encoded
				// when the session is; nothing is flushed until SendReply.
				SendChar(s[i]);
			}
		}

		private void SendReply(string s) {
			SendText(s);
			// The flush sends the reply at once rather than leaving it buffered.
			host.com.comBFlush();
		}

		/// <summary>An 8 bit C1 control</summary>
		private void SendControlByte(int c) {
			// The byte goes straight to comBSend, so a C1 control stays one byte even in a UTF-8
			// session.
			host.com.comBSend(c);
		}
	}
}
