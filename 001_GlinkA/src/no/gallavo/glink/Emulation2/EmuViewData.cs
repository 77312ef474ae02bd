/*
 * Emulates a Viewdata terminal. It keeps its own character grid, screenBuffer, with rows
 * LOGICALXMAX cells apart, and draws the screen from it. Each stored byte triggers getBAC, which
 * re-renders the whole current row: it walks the row left to right and builds serial attributes
 * from control-code cells (colour, mosaic graphics, flash, conceal, hold, background), then sends
 * glyphs and attributes through moveToScreen. WriteChar is a state machine on escapeState: 0 is
 * normal, 1 follows ESC, 2 collects an ESC [ number, 7 and 8 read cursor row and column, and 10
 * reads a repeat count. The cursor wraps around the screen instead of scrolling.
 */
namespace no.gallavo.glink.Emulation2
{
	using Screen = no.gallavo.glink.Screen;
	using StringTable = global::Glink.Internal.StringTable;

	/// <summary>
	/// Viewdata emulator
	/// </summary>
	public class EmuViewData : Emulator
	{

		/* FIELDS **********************************************************************************/

		private bool beepActive = false;

		/// <summary>
		/// Last byte of 32 or above written in normal state, re-stored by the DC2 repeat sequence.
		/// </summary>
		private int chLast = 0;                  
		/// <summary>
		/// Decimal value built from the digits of an ESC [ sequence.
		/// </summary>
		private int param = 0;                   
		/// <summary>
		/// Index in screenBuffer of the cell getBAC is processing; it starts at the row start and
		/// advances one cell per column.
		/// </summary>
		private int lineStart = 0;               
		private bool firstTime = true;            
		/// <summary>
		/// Per-row glyph and attribute buffers filled by getBAC, one cell longer than the widest
		/// logical row.
		/// </summary>
		private short[] lineBuffer = new short[Screen.LOGICALXMAX + 1];                
		private short[] attrBuffer = new short[Screen.LOGICALXMAX + 1];                


        /* CONSTRUCTOR ***************************************************************************/

		//==============================================================================
		public EmuViewData() {
		}



		/* PROTECTED METHODS ***********************************************************************/

		//==============================================================================
		private void markReturnedLine() {
			// Looks for a CR code (13) in the current row. At the first one, it walks the row
			// again with a flag that 12 clears and 13 sets, and tags every cell passed while the
			// flag is set with bit 256. Cells before the first 12 are tagged, because the flag
			// starts set.
			for (int a = 0; a < host.screen.logicalXLast; a++)
			{
				if (screenBuffer[lineStart + a] == 13) {
					/* previous line ended with CR */
					bool marked = true;
					for (int b = 0; b < host.screen.logicalXLast; b++)
					{
						switch (screenBuffer[lineStart + b]) {
							case 12: {
								marked = false;
								break;
							}
							case 13: {
								marked = true;
								break;
							}
						}
						if (marked) {
							attrBuffer[b] = 256;
						}
					}
					break;
				}
			}
		}
		
		//==============================================================================
		private void getBAC() {
			// Row start in screenBuffer, e.g. row 2 with LOGICALXMAX 80 gives 160.
			lineStart = cursorTopMargin * Screen.LOGICALXMAX;
			int n;
			bool graph, contiguous, conceal, flash, hold;
			int ch, colMode, heldChar, background;
			// Attributes are zeroed so that nothing from the last render carries over; the CR tags
			// are then written and survive the 0xFF80 mask below.
			for (int a = 0; a < attrBuffer.Length; a++) {
				attrBuffer[a] = 0;
			}
			markReturnedLine();
			// Each row starts with colour mode 7 text, background 0, contiguous mosaics, no flash,
			// conceal or hold, and a held character of space.
			colMode = 7;
			background = 0;
			hold = conceal = graph = flash = false;
			contiguous = true;
			heldChar = 32;
			for (int a = 0; a <= host.screen.logicalXLast; a++)
			{
				ch = screenBuffer[lineStart];
				n = attrBuffer[a];
				// A control-code cell is drawn as a space, or as the last printable byte when
				// graphics and hold are both on. Its effect applies from its own cell onward,
				// because the state changes before this cell's attribute is built.
				if (ch < 32) {
					if ((ch >= 1) && (ch <= 7)) {
						graph = false;
						colMode = ch;
						} else if ((ch >= 17) && (ch <= 23)) {
						graph = true;
						colMode = ch & 7;
						} else {
						switch (ch) {
							case 8:
								flash = true;
								break;
							case 9:
								flash = false;
								break;
							case 10:
								//ignore
								break;
							case 11:
								//ignore
								break;
							case 12:
								//ignore
								break;
							case 13:
								//ignore
								break;
							case 14:
								//ignore
								break;
							case 15:
								//ignore
								break;
							case 24:
								conceal = true;
								break;
							case 25:
								contiguous = true;
								break;
							case 26:
								contiguous = false;
								break;
							case 27:
								//ignore
								break;
							case 28:
								background = 0;
								break;
							case 29:
								background = colMode;
								break;
							case 30:
								hold = true;
								break;
							case 31:
								hold = false;
								break;
						}
					}
					if (!graph || !hold)  {
						ch = 32;
						} else {
						ch = heldChar;
					}
					} else {
					heldChar = ch;
				}
				// Keeps bit 7 and above, such as the 256 CR tag, and drops the old colour bits
				// before the new colour is ORed in.
				n &= 0xFF80;
				// Maps colour mode to foreground bits with the bit order reversed: 1 gives 4, 4
				// gives 1, and 3 (1+2) gives 6 (4+2). Mode 7 also sets bit 8.
				switch (colMode) {
					case 0:  {
						break;
					}
					case 1:  {
						n |= 4;
						break;
					}
					case 2:  {
						n |= 2;
						break;
					}
					case 3:  {
						n |= 6;
						break;
					}
					case 4:  {
						n |= 1;
						break;
					}
					case 5:  {
						n |= 5;
						break;
					}
					case 6:  {
						n |= 3;
						break;
					}
					case 7:  {
						n |= 15;
						break;
					}
				}
				// Background uses the same reversed mapping shifted up four bits: 1 gives 64 and 3
				// gives 96. Code 29 copies the current colour mode into it.
				switch (background) {
					case 0:  {
						break;
					}
					case 1:  {
						n |= 64;
						break;
					}
					case 2:  {
						n |= 32;
						break;
					}
					case 3:  {
						n |= 96;
						break;
					}
					case 4:  {
						n |= 16;
						break;
					}
					case 5:  {
						n |= 80;
						break;
					}
					case 6:  {
						n |= 48;
						break;
					}
					case 7:  {
						n |= 112;
						break;
					}
				}
				// Conceal is shown as flash (bit 1024), and nothing in the row turns conceal off
				// again.
				if (conceal)  {
					flash = true;
				}
				if (flash)  {
					n |= 1024;
				}
				// In graphics mode, 32–63 become mosaic codes 0–31 and 96–127 become 32–63 (e.g.
				// 97 gives 33), tagged with bit 4096, plus 8192 when separated. Bytes 64–95 stay
				// as text.
				if ((graph))  {
					if (ch >= 32 && ch <= 63)  {
						ch -= 32;
						n |= 4096;
						if ((!contiguous))  {
							n |= 8192;
						}
						} else if (ch >= 96 && ch <= 127)  {
						ch -= 64;
						n |= 4096;
						if ((!contiguous))  {
							n |= 8192;
						}
					}
				}
				// Only text cells pass through the input table inpXLP; mosaic codes are left
				// unchanged.
				if ((n & 4096) == 0) {
					ch = host.config.emu.inpXLP[ch];
				}
				// After translation, these byte values are replaced by fixed glyph codes.
				switch (ch) {
					case 91: // '['
						ch = 154;
						break;
					case 92: // '\\'
						ch = 189;
						break;
					case 93: // ']'
						ch = 11;
						break;
					case 94: // '^'
						ch = 30;
						break;
					case 96:
						ch = 137;
						break;
					case 123: // '{'
						ch = 188;
						break;
					case 124: // '|'
						ch = 138;
						break;
					case 125: // '}'
						ch = 190;
						break;
					case 126: // '~'
						ch = 31;
						break;
				}
				lineBuffer[a] = (short)(ch & 0xff);
				attrBuffer[a] = (short)n;
				lineStart++;
			}
			// The whole row is redrawn from column 0, so one changed cell refreshes every later
			// attribute on that row.
			host.screen.moveToScreen(lineBuffer, attrBuffer, 0, cursorTopMargin, 0, host.screen.logicalXSize);
		}


		/* METHODS EXTENDED OR OVERRIDDEN **********************************************************/

		//==============================================================================
		public override bool formsEmulation() {
			return false;
		}
		//==============================================================================
		public override string emuLong() {
			return StringTable.GetString2(41077);
		}
		//==============================================================================
		public override string emuShort() {
			return StringTable.GetString2(37690);
		}

		
		//==============================================================================
		internal override void ResetEmulation() {
			// Any half-read escape sequence is dropped. firstTime is set true again at the end, so
			// the branch runs on every call and the screen is set to 24 rows.
			escapeState = 0;
			if ((firstTime))  {
				host.screen.init(24, host.config.emu.initColumns);
				setKeybLocked(false);
				screenSaveHold(false);
				screenWriteHold(false);
				setEchoPlex(host.config.emu.mtelInitEcho);
				host.screen.setCursorSuppress(false);
				beepActive = false;
				beepState = false;
				beepToggle = false;
				initScreen();
			}
			firstTime = true;
		}

		


		//==============================================================================
		private void initScreen() {
			// Clears the display, fills the buffers with spaces, then renders each row by pointing
			// cursorTopMargin at it before calling getBAC, and finally homes the cursor.
			host.screen.clearScreen(host.config.screen.sbackSaveOnClear);
			for (int a = 0; a < Screen.LOGICALXMAX * host.screen.logicalYSize; a++)
			{
				screenBuffer[a] = 32;
				screenAtt[a] = 32;
			}
			for (int a = 0; a <= host.screen.logicalYLast; a++)
			{
				cursorTopMargin = a;
				getBAC();
			}
			cursorLeftMargin = cursorTopMargin = 0;
		}


		//==============================================================================
		private void putChar(int ch) {
			// NUL is stored as a space. The row is re-rendered after each store, and the cursor
			// wraps from the last column to the next row and from the bottom row back to row 0.
			if (ch == 0) {
				ch = 32;
			}
			screenBuffer[(cursorTopMargin * Screen.LOGICALXMAX) + cursorLeftMargin] = ch;
			getBAC();
			cursorLeftMargin++;
			if (cursorLeftMargin < host.screen.logicalXSize) {
				return;
			}
			cursorLeftMargin = 0;
			cursorTopMargin++;
			if (cursorTopMargin < host.screen.logicalYSize) {
				return;
			}
			cursorTopMargin = 0;
		}

		internal override void WriteChar(int ch)
		{
			// Any byte below 32 cancels a pending sequence, so control codes are always read in
			// normal state.
			if (ch < 32) {
				escapeState = 0;
			}
			switch (escapeState) {
				case 0:
					if ((ch >= 32) && (ch <= 255))  {
						chLast = ch;
						putChar(ch);
					} else {
						switch (ch) {
							case 0:
								//nul
								break;
							case 5:
								//enq
								host.com.comSendIStr(host.config.emu.vtAnswerB);
								break;
							case 7:
								//bel
								ringBell();
								break;
							case 8:
								//bs
								if (cursorLeftMargin > 0) {
									cursorLeftMargin--;
									} else {
									cursorLeftMargin = host.screen.logicalXLast;
									cursorTopMargin--;
									if (cursorTopMargin < 0) {
										cursorTopMargin = host.screen.logicalYLast;
									}
								}
								break;
							case 9:
								//ht
								if (cursorLeftMargin < host.screen.logicalXLast) {
									cursorLeftMargin++;
									} else {
									cursorLeftMargin = 0;
									cursorTopMargin++;
									if (cursorTopMargin > host.screen.logicalYLast) {
										cursorTopMargin = 0;
									}
								}
								break;
							case 10:
								//lf
								if (cursorTopMargin < host.screen.logicalYLast) {
									cursorTopMargin++;
									} else {
									cursorTopMargin = 0;
								}
								break;
							case 11:
								//vt
								if (cursorTopMargin > 0) {
									cursorTopMargin--;
									} else {
									cursorTopMargin = host.screen.logicalYLast;
								}
								break;
							case 12:
								//ff
								initScreen();
								break;
							case 13:
								//cr
								cursorLeftMargin = 0;
								break;
							case 14:
								//so
								break;
							case 15:
								//si
								break;
							case 17:
								//dc1
								host.screen.setCursorSuppress(false);
								break;
							case 18:
								//dc2, repeat last character
								escapeState = 10;
								break;
							case 20:
								//dc4
								host.screen.setCursorSuppress(true);
								break;
							case 24:
								//can
								break;
							case 27:
								escapeState = 1;
								break;
							case 30:
								//cursor home
								cursorLeftMargin = cursorTopMargin = 0;
								break;
							case 31:
								//cursor position
								cursorLeftMargin = cursorTopMargin = 0;
								escapeState = 7;
								break;
						}
					}
					break;
				case 10:
					// The repeat count is the byte minus 64: 'C' (67) writes chLast three more
					// times, and bytes below 65 write nothing.
					for (int a = 65; a <= ch; a++) {
						putChar(chLast);
					}
					escapeState = 0;
					break;
				case 1:
					if (ch == 91) {
						escapeState = 2;
						param = 0;
						return;
					}
					// ESC followed by anything but '[' stores that byte's low five bits as a
					// control cell. For example, 'A' (65) stores 1, which getBAC reads as colour
					// mode 1, and 'Q' (81) stores 17, a graphics colour.
					putChar(ch & 0x1F);
					escapeState = 0;
					break;
				case 2:
					// Bytes 48–63 are taken as digits, so ':' through '?' add values 10–15. "997"
					// builds param 997.
					if ((ch >= 48) && (ch <= 63)) {
						param = (param * 10) + ch - 48;
						return;
					}
					switch (ch) {
						case 27:
							escapeState = 1;
							return;
						// ESC [ 997 x resets the emulator. The reset sets escapeState to 0, so the
						// method returns at once.
						case 120:  //x
							//restart request
							if (param == 997) {
								ResetEmulation();
							}
							if (escapeState != 2) {
								return;
							}
							break;
					}
					escapeState = 0;
					break;
				case 7:
					// The two bytes after US give row then column as byte minus 65: 'B' then 'K'
					// puts the cursor at row 1, column 10. Values out of range leave that part at
					// 0.
					int chOff = ch - 65;
					if ((chOff >= 0) && (chOff <= host.screen.logicalYSize)) {
						cursorTopMargin = chOff;
					}
					escapeState = 8;
					break;
				case 8:
					chOff = ch - 65;
					if ((chOff >= 0) && (chOff <= host.screen.logicalXSize)) {
						cursorLeftMargin = chOff;
					}
					escapeState = 0;
					break;
			}
		}


		//==============================================================================
		private void queueChar(int ch) {
			queueIntChar(ch, false);
			switch (ch) {
				case 13:
					// With auto line feed on, a sent CR also moves the local cursor down through
					// WriteChar.
					if (isAutoLF())  {
						WriteChar(10);
					}
					break;
			}
		}

		internal override void WriteMappedChar(int ch)//==============================================================================
		{
			// Masked to 0–255, so the index stays within a 256-entry output table.
			queueChar(host.config.emu.otpXLP[ch & 0xFF]);
		}

		//==============================================================================
		internal override void SendFunctionKey(int n)
		{
			// Keys 20–22 send '*', '_' and '#', keys 51–54 and 45 send raw control codes 11 to 8
			// and 12, and keys 44 and 57 send CR through queueChar.
			switch (n) {
				case 20:
					queueIntChar(42, false);
					break;
				case 21:
					queueIntChar(95, false);
					break;
				case 22:
					queueIntChar(35, false);
					break;
				case 54:
					queueIntChar(8, false);
					break;
				case 53:
					queueIntChar(9, false);
					break;
				case 52:
					queueIntChar(10, false);
					break;
				case 51:
					queueIntChar(11, false);
					break;
				case 45:
					queueIntChar(12, false);
					break;
				case 44:
				case 57:
					WriteMappedChar(13);
					break;
			}
		}


		//==============================================================================
		internal override bool HasStatusLine() {
			return false;
		}


		//==============================================================================
		internal override void ClearDisplay()
		{
			initScreen();
		}
	}
}
